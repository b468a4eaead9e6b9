/*
 * Holds prototype settings for leg-hold traps. SetupInstance gives each new entity a
 * LegHoldTrapModule, and ReservedPropertyCount reserves that module's property slots. The editor
 * lists the activate and deactivate events and the activate and free actions. LegHoldTrapModule
 * reads the public fields below through its Facet property.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ylands
{
  public class LegHoldTrapFacet : EntityPrototypeFacet
  {
    public override int ReservedPropertyCount
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return (int)LegHoldTrapModule.Properties._COUNT; }
    }

    public override void SetupInstance(Entity newObject)
    {
      newObject.AddModule(new LegHoldTrapModule());
    }

    public override IEnumerable<EntityEvent> EventsListenedInEditor()
    {
      yield return g.DB.GetEntityEvent(EntityEventPreset.ActivateTrap);
      yield return g.DB.GetEntityEvent(EntityEventPreset.DeactivateTrap);
    }

    public override IEnumerable<YAction> ActionsListenedInEditor()
    {
      yield return ActActivateTrap.Instance;
      yield return ActFreeUnitFromTrap.Instance;
    }

    public int Damage;
    public DamageType DamageType;

    public string ActivateTrapAnimatorKey;
    /// <summary>
    /// Each entry is instantiated and applied to the unit in LegHoldTrapModule.Triggered; one that
    /// slows speed enough makes the unit count as held.
    /// </summary>
    public UnitStatusEffect[] StatusEffects;
    public AudioReference ActivateTrapSound;
    public PrefabReference ActivateTrapParticle;

    public AudioReference TriggerTrapSound;
    public PrefabReference TriggerTrapParticle;
  }
}
