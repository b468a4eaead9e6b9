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
        
        // The module's length comes first, so that the module of a missing entity is skipped.
        int length = d.ReadInt();
        Entity ent = g.World.GetEntity(_entityId);
        if (ent != null)
        {
            Module = Entity.ReadAndAttachModule(ent, d, g.World.MpReplicateReadContext);
        }
        else 
        {
            Debug.LogErrorFormat("replicating module to missing entity {0}", _entityId);
            d.Position += length;
        }
    }
    
    protected override void DoSerialize(BinarySerializer s)
    {
        base.DoSerialize(s);
        
        ObjectWriteContext ctx = g.World.MpReplicateWriteContext;
        // The length of the rest goes first, then the type code, as one byte, followed by the module
        // body, in the order the reader expects.
        int start = s.Position;
        s.Reserve(4);
        s.Write((byte) ctx.GetTypeCodeOrThrow(Module.GetType()));
        Module.SerializeToBinary(s, ctx);
        s.WriteAt(start, s.Position - start - 4);
    }
}

}
