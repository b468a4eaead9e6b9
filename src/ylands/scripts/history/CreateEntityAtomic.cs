/*
 * Records the creation of an entity as its uid, the uid of the entity storing it, and a binary
 * snapshot taken at construction. Undo deselects and destroys the entity. Redo deserializes the
 * snapshot and adds the entity to the world inside its former storage. If that storage is a
 * Vehicle, it stores the entity again, and finally it assigns the entity's game object.
 */
using ylands.persistence;

namespace ylands.scripts.history
{
    public class CreateEntityAtomic : HistoryAtomic
    {
        Yuid _storage;
        Yuid _entity;
        byte[] _entityMemory;

        public CreateEntityAtomic(Entity entity)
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
            // Undo selection...
            ylands.g.Editor.RemoveFromSelection(ylands.g.World.GetEntity(_entity));
            ylands.g.DestroyEntity(ylands.g.World.GetEntity(_entity), true);
        }

        public override void Redo()
        {
            BinaryDeserializer br = new BinaryDeserializer(_entityMemory, 0);
            Entity entity = Entity.Deserialize(br, ylands.g.World.CloneSubobjectsReadContext);

            var storageEntity = ylands.g.World.GetEntity(_storage);
            entity.AddToWorld(ylands.g.World, storageEntity);

            var vehicle = storageEntity as Vehicle;
            if (vehicle != null)
            {
                vehicle.StoreEntity(entity);
            }

            // UAssignGO runs last, after the entity is in the world and any vehicle has stored it.
            entity.UAssignGO();
        }
    }
}
