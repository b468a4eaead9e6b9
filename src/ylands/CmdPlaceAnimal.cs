/*
 * Spawns an animal from its prototype at a chosen pose. Fire captures the prototype id, position,
 * rotation and variant. On the server, ExecuteMaster creates the animal, adds it to the game world
 * and assigns its game object, in that order. It then sends an empty Response whether or not
 * creation threw.
 */
using System;
using UnityEngine;
using UdpKit;

namespace ylands
{
    public sealed class CmdPlaceAnimal : ControlCommandBase<CmdPlaceAnimal>
    {
        #region Public Properties
        public AssetID AnimalId { get; private set; }
        public Vector3 Position { get; private set; }
        public Quaternion Orientation { get; private set; }
        public EntityVariantDescriptor Variant { get; private set; }
        #endregion

        #region Constructor
        
        public CmdPlaceAnimal()
        { }

        #endregion
        #region Public Methods

        public static void Fire(AnimalPrototype animal, EntityVariantDescriptor variant, Vector3 pos,
            Quaternion rot)
        {
            EnqueueLocal(new CmdPlaceAnimal {
                AnimalId = animal.ID,
                Position = pos,
                Orientation = rot,
                Variant = variant
            });
        }

        //Server
        public override void OnBeforeLocalProcessing()
        {
            Analytics.ReportAnimalPlaced_PreExecute(this);
        }

        public override void ExecuteMaster(Player player)
        {
            try
            {
                Animal animal = Animal.Create(AnimalId, Position, Orientation, Variant);
                // The animal is added to the world before UAssignGO is called; these two steps
                // keep this order in every spawn shown here.
                animal.AddToWorld(g.GameState.World, null);
                animal.UAssignGO();
            }
            catch (Exception e)
            {
                Debug.LogError(ComposeExecutionErrorReport(this, e));
            }
            Response.Fire(this);
        }

        //Client
        #endregion

        #region Packet el framework
        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            AnimalId = packet.ReadAssetID();
            Position = packet.ReadVector3();
            // Rotation travels as Euler angles and is rebuilt with Quaternion.Euler. That gives
            // the same rotation, though not always the identical quaternion components.
            Orientation = Quaternion.Euler(packet.ReadVector3());
            Variant = packet.ReadEntityVariantDescriptor();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteAssetID(AnimalId);
            packet.WriteVector3(Position);
            packet.WriteVector3(Orientation.eulerAngles);
            packet.WriteEntityVariantDescriptor(Variant);
        }
        #endregion

        #region Nested Types
        public sealed class Response : EmptyResponseBase<Response, CmdPlaceAnimal>
        {
        }
        #endregion
    }
}
