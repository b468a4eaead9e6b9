/*
 * Defines ammunition data for item prototypes: an ammo category and an armor-piercing flag. A
 * static helper looks up the translated name of a category through a lowercase language key.
 */
using System;

namespace ylands
{
	[RequiresPrototypeFacets(new Type[]
	{
		typeof(ItemPrototype)
	})]
	public class AmmoFacet : EntityPrototypeFacet
	{
		[FieldNameAlias("Ammo Type")]
		public AmmoFacet.AmmoType TypeOfAmmo;

		public bool ArmorPiercing;

		public override int ReservedPropertyCount
		{
			get
			{
				return 1;
			}
		}

		[HideInEditor]
		public static string GetTranslatedName(AmmoFacet.AmmoType TypeOfAmmo)
		{
			// For example, Ammo9mm yields the key weapon.ammo.ammo9mm.
			string key = "weapon.ammo." + TypeOfAmmo.ToString().ToLower();
			return g.LangManager.GetTextValue(key, false);
		}

		public override void SetupInstance(Entity newObject)
		{
		}

		public enum AmmoType
		{
			Ammo9mm,
			Ball,
			Shell,
			Dart,
			Arrow,
			Explosive,
			Cannonball
		}
	}
}
