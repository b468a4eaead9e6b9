/*
 * Marks an entity as one part of a ship and offers the player an action on it. A steering wheel
 * gives the control-vehicle action, and every other part gives none. The module writes no data of
 * its own. It also lazily finds and caches the child transform where a player is placed.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    public class ShipPartModule : PermanentModuleBase
    {
        private const int BinaryFormatVersion = 0;

        public ShipPartFacet Facet;
        private Transform _playerPosition;

        public override YAction SelectAction(Player player)
        {
            // Every part type other than STEERING_WHEEL falls through to null, meaning no action.
            switch (Facet.BoatPart)
            {
                case BoatPrototype.Boat_Part.STEERING_WHEEL:
                    return SingletonEntityActionBase<ControlVehicleAction>.Instance;
            }
            return null;
        }

        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
            RemoveModuleIfObsolete<ShipPartFacet>(0);
        }

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            // Registers the module with its format version, 0.
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, BinaryFormatVersion);
        }

        public Transform GetPlayerPosition()
        {
            // The child lookup runs again on each call until it succeeds, because only a found
            // transform is cached.
            if (_playerPosition == null && Entity.Transform != null)
                _playerPosition = Entity.Transform.FindChild("PlayerPosition");
            return _playerPosition;
        }
    }

}
