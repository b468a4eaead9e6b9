/*
 * Places every piece of a stored structure blueprint at once, then recreates the blueprint's
 * energy links. Fire queues the blueprint with a pose and an extra offset. On the server, each
 * piece spawns as its own static entity, and the entities are collected in piece order so energy
 * connections can address them by index. The blueprint travels as its uid and is looked up among
 * the world's blueprints on read. The take-back entity is cleared on both sides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UdpKit;

namespace ylands
{
    public sealed class CmdPlaceBlueprint : PlaceCommandBase<CmdPlaceBlueprint>
    {

        public StructureBlueprint Blueprint { get; private set; }
        public Vector3 PositionOffset { get; private set; }

        
        public CmdPlaceBlueprint()
        { }

        public static void Fire(StructureBlueprint blueprint, Vector3 pos, Quaternion rot, Vector3 positionOffset)
        {
            ControlCommandBase<CmdPlaceBlueprint>.EnqueueLocal(new CmdPlaceBlueprint {
                Position = pos,
                WorldPosition = pos,
                Orientation = rot,
                Blueprint = blueprint,
                PositionOffset = positionOffset
            });
        }

        //Server
        public override void OnBeforeLocalProcessing()
        {
            Analytics.ReportPlaceBlueprint_PreExecute(this);
        }


        public override void ExecuteMaster(Player player)
        {
            
            try
            {
                int pieceCounter = 0;
                var placedPiecesEntities = new List<Entity>();
                var evtInfo = EntityActivationFlags.Mask_ContactEffect;
                foreach (var piece in Blueprint.StructurePieces)
                {
                    // The offset is added in blueprint space before rotating. For example, with no
                    // rotation, a piece at (1,0,0) with offset (0,2,0) and Position (10,0,0) lands
                    // at (11,2,0).
                    Vector3 position = Position + Orientation * (piece.Position + PositionOffset);
                    Quaternion rotation = Orientation * piece.Rotation;
                    EntityPrototype prototype = g.DB.GetEntity(piece.ItemID);

                    // Only the first five pieces get the full contact-effect mask; from the sixth
                    // piece on, only contact particles are requested.
                    if (pieceCounter >= 5)
                    {
                        evtInfo = EntityActivationFlags.ContactParticles;
                    }

                    var entity = EntityUtility.CreateVariant(prototype, EntityVariantDescriptor.Random, position, rotation);

                    g.SpawnStaticEntity(new SpawnJob(entity) { Flags = evtInfo }, true);

                    placedPiecesEntities.Add(entity);
                    pieceCounter++;
                }

                foreach (var connection in Blueprint.EnergyConnections)
                {
                    // Piece ids are indices into the list of spawned pieces. An id past its end
                    // throws, which skips the remaining connections; the exception is logged
                    // below.
                    var entity1 = placedPiecesEntities[(int)connection.structurePiece1Id];
                    var node1 = entity1.GetModule<EnergyNetworkNode>();
                    var port1 = node1.Ports[(int)connection.portId1];

                    var entity2 = placedPiecesEntities[(int)connection.structurePiece2Id];
                    var node2 = entity2.GetModule<EnergyNetworkNode>();
                    var port2 = node2.Ports[(int)connection.portId2];

                    WuEnergyConnectPorts.Fire(port1,port2);
                }

                // A blueprint placement leaves no single entity to take back, so the uid is
                // cleared here and again in Response.
                player._takeback.EntityUid = Yuid.Empty;
            }
            catch (Exception e)
            {
                Debug.LogError(ComposeExecutionErrorReport(this, e));
            }
            Response.Fire(this, Yuid.Empty);
        }

        //Client
        public override void PredictClient(Player player)
        {

        }


        //-- Packet el framework
        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            // Only the uid is read; the blueprint must already be known to the world on the
            // receiving side.
            Blueprint = g.GameState.World.GetBlueprint(new Yuid(packet.ReadUInt()));
            PositionOffset = packet.ReadVector3();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteUInt(Blueprint.Uid.Value);
            packet.WriteVector3(PositionOffset);
        }

        public sealed class Response : YuidResponseBase<Response, CmdPlaceBlueprint>
        {
            public override bool UpdateClientState(ClientGameState state)
            {
                g.Player._takeback.EntityUid = Yuid.Empty;
                return base.UpdateClientState(state);
            }
        }
    }
}
