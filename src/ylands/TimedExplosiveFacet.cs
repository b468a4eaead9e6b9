/*
 * Editor facet for timed explosives. It holds the fuse length, whether the explosive can be
 * ignited on the ground and an optional ignition sound. It attaches a new TimedExplosive bound to
 * itself to each entity, and lists the ignite action and two entity events for the editor.
 */
using System.Collections.Generic;
using Bolt;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	[EditorDisplayName("Timed Explosive")]
	public class TimedExplosiveFacet : ExplosiveFacet
	{
		public float SecondsToExplode;
		public bool IsIgnitableOnGround;
		[OptionalEditor]
		public AudioReference IgnitedSound;

		public override void SetupInstance(Entity newObject)
		{
			var tremine = new TimedExplosive();
			tremine.Facet = this;
			newObject.AddModule(tremine);
		}

		public override IEnumerable<YAction> ActionsListenedInEditor()
		{
			yield return SingletonEntityActionBase<ActIgnite>.Instance;
		}

		public override IEnumerable<EntityEvent> EventsListenedInEditor()
		{
			yield return g.DB.GetEntityEvent(new AssetID(23));
			yield return g.DB.GetEntityEvent(new AssetID(24));
		}
	}
}
