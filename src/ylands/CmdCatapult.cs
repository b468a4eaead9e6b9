/*
 * Defines the three control commands of a catapult shot: draw, release and shot. Each Fire builds
 * a command and queues it locally, and Write and Read carry its fields in the same order.
 * ExecuteMaster applies the command on the master, logs any exception and always answers with an
 * empty Response. Draw and release act only when the sender is the catapult's current controller,
 * while the shot launches with the module's CalculatedStrength without that check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public class CmdCatapultDraw : ControlCommandBase<CmdCatapultDraw>
    {
        public float tStart { get; private set; }
        public Yuid Catapult;
        private List<Yuid> EntitiesToPlace;

        public static void Fire(Catapult catapult, List<Entity> entities)
        {
            // One real-time stamp goes both into the command and into RangedPrepareStart, so the
            // local draw start and the value sent to the master match.
            float tStart = YTime.Real;
            // Only uids travel; the master resolves the entities itself.
            var entitiesUids = entities.Select(x => x.Uid).ToList();
            IControlCommand.EnqueueLocal(new CmdCatapultDraw { tStart = tStart, Catapult = catapult.Entity.Uid, EntitiesToPlace = entitiesUids });
            if (catapult != null)
            {
                catapult.RangedPrepareStart = tStart;
            }
        }

        public sealed class Response : EmptyResponseBase<Response, CmdCatapultDraw>
        {
        }

        public override void ExecuteMaster(Player player)
        {
            try
            {
                Catapult catapult = g.World.GetEntity(Catapult).GetModule<Catapult>();
                if (catapult != null && ReferenceEquals(catapult.ControllingPlayer, player))
                {
                    // The master re-queries the zone and keeps only requested uids that are still
                    // found there, in the client's order. A request for A, B, C against a zone
                    // holding B, C, D passes B and C.
                    var inZone = new HashSet<Yuid>(catapult.GetEntitiesFromPlacingZone().Select(x => x.Uid));
                    WuCatapultDrawStart.Fire(catapult, tStart, EntitiesToPlace.Where(inZone.Contains).ToList());
                }
            }
            catch (Exception e)
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }

            // The response goes out whether the command was applied, skipped or threw.
            Response.Fire(this);
        }

        public override void Read(UdpPacket d)
        {
            base.Read(d);
            tStart = d.ReadFloat();
            Catapult = new Yuid(d.ReadUInt());
            // Field order mirrors Write. For two entities the packet holds the float start time,
            // the catapult uid, the count 2 and then two uids.
            int count = d.ReadInt();
            EntitiesToPlace = new List<Yuid>();
            for (int i = 0; i < count; i++)
            {
                EntitiesToPlace.Add(new Yuid(d.ReadUInt()));
            }

        }

        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteFloat(tStart);
            s.WriteUInt(Catapult.Value);
            s.WriteInt(EntitiesToPlace.Count);
            foreach (var entity in EntitiesToPlace)
            {
                s.WriteUInt(entity.Value);
            }
        }
    }


    public class CmdCatapultRelease : ControlCommandBase<CmdCatapultRelease>
    {
        public float tEnd { get; private set; }
        public Yuid Catapult;

        public static void Fire(Catapult catapult)
        {
            float tEnd = YTime.Real;
            // tEnd is stamped when the button is let go and is forwarded to the master's release
            // start.
            IControlCommand.EnqueueLocal(new CmdCatapultRelease { tEnd = tEnd, Catapult = catapult.Entity.Uid });
        }

        public sealed class Response : EmptyResponseBase<Response, CmdCatapultRelease>
        {
        }

        public override void ExecuteMaster(Player player)
        {
            try
            {
                Apply(player);
            }
            catch (Exception e)
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }


            Response.Fire(this);
        }

        public void Apply(Player player)
        {
            Catapult catapult = g.World.GetEntity(Catapult).GetModule<Catapult>();

            // ReferenceEquals requires the very same Player object as the controller, so a release
            // from anyone else is ignored.
            if (catapult != null && ReferenceEquals(catapult.ControllingPlayer, player))
                WuCatapultReleaseBucketStart.Fire(catapult, tEnd);
        }

        public override void Read(UdpPacket d)
        {
            base.Read(d);
            tEnd = d.ReadFloat();
            Catapult = new Yuid(d.ReadUInt());
        }

        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteFloat(tEnd);
            s.WriteUInt(Catapult.Value);
        }
    }


    public class CmdCatapultShot : ControlCommandBase<CmdCatapultShot>
    {
        public Yuid Catapult;

        public static void Fire(Catapult catapult)
        {
            IControlCommand.EnqueueLocal(new CmdCatapultShot { Catapult = catapult.Entity.Uid });
        }

        public sealed class Response : EmptyResponseBase<Response, CmdCatapultShot>
        {
        }

        public override void ExecuteMaster(Player player)
        {
            try
            {
                Catapult catapult = g.World.GetEntity(Catapult).GetModule<Catapult>();

                // The strength is whatever CalculatedStrength holds on the master, which is -1 if
                // it was never set.
                if (catapult != null)
                    WuCatapultShot.Fire(catapult, catapult.CalculatedStrength);
            }
            catch (Exception e)
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }

            Response.Fire(this);
        }

        public override void Read(UdpPacket d)
        {
            base.Read(d);
            Catapult = new Yuid(d.ReadUInt());
        }

        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteUInt(Catapult.Value);
        }
    }
}
