/*
 * Slot content for an ingredient in the potion making panel, holding either a recipe ingredient or
 * an item prototype. ClearContentNonRecursive resets only this slot, while RemoveContent also
 * tells the panel to remove the ingredient, by prototype when one is set and by recipe ingredient
 * otherwise. Both Set methods use the non-recursive clear, so refilling a slot removes nothing
 * from the panel. The add action removes the ingredient at m_IngredientsIdx from the panel, except
 * in the CREATING_KNOWN mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ylands.gui
{
	public class YGUISlotContentIngredients : YGUISlotContent
	{
		public UnityEngine.UI.Text m_NameLabel;

		ItemPrototype m_Content;
		/// <summary>
		/// Index passed to the panel's RemoveIngredient; it stays -1 until set from outside.
		/// </summary>
		public int m_IngredientsIdx = -1;

		/// <summary>
		/// Returns the same field as m_Content.
		/// </summary>
		ItemPrototype m_ContentProto
		{
			get { return m_Content; }
		}

		public Recipe.Ingredient Ingredient { get; private set; }
		// we need to store count of the ingredient (eg. 3x pine board)
		public void ShowCount(string countStr)
		{
			if(ParentSlot)
				ParentSlot.CountText = countStr;
		}

		public void SetContent(Recipe.Ingredient ingredient)
		{
			ClearContentNonRecursive();

			if(ingredient == null)
			{
				return;
			}

			Ingredient = ingredient;

			m_NameLabel.text = ingredient.NameTr;

			YGUISlotContentCrafting.SetupForIngredient(ingredient, this);

			ToggleDragIfPossible(true);
		}

		public void SetContentNonRecursive(ItemPrototype item)
		{
			ClearContentNonRecursive();

			if(item == null)
			{
				return;
			}

			m_Content = item;

			SlotGoKey key = SlotGoKey.ForItem(item);
			if(key)
			{
				AssignSanitizedContentGo(key);
			}

			m_NameLabel.text = item.NameTr;

			// Unlike the recipe ingredient path, a prototype set here always plays the pop
			// animation.
			ShowItemPopAnimation();

			ToggleDragIfPossible(true);
		}

		public override void RemoveContent()
		{
			if(ParentSlot)
			{
				ParentSlot.CountText = string.Empty;
				ParentSlot.OverlayEnabled = false;
			}

			base.RemoveContent();

			if(m_Content != null)
			{
				g.YCanvasGUI.PotMakingPanel.RemoveIngredient(m_Content);
			}
			else
			{
				g.YCanvasGUI.PotMakingPanel.RemoveIngredient(Ingredient);
			}

			m_NameLabel.text = LanguageManager.Instance.GetTextValue("gui.potionMakingPanel.noItem");

			m_Content = null;
			Ingredient = null;
			ToggleDragIfPossible(false);
		}

		public void ClearContentNonRecursive()
		{
			if(ParentSlot)
			{
				ParentSlot.CountText = string.Empty;
				ParentSlot.OverlayEnabled = false;
			}

			base.RemoveContent();

			Ingredient = null;

			m_NameLabel.text = LanguageManager.Instance.GetTextValue("gui.potionMakingPanel.noItem");

			m_Content = null;
		}

		protected override void OnExecute(int controlId)
		{
			base.OnExecute(controlId);

			if(controlId == ActionIdAddContent)
			{
				if(g.YCanvasGUI.PotMakingPanel.CurrMode == YGUIPotionMakingPanel.EMakingMode.CREATING_KNOWN)
				{
					return;
				}

				// Both checks read the same field, so removal happens only when an item prototype
				// is set.
				if(m_Content != null || m_ContentProto != null)
				{
					g.YCanvasGUI.PotMakingPanel.RemoveIngredient(m_IngredientsIdx);
					g.Tooltip.Hide();
				}
			}
		}

		void SelectCurrProduct()
		{
		}

		public override string ContentHintName
		{
			get
			{
				if(m_Content == null)
				{
					return string.Empty;
				}

				return m_Content.NameTr;
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			PointerEnter();
		}

		void PointerEnter()
		{
			if(!YGUISlotContent.s_ContentDragged)
			{
				SetScaleAnimated(4f);
			}
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			PointerLeft();

			if(CSingleton<YGUISlotPreview>.Instance != null)
			{
				CSingleton<YGUISlotPreview>.Instance.HideSlotPreview();
			}

			SetScaleAnimated(1f);
		}

		void PointerLeft()
		{
			// Leaving hides the interaction hint after a delay rather than at once.
			CSingleton<YGUIIneractionHintManager>.Instance.HintHideDelayed();
		}


		public ItemPrototype Content
		{
			get { return m_Content; }
		}

		public ItemPrototype ContentProto
		{
			get { return m_ContentProto; }
		}

	}
}
