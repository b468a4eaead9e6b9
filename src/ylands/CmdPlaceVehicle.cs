/*
 * Spawns a vehicle from its prototype. Fire sends the prototype id, pose and variant.
 * ExecuteMaster resolves the prototype from the DB and passes it to the static Place, which
 * CmdPlaceCraft also calls. An empty Response goes back even when placement throws.
 */
using System;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public sealed class CmdPlaceVehicle : ControlCommandBase<CmdPlaceVehicle>
    {
        public CmdPlaceVehicle() { }
        public Vector3 Position { get; private set; }
        public Quaternion Orientation { get; private set; }
        public AssetID VehicleId { get; private set; }
        public EntityVariantDescriptor Variant { get; private set; }

        public static void Fire(VehiclePrototype vehicle, EntityVariantDescriptor variant, Vector3 pos, Quaternion rot)
        {
            EnqueueLocal(new CmdPlaceVehicle {
                VehicleId = vehicle.ID,
                Position = pos,
                Orientation = rot,
                Variant = variant
            });
        }

        public override void ExecuteMaster(Player player)
        {
            try {
                // An id whose DB entry is not a VehiclePrototype fails this cast. The exception is
                // caught and logged like any other placement error.
                Place((VehiclePrototype) g.DB.GetEntity(VehicleId), Variant, Position, Orientation);
            }catch (Exception e)
            {
                Debug.LogError(ComposeExecutionErrorReport(this, e));
            }

            Response.Fire(this);
        }

        //-- Packet el framework
        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            VehicleId = packet.ReadAssetID();
            Position = packet.ReadVector3();
            // Orientation arrives as the Euler angles that Write sent and is rebuilt into an
            // equivalent quaternion.
            Orientation = Quaternion.Euler(packet.ReadVector3());
            Variant = packet.ReadEntityVariantDescriptor();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteAssetID(VehicleId);
            packet.WriteVector3(Position);
            packet.WriteVector3(Orientation.eulerAngles);
            packet.WriteEntityVariantDescriptor(Variant);
        }

        public sealed class Response : EmptyResponseBase<Response, CmdPlaceVehicle> { }

        /// <summary>
        /// Creates the vehicle, adds it to the game world, then assigns its game object, in that
        /// order. No take-back entry is recorded for it.
        /// </summary>
        public static void Place(VehiclePrototype prototype, EntityVariantDescriptor variant, Vector3 pos, Quaternion rot)
        {
            Vehicle manyVehicles = Vehicle.Create(prototype, pos, rot, variant);
            manyVehicles.AddToWorld(g.GameState.World, null);
            manyVehicles.UAssignGO();
        }
    }
}
