/*
 * Records the deletion of an entity. Construction snapshots the entity and remembers its storage,
 * so it must happen before the entity is destroyed. Undo deserializes the snapshot and adds the
 * entity to the world in its storage. It then spawns the entity as a static entity with no
 * activation flags and stores it in a vehicle storage again. Redo deselects and destroys the
 * entity.
 */
using ylands.persistence;

namespace ylands.scripts.history
{
    public class DeleteEntityAtomic : HistoryAtomic
    {
        Yuid _storage;
        Yuid _entity;
        byte[] _entityMemory;

        public DeleteEntityAtomic(Entity entity)
        {
            _entity = entity.Uid; 
            if (entity.Storage != null)
                _storage = entity.Storage.Uid;
            else
                _storage = Yuid.Empty;

            BinarySerializer bs = new BinarySerializer();
            entity.SerializeToBinary(bs, ylands.g.World.CloneSubobjectsWriteContext);

            _entityMemory = bs.Bytes;
        }

        public override void Undo()
        {
            BinaryDeserializer br = new BinaryDeserializer(_entityMemory, 0);
            Entity entity = Entity.Deserialize(br, ylands.g.World.CloneSubobjectsReadContext);

            var storageEntity = ylands.g.World.GetEntity(_storage);
            entity.AddToWorld(ylands.g.World, storageEntity);

            // Here the restored entity is spawned, whereas redo of a creation calls UAssignGO
            // instead.
            ylands.g.SpawnStaticEntity(new SpawnJob
            {
                Entity = entity,
                Flags = EntityActivationFlags.None
            }, true, null);

            var vehicle = storageEntity as Vehicle;
            if (vehicle != null)
            {
                vehicle.StoreEntity(entity);
            }
        }

        public override void Redo()
        {
            // Undo selection...
            ylands.g.Editor.RemoveFromSelection(ylands.g.World.GetEntity(_entity));
            ylands.g.DestroyEntity(ylands.g.World.GetEntity(_entity), true);
        }
    }
}
