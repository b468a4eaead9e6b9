/*
 * Builds localized descriptions of the passive abilities an equippable item grants. A static table
 * indexed by the PlayerAttribute value maps attributes to text keys. The static constructor fills
 * it, and lookups translate a key through the language manager. GetItemPassiveBoolSkillDesc
 * assembles a bulleted tooltip section from the item's passive skills and attributes, then appends
 * the equipment slot name.
 */
using System;
using UnityEngine;

namespace ylands
{
	public class CPassiveSkillsTools : MonoBehaviour
	{
		static CPassiveSkillsTools()
		{
			CPassiveSkillsTools.Populate(PlayerAttribute.LIGHT_GLOW, "item.property.ownerGlowing");
			CPassiveSkillsTools.Populate(PlayerAttribute.FLYING, "item.property.ownerFlying");
			CPassiveSkillsTools.Populate(PlayerAttribute.IGNORED_BY_ANIMALS, "item.property.ownerIgnoredByAnimals");
			CPassiveSkillsTools.Populate(PlayerAttribute.CANNOT_DIE_BY_FREEZING, "item.property.ownerIgnoresCold");
			CPassiveSkillsTools.Populate(PlayerAttribute.CANNOT_DIE_BY_OVERHEATING, "item.property.ownerIgnoresHeat");
			CPassiveSkillsTools.Populate(PlayerAttribute.CANNOT_DIE_BY_SUFFOCATION, "item.property.ownerCantSuffocate");
			CPassiveSkillsTools.Populate(PlayerAttribute.CANNOT_DIE_BY_DAMAGE, "item.property.ownerIgnorePhysDamage");
			CPassiveSkillsTools.Populate(PlayerAttribute.SEE_GAME_LOGIC, "item.property.ownerSeesGameLogicObjects");
			CPassiveSkillsTools.Populate(PlayerAttribute.CATALOGUE, "item.property.ownerHasAccessToCreatorCatalog");
			CPassiveSkillsTools.Populate(PlayerAttribute.INVINCIBLE, "item.property.ownerTakesNoDamage");
			CPassiveSkillsTools.Populate(PlayerAttribute.SPEED_FACTOR_WALKING, "item.property.majorRunSpeedBonus");
		}

		private static void Populate(PlayerAttribute skill, string text)
		{
			// The attribute's integer value must be below 27, the table size.
			CPassiveSkillsTools.s_PassiveBoolSkillsDesc[(int)skill] = text;
		}

		public static string GetPassiveBoolSkillDesc(PlayerAttribute skill)
		{
			// An attribute with no table entry yields a null key. The tooltip builder filters
			// those out through DescriptionIgnored before calling this.
			return g.LangManager.GetTextValue(CPassiveSkillsTools.s_PassiveBoolSkillsDesc[(int)skill], false);
		}

		public static string GetItemPassiveBoolSkillDesc(ItemPrototype item)
		{
			PlayerAttribute[] onEquipPassiveSkills = item.OnEquipPassiveSkills;
			AttributeValuePair[] onEquipPassiveAttributes = item.OnEquipPassiveAttributes;
			bool invincible = false;
			string description = string.Empty;
			string header = "\n\n" + g.LangManager.GetTextValue("itemHint.activeWhenEquippedSuffix", false) + ":";
			string slotSuffix = "<color=#817569>(" + CPassiveSkillsTools.GetEquipSlotName(item.EquipSlot) + ")</color>";
			bool hasEntries = false;
			// An item granting catalogue access produces one fixed line plus the slot name, and
			// all its other skills are ignored.
			if (CPassiveSkillsTools.HasPassiveSkill(item, PlayerAttribute.CATALOGUE))
			{
				return description + header + "\n- " + g.LangManager.GetTextValue("itemHint.invincibilityAndCatalogAccesWhenEquipped", false) + "\n\n" + slotSuffix;
			}
			// Invincibility is found first so that the loop below can drop the cannot-die entries
			// it already covers.
			foreach (PlayerAttribute playerAttribute in onEquipPassiveSkills)
			{
				if (playerAttribute == PlayerAttribute.INVINCIBLE)
				{
					invincible = true;
					break;
				}
			}
			foreach (PlayerAttribute skill in onEquipPassiveSkills)
			{
				if (!CPassiveSkillsTools.DescriptionIgnored(skill, invincible))
				{
					description = description + "\n- " + CPassiveSkillsTools.GetPassiveBoolSkillDesc(skill);
					hasEntries = true;
				}
			}
			foreach (AttributeValuePair attributeValuePair in onEquipPassiveAttributes)
			{
				// The walking bonus is listed only above 30. A ValueToAdd of 30 adds nothing, and
				// 31 adds the major run-speed line.
				if (attributeValuePair.Attribute == PlayerAttribute.SPEED_FACTOR_WALKING && attributeValuePair.ValueToAdd > 30)
				{
					description = description + "\n- " + LanguageManager.Instance.GetTextValue("item.property.majorRunSpeedBonus", false);
					hasEntries = true;
				}
			}
			// The header is added only when some entry was written, so an item with nothing to
			// list returns an empty string.
			if (!string.IsNullOrEmpty(description))
			{
				description = header + description;
			}
			if (hasEntries)
			{
				description = description + "\n\n" + slotSuffix;
			}
			return description;
		}

		/// <summary>
		/// Returns true when any attribute other than water warmth is present, or when a walking
		/// speed bonus exceeds 30. Water warmth alone, or walking bonuses of 30 or less, give
		/// false.
		/// </summary>
		private static bool AttribsGoodToshow(AttributeValuePair[] attribs)
		{
			bool result = false;
			foreach (AttributeValuePair attributeValuePair in attribs)
			{
				if (attributeValuePair.Attribute == PlayerAttribute.SPEED_FACTOR_WALKING)
				{
					if (!result && attributeValuePair.ValueToAdd > 30)
					{
						result = true;
					}
				}
				else if (attributeValuePair.Attribute != PlayerAttribute.WARMTH_FACTOR_WATER)
				{
					result = true;
				}
			}
			return result;
		}

		private static bool HasPassiveSkill(ItemPrototype item, PlayerAttribute skill)
		{
			PlayerAttribute[] onEquipPassiveSkills = item.OnEquipPassiveSkills;
			foreach (PlayerAttribute playerAttribute in onEquipPassiveSkills)
			{
				if (playerAttribute == skill)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Cannot-die entries are hidden while invincibility is granted. Any attribute without a
		/// text key, such as CANNOT_DIE_BY_HUNGER or CANNOT_DIE_BY_THIRST, is logged as an error
		/// and hidden.
		/// </summary>
		private static bool DescriptionIgnored(PlayerAttribute skill, bool invicibleActive)
		{
			switch (skill)
			{
			case PlayerAttribute.CANNOT_DIE_BY_OVERHEATING:
			case PlayerAttribute.CANNOT_DIE_BY_FREEZING:
			case PlayerAttribute.CANNOT_DIE_BY_HUNGER:
			case PlayerAttribute.CANNOT_DIE_BY_THIRST:
			case PlayerAttribute.CANNOT_DIE_BY_SUFFOCATION:
			case PlayerAttribute.CANNOT_DIE_BY_DAMAGE:
				if (invicibleActive)
				{
					return true;
				}
				break;
			}
			if (string.IsNullOrEmpty(CPassiveSkillsTools.s_PassiveBoolSkillsDesc[(int)skill]))
			{
				Debug.LogError("No desc for skill " + skill);
				return true;
			}
			return false;
		}

		public static string GetEquipSlotName(EquipmentSlot slot)
		{
			// The key is general.equipSlotName. followed by the slot's enum name in lower case.
			return g.LangManager.GetTextValue("general.equipSlotName." + ((slot != EquipmentSlot.BODY) ? slot.ToString() : "body").ToLower(), false);
		}

		/// <summary>
		/// Indexed by (int)PlayerAttribute. Slots the static constructor does not fill stay null.
		/// </summary>
		private static string[] s_PassiveBoolSkillsDesc = new string[27];
	}
}
