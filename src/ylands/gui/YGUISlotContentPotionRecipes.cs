/*
 * A recipe-list slot content that holds either a crafting recipe option or a single recipe
 * ingredient; RemoveContent clears both, so at most one is set. Recipe options show the product
 * model, an image indicator, a not-craftable overlay and a count, and clicking one passes its
 * recipe to the potion-making panel. Ingredients show their item's model and indicator, with the
 * background tinted magenta when the item's entity prototype is disabled. Hover enlarges the
 * content and refreshes the interaction hint for recipe options. Leaving restores scale, hides the
 * preview and delays hiding the hint.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ylands.gui
{
    public class YGUISlotContentPotionRecipes : YGUISlotContent
    {
        private Crafting.Option m_ContentRecipeOpt;
        private Recipe.Ingredient m_ContentIngredient;

        public void SetContent(Recipe.Ingredient ingredient)
        {
            RemoveContent();

            if (ingredient == null)
            {
                return;
            }

            m_ContentIngredient = ingredient;

            // An ingredient with no item is kept for its hint name but gets no model or indicator.
            if (ingredient.Item == null)
            {
                return;
            }

            SlotGoKey key = SlotGoKey.ForItem(ingredient.Item);

            if (key)
            {
                AssignSanitizedContentGo(key);
            }
            ContentImageIndicator = GetContentImageIndicator(ingredient.Item);

            if (ingredient.Item.EntityPrototype.Disabled)
            {
                m_SlotContentBcgImage.color = Color.magenta;
            }

            ToggleDragIfPossible(true);
        }

        public void SetContent(Crafting.Option recipeOption)
        {
            RemoveContent();

            if (recipeOption == null)
            {
                return;
            }

            m_ContentRecipeOpt = recipeOption;


            SlotGoKey key;

            // A product that is not an item is drawn from the first world prefab of the entity
            // product, with fresh adornments. That path needs an EntityProduct with at least one
            // prefab.
            if (recipeOption.Recipe.ItemProduct.Item != null)
            {
                key = SlotGoKey.ForItem(recipeOption.Recipe.ItemProduct.Item);
            }
            else
            {
                key = new SlotGoKey();
                key.Prefab = recipeOption.Recipe.EntityProduct.WorldPrefabs[0];
                key.Adornments = new PrefabAdornments();
            }

            if (key)
            {
                AssignSanitizedContentGo(key);
            }

            // An entity product overrides the item-derived indicator with Parts, so a recipe that
            // has both shows Parts.
            EContentImageIndicator imageIndicator = EContentImageIndicator.None;
            if (recipeOption.Recipe.ItemProduct.Item != null)
            {
                imageIndicator = GetContentImageIndicator(recipeOption.Recipe.ItemProduct.Item);
            }
            if (recipeOption.Recipe.EntityProduct != null)
            {
                imageIndicator = EContentImageIndicator.Parts;
            }
            ContentImageIndicator = imageIndicator;

            // Needs a parent slot here, although RemoveContent checks for one.
            ParentSlot.OverlayEnabled = !recipeOption.IsCraftable;
            // int.MaxValue is treated as unlimited: it is logged as an error and shown as "inf".
            // Other positive counts read like "3x", and 0 or less leaves the count blank.
            if (recipeOption.Count == int.MaxValue)
            {
                Debug.LogError("Do you really want to craft infinite number of items? " + recipeOption.Recipe.Name + " id:" + recipeOption.Recipe.ID);
                ParentSlot.CountText = "inf";
            } else
            {
                ParentSlot.CountText = recipeOption.Count > 0 ? recipeOption.Count.ToString() + "x" : string.Empty;
            }            

            ToggleDragIfPossible(true);
        }

        public override void RemoveContent()
        {
            m_ContentRecipeOpt = null;
            m_ContentIngredient = null;
            if (ParentSlot)
            {
                ParentSlot.CountText = string.Empty;
                ParentSlot.OverlayEnabled = false;
            }

            base.RemoveContent();

            ToggleDragIfPossible(false);
        }

        protected override void OnExecute(int controlId)
        {
            base.OnExecute(controlId);

            // A click selects the recipe option; an ingredient-only or empty slot has none.
            if (controlId == OnClickIndexEventIndicator && m_ContentRecipeOpt != null)
            {
                g.YCanvasGUI.PotMakingPanel.SetPotionToCreate(m_ContentRecipeOpt.Recipe);
                SetScaleAnimated(1f);
            }
            SelectCurrProduct();
        }

        /// <summary>
        /// Crafts the held recipe option. While the pointer is still over the slot, it replays
        /// leave and enter so the hint and scale match the new state.
        /// </summary>
        private void CraftCurrentProduct()
        {
            g.CharPanel.CraftingOutputGUI.CraftProduct(m_ContentRecipeOpt);

            if (m_IsBelowPointer)
            {
                PointerLeft();
                PointerEnter();
            }
        }

        private void SelectCurrProduct()
        {
        }



        /// <summary>
        /// The recipe's translated name wins over the ingredient name; the result is empty when
        /// neither is set.
        /// </summary>
        public override string ContentHintName
        {
            get {
                if (m_ContentRecipeOpt == null && m_ContentIngredient == null)
                {
                    return string.Empty;
                }

                if (m_ContentRecipeOpt != null)
                {
                    return m_ContentRecipeOpt.Recipe.NameTr;
                } else
                {
                    return m_ContentIngredient.Name;
                }
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            PointerEnter();
        }

        private void PointerEnter()
        {
            if (s_ContentDragged == null)
            {
                if (m_ContentRecipeOpt != null)
                {
                    CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
                }
                SetScaleAnimated(4.0f);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            PointerLeft();

            if (CSingleton<YGUISlotPreview>.Instance != null)
            {
                CSingleton<YGUISlotPreview>.Instance.HideSlotPreview();
            }

            SetScaleAnimated(1.0f);
        }

        private void PointerLeft()
        {
            CSingleton<YGUIIneractionHintManager>.Instance.HintHideDelayed();
        }

        public Crafting.Option CraftingOpt
        {
            get { return m_ContentRecipeOpt; }
        }
    }
}
