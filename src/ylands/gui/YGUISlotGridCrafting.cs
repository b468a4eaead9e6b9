/*
 * Shows the player's known recipes in a paged grid. Each rebuild evaluates the recipes against the
 * inventory and the current workstation, filters them by class tag and name, and sorts them by how
 * recently each was crafted, then with craftable ones first, then by name. Inventory, item-count
 * and learn-recipe events ask for a deferred rebuild, and requests in the same frame collapse into
 * one through the coroutine handle. A successful craft response cancels any pending deferred
 * rebuild, rebuilds at once and plays a pop animation on the crafted recipe's slot. The selected
 * recipe is kept across rebuilds by matching its Recipe, and otherwise falls back to the first
 * entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ylands.gui
{
    public class YGUISlotGridCrafting : YGUISlotGridCharPanelBase
    {
        //
        // Members
        //
        private Crafting.Option m_SelectedCraftingOpt = null;
        /// <summary>
        /// The SelectedContent setter also caches this content's CraftingOpt into
        /// m_SelectedCraftingOpt, and it reads that property straight away, so callers must pass a
        /// non-null content.
        /// </summary>
        private YGUISlotContentCrafting m_SelectedContent = null;
        /// <summary>
        /// If this is left unassigned, Populate fills it from the character panel's crafting output
        /// on its first real rebuild.
        /// </summary>
        public YGUICraftingOutput m_GUIOutput;
        /// <summary>
        /// Passed to recipe evaluation on every rebuild; a change made through SetWorkstation only
        /// takes effect on the next rebuild.
        /// </summary>
        private WorkstationModule _workstation;

        /// <summary>
        /// Non-null while a deferred rebuild is scheduled; PopulateDelayed drops further requests
        /// until the coroutine clears it.
        /// </summary>
        private Coroutine _delayedPopulateCoro = null;
        /// <summary>
        /// Maps each recipe to its recency rank, where 0 is the last entry of the crafting history.
        /// It is reused and cleared on each rebuild.
        /// </summary>
        private Dictionary<Recipe, int> _craftingHistoryTable = new Dictionary<Recipe, int>();

        //
        // Properties
        //
        public YGUISlotContentCrafting SelectedContent
        {
            get { return m_SelectedContent; }
            set
            {
                m_SelectedContent = value;
                m_SelectedCraftingOpt = m_SelectedContent.CraftingOpt;
            }
        }

        //
        // Operations
        //
        private void RefreshDummyCB(WuInventoryAdd a)
        {
            // All four handlers ignore their event and schedule a deferred rebuild at the current
            // scroll position, so a burst of inventory events costs one rebuild.
            PopulateDelayed(m_CurrFirstEntryShownPerc);
        }
        private void RefreshDummyCB(WuInventoryRemove a)
        {
            PopulateDelayed(m_CurrFirstEntryShownPerc);
        }
        private void RefreshDummyCB(WuItemCountChange a)
        {
            PopulateDelayed(m_CurrFirstEntryShownPerc);
        }
        private void RefreshDummyCB(WuLearnRecipe a)
        {
            PopulateDelayed(m_CurrFirstEntryShownPerc);
        }
        void OnEnable()
        {
            // Each subscription here is removed in OnDisable, so events arrive only while the grid
            // is enabled.
            LocalOnly<WuInventoryAdd>.Subscriptions += RefreshDummyCB;
            LocalOnly<WuItemCountChange>.Subscriptions += RefreshDummyCB;
            LocalOnly<WuInventoryRemove>.Subscriptions += RefreshDummyCB;
            WorldUpdateSubscription.Subscribe<WuLearnRecipe>(RefreshDummyCB);
            WorldUpdateSubscription.Subscribe<CmdCraft.Response>(OnRecipeCrafted);
        }
        void OnDisable()
        {
            LocalOnly<WuInventoryAdd>.Subscriptions -= RefreshDummyCB;
            LocalOnly<WuItemCountChange>.Subscriptions -= RefreshDummyCB;
            LocalOnly<WuInventoryRemove>.Subscriptions -= RefreshDummyCB;
            WorldUpdateSubscription.Unsubscribe<WuLearnRecipe>(RefreshDummyCB);
            WorldUpdateSubscription.Unsubscribe<CmdCraft.Response>(OnRecipeCrafted);
            // Dropping the handle lets the first request after re-enabling schedule a fresh
            // rebuild instead of being ignored.
            _delayedPopulateCoro = null;
        }



        public override void PopulateGrid()
        {
            base.PopulateGrid();
            // The parameterless overload always starts from the top of the list.
            Populate(0f);
        }
        public override void PopulateGrid(float fromPerc)
        {
            base.PopulateGrid(fromPerc);
            Populate(fromPerc);
        }
        private void Populate(float firstEntryShownPerc)
        {
            // On the first call the flag stays raised until the deferred rebuild lowers it.
            PopulatingGrid = true;
            // The first rebuild is pushed one frame later through PopulateDelayed.
            if (m_FirstPopulate)
            {
                m_FirstPopulate = false;
                PopulateDelayed(firstEntryShownPerc);
                return;
            }

            CSingleton<YGUISlotPreview>.Instance.HideSlotPreview();

            if (m_GUIOutput == null)
            {
                m_GUIOutput = g.CharPanel.CraftingOutputGUI;
            }
            // Stored so that event-driven rebuilds reuse the same scroll position.
            m_CurrFirstEntryShownPerc = firstEntryShownPerc;

            // save currently selected recipe
            Crafting.Option currentlySelectedOption = null;
            // The previous selection is read from whichever output is visible, checking the
            // character panel first and then the interaction panel.
            if (g.CharPanel.CraftingOutputGUI.isActiveAndEnabled)
            {
                currentlySelectedOption = g.CharPanel.CraftingOutputGUI.ShownRecipe;
            }
            else if (g.InteractionPanelGUI.isActiveAndEnabled)
            {
                currentlySelectedOption = g.InteractionPanelGUI.m_CraftingOutput.ShownRecipe;
            }

            // Recipe evaluation produces fresh Crafting.Option objects that carry IsCraftable for
            // the current inventory and workstation.
            var knownRecipes = Crafting.EvaluateRecipes(
                recipes: g.Player.KnowHow.KnownRecipes,
                materials: g.Player.Inventory,
                workstation: _workstation
            );
            var matchedRecipes = MatchEntriesWithFilter(knownRecipes);

            var craftingHistory = g.Player.KnowHow.GetCraftingHistory();
            // The rank counts back from the end of the history. [A, B, C] gives A=2, B=1, C=0. For
            // [A, B, A], A is first set to 2 and then overwritten with 0, so its later occurrence
            // wins.
            _craftingHistoryTable.Clear();
            for (int i = 0; i < craftingHistory.Count; ++i)
            {
                _craftingHistoryTable[craftingHistory[i]] = craftingHistory.Count - 1 - i;
            }
            int FindHistoryIndex(Crafting.Option x)
            {
                if (!_craftingHistoryTable.TryGetValue(x.Recipe, out var historyIndex))
                {
                    // Recipes that were never crafted get the largest rank and come after every
                    // recipe that has a history entry.
                    historyIndex = int.MaxValue;
                }
                return historyIndex;
            }
            // Keys in priority order: recency rank, then a flag that is false for craftable
            // options, then the recipe name.
            matchedRecipes.SortBy<Crafting.Option, int, bool, string>(
                FindHistoryIndex,
                x => !x.IsCraftable,
                x => x.Recipe.Name
            );

            // Only one screen of entries is filled. For example, 23 matches in a 4x5 grid with a
            // first index of 5 give endIdx = min(23, 25) = 23, which fills slots 0–17.
            int firstEntryIdx = GetFirstEntryIdx(firstEntryShownPerc, matchedRecipes.Count);
            int endIdx = Mathf.Min(matchedRecipes.Count, firstEntryIdx + (m_SlotRows * m_SlotColumns));
            int slotIdx = 0;
            for (; firstEntryIdx < endIdx; ++firstEntryIdx)
            {
                PopulateSlot(slotIdx, matchedRecipes[firstEntryIdx]);
                ++slotIdx;
            }
            // The leftover slots (18 and 19 in that example) are cleared so that recipes from an
            // earlier page do not linger.
            for (; slotIdx < m_SlotRows * m_SlotColumns; ++slotIdx)
            {
                EmptySlot(slotIdx);
            }

            // try to find previously selected recipe
            if (currentlySelectedOption != null)
            {
                // Matching is done by Recipe because the options were just re-created. The result
                // is null if the recipe was filtered out.
                currentlySelectedOption = matchedRecipes.Find(x => x.Recipe == currentlySelectedOption.Recipe);
            }
            // first show some recips if possible
            if (currentlySelectedOption == null && matchedRecipes.Count > 0)
            {
                currentlySelectedOption = matchedRecipes[0];
            }

            // Receives null when nothing matches the filters.
            m_GUIOutput.ShowRecipe(currentlySelectedOption);

            // For example 23 matches in 5 columns give 5 rows; with 4 visible rows the bar is 0.8
            // long and has 2 steps, one per top line.
            int totalRows = (int)Mathf.Ceil((float)matchedRecipes.Count / m_SlotColumns);
            m_ScrollBar.size = (float)m_SlotRows / totalRows;
            m_ScrollBar.numberOfSteps = totalRows - m_SlotRows + 1;

            PopulatingGrid = false;
        }

        /// <summary>
        /// Only stores the workstation; no rebuild is triggered here.
        /// </summary>
        public void SetWorkstation(WorkstationModule workstation)
        {
            _workstation = workstation;
        }

        void PopulateDelayed(float firstEntryShownPerc)
        {
            // The guard is what collapses several requests in one frame into a single rebuild.
            if (_delayedPopulateCoro == null)
            {
                _delayedPopulateCoro = StartCoroutine(PopulateDelayedCoro(firstEntryShownPerc));
            }
        }
        IEnumerator PopulateDelayedCoro(float firstEntryShownPerc)
        {
            // Waits one frame. The handle is cleared before Populate runs, so requests made during
            // or after the rebuild can schedule again.
            yield return null;
            _delayedPopulateCoro = null;
            Populate(firstEntryShownPerc);
            yield break;
        }

        public override void OnFilterStringChanged(string filterText)
        {
            // Only stores the filter; the grid is not rebuilt here.
            m_ActiveFilter = filterText;
        }
        public override void OnFilterClassChanged(Tag clazz)
        {
            m_ActiveClass = clazz;
        }

        // @in knownRecipes: original know recipes list
        // @return a new list with only the entries matching the current filter
        List<Crafting.Option> MatchEntriesWithFilter(List<Crafting.Option> knownRecipes)
        {
            // Tag.Invalid disables the class test and an empty string disables the name test. The
            // name test is a case-sensitive substring match on the translated name.
            List<Crafting.Option> filteredOutput = new List<Crafting.Option>();
            for (int i = 0; i < knownRecipes.Count; ++i)
            {
                TagSet itemClass = knownRecipes[i].Recipe.ProductClass;
                string itemName = knownRecipes[i].Recipe.NameTr;

                if (m_ActiveClass != Tag.Invalid && !itemClass.Contains(m_ActiveClass))
                    continue;
                if (!string.IsNullOrEmpty(m_ActiveFilter) && !itemName.Contains(m_ActiveFilter))
                    continue;

                filteredOutput.Add(knownRecipes[i]);
            }
            return filteredOutput;
        }

        /// <summary>
        /// The cast requires every slot in this grid to hold crafting content.
        /// </summary>
        private void EmptySlot(int slotIdx)
        {
            ((YGUISlotContentCrafting)Slots[slotIdx].Content).RemoveContent();
        }
        private void PopulateSlot(int slotIdx, Crafting.Option cratftingOpt)
        {
            ((YGUISlotContentCrafting)Slots[slotIdx].Content).SetContent(cratftingOpt);
        }

        public void ShowSelectedContent()
        {
            // Nothing is shown until both the content and its option have been set through
            // SelectedContent.
            if (m_SelectedContent != null && m_SelectedCraftingOpt != null)
            {
                m_GUIOutput.ShowRecipe(m_SelectedCraftingOpt);
            }
        }

        public void OnRecipeCrafted(CmdCraft.Response response)
        {
            // The hint is hidden on every response, whether or not the craft succeeded.
            YGUIIneractionHintManager.Instance.HideHint();

            if (response.Result == CmdCraft.RC.OK)
            {
                // The immediate rebuild below replaces any pending deferred one, so that one is
                // stopped.
                if (_delayedPopulateCoro != null)
                {
                    StopCoroutine(_delayedPopulateCoro);
                    _delayedPopulateCoro = null;
                }
                Populate(m_CurrFirstEntryShownPerc);

                // Scans the visible slots for the crafted recipe. Filled slots come first, so the
                // scan stops at the first empty or non-crafting slot, and only the first match
                // animates.
                for (int i = 0; i < Slots.Count; ++i)
                {
                    var craftingContent = Slots[i].Content as YGUISlotContentCrafting;
                    if (craftingContent == null)
                        break;
                    if (craftingContent.m_ContentRecipeOpt == null)
                        break;
                    if (craftingContent.m_ContentRecipeOpt.Recipe.ID == response.Command.RecipeId)
                    {
                        craftingContent.ShowItemPopAnimation();
                        break;
                    }
                }
            }
        }
    }

}
