/*
 * Gives spike-trap entities their behaviour through a CSpikeTrap component, added only on the
 * master and filled from the SpikeTrapFacet settings. The module holds no properties and writes
 * nothing when serialized; loading only passes format version 0 to RemoveModuleIfObsolete.
 */
using ylands;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
  public class SpikeTrapModule : PermanentModuleBase
  {
    const int BinaryFormatVersion = 0;

    public SpikeTrapModule()
    {
    }

    public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
    {
      this.RemoveModuleIfObsolete<SpikeTrapFacet>(BinaryFormatVersion);
    }

    public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
    {
    }

    public override void OnAttach(Entity parent, ref int propertyBufferOffset)
    {
      Entity = parent;

      base.OnAttach(parent, ref propertyBufferOffset); // actually no properties in this module, we are not calling _SetParentAndPropertyBufferOffset
    }

    public override void OnGoAttached()
    {
      if (g.IsMaster)
      {
        // The script goes on a child named "Trap" if one exists, otherwise on the entity root.
        // AddMissingComponent is used because that object may already carry CSpikeTrap.
        var slotGo = Entity.GO.transform.FindChildRecursive("Trap");
        if (slotGo == null)
        {
          slotGo = Entity.GO.transform;
        }
        var script = slotGo.gameObject.AddMissingComponent<CSpikeTrap>();
        var facet = Entity.Prototype.GetFacet<SpikeTrapFacet>();
        script.Versatile = facet.Versatile;
        script.Damage = facet.Damage;
        script.StatusEffects = facet.StatusEffects;
        script.Entity = Entity;
      }
    }

    public override void OnGoRemoved()
    {
    }

  }



}
