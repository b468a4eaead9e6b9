/*
 * Holds prototype settings for lever switches. SetupInstance adds a LeverSwitchModule through
 * AddModuleUnchecked, and ReservedPropertyCount reserves that module's single property slot. The
 * editor lists the switch, switch-on and switch-off events and the on and off actions. The
 * animator key and the two sounds are per-prototype data.
 */
using System.Collections.Generic;

namespace ylands
{
public class LeverSwitchFacet : EntityPrototypeFacet
{
	public override void SetupInstance(Entity newObject)
	{
    newObject.AddModuleUnchecked(new LeverSwitchModule());
  }

	public override int ReservedPropertyCount => (int)LeverSwitchModule.Properties._COUNT;

  public override IEnumerable<EntityEvent> EventsListenedInEditor()
  {
    yield return g.DB.GetEntityEvent(EntityEventPreset.Switch);
    yield return g.DB.GetEntityEvent(EntityEventPreset.SwitchOn);
    yield return g.DB.GetEntityEvent(EntityEventPreset.SwitchOff);
  }

  public override IEnumerable<YAction> ActionsListenedInEditor()
  {
    yield return ActSwitchOn.Instance;
    yield return ActSwitchOff.Instance;
  }

  public string ActivateSwitchAnimatorKey;
  public AudioReference ActivateSound;
  public AudioReference DeactivateSound;
}
}
