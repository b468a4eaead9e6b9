/*
 * Replicates the creation of an entity. Fire packs the entity, the uid of the entity holding it
 * (or Yuid.Empty) and the activation flags into an update and dispatches it. On the wire the
 * storage id comes first, then the flags as a ushort, then the entity through the world's
 * replicate write context, and DoDeserialize reads them back in that order. On a client,
 * UpdateClientState either parks the entity until its holder exists, or adds it to the world and
 * then stores it in a vehicle holder or spawns it into its terrain block.
 */
using UnityEngine;

namespace ylands {
    internal class WuEntityCreate : WorldUpdate {
        public WuEntityCreate()
        {
        }

        /// <summary>
        /// An entity with no Storage sends Yuid.Empty, which makes the client skip the holder
        /// lookup.
        /// </summary>
        public static void Fire(Entity entity, EntityActivationFlags flags = EntityActivationFlags.None) {
            Dispatch(new WuEntityCreate {
                Entity = entity,
                StorageId = entity.Storage != null ? entity.Storage.Uid : Yuid.Empty,
                ActivationFlags = flags,
            });
        }

        /// <summary>
        /// Spawns only when the entity's block has a TerrainBlock, is built and carries
        /// EntityBlockData, and Units are never spawned here. Within 50 units of the local player
        /// (squared distance under 2500) the job spawns at once. Otherwise, or when there is no
        /// player, it is queued on the block's SpawnList.
        /// </summary>
        public static void SpawnClientEntity(Entity entity, EntityActivationFlags flags) {
            WorldBlockData block = entity.Block;
            var job = new SpawnJob(entity);
            job.Flags = flags;
            var terrainBlock = block.TerrainBlock;
            if (terrainBlock == null) return;

            var engine = entity.World.Engine;
            if (engine.IsBlockBuilt(entity.ResidentBlockIndex))
            {
                var data = terrainBlock.GetUserData<EntityProcessor.EntityBlockData>(typeof(EntityProcessor.EntityBlockData));
                if (data != null && !(entity is Unit))
                {
                    var player = g.Player;
                    if (player != null)
                    {
                        var distanceToPlayerSquared = (player.Position - entity.Position).sqrMagnitude;
                        if (2500f > distanceToPlayerSquared && block.TerrainBlock != null)
                        {
                            EntityProcessor.SpawnStaticEntity(job, data, g.World.TerrainInfo);
                            return;
                        }
                    }
                    data.SpawnList.Add(job);
                }
            }
        }

        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            s.Write(StorageId);
            s.Write((ushort) ActivationFlags);
            Entity.SerializeToBinary(s, g.World.MpReplicateWriteContext);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            StorageId = new Yuid(d.ReadUInt());
            ActivationFlags = (EntityActivationFlags) d.ReadUShort();
            Entity = Entity.Deserialize(d, g.World.MpReplicateReadContext);
        }

        public override bool UpdateClientState(ClientGameState state) {
            var world = g.World;
            Entity storage = null;
            if (StorageId.IsValid) {
                storage = world.GetEntity(StorageId);

                // The holder has not arrived yet, so the entity is kept in BufferedStoredObjects
                // under its uid and is not added to the world.
                if (storage == null) {
                    world.MpReplicateReadContext.BufferedStoredObjects.Add(Entity.Uid, Entity);
                    return false;
                }
            }

            Entity.AddToWorld(world, storage);
            world._ClientNotifyUsedYuid(Entity.Uid.Value);

            // Only a Vehicle holder gets StoreEntity here. An entity without a holder is spawned
            // only when it has a StorageBlock.
            if (storage != null) {
                var vehicle = storage as Vehicle;
                if (vehicle != null) {
                    vehicle.StoreEntity(Entity);
                }
            } else if (Entity.StorageBlock != null) {
                SpawnClientEntity(Entity, ActivationFlags);
            }

            return false;
        }

        public Entity Entity { get; private set; }
        public Yuid StorageId { get; private set; }
        public EntityActivationFlags ActivationFlags { get; private set; }
    }
}
