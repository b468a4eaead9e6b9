using UnityEngine;

namespace ylands {
    internal class WuMoveStaticEntity : WorldUpdate {
        public WuMoveStaticEntity() { }

        public static void Fire(Entity entity, Vector3 newPosition, Quaternion newOrientation, EntityActivationFlags flags) {
            Dispatch(new WuMoveStaticEntity {
                EntityId = entity.Uid,
                Position = newPosition,
                Orientation = newOrientation,
                ActivationFlags = flags,
            });
        }

        public override bool UpdateClientState(ClientGameState state) {
            Entity entity = g.World.GetEntity(EntityId);
            if (entity != null) {
                CCollisionStructure.Instance.OnDespawn(entity);
                entity._SetGlobalPosition(Position, true);
                entity._SetGlobalRotation(Orientation.eulerAngles, true);
                entity._storage = null;
                entity._UpdateBlockStorage();
                WuEntityCreate.SpawnClientEntity(entity, ActivationFlags);
                CCollisionStructure.Instance.OnSpawn(entity);
                NotifyLocalListeners(state);
            } else {
                UnityEngine.Debug.LogErrorFormat("Can't retrieve entity {0} for MoveAndShow", EntityId.ToString());
            }
            return false;
        }

        public Yuid EntityId;
        public Vector3 Position;
        public Quaternion Orientation;

        public EntityActivationFlags ActivationFlags;
    }
}
