/*
 * Replicates moving a static entity to a new position and rotation. Only the uid, position,
 * orientation and activation flags are sent. On a client the entity is removed from the collision
 * structure, repositioned, detached from any holder, re-registered with its block, respawned
 * through WuEntityCreate.SpawnClientEntity and then added back to the collision structure.
 */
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

        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            s.Write(EntityId);
            s.Write(Position);
            s.Write(Orientation);
            s.Write((ushort) ActivationFlags);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            EntityId = new Yuid(d.ReadUInt());
            Position = d.ReadVector3();
            Orientation = d.ReadQuat();
            ActivationFlags = (EntityActivationFlags) d.ReadUShort();
        }

        public override bool UpdateClientState(ClientGameState state) {
            Entity entity = g.World.GetEntity(EntityId);
            if (entity != null) {
                // Removal from the collision structure comes before the position and block
                // changes, and re-adding comes after them, so every change happens while the
                // entity is out of the structure.
                CCollisionStructure.Instance.OnDespawn(entity);
                entity._SetGlobalPosition(Position, true);
                entity._SetGlobalRotation(Orientation.eulerAngles, true);
                // The entity leaves any holder before its block storage is recomputed and it is
                // respawned.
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
