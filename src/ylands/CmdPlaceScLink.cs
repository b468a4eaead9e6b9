/*
 * Places one link of a spawn chain into the world. The server builds a behavior module from the
 * chain's link at LinkIndex and the visual index, then creates the link entity at the given pose.
 * It spawns the entity as a static entity, marking it out of range when requested. An empty
 * Response follows whether or not this succeeded.
 */
using System;
using UnityEngine;
using UdpKit;

namespace ylands
{
    public sealed class CmdPlaceScLink :
        ControlCommandBase<CmdPlaceScLink>
    {
        public CmdPlaceScLink() { }

        public AssetID SpawnChain { get; private set; }
        public int LinkIndex { get; private set; }
        public int Visual { get; private set; }
        public Vector3 Position { get; private set; }
        public Quaternion Orientation { get; private set; }
        public bool bOutOfRange { get; private set; }

        public override void OnBeforeLocalProcessing()
        {
            Analytics.ReportSpawnChainLinkPlaced_PreExecute(this);
        }

        //Server
        public override void ExecuteMaster(Player player)
        {
            try
            {
                // Any exception while resolving the chain or its link is logged, and nothing is
                // spawned.
                SpawnChainBehaviorModule linkData = new SpawnChainBehaviorModule {
                    Link = g.DB.GetSC(SpawnChain).Links[LinkIndex],
                    VisualIndex = Visual
                };

                Entity entity = EntityUtility.CreateScLink(
                    linkData, Position, Orientation);

                SpawnJob job = new SpawnJob(entity);
                // The out-of-range flag is added on top of the job's default flags rather than
                // replacing them.
                if (bOutOfRange)
                    job.Flags |= EntityActivationFlags.IsOutOfRange;
                g.SpawnStaticEntity(job, true);
            }
            catch (Exception e)
            {
                Debug.LogError(ComposeExecutionErrorReport(this, e));
            }

            Response.Fire(this);
        }

        //Client
        //-- Packet el framework
        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            SpawnChain = packet.ReadAssetID();
            // LinkIndex and Visual travel as single bytes, so only values from 0 to 255 arrive
            // unchanged.
            LinkIndex = packet.ReadByte();
            Visual = packet.ReadByte();
            Position = packet.ReadVector3();
            // Rotation is sent as Euler angles and rebuilt here into an equivalent quaternion.
            Orientation = Quaternion.Euler(packet.ReadVector3());
            bOutOfRange = packet.ReadBool();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteAssetID(SpawnChain);
            packet.WriteByte((byte)LinkIndex);
            packet.WriteByte((byte)Visual);
            packet.WriteVector3(Position);
            packet.WriteVector3(Orientation.eulerAngles);
            packet.WriteBool(bOutOfRange);
        }

        public sealed class Response : EmptyResponseBase<Response, CmdPlaceScLink> { }
    }
}
