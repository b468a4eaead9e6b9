/*
 * Replicates adding stacks to a dropped item. Fire and the client path both call Apply, so each
 * side changes the count by the same amount. Only the item uid and the amount are sent. When the
 * item's entity has a GameObject, Apply also plays a falling copy of its prefab, which settles at
 * the entity's position and is destroyed afterwards.
 */
using System;
using UnityEngine;
using ylands.persistence;

namespace ylands {
    public class WuStackDrops : WorldUpdate {
        public WuStackDrops()
        {
        }

        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            s.Write(ItemId);
            s.Write(Mod);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            ItemId = new Yuid(d.ReadUInt());
            Mod = d.ReadInt();
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            var item = g.World.GetItem(ItemId);
            if (item != null)
            {
                Apply(item, Mod);
            }
            else
            {
                UnityEngine.Debug.LogErrorFormat("inconsistent WuStackDrops {0}", ItemId, Mod);
            }
            return base.UpdateClientState(state);
        }

        public static void Fire(Item item, int modStacks)
        {
            Apply(item, modStacks);
            Dispatch(new WuStackDrops() { ItemId = item.Uid, Mod = modStacks });
        }

        private static void Apply(Item item, int extraStacks)
        {
            // The count changes whether or not a GameObject exists; only the visual depends on
            // one.
            item._count += extraStacks;

            Entity entity = item.Entity;
            GameObject go = entity.GO;

            if (go)
            {
                // The copy is a new instance of the prefab, given the entity's adornments when the
                // prototype has color variants, and it starts at the current GameObject's
                // position.
                GameObject fallingCopy = UnityEngine.Object.Instantiate(entity.Prefab.Prefab);
                if (entity.Prototype.HasColorVariants)
                {
                    entity.Adornments.AdornIfEnabled(fallingCopy);
                }
                fallingCopy.transform.position = go.transform.position;
                Callback ondestroy = new Callback(DestroyGameObjectDelegate, fallingCopy);
                // The copy falls only to the entity's position, without contact feedback, and the
                // callback destroys it when the fall ends. The real GameObject stays in place.
                CItemDropMovement restingBox = CItemDropMovement.SimulateFall(entity.Prefab, fallingCopy, true, true, false, ondestroy);
                restingBox._ommitContactFeedback = true;
                restingBox._onlyFallToInitialRestPosition = true;
                restingBox._castedInitialPosition = true;
                restingBox._restPosition = entity.Position;
            }
        }

        /// <summary>
        /// Created once and shared by every Apply, with the copy passed in as the callback's state.
        /// </summary>
        static readonly Action<object> DestroyGameObjectDelegate = (object go) => UnityEngine.Object.Destroy((GameObject)go);

        public Yuid ItemId;
        public int Mod;
    }
}
