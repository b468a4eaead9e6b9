/*
 * Hotbar slot content for this mode; on each content change it writes a count label and enables
 * dragging only when the slot is not EMPTY. RefreshContentCount reads the displayed content to
 * choose the label: stack size, ammo for ranged weapons, "∞" for unlimited or catalog items, or
 * how many times a recipe can be crafted. Dropping the content clears the hotbar slot by firing a
 * set command with empty data for this index, and RemoveContent resets the displayed content so
 * the hint text becomes empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUISlotContentHotbarPM : YGUISlotContentHotbarBase
	{
		private HotbarSlotData m_Content;

		public YGUISlotContentHotbarPM()
		{
		}

		public override void OnContentChanged(HotbarSlotData content, bool noanim = false)
		{
			base.OnContentChanged(content, noanim);

			// The count is built from the displayed content, not from m_Content, which is stored
			// only afterwards.
			RefreshContentCount();
			m_Content = content;

			ToggleDragIfPossible(content.Type != HotbarSlotContentType.EMPTY);
		}

		public void RefreshContentCount()
		{
			string szCount = string.Empty;
			switch(_displayedContent.Type)
			{
				case HotbarSlotContentType.ITEM:
					Item item = _displayedContent.Item;
					if(item.InfiniteUse)
					{
						szCount = "∞";
					}
					else
					{
						szCount = item.Count.ToString();
					}

					RangedWeaponModule rangedWeapon = item.Entity.GetModule<RangedWeaponModule>();
					if(rangedWeapon != null)
					{
						Item ammoItem = g.Player.Inventory.GetFirstOrDefaultAmmoItem(item.Entity);
						// Ammo is shown as unlimited when the player has cube ammo in the hotbar
						// for this weapon or the weapon is a catalog object; otherwise it counts
						// stacks of the first ammo item found, or shows 0 when there is none.
						if(g.Player.HasCubeAmmoInHotbar(item.Entity) || (item.Flags & ItemFlags.Mask_CatalogObject) != 0)
						{
							szCount = rangedWeapon.GetAmmoText("∞");
						}
						else if(ammoItem != null)
						{
							ItemPrototype itemProto = ammoItem.Prototype;

							// Stacks are counted by the ammo item's prototype, so the label covers
							// only that ammo type.
							int count = g.Player.Inventory.CountStacks(itemProto);
							szCount = rangedWeapon.GetAmmoText(count.ToString());
						}
						else
						{
							szCount = rangedWeapon.GetAmmoText("0");
						}
					}
					else if((item.Flags & ItemFlags.Mask_CatalogObject) != 0)
					{
						szCount = "∞";
					}
					break;
				case HotbarSlotContentType.RECIPE:
					int? hotbarAvailRecipe = CSingleton<HotbarRecipeAvailability>.Instance.GetCraftCount(_displayedContent.Recipe);
					// When the craft count is unknown the label shows "?" instead of a number.
					szCount = hotbarAvailRecipe.HasValue ? hotbarAvailRecipe.Value.ToString() : "?";
					break;
				case HotbarSlotContentType.EMPTY:
				case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
				case HotbarSlotContentType.CUBE_ANIMAL:
				case HotbarSlotContentType.CUBE_ENTITY:
				case HotbarSlotContentType.CUBE_VEHICLE:
					// Empty and cube content types show no count.
					break;
				default:
					CDebug.UnhandledCase(_displayedContent.Type);
					break;
			}

			m_ParentSlot.CountText = szCount;
		}

		protected override void DropContent()
		{
			if(!m_Content.IsEmpty)
			{
				CmdHotbarSet.Fire(default(HotbarSlotData), IndexInHotbar, false);
			}
		}

		public override void RemoveContent()
		{
			m_ParentSlot.CountText = string.Empty;
			// Resetting the displayed content makes a later count refresh or ContentHintName see
			// an empty slot.
			_displayedContent = default(HotbarSlotData);

			ClearSlot();	
			RefreshSelection();

			ToggleDragIfPossible(false);
		}

		public override string ContentHintName
		{
			get
			{
				Item item = _displayedContent.Data as Item;

				if(item == null)
				{
					return string.Empty;
				}

				string feedback = item.NameTr;
				if(ItemUtils.ItemHasDurability(item))
				{
					feedback = feedback + "\n" + ItemUtils.GetDurabilityDesc(item);
				}
				return feedback;
			}
		}
	}
}
