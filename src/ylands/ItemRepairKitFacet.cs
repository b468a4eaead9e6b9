/*
 * ItemRepairKitFacet stores AmountRepaired on item prototypes and adds nothing to new instances.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.persistence;

namespace ylands
{
	[global::RequiresPrototypeFacets(typeof(ItemPrototype))]
	public class ItemRepairKitFacet : EntityPrototypeFacet
	{
		public override void SetupInstance(Entity newObject)
		{
		}

		public int AmountRepaired;
	}
}
