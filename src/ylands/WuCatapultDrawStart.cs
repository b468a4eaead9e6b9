/*
 * Starts drawing a catapult and shares it: Fire dispatches the update and applies it locally, and
 * clients apply it again through UpdateClientState after deserializing. Apply puts each listed
 * entity in the bucket, starts the stretching animation and records the start time that later
 * serves as the charge start.
 */
using System.Collections.Generic;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public class WuCatapultDrawStart : EntityScopedWorldUpdateBase
    {
        public Yuid Catapult;
        public float tStart;
        /// <summary>
        /// Set only by Fire or DoDeserialize; DoSerialize and Apply read its Count, so it must not
        /// be null.
        /// </summary>
        List<Yuid> Entities;

        public static void Fire(Catapult catapult, float tstart, List<Yuid> entities)
        {
            WuCatapultDrawStart update = new WuCatapultDrawStart { tStart = tstart, Catapult = catapult.Entity.Uid, Entities = entities };
            WorldUpdate.Dispatch(update);
            update.Apply();
        }

        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            base.DoSerialize(s);
            s.Write(Catapult);
            s.Write(tStart);
            // The count goes before the ids so DoDeserialize knows how many to read; the write
            // order must match the read order.
            s.Write(Entities.Count);
            for (int i = 0; i < Entities.Count; i++)
                s.Write(Entities[i]);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            base.DoDeserialize(d);
            Catapult = new Yuid(d.ReadUInt());
            tStart = d.ReadFloat();
            int count = d.ReadInt();
            Entities = new List<Yuid>(count);
            for (int i = 0; i < count; i++)
                Entities.Add(new Yuid(d.ReadUInt()));
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            Apply();
            return base.UpdateClientState(state);
        }

        public void Apply()
        {
            Entity entity = g.World.GetEntity(Catapult);
            if (entity != null)
            {
                Catapult catapult = entity.GetModule<Catapult>();

                if (catapult != null)
                {
                    for (int i = 0; i < Entities.Count; i++)
                    {
                        Entity ent = g.World.GetEntity(Entities[i]);

                        // Ids that do not resolve on this client are skipped, and the rest still
                        // go into the bucket.
                        if (ent != null)
                        {
                            catapult.PutToBucket(ent);
                        }
                    }


                    catapult.Entity.GO.GetComponent<CatapultHandler>().StartStretching();

                    // WuCatapultReleaseBucketStart subtracts this from its end time to get the
                    // charge time.
                    catapult.RangedPrepareStart = tStart;
                }
            }
        }
    }
}
