/*
 * Shows either a recipe option or a single recipe ingredient in a crafting slot. Each SetContent
 * overload nulls both fields through RemoveContent before storing its own, so only one of them is
 * set afterwards. Ingredients are drawn by the static SetupForIngredient, which accepts any slot
 * content. Recipe options show their product picture, a count text and an overlay when they can't
 * be crafted. Execute -2 crafts through the crafting output and -1 makes this slot the grid's
 * selection. Hovering refreshes the interaction hint, and leaving hides it after a delay.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using ylands;

namespace ylands.gui
{
	public class YGUISlotContentCrafting : YGUISlotContent
	{
		/// <summary>
		/// Set by the recipe-option overload and null otherwise; m_ContentIngredient is its
		/// counterpart for ingredients.
		/// </summary>
		public Crafting.Option m_ContentRecipeOpt;
		public Recipe.Ingredient m_ContentIngredient;
		public YGUISlotContentCrafting()
		{
		}
		public void SetContent(Recipe.Ingredient ingredient)
		{
			this.RemoveContent();
			if (ingredient == null)
			{
				return;
			}
			this.m_ContentIngredient = ingredient;
			YGUISlotContentCrafting.SetupForIngredient(ingredient, this);
			this.ToggleDragIfPossible(true);
			this.EvaluateKnownFlagVisibility();
		}
		/// <summary>
		/// The picture depends on the ingredient type. Class ingredients use the class prefab, item
		/// ingredients use the item key, and groups use their custom representation or else the
		/// first world prefab of the first member. Dragging is always turned off on the parent
		/// slot.
		/// </summary>
		public static void SetupForIngredient(Recipe.Ingredient ingredient, YGUISlotContent content)
		{
			SlotGoKey slotGoKey;
			switch (ingredient.Type)
			{
			case Recipe.IngredientType.OBJECT_CLASS:
				slotGoKey = new SlotGoKey
				{
					Prefab = ingredient.Class.Info.Prefab
				};
				break;
			case Recipe.IngredientType.ITEM_PROTOTYPE:
				slotGoKey = SlotGoKey.ForItem(ingredient.Item);
				break;
			case Recipe.IngredientType.ITEM_GROUP:
				slotGoKey = new SlotGoKey();
				slotGoKey.Prefab = ingredient.Group.CustomRepresentation;
				// Without a custom representation, the group's first member is used, so Members
				// and its WorldPrefabs must not be empty.
				if (!slotGoKey)
				{
					slotGoKey = new SlotGoKey();
					slotGoKey.Prefab = ingredient.Group.Members[0].WorldPrefabs[0];
				}
				break;
			default:
				global::CDebug.UnhandledCase(ingredient.Type);
				slotGoKey = default(SlotGoKey);
				break;
			}
			// The default key set for unknown types converts to false, so no picture is assigned.
			if (slotGoKey)
			{
				content.AssignSanitizedContentGo(slotGoKey);
			}
			content.ParentSlot.ContentDraggable = false;
			// Only item-backed ingredients set an image indicator and the disabled magenta
			// background.
			if (ingredient.Item != null)
			{
				content.ContentImageIndicator = YGUISlotContent.GetContentImageIndicator(ingredient.Item);
				if (ingredient.Item.EntityPrototype.Disabled)
				{
					content.BackGroundImage.color = Color.magenta;
				}
			}
		}
		private void EvaluateKnownFlagVisibility()
		{
		}
		public void SetContent(Crafting.Option recipeOption)
		{
			this.RemoveContent();
			if (recipeOption == null)
			{
				return;
			}
			this.m_ContentRecipeOpt = recipeOption;
			SlotGoKey slotGoKey;
			// Item products use the item key. Otherwise the entity product's first world prefab is
			// used, with no adornments.
			if (recipeOption.Recipe.ItemProduct.Item != null)
			{
				slotGoKey = SlotGoKey.ForItem(recipeOption.Recipe.ItemProduct.Item);
			}
			else
			{
				slotGoKey = new SlotGoKey
				{
					Prefab = recipeOption.Recipe.EntityProduct.WorldPrefabs[0],
					Adornments = default(PrefabAdornments)
				};
			}
			// The slot is draggable only when the recipe produces an entity.
			this.m_ParentSlot.ContentDraggable = (recipeOption.Recipe.EntityProduct != null);
			if (slotGoKey)
			{
				this.AssignSanitizedContentGo(slotGoKey);
			}
			YGUISlotContent.EContentImageIndicator contentImageIndicator = YGUISlotContent.EContentImageIndicator.None;
			if (recipeOption.Recipe.ItemProduct.Item != null)
			{
				contentImageIndicator = YGUISlotContent.GetContentImageIndicator(recipeOption.Recipe.ItemProduct.Item);
			}
			// An entity product overrides the item indicator with Parts.
			if (recipeOption.Recipe.EntityProduct != null)
			{
				contentImageIndicator = YGUISlotContent.EContentImageIndicator.Parts;
			}
			this.ContentImageIndicator = contentImageIndicator;
			this.ParentSlot.OverlayEnabled = !recipeOption.IsCraftable;
			// 2147483647 is int.MaxValue; it is logged as an error and shown as "inf". Otherwise 3
			// shows "3x", and 0 or less shows nothing.
			if (recipeOption.Count == 2147483647)
			{
				Debug.LogError("Do you really want to craft infinite number of items? " + recipeOption.Recipe.Name + " id:" + recipeOption.Recipe.ID);
				this.ParentSlot.CountText = "inf";
			}
			else
			{
				this.ParentSlot.CountText = ((recipeOption.Count <= 0) ? string.Empty : (recipeOption.Count.ToString() + "x"));
			}
			this.ToggleDragIfPossible(true);
		}
		/// <summary>
		/// "CanCraft" is refused for an empty or uncraftable option; every other condition returns
		/// true.
		/// </summary>
		public override bool ButtonListenerValidForEvent(string condName)
		{
			if (condName == "CanCraft" && (this.CraftingOpt == null || !this.CraftingOpt.IsCraftable))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Selects and then crafts, doing the work of -1 and -2 in one press. CraftingOpt must not
		/// be null.
		/// </summary>
		public void OnCraftGamepad()
		{
			if (this.CraftingOpt.IsCraftable)
			{
				this.SelectCurrProduct();
				this.CraftCurrentProduct();
			}
		}
		/// <summary>
		/// Clears both content fields before the base cleanup. ParentSlot is tested first because
		/// it can be missing.
		/// </summary>
		public override void RemoveContent()
		{
			this.m_ContentRecipeOpt = null;
			this.m_ContentIngredient = null;
			if (this.ParentSlot)
			{
				this.ParentSlot.CountText = string.Empty;
				this.ParentSlot.OverlayEnabled = false;
			}
			base.RemoveContent();
			this.ToggleDragIfPossible(false);
			this.ShowKnownFlagImage(false);
		}
		protected override void OnExecute(int controlId)
		{
			base.OnExecute(controlId);
			// -2 crafts and -1 selects. The global click event fires for any id.
			if (controlId == -2)
			{
				this.CraftCurrentProduct();
			}
			else if (controlId == -1)
			{
				this.SelectCurrProduct();
			}
			YGUICanvas.OnGUIElementClicked.Invoke();
		}
		private void CraftCurrentProduct()
		{
			g.CharPanel.CraftingOutputGUI.CraftProduct(this.m_ContentRecipeOpt);
			// While the pointer is still over the slot, leaving and re-entering refreshes the
			// hover hint for the new state.
			if (this.m_IsBelowPointer)
			{
				this.PointerLeft();
				this.PointerEnter();
			}
		}
		/// <summary>
		/// Makes this content the grid's selection and has the grid show it. The parent grid must
		/// be a YGUISlotGridCrafting, or the cast throws.
		/// </summary>
		private void SelectCurrProduct()
		{
			((YGUISlotGridCrafting)this.ParentSlotGrid).SelectedContent = this;
			((YGUISlotGridCrafting)this.ParentSlotGrid).ShowSelectedContent();
		}
		/// <summary>
		/// When both fields are set, the recipe name wins. Otherwise the ingredient name is used,
		/// or an empty string when neither is set.
		/// </summary>
		public override string ContentHintName
		{
			get
			{
				if (this.m_ContentRecipeOpt == null && this.m_ContentIngredient == null)
				{
					return string.Empty;
				}
				if (this.m_ContentRecipeOpt != null)
				{
					return this.m_ContentRecipeOpt.Recipe.NameTr;
				}
				return this.m_ContentIngredient.Name;
			}
		}
		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			this.PointerEnter();
		}
		private void PointerEnter()
		{
			if (!YGUISlotContent.s_ContentDragged)
			{
				if (this.m_ContentRecipeOpt != null)
				{
					CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
				}
				this.SetScaleAnimated(4f);
			}
		}
		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			this.PointerLeft();
			if (CSingleton<YGUISlotPreview>.Instance != null)
			{
				CSingleton<YGUISlotPreview>.Instance.HideSlotPreview(false);
			}
			this.SetScaleAnimated(1f);
		}
		private void PointerLeft()
		{
			CSingleton<YGUIIneractionHintManager>.Instance.HintHideDelayed();
		}
		public Crafting.Option CraftingOpt
		{
			get
			{
				return this.m_ContentRecipeOpt;
			}
		}
	}
}
