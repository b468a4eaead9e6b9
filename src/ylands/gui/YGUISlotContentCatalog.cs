/*
 * Shows a single catalog entry in a slot and turns clicks on it into actions. SetContent first
 * clears the slot through RemoveContent, then takes the picture, corner text and disabled flag
 * from the entry. RemoveContent resets the entry, expandability, favorite symbol and drag state,
 * so the two methods stay paired. OnExecute branches on control id. With -2 it converts the entry
 * to hotbar slot data and routes it to the active container, to equipment or to the dynamic hotbar
 * slot. With -1 it folds, expands or previews in the parent catalog grid. Slot 0 can act as a fold
 * button once ShowLargeExpandSymbol(true) has run.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUISlotContentCatalog : YGUISlotContent
	{
		/// <summary>
		/// Looked up from the "ExpandSymbolLarge" child the first time the large symbol is shown,
		/// then reused.
		/// </summary>
		private Text m_LargeExpandSymbolText;
		private ICatalogEntry m_CatalogEntry;
		/// <summary>
		/// Set only by ShowLargeExpandSymbol and read through ActsAsFoldButton, which also requires
		/// SlotIdx 0.
		/// </summary>
		private bool _actsAsFoldButton;
		public YGUISlotContentCatalog()
		{
		}
		/// <summary>
		/// entry must not be null, since HasSubentries and the display data are read from it
		/// without a check.
		/// </summary>
		public void SetContent(ICatalogEntry entry)
		{
			this.RemoveContent();
			// Slot 0 may still carry the fold symbol from an earlier use. Hiding it also clears
			// the fold flag, provided the symbol text was already looked up.
			if (this.m_ParentSlot != null && this.SlotIdx == 0)
			{
				this.ShowLargeExpandSymbol(false);
			}
			this.m_CatalogEntry = entry;
			// IsExpandable mirrors HasSubentries here and goes back to false in RemoveContent.
			base.IsExpandable = entry.HasSubentries;
			SlotGoKey contentGo;
			CatalogEntryDisplayFlags displayFlags;
			string cornerText;
			entry.GetVisualSlotDisplayData(out contentGo, out displayFlags, out cornerText);
			// A SlotGoKey that converts to false leaves the slot without content art, but the rest
			// of the setup still runs.
			if (contentGo)
			{
				this.AssignSanitizedContentGo(contentGo);
			}
			this.ParentSlot.SizeText = cornerText;
			this.ContentImageIndicator = YGUISlotContent.EContentImageIndicator.None;
			this.RefreshFavoriteSymbol();
			// Disabled is a flag bit, so it is tested with a mask; a disabled entry gets a magenta
			// background.
			if ((displayFlags & CatalogEntryDisplayFlags.Disabled) != 0)
			{
				this.m_SlotContentBcgImage.color = Color.magenta;
			}
			this.ToggleDragIfPossible(true);
		}
		/// <summary>
		/// Does nothing on an empty slot. Otherwise it flips the favorite flag stored on the entry,
		/// resets the hover scale to 1 and then runs the base toggle.
		/// </summary>
		public override void ToggleFavorite()
		{
			if (this.m_CatalogEntry != null)
			{
				this.m_CatalogEntry.IsFavorite = !this.m_CatalogEntry.IsFavorite;
				this.SetScaleAnimated(1f);
				base.ToggleFavorite();
			}
		}
		public override void RefreshFavoriteSymbol()
		{
			// Slots without a favorite indicator are skipped. The indicator follows the entry's
			// IsFavorite and is off for an empty slot.
			if (this.ParentSlot != null && this.ParentSlot.FavoriteIndicator != null)
			{
				if (this.m_CatalogEntry == null)
				{
					this.m_ParentSlot.FavoriteIndicator.enabled = false;
					return;
				}
				this.m_ParentSlot.FavoriteIndicator.enabled = this.m_CatalogEntry.IsFavorite;
			}
		}
		/// <summary>
		/// Order matters: the entry is nulled before RefreshFavoriteSymbol, so the indicator is
		/// hidden.
		/// </summary>
		public override void RemoveContent()
		{
			base.RemoveContent();
			this.m_CatalogEntry = null;
			base.IsExpandable = false;
			this.RefreshFavoriteSymbol();
			this.ToggleDragIfPossible(false);
		}
		protected override void DropContent()
		{
		}
		protected override void OnExecute(int controlId)
		{
			base.OnExecute(controlId);
			if (controlId == -2)
			{
				// A -2 click on an empty slot does nothing.
				if (this.m_CatalogEntry == null)
				{
					return;
				}
				// The Type of the created hotbar data picks which branch below runs. EMPTY ends
				// the click with no action.
				HotbarSlotData hotbarSlotData = this.m_CatalogEntry.CreateHotbarSlotData();
				switch (hotbarSlotData.Type)
				{
				case HotbarSlotContentType.EMPTY:
					return;
				case HotbarSlotContentType.ITEM:
					// An ITEM with a container open is deposited into that container's first free
					// slot. A negative index means the container is full and the click is ignored.
					// The hotbar is not touched in this branch.
					if (g.CharPanel.ActiveContainer != null)
					{
						int firstEmptySlot = g.CharPanel.ActiveContainer.Content.FirstEmptySlot;
						if (firstEmptySlot >= 0)
						{
							CmdContainerDeposit.Fire(g.CharPanel.ActiveContainer, hotbarSlotData.Item, firstEmptySlot);
						}
						return;
					}
					// With no container open, equippable items go straight to their equip slot.
					// Other items fall through to the hotbar assignment.
					if (hotbarSlotData.Item.Prototype.EquipSlot != EquipmentSlot.INVALID)
					{
						CmdEquip.Fire(hotbarSlotData.Item, hotbarSlotData.Item.Prototype.EquipSlot);
						return;
					}
					break;
				// With a container open, these types do nothing; otherwise they reach the hotbar
				// assignment.
				case HotbarSlotContentType.CUBE_ENTITY:
				case HotbarSlotContentType.RECIPE:
				case HotbarSlotContentType.CUBE_VEHICLE:
				case HotbarSlotContentType.CUBE_ANIMAL:
				case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
					if (g.CharPanel.ActiveContainer != null)
					{
						return;
					}
					break;
				default:
					// Unknown types are reported but still fall through to the hotbar assignment.
					global::CDebug.UnhandledCase(hotbarSlotData.Type);
					break;
				}
				// Reached by a non-equippable ITEM and by the listed cube and recipe types when no
				// container is open, and by unhandled types. After the assignment the panel
				// succession steps back one level.
				g.YHotbar.SetDynamicSlotContent(hotbarSlotData, true);
				g.PanelManager.GoBackInPanelSuccession();
				return;
			}
			if (controlId == -1)
			{
				// Outside the starter scene, the catalog grid collapses one level, is repopulated
				// and the search hint is refreshed. The slot's own grid is repopulated in both
				// cases.
				if (this.ActsAsFoldButton)
				{
					if (!ylands.g.IsInStarterScene)
					{
						YGUISlotGridCatalog yGUISlotGridCatalog = (YGUISlotGridCatalog)this.ParentSlotGrid;
						yGUISlotGridCatalog.CollapseOneLevel();
						yGUISlotGridCatalog.PopulateGrid();
						g.CharPanel.RefreshSearchHintText();
					}
					this.m_ParentSlot.ParentGrid.PopulateGrid();
					return;
				}
				else
				{
					// Entries with subentries expand in place and the grid is rebuilt. Class group
					// entries also clear the search string before the rebuild.
					if (this.m_CatalogEntry != null && this.m_CatalogEntry.HasSubentries)
					{
						((YGUISlotGridCatalog)this.ParentSlotGrid).ExpandEntry(this.m_CatalogEntry);
						if (this.m_CatalogEntry is CatalogClassGroupEntry)
						{
							g.CharPanel.ClearSearchString();
						}
						((YGUISlotGridCatalog)this.ParentSlotGrid).PopulateGrid();
						g.CharPanel.RefreshSearchHintText();
						return;
					}
					// Leaf entries open the preview panel instead.
					if (this.m_CatalogEntry != null)
					{
						g.YCanvasGUI.ShowPreviewPanel(this.m_CatalogEntry);
					}
				}
			}
		}
		/// <summary>
		/// Showing sets the fold flag and enables the symbol, looking it up first if needed. Hiding
		/// does nothing if the symbol was never looked up, so the fold flag keeps its value in that
		/// case.
		/// </summary>
		public void ShowLargeExpandSymbol(bool bShow)
		{
			if (bShow)
			{
				this._actsAsFoldButton = true;
				if (!this.m_LargeExpandSymbolText)
				{
					this.m_LargeExpandSymbolText = base.transform.FindChild("ExpandSymbolLarge").GetComponent<Text>();
				}
				this.m_LargeExpandSymbolText.enabled = true;
			}
			else if (this.m_LargeExpandSymbolText)
			{
				this._actsAsFoldButton = false;
				this.m_LargeExpandSymbolText.enabled = false;
			}
		}

		public ICatalogEntry Entry
		{
			get
			{
				return this.m_CatalogEntry;
			}
		}

		/// <summary>
		/// Starts from the entry's localized hint. A leaf entry whose item has a RangedWeaponFacet
		/// gets a second line naming the required ammo. An empty slot gives an empty string.
		/// </summary>
		public override string ContentHintName
		{
			get
			{
				string result = string.Empty;
				if (this.m_CatalogEntry != null)
				{
					result = this.m_CatalogEntry.GetLocalizedFocusHint();
					Item itemIfExists = ICatalogEntry.GetItemIfExists(this.m_CatalogEntry);
					if (itemIfExists != null && itemIfExists.Entity.Prototype.GetFacet<RangedWeaponFacet>() != null && !this.m_CatalogEntry.HasSubentries)
					{
						result = result + "\n" + ylands.g.LangManager.GetTextValue("weapon.hint.requiresAmmo", false) + " : " + itemIfExists.Entity.Prototype.GetFacet<RangedWeaponFacet>().TranslatedAmmoName();
					}
				}
				return result;
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			YGUISlotContent.ContentHoveredOver = this;
			// While content is being dragged, the tooltip, hint refresh and enlargement are
			// skipped. The hovered content and the forced hint refresh still update.
			if (!YGUISlotContent.s_ContentDragged)
			{
				g.Tooltip.Show(this.ContentHintName, this.m_ParentSlot.TooltipPos, -1f, true, 0f, false);
				if (CSingleton<YGUIIneractionHintManager>.Instance != null)
				{
					CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
				}
				this.SetScaleAnimated(4f);
			}
			CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();
		}
		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			YGUISlotContent.ContentHoveredOver = null;
			if (CSingleton<YGUIIneractionHintManager>.Instance != null)
			{
				CSingleton<YGUIIneractionHintManager>.Instance.HideHint();
			}
			this.SetScaleAnimated(1f);
			CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();
		}
		/// <summary>
		/// True only for slot 0 with the fold flag set, so any other slot never folds.
		/// </summary>
		public bool ActsAsFoldButton
		{
			get
			{
				return this.SlotIdx == 0 && this._actsAsFoldButton;
			}
		}

		/// <summary>
		/// Only the four listed conditions can be refused; any other name returns true. For
		/// example, "CanPutInHotbar" is false when the slot is empty or the active hotbar index is
		/// below 0.
		/// </summary>
		public override bool ButtonListenerValidForEvent(string condName)
		{
			switch (condName)
			{
			case "CanPerformEquip":
			case "CanShowItemInfo":
				if (this.m_CatalogEntry == null)
				{
					return false;
				}
				break;
			case "CanPutInHotbar":
				if (this.m_CatalogEntry == null || ylands.g.Player.GetActiveHotbarSlotIndex() < 0)
				{
					return false;
				}
				break;
			case "CanPutInContainer":
				if (this.m_CatalogEntry == null || g.CharPanel.ActiveContainer == null)
				{
					return false;
				}
				break;
			}
			return true;
		}
		/// <summary>
		/// Writes the entry into the active hotbar slot; an index of -1 or lower does nothing. The
		/// entry is used without a null check, so the slot must be filled.
		/// </summary>
		public void OnPutInHotbarGamepad()
		{
			int activeHotbarSlotIndex = ylands.g.Player.GetActiveHotbarSlotIndex();
			if (activeHotbarSlotIndex > -1)
			{
				CmdHotbarSet.Fire(this.m_CatalogEntry.CreateHotbarSlotData(), activeHotbarSlotIndex, true, false);
			}
		}
	}
}
