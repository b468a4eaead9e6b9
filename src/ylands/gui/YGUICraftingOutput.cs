/*
 * Drives the output side of the crafting panel. ShowRecipe takes a Crafting.Option, fills the
 * target slot, the ingredient slots and the workstation info, and then decides whether the craft
 * button is enabled. ClearRecipe resets all of this, and ShowRecipe calls it when it gets null.
 * CraftSelectedProduct passes the remembered option to CraftProduct, which takes one of three
 * paths: a world placement for entity products, a count picker that fires CmdCraft for recipes
 * that need no workstation, or a workstation job followed by a delayed re-show of the same option.
 * The remembered option and m_WrkstReqMet are the state these calls share.
 */
namespace ylands.gui
{
    using UnityEngine;
    using UnityEngine.UI;
    using System;

    public class YGUICraftingOutput : MonoBehaviour
    {
        public YGUISlot m_TargetSlot;
        public Text m_TargetNameText;
        public Text m_TargetCountText;
        public Text m_TargetEmptyText;
        public Button m_CraftButton;
        public YGUISlot[] m_IngredientsSlots;
        public Text[] m_IngredientsNameText;
        public Text[] m_IngredientsCountText;
        public GameObject m_BottomBcg;
        /// <summary>
        /// Holds the option last passed to ShowRecipe, and is null after ClearRecipe;
        /// CraftSelectedProduct, ShownRecipe, ShowWorkstationInfo and the delayed refresh all read
        /// it.
        /// </summary>
        private Crafting.Option m_CurrentRecipe;
        public GameObject m_SlotsCover;
        public Text m_HintText;
        public GameObject m_WorkstationInfo;
        public YGUISlotContentCraftingWorkstation m_WorkstationInfoContent;
        public Text m_WorkstationInfoName;
        public Text m_WorkstationInfoLabel;
        public Color m_WorkstationInfoTextColorActive;
        public Color m_WorkstationInfoTextColorPassive;
        /// <summary>
        /// ShowRecipe copies this from the option before it calls ShowTargetItem and
        /// ShowWorkstationInfo, because both read it to pick counts, prefixes and colours.
        /// </summary>
        private bool m_WrkstReqMet = true;
        /// <summary>
        /// CraftProduct starts jobs on this workstation, while button gating and the workstation
        /// info read g.CharPanel.ActiveWorkstation instead.
        /// </summary>
        public WorkstationModule ActiveWorkstation;

        // Methods
        private void OnDisable()
        {
        }

        private void OnEnable()
        {
            // The hint text is optional in the prefab; when it is assigned, it gets the localized
            // hint again each time the panel is enabled.
            if (m_HintText)
            {
                m_HintText.text = LanguageManager.Instance.GetTextValue("gui.ingame.workstationPanel.selecFormulaHint");
            }
        }

        /// <summary>
        /// m_CurrentRecipe is nulled before ShowWorkstationInfo runs, so that call takes its hide
        /// branch.
        /// </summary>
        public void ClearRecipe()
        {
            this.HideTargetItem();
            for (int i = 0; i < this.m_IngredientsSlots.Length; i++)
            {
                this.ClearIngredience(i);
            }
            this.m_TargetEmptyText.enabled = true;
            this.m_CurrentRecipe = null;
            this.ToggleCraftingButton(false);
            this.ShowWorkstationInfo();
            // The slot cover and hint are touched only while the interaction panel is active;
            // ShowRecipe reverses both under the same condition.
            if (g.InteractionPanelGUI.IsActive)
            {
                this.m_SlotsCover.SetActive(true);
                this.m_HintText.enabled = true;
            }
        }

        public void CraftProduct(Crafting.Option co)
        {
            if (co != null)
            {
                // Count is used as the craftable quantity, so zero or less only shows a warning
                // and nothing is crafted.
                if (co.Count <= 0)
                {
                    g.ShowWarning(LanguageManager.Instance.GetTextValue("general.warning.requiredMaterialMissing"));
                }
                else if (co.Recipe.Workstations.Length == 0)
                {
                    // Entity products are placed in the world; the placement coroutine runs on the
                    // scene coroutine host, so it is not tied to this component, and the character
                    // panel is closed if it is open.
                    if (co.Recipe.EntityProduct != null)
                    {
                        YlandSceneCoroutineHost.Instance.StartCoroutine(this.PlaceCraftLater(co.Recipe));
                        if (g.CharPanel.IsActive)
                        {
                            g.PanelManager.GoBackInPanelSuccession();
                        }
                    }
                    else
                    {
                        // The count picker gets 1 and co.Count as its numbers, and its callback
                        // fires CmdCraft only when the chosen count y is positive.
                        g.YCanvasGUI.ItemCountPanel.Init(1, co.Count, 1, null, (x, y) => { if (y > 0) { CmdCraft.Fire(co.Recipe, y); } }, false, 1, true);
                    }
                }
                else
                {
                    // Workstation recipes become a job on ActiveWorkstation, and the remembered
                    // option is shown again two frames later rather than at once.
                    CmdWorkstationStartJob.Fire(this.ActiveWorkstation, co.Recipe);
                    base.StartCoroutine(this.RefreshPanelDelayed());
                }
            }
        }

        public void CraftSelectedProduct()
        {
            this.CraftProduct(this.m_CurrentRecipe);
        }

        /// <summary>
        /// The name label stays enabled but blank and the count label is hidden; callers choose
        /// whether to show the empty label.
        /// </summary>
        private void HideTargetItem()
        {
            this.m_TargetNameText.enabled = true;
            this.m_TargetNameText.text = string.Empty;
            this.m_TargetCountText.enabled = false;
            ((YGUISlotContentCrafting) this.m_TargetSlot.Content).RemoveContent();
        }

        /// <summary>
        /// Waits one frame, then disables any running placing preview before enabling the
        /// craft-in-place one for this recipe.
        /// </summary>
        private System.Collections.IEnumerator PlaceCraftLater(Recipe recipe)
        {
            yield return null;
            CPlacingPreviewMode.Instance.Disable(false, false);
            CPlacingPreviewMode.Instance.Enable(new CraftInPlaceBusinessLogic(recipe, false));
        }

        /// <summary>
        /// Two null yields delay the re-show by two frames.
        /// </summary>
        private System.Collections.IEnumerator RefreshPanelDelayed()
        {
            yield return null;
            yield return null;
            this.ShowRecipe(this.m_CurrentRecipe);
        }

        /// <summary>
        /// idx indexes the slot, name and count arrays together, so all three must be at least
        /// idx+1 long.
        /// </summary>
        private void ClearIngredience(int idx)
        {
            this.m_IngredientsNameText[idx].enabled = false;
            this.m_IngredientsCountText[idx].enabled = false;
            ((YGUISlotContentCrafting) this.m_IngredientsSlots[idx].Content).RemoveContent();
        }

        public Crafting.Option ShownRecipe
        {
            get
            {
                return this.m_CurrentRecipe;
            }
        }

        public void ShowRecipe(Crafting.Option option)
        {
            this.m_CurrentRecipe = option;
            if (option == null)
            {
                this.ClearRecipe();
            }
            else
            {
                this.m_WrkstReqMet = option.IsWorkstationSatisfied;
                this.ShowTargetItem(option);
                // itemSlot is the next display slot and carries over across the three passes; the
                // ingredient arrays must hold one entry for each ingredient that gets shown.
                int itemSlot = 0;
                // Ingredients fill slots in three passes, item prototypes first, then item groups,
                // then object classes, so the shown order does not follow the recipe array; a
                // type outside these three gets no slot.
                for (int i = 0; i < option.Recipe.Ingredients.Length; i++)
                {
                    if (option.Recipe.Ingredients[i].Type == Recipe.IngredientType.ITEM_PROTOTYPE)
                    {
                        this.ShowIngredience(itemSlot++, i, option);
                    }
                }
                for (int i = 0; i < option.Recipe.Ingredients.Length; i++)
                {
                    if (option.Recipe.Ingredients[i].Type == Recipe.IngredientType.ITEM_GROUP)
                    {
                        this.ShowIngredience(itemSlot++, i, option);
                    }
                }
                for (int i = 0; i < option.Recipe.Ingredients.Length; i++)
                {
                    if (option.Recipe.Ingredients[i].Type == Recipe.IngredientType.OBJECT_CLASS)
                    {
                        this.ShowIngredience(itemSlot++, i, option);
                    }
                }
                // Leftover slots from a longer recipe are emptied; for example, 2 ingredients
                // shown in 4 slots clears slots 2 and 3.
                while (itemSlot < this.m_IngredientsSlots.Length)
                {
                    this.ClearIngredience(itemSlot);
                    itemSlot++;
                }
                if (g.InteractionPanelGUI.IsActive)
                {
                    this.m_SlotsCover.SetActive(false);
                    this.m_HintText.enabled = false;
                }
                this.ShowWorkstationInfo();
                // For example, Count 3 with the requirement met still leaves the button disabled
                // when a workstation recipe has an active workstation whose area has no free
                // space.
                bool craftingAllowed = option.Count > 0 && this.m_WrkstReqMet;
                if (option.Recipe.Workstations.Length > 0 && g.CharPanel.ActiveWorkstation != null && !g.CharPanel.WorkstationArea.HasFreeSpace())
                {
                    craftingAllowed = false;
                }
                this.ToggleCraftingButton(craftingAllowed);
                g.CharPanel.RefreshCraftingButtonText(this.m_CurrentRecipe.Recipe);
            }
        }

        /// <summary>
        /// Hides the name when there is no current recipe or it lists no workstation. With an
        /// active workstation it lists the upgrade names of the matching prerequisite, and
        /// otherwise it shows the first listed workstation's name. The text is then upper-cased and
        /// coloured red when the requirement is unmet, or green when it is met.
        /// </summary>
        private void ShowWorkstationInfo()
        {
            if (this.m_CurrentRecipe == null || this.m_CurrentRecipe.Recipe.Workstations == null || this.m_CurrentRecipe.Recipe.Workstations.Length == 0)
            {
                this.HideWorkstationInfo();
            }
            else
            {
                this.m_WorkstationInfo.SetActive(true);
                this.m_WorkstationInfoName.enabled = true;
                this.m_WorkstationInfoName.text = string.Empty;
                this.m_WorkstationInfoLabel.color = this.m_WorkstationInfoTextColorActive;
                bool hasActiveWorkstation = g.CharPanel.ActiveWorkstation != null;
                if (hasActiveWorkstation)
                {
                    // Matches the prerequisite whose Workstation is the active workstation's
                    // Model, comparing by reference through the object casts.
                    int requiredWorkstationIdx = ArrayUtility.FindIndex<Recipe.WorkstationPrerequisite>(this.m_CurrentRecipe.Recipe.Workstations, x => (object) x.Workstation == (object) g.CharPanel.ActiveWorkstation.Model);
                    foreach (ItemPrototype prototype in this.m_CurrentRecipe.Recipe.Workstations[requiredWorkstationIdx].Upgrades)
                    {
                        // Names are separated by newlines, so upgrades A and B become "A\nB", each
                        // prefixed when the requirement is unmet.
                        if (this.m_WorkstationInfoName.text != string.Empty)
                        {
                            this.m_WorkstationInfoName.text = this.m_WorkstationInfoName.text + "\n";
                        }
                        if (hasActiveWorkstation)
                        {
                            if (this.m_WrkstReqMet)
                            {
                                this.m_WorkstationInfoName.text = this.m_WorkstationInfoName.text + prototype.NameTr;
                            }
                            else
                            {
                                this.m_WorkstationInfoName.text = this.m_WorkstationInfoName.text + LanguageManager.Instance.GetTextValue("general.spcWorkstationNeededPrefix") + " " + prototype.NameTr;
                            }
                        }
                        else
                        {
                            this.m_WorkstationInfoName.text = this.m_WorkstationInfoName.text + LanguageManager.Instance.GetTextValue("general.spcWorkstationNeededPrefix2") + " " + prototype.NameTr;
                        }
                    }
                }
                else
                {
                    this.m_WorkstationInfoName.text = this.m_CurrentRecipe.Recipe.Workstations[0].Workstation.NameTr;
                }
                // Upper-casing runs after the text is built, so the localized prefixes are
                // upper-cased too.
                this.m_WorkstationInfoName.text = this.m_WorkstationInfoName.text.ToUpper();
                if (!this.m_WrkstReqMet)
                {
                    this.m_WorkstationInfoName.color = Color.red;
                }
                else
                {
                    this.m_WorkstationInfoName.color = new Color(50f / 255f, 120f / 255f, 50f / 255f);
                }
            }
        }

        /// <summary>
        /// Only the name is hidden and the label dimmed; the m_WorkstationInfo object keeps its
        /// active state.
        /// </summary>
        private void HideWorkstationInfo()
        {
            this.m_WorkstationInfoLabel.color = this.m_WorkstationInfoTextColorPassive;
            this.m_WorkstationInfoName.enabled = false;
        }

        private void ShowIngredience(int slotIdx, int ingredientIdx, Crafting.Option option)
        {
            Recipe.Ingredient ing = option.Recipe.Ingredients[ingredientIdx];
            this.m_IngredientsNameText[slotIdx].enabled = true;
            this.m_IngredientsCountText[slotIdx].enabled = true;
            // Underscores in the translated ingredient name are shown as spaces.
            this.m_IngredientsNameText[slotIdx].text = ing.NameTr.Replace("_", " ");
            // The red colour comes from IsIngredientSatisfied rather than from comparing the two
            // shown numbers.
            if (option.IsIngredientSatisfied(ingredientIdx) == false)
            {
                this.m_IngredientsCountText[slotIdx].color = Color.red;
            }
            else
            {
                this.m_IngredientsCountText[slotIdx].color = new Color(129f / 255f, 117f / 255f, 105f / 255f);
            }
            // Shows have/need: ComponentCounts 2 against ing.Count 5 gives "2/5". The slot is then
            // emptied and refilled with this ingredient.
            this.m_IngredientsCountText[slotIdx].text = option.ComponentCounts[ingredientIdx] + "/" + ing.Count;
            ((YGUISlotContentCrafting) this.m_IngredientsSlots[slotIdx].Content).RemoveContent();
            ((YGUISlotContentCrafting) this.m_IngredientsSlots[slotIdx].Content).SetContent(ing);
        }

        private void ShowTargetItem(Crafting.Option option)
        {
            ((YGUISlotContentCrafting) this.m_TargetSlot.Content).SetContent(option);
            this.m_TargetNameText.enabled = true;
            this.m_TargetNameText.text = option.Recipe.NameTr;
            int target_count = 0;
            if (m_WrkstReqMet)
            {
                // Total output is crafts × yield per craft, with 1 for an entity product; 4 crafts
                // of a recipe yielding 3 gives "12x". When the requirement is unmet the total
                // stays 0, which hides the count and turns the name red.
                target_count = option.Count * (option.Recipe.EntityProduct != null ? 1 : option.Recipe.ItemProduct.Count);
            }
            // A product of exactly int.MaxValue is shown as "inf" and logged as an error.
            if (target_count == int.MaxValue)
            {
                UnityEngine.Debug.LogError("Do you really want to craft infinite number of items? " + option.Recipe.Name + " id:" + option.Recipe.ID);
                this.m_TargetCountText.text = "inf";
            }
            else
            {
                m_TargetCountText.text = target_count.ToString() + "x";
            }
            this.m_TargetCountText.enabled = target_count > 0;
            this.m_TargetEmptyText.enabled = false;
            Color targetNameColor = target_count > 0 ? new Color(1f, 165f/255f, 68f/255f) : Color.red;
            this.m_TargetNameText.color = targetNameColor;
        }

        private void ToggleCraftingButton(bool enable)
        {
            this.m_CraftButton.interactable = enable;
        }
    }
}
