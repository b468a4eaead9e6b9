using UnityEngine;
using ylands.persistence;

namespace ylands
{

public class WuReplicateModule : EntityScopedWorldUpdateBase
{
    public EntityModule Module;
    
    /// <summary>
    /// Unlike removal, nothing is applied locally; the caller is expected to have attached the
    /// module already.
    /// </summary>
    public static void Fire(Entity host, EntityModule module)
    {
        WorldUpdate.Dispatch(new WuReplicateModule()
        {
            _entityId = host.Uid,
            Module = module,
        });
    }
    
    protected override void DoDeserialize(BinaryDeserializer d)
    {
        base.DoDeserialize(d);
        
        Entity ent = g.World.GetEntity(_entityId);
        if (ent != null)
        {
            // If the entity is missing, the module data is left unread in the stream.
            Module = Entity.ReadAndAttachModule(ent, d, g.World.MpReplicateReadContext);
        }
        else 
            Debug.LogErrorFormat("replicating module to missing entity {0}", _entityId);
    }
    
    protected override void DoSerialize(BinarySerializer s)
    {
        base.DoSerialize(s);
        
        ObjectWriteContext ctx = g.World.MpReplicateWriteContext;
        // The type code goes first, followed by the module body, in the order the reader expects.
        s.Write(ctx.GetTypeCodeOrThrow(Module.GetType()));
        Module.SerializeToBinary(s, ctx);
    }
}

}
