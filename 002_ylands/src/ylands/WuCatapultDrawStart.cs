using System.Collections.Generic;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public class WuCatapultDrawStart : EntityScopedWorldUpdateBase
    {
        public Yuid Catapult;
        public float tStart;
        List<Yuid> Entities;

        public static void Fire(Catapult catapult, float tstart, List<Yuid> entities)
        {
            WuCatapultDrawStart update = new WuCatapultDrawStart { tStart = tstart, Catapult = catapult.Entity.Uid, Entities = entities };
            WorldUpdate.Dispatch(update);
            update.Apply();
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

                        if (ent != null)
                        {
                            catapult.PutToBucket(ent);
                        }
                    }


                    catapult.Entity.GO.GetComponent<CatapultHandler>().StartStretching();

                    catapult.RangedPrepareStart = tStart;
                }
            }
        }
    }
}
