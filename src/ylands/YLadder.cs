/*
 * Makes an entity climbable: the facet adds a LadderModule, whose interaction is always the shared
 * climb action and which stores no properties or data. GetExitPosition picks, among the entity's
 * child transforms named "PlayerPosition", the one farthest from the player. It collects them once
 * and reuses the list.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    public class LadderFacet : EntityPrototypeFacet
    {
        public LadderFacet()
        {
        }

        public override void SetupInstance(Entity newObject)
        {
            newObject.AddModule(new LadderModule());
        }
    }

    public class LadderModule : PermanentModuleBase
    {
        const int BinaryFormatVersion = 0;

        /// <summary>
        /// Filled on the first GetExitPosition call with the direct children named
        /// "PlayerPosition"; children added later are not picked up.
        /// </summary>
        private List<Transform> _finalPositions;

        public LadderModule()
        {
        }

        public override YAction SelectAction(Player player)
        {
            return ClimbLadderAction.Instance;
        }

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
        }

        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
            this.RemoveModuleIfObsolete<LadderFacet>(0);
        }

        /// <summary>
        ///     Searches for the most distanct transform in the GO.
        /// </summary>
        private Transform FindMostDistantExitTransform(Vector3 playerposition)
        {
            Transform mostDistantTransform = Entity.Transform;
            // Starting below any real distance makes the first exit always win its comparison;
            // with no exits the entity's own transform is returned. Ties keep the earlier exit
            // because the test is strict. For example, exits 2 m and 5 m away give the 5 m one.
            float mostDistantTransformDistance = float.MinValue;

            foreach (Transform trans in _finalPositions)
            {
                if (Vector3.Distance(playerposition, trans.position) > mostDistantTransformDistance)
                {
                    mostDistantTransformDistance = Vector3.Distance(playerposition, trans.position);
                    mostDistantTransform = trans;
                }
            }

            return mostDistantTransform;
        }

        public Transform GetExitPosition(Vector3 playerposition)
        {
            // The list is built only once. While Entity.Transform is null it stays null and is
            // retried on the next call.
            if (_finalPositions == null && Entity.Transform != null)
            {
                _finalPositions = new List<Transform>();
                foreach (Transform t in Entity.Transform)
                {
                    if (t.name == "PlayerPosition")
                    {
                        _finalPositions.Add(t.transform);
                    }
                }
            }

            Transform exittransform = FindMostDistantExitTransform(playerposition);

            return exittransform;
        }
    }
}
