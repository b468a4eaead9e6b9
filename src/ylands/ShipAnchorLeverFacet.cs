/*
 * Sets up anchor lever entities. It adds a ShipAnchorLeverModule tied to this facet, lists the
 * events and switch actions the editor listens for, and reserves one entity property for the lever
 * state.
 */
using System.Collections.Generic;

namespace ylands
{
	public class ShipAnchorLeverFacet : ShipPartFacet
	{
		public override void SetupInstance(Entity newObject)
		{
			newObject.AddModule(new ShipAnchorLeverModule
			{
				Facet = this
			});
		}

		public override IEnumerable<EntityEvent> EventsListenedInEditor()
		{
			yield return g.DB.GetEntityEvent(new AssetID(19));
			yield return g.DB.GetEntityEvent(new AssetID(20));
			yield return g.DB.GetEntityEvent(new AssetID(21));
		}

		public override IEnumerable<YAction> ActionsListenedInEditor()
		{
			yield return ActSwitchOn.Instance;
			yield return ActSwitchOff.Instance;
		}

		public override int ReservedPropertyCount
		{
			get
			{
				// Matches the single property that ShipAnchorLeverModule reserves in OnAttach.
				return 1;
			}
		}
	}
}
