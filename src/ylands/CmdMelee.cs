/*
 * Sends a melee attack against an optional target entity. Fire queues the target's uid, or
 * Yuid.Empty when there is none. Both the client prediction and the server run CmdInterrupt before
 * Player.Melee with that same uid. CmdOnlyMotion is an empty control command that reports itself
 * as not sequenced.
 */
using System;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public sealed class CmdMelee : 
        ControlCommandBase<CmdMelee>
    {
        public CmdMelee() { }
        public static void Fire(Entity entity)
        {
            EnqueueLocal(new CmdMelee {
                Entity = entity != null ? entity.Uid : Yuid.Empty
            });
        }

        public override void OnAfterLocalProcessing()
        {
            Analytics.ReportMelee_PostExecute(this);
        }

        public Yuid Entity { get; private set; }

        public override void ExecuteMaster(Player player)
        {
            try {
                CmdInterrupt.Execute(player);
                player.Melee(Entity);
            }catch (Exception e)
            {
                Debug.LogError(ComposeExecutionErrorReport(this, e));
            }

            // The empty Response goes out even when the attack threw, so the client always gets an
            // answer.
            Response.Fire(this);
        }

        public override void PredictClient(Player player)
        {
            CmdInterrupt.Execute(player);
            player.Melee(Entity);
        }

        //-- Packet el framework
        public override void Read(UdpPacket d)
        {
            base.Read(d);
            Entity = d.ReadYuid();
        }

        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteYuid(Entity);
        }

        public sealed class Response : EmptyResponseBase<Response,CmdMelee> { }
    }

    public sealed class CmdOnlyMotion : EmptyControlCommandBase<CmdOnlyMotion>
    {
        //temporarily can be dropped
        public override bool IsSequenced { get { return false; } }
    }
}
