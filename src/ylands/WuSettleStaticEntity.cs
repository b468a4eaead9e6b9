/*
 * Replicates letting a static entity drop to rest. Fire runs the fall simulation locally and sends
 * only the entity uid. A client looks the entity up and runs the same simulation with the same
 * flags and an empty callback, and logs an error when the entity is unknown.
 */
using ylands.persistence;

namespace ylands {
    public class WuSettleStaticEntity : WorldUpdate {
        public WuSettleStaticEntity() {
        }

        public static void Fire(Entity entity) {
            Apply(entity);
            Dispatch(new WuSettleStaticEntity {
                EntityId = entity.Uid,
            });
        }

        private static void Apply(Entity entity) {
            CItemDropMovement.SimulateFall(entity, true, false, false, default(Callback));
        }

        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            s.Write(EntityId);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            EntityId = new Yuid(d.ReadUInt());
        }

        public override bool UpdateClientState(ClientGameState state) {
            var entity = g.World.GetEntity(EntityId);
            if (entity != null) {
                Apply(entity);
            } else {
                UnityEngine.Debug.LogErrorFormat("invalid WuSettleStatisEntity {0}", EntityId);
            }
            return false;
        }

        public Yuid EntityId;
    }
}
