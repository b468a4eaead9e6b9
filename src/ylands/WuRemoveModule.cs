/*
 * Removes a module from an entity locally and sends the removal as a world update. Fire applies it
 * at once and then dispatches the update. On the receiving side, the base class reads the entity
 * id, and a type code resolved through the replication read context finds the module by type.
 * There the module is told its GameObject is gone, when the entity has one, and that it has left
 * the world, and then it is removed; a missing entity or module is only logged.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands
{

public class WuRemoveModule : EntityScopedWorldUpdateBase
{
    public EntityModule Module;
    
    public static void Fire(Entity host, EntityModule module)
    {
        Apply(host, module);
        WorldUpdate.Dispatch(new WuRemoveModule()
        {
            _entityId = host.Uid,
            Module = module,
        });
    }
    
    public static void Apply(Entity host, EntityModule module)
    {
        host.RemoveModule(module);
    }
    
    protected override void DoDeserialize(BinaryDeserializer d)
    {
        base.DoDeserialize(d);
        
        int typeId = d.ReadInt();
        Entity ent = g.World.GetEntity(_entityId);
        if (ent != null)
        {
            ObjectReadContext ctx = g.World.MpReplicateReadContext;
            System.Type type = ctx.TypeMap[typeId].Type;
            
            Module = ent.GetModule(type);
            if (Module != null)
            {
                if (ent.GO)
                    Module.OnGoRemoved();
                Module.OnRemovedFromWorld();
                ent.RemoveModule(Module);
            }
            else
                Debug.LogErrorFormat("removing missig module from entity {0} {1}", _entityId, typeId);
        }
        else
            Debug.LogErrorFormat("removing module from missing entity {0} {1}", _entityId, typeId);
    }
    
    protected override void DoSerialize(BinarySerializer s)
    {
        base.DoSerialize(s);
        
        ObjectWriteContext ctx = g.World.MpReplicateWriteContext;
        // Only the type code is written, so the receiver removes whichever module of that type the
        // entity holds.
        s.Write(ctx.GetTypeCodeOrThrow(Module.GetType()));
    }
}

}
