/*
 * Unity UI panel for brewing potions at a workstation, with two modes. In EXPERIMENT the player
 * puts inventory items into the ingredient slots, and the panel searches the workstation's recipes
 * for one those items match. In CREATING_KNOWN the player picks a recipe, whose ingredients fill
 * the slots with owned/required counts. EnableForWorkstation must run first, since opening reads
 * the workstation's ID to filter the recipe database. The shared state m_CurrentRecipe,
 * m_CurrentRecipeIsKnown and m_EnoughIngredsToCraft drives the create button, slot overlays and
 * hint text. Crafting fires CmdCraft, refreshes after a short delay, and refreshes again when the
 * craft response arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;



namespace ylands.gui
{
    public class YGUIPotionMakingPanel : CGUIPanel, InputSink
    {

        /// <summary>
        /// Guards _Show and _Hide so repeated open or close calls do not push or pop the input
        /// sink, or subscribe, twice.
        /// </summary>
        private bool m_IsActive = false;
        public Scrollbar m_ItemGridScrollbar;
        public YGUISlotGridInventoryPotionMaking m_InventoryGrid;
        public YGUISlotGridRecipePotionMaking m_RecipesGrid;
        public Button m_CreateButton;
        /// <summary>
        /// The hint treats slot 0 as the base essence, and GetProperIngredSlot only ever picks slot
        /// 0 or 1.
        /// </summary>
        public YGUISlotContentIngredients[] m_IngredientsContent;
        public YGUISlotContentPotionItem m_ItemContent;
        public Button m_InventoryToggle;
        public Button m_RecipesToggle;
        public Text m_HintText;
        public Text m_IngredientsLabel;
        private Workstation m_Workstation;
        private WorkstationModule m_WorkstationModule;
        private Item m_PotionItem;
        /// <summary>
        /// Filled lazily on open with the recipes listing this panel's workstation ID. It is
        /// rebuilt only while null or empty.
        /// </summary>
        List<Recipe> m_AllPotionRecipes = null;
        private Recipe m_CurrentRecipe;
        /// <summary>
        /// True when the player's known recipes, evaluated against the inventory, yield an option
        /// with this recipe's ID.
        /// </summary>
        private bool m_CurrentRecipeIsKnown;
        private bool m_EnoughIngredsToCraft;
        /// <summary>
        /// Stays NOT_DEF until the first open, which switches to EXPERIMENT. Later opens keep the
        /// last mode.
        /// </summary>
        private EMakingMode m_CurrMode = EMakingMode.NOT_DEF;
        /// <summary>
        /// The first time each grid is shown, its refresh repeats on the next frame.
        /// </summary>
        private bool m_InventoryShown = false;
        private bool m_RecipesShown = false;
        public Color m_TabBcgColorActive;
        public Color m_TabBcgColorNonactive;
        public Color m_TabTextColorActive;
        public Color m_TabTextColorNonactive;
        public Item ResultingPotion { get { return m_PotionItem; } set { m_PotionItem = value; } }
        public List<Recipe> AllPotionRecipes { get { return m_AllPotionRecipes; } }
        public Workstation Workstation { get { return m_Workstation; } }
        public WorkstationModule WorkstationModule { get { return m_WorkstationModule; } }
        public EMakingMode CurrMode { get { return m_CurrMode; } }

        public enum EMakingMode
        {
            EXPERIMENT,
            CREATING_KNOWN,
            NOT_DEF
        }
        private const int kIngredientCount = 3;

        /// <summary>
        /// Scratch buffer reused by SetPotionToCreateBasedOnChosenIngreds and cleared before each
        /// use. Every inventory item whose prototype matches a slot takes one entry, so its 45
        /// entries (the inventory's size) always suffice.
        /// </summary>
        Item[] _tmpIngredients = new Item[45];



        #region INITIALIZATION

        protected override void OnInit()
        {
            base.OnInit();
        }

        public void EnableForWorkstation(WorkstationModule module)
        {
            m_WorkstationModule = module;
            // Must run before the panel opens, because _Show reads m_Workstation when it loads the
            // recipe list.
            m_Workstation = module.Model;

            g.PanelManager.ShowPanel(this);
        }



        #endregion INITIALIZATION



        #region PANEL AS WHOLE

        protected override void OnOpenOrClose(bool open)
        {
            base.OnOpenOrClose(open);

            if (open)
            {
                _Show();
            }
            else
            {
                _Hide();
            }
        }

        private void _Show()
        {
            if (m_IsActive)
            {
                return;
            }

            m_IsActive = true;

            g.InputFocus.PushSink(this);
            // Item screen texts stay hidden while the panel is open; _Hide turns them back on.
            CSingleton<CItemScreenTextManager>.Instance.ShowTexts = false;

            // Recipes must be loaded before the mode switch and Refresh below, because the overlay
            // and hint searches iterate this list.
            EnsureAllPotionRecipesStored();

            RefreshIngredientsAreaLabel();

            if (m_CurrMode == EMakingMode.NOT_DEF)
            {
                OnInventorySelect();
            }
            // The list opens at its top (the bar's value 1).
            m_ItemGridScrollbar.value = 1f;

            Refresh();

            YGUICanvas.OnPotionMakingPanelToggled.Invoke(true);

            // The grid is refreshed now and again on the next frame.
            StartCoroutine(RefreshGridDelayed());

            // Paired with the Unsubscribe in _Hide, so OnRecipeCrafted only runs while the panel
            // is open.
            WorldUpdateSubscription.Subscribe<CmdCraft.Response>(OnRecipeCrafted);
        }



        private void _Hide()
        {
            if (!m_IsActive)
            {
                return;
            }

            m_IsActive = false;

            g.InputFocus.PopSink(this);

            // Slots are cleared without per-slot redraws, since the panel is being hidden.
            RemoveAllIngredients();
            m_CurrentRecipe = null;
            m_CurrentRecipeIsKnown = false;
            g.Tooltip.Hide();

            gameObject.SetActive(false);
            CSingleton<CItemScreenTextManager>.Instance.ShowTexts = true;

            g.YHotbar.ReactivateSelectedHotbarSlot(true);


            CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
           
            YGUICanvas.OnPotionMakingPanelToggled.Invoke(false);

            WorldUpdateSubscription.Unsubscribe<CmdCraft.Response>(OnRecipeCrafted);
        }



        private void _SetButtonColor(Button button, Color color)
        {
            // ColorBlock is a struct returned by value, so it is edited as a copy and assigned
            // back for the change to reach the button.
            ColorBlock colors;
            colors = new ColorBlock();
            colors = button.colors;
            colors.normalColor = color;
            button.colors = colors;
        }

        /// <summary>
        /// Reads m_EnoughIngredsToCraft, so it must run after RefreshIngredientCountAndOverlay.
        /// </summary>
        private void RefreshHintText()
        {
            var langManager = LanguageManager.Instance;

            var firstBaseEssLoc = m_IngredientsContent[0].ContentProto;

            if (m_CurrMode == EMakingMode.CREATING_KNOWN)
            {

                if (m_CurrentRecipe == null)
                {
                    m_HintText.text = langManager.GetTextValue("gui.potionMakingPanel.hint.selectKnownPotion");
                }
                else 
                {
                    if (m_EnoughIngredsToCraft)
                    {
                        // With a recipe and enough ingredients, the hint shows the result item's
                        // description, or nothing if the result slot is empty.
                        if (m_ItemContent.ContentProto == null)
                        {
                            m_HintText.text = string.Empty;
                        }
                        else
                        {
                            m_HintText.text = m_ItemContent.ContentProto.DescriptionTr;
                        }

                    }
                    else
                    {
                        m_HintText.text = langManager.GetTextValue("gui.potionMakingPanel.hint.lowOnSomeIngreds");
                    }
                }
            }
            else // EXPERIMENT MODE
            {

                // In order: a matched recipe (known or not), then an empty slot 0, then a search
                // for any recipe that uses slot 0's item.
                m_HintText.enabled = true;

                if (m_CurrentRecipe != null)
                {
                    if (m_CurrentRecipeIsKnown)
                    {
                        if (m_EnoughIngredsToCraft)
                        {
                            m_HintText.text = string.Format(langManager.GetTextValue("gui.potionMakingPanel.hint.recipeTriedAlreadyKnown"), m_CurrentRecipe.NameTr);
                        }
                        else
                        {
                            m_HintText.text = string.Format(langManager.GetTextValue("gui.potionMakingPanel.hint.recipeTriedAlreadyKnownLowOnIngreds"), m_CurrentRecipe.NameTr);
                        }
                    }
                    else
                    {
                        m_HintText.text = langManager.GetTextValue("gui.potionMakingPanel.hint.recipeTriedMakesSense");
                        if (!m_EnoughIngredsToCraft)
                        {
                            // The suffix is appended only when the untried combination is short of
                            // ingredients.
                            m_HintText.text += " ";
                            m_HintText.text += langManager.GetTextValue("gui.potionMakingPanel.hint.recipeTriedMakesSense.suffix");
                        }
                    }

                }
                else if (firstBaseEssLoc == null)
                {
                    m_HintText.text = langManager.GetTextValue("gui.potionMakingPanel.hint.noBaseEssenceAdded");
                }
                else
                {
                    int ingredCount = 0;
                    
                    Recipe mentionedRecipe = IngredientUsedInAnyPotion(firstBaseEssLoc, out ingredCount);

                    if (mentionedRecipe == null)
                    {
                        m_HintText.text = string.Format(langManager.GetTextValue("gui.potionMakingPanel.hint.essenceNotUsedInAnyPotion"), firstBaseEssLoc.NameTr);
                    }
                    else if (RecipeIsKnown(mentionedRecipe))
                    {
                        m_HintText.text = string.Format(langManager.GetTextValue("gui.potionMakingPanel.hint.essenceTriedPartOfKnownRecipe"), firstBaseEssLoc.NameTr, mentionedRecipe.NameTr);
                    }
                    else
                    {
                        m_HintText.text = string.Format(langManager.GetTextValue("gui.potionMakingPanel.hint.baseEssenceMakesSenseNeedsOtherIngred"), firstBaseEssLoc.NameTr);
                    }

                }

            }
        }

        /// <summary>
        /// Returns the first recipe, in list order, with an ingredient the prototype fits; count is
        /// that ingredient's required amount. For recipes [A needs 2 water, B needs 1 water] and
        /// water, it returns A with count 2. It returns null with count 0 when nothing matches.
        /// </summary>
        private Recipe IngredientUsedInAnyPotion(ItemPrototype proto, out int count)
        {
            count = 0;
            foreach (Recipe recipe in m_AllPotionRecipes)
            {
                count = GetIngredientCountInRecipe(recipe, proto);
                if (count > 0)
                    return recipe;
            }
            return null;
        }

        #endregion PANEL AS WHOLE

        #region INVENTORY MANIPULATION

        private void EnsureAllPotionRecipesStored()
        {
            if (m_AllPotionRecipes == null || m_AllPotionRecipes.Count == 0)
            {
                m_AllPotionRecipes = new List<Recipe>();
                foreach (var recipe in g.DB.Recipes)
                {
                    // The break keeps a recipe from being added twice when several of its
                    // workstation entries match.
                    for (int i = 0; i < recipe.Workstations.Length; i++)
                    {
                        if (recipe.Workstations[i].Workstation.ID == m_Workstation.ID)
                        {
                            m_AllPotionRecipes.Add(recipe);
                            break;
                        }                            
                    }
                }
            }
        }

        public void RefreshGrid(bool delayed = false)
        {
            if (delayed)
            {
                StartCoroutine(RefreshGridDelayed());
                return;
            }

            // Only EXPERIMENT shows the inventory grid; CREATING_KNOWN and NOT_DEF show the recipe
            // grid.
            if (m_CurrMode == EMakingMode.EXPERIMENT)
            {
                m_RecipesGrid.gameObject.SetActive(false);
                m_InventoryGrid.gameObject.SetActive(true);
                // The scrollbar reads 1 at the top, so 1 - value turns it into an offset from the
                // top. For example, a value of 0.25 is passed as 0.75.
                m_InventoryGrid.PopulateGrid(1f - m_ItemGridScrollbar.value);
            }
            else // recipes
            {
                m_RecipesGrid.gameObject.SetActive(true);
                m_InventoryGrid.gameObject.SetActive(false);
                m_RecipesGrid.PopulateGrid(1f - m_ItemGridScrollbar.value);
            }
        }

        private IEnumerator RefreshGridDelayed()
        {
            RefreshGrid();
            // The second refresh runs one frame later.
            yield return null;
            RefreshGrid();
        }

        /// <summary>
        /// Order matters: RefreshIngredientCountAndOverlay recomputes m_EnoughIngredsToCraft first,
        /// so the create button, the result overlay and the hint read the fresh value.
        /// SetPotionToCreate runs the same steps in the same order.
        /// </summary>
        public void Refresh()
        {
            RefreshIngredientCountAndOverlay();
            RefreshGridButtons();
            RefreshCreateButton();
            RefreshResRecipeAvailability();
            RefreshHintText();
        }

        private void RefreshCreateButton()
        {
            // Creating needs both a matched recipe and enough of every ingredient.
            if (m_CurrentRecipe != null && m_EnoughIngredsToCraft)
            {
                m_CreateButton.interactable = true;
            }
            else
            {
                m_CreateButton.interactable = false;
            }
        }

        private void RefreshGridButtons()
        {
            m_InventoryToggle.GetComponent<Image>().color = (m_CurrMode == EMakingMode.EXPERIMENT) ? m_TabBcgColorActive : m_TabBcgColorNonactive;
            m_RecipesToggle.GetComponent<Image>().color = (m_CurrMode == EMakingMode.CREATING_KNOWN) ? m_TabBcgColorActive : m_TabBcgColorNonactive;

            // Each toggle must have a child named "Text", whose label colour follows the active
            // tab.
            m_InventoryToggle.transform.Find("Text").GetComponent<Text>().color = 
                (m_CurrMode == EMakingMode.EXPERIMENT) ? m_TabTextColorActive : m_TabTextColorNonactive;

            m_RecipesToggle.transform.Find("Text").GetComponent<Text>().color = 
                (m_CurrMode == EMakingMode.CREATING_KNOWN) ? m_TabTextColorActive : m_TabTextColorNonactive;
        }

        private void RefreshIngredientCountAndOverlay()
        {
            // Starts true; any slot that falls short clears it. Null slots and empty slots leave
            // it unchanged.
            m_EnoughIngredsToCraft = true;

            foreach (var ingredSlot in m_IngredientsContent)
            {
                if (ingredSlot == null)
                {
                    continue;
                }

                if (ingredSlot.Ingredient == null && ingredSlot.Content == null)
                {
                    ingredSlot.ParentSlot.Overlay.enabled = false;
                    ingredSlot.ShowCount(string.Empty);
                }
                else
                {
                    bool enoughHere = false;

                    // Evaluate count of ingredients we have in our inventory (so each ingreadient - let's say Water - must have different count = how many is in your inventory)
                    int requiredIngredCount = 0;
                    int playerHasIngredIngType = 0;
                    if (m_CurrMode == EMakingMode.CREATING_KNOWN)
                    {
                        // Known mode compares the recipe ingredient's required count with the
                        // summed count of every inventory item that fits it.
                        requiredIngredCount = ingredSlot.Ingredient.Count;

                        playerHasIngredIngType = GetAvailableItemsForIngredient(ingredSlot.Ingredient, g.Player.Inventory);

                        // Show how many we have in total inventory next to required item image
                        if (requiredIngredCount > 0)
                        {
                            // For example, if 3 are required and 2 are owned, the label is "2/3"
                            // wrapped in a red rich-text tag, and the slot is not enough.
                            string showOwned = playerHasIngredIngType.ToString() + @"/" + requiredIngredCount.ToString();

							if (requiredIngredCount > playerHasIngredIngType)
                            {
                                showOwned = @"<color=red>" + showOwned + @"</color>";
                            }

                            ingredSlot.ShowCount(showOwned);

                            if (requiredIngredCount <= playerHasIngredIngType)
                                enoughHere = true;
                        }
                        else
                        {
							// An ingredient requiring 0 counts as satisfied, with no label.
							enoughHere = true;
                            ingredSlot.ShowCount(string.Empty);
                        }
                    }
                    else
                    { // Experiment mode || NOT_DEF

                        if (m_CurrentRecipe != null)
                        {
                            // Compares what CountStacks returns for the slot's prototype with the
                            // amount the matched recipe needs of it.
                            playerHasIngredIngType = g.Player.Inventory.CountStacks(ingredSlot.ContentProto);
                            requiredIngredCount = GetIngredientCountInRecipe(m_CurrentRecipe, ingredSlot.ContentProto);

                            string showOwned = playerHasIngredIngType.ToString() + @"/" + requiredIngredCount.ToString();

                            if (requiredIngredCount > playerHasIngredIngType)
                            {
                                showOwned = @"<color=red>" + showOwned + @"</color>";
                            }

                            ingredSlot.ShowCount(showOwned);

                            if (requiredIngredCount <= playerHasIngredIngType)
                                enoughHere = true;
                        }
                        else
                        {
                            // With no matched recipe, the slot shows "?" if some recipe uses the
                            // item and nothing otherwise. Either way it counts as enough, so no
                            // overlay appears.
                            Recipe mentionedRecipe = IngredientUsedInAnyPotion(ingredSlot.ContentProto, out requiredIngredCount);

                            if (mentionedRecipe != null)
                            {
                                enoughHere = true;

                                ingredSlot.ShowCount("?");
                            }
                            else
                            {
                                enoughHere = true;
                                ingredSlot.ShowCount(string.Empty);
                            }


                        }

                    }

                    if (enoughHere == false)
                    {
                        m_EnoughIngredsToCraft = false;
                    }


                    // The overlay is shown exactly when this slot lacks ingredients.
                    ingredSlot.ParentSlot.Overlay.enabled = false == enoughHere;
                }
            }
        }

        private void RefreshResRecipeAvailability()
        {
            // An unknown or missing recipe never greys out the result slot; only a known recipe
            // short on ingredients does.
            if (m_CurrentRecipe == null || !m_CurrentRecipeIsKnown)
            {
                m_ItemContent.ParentSlot.Overlay.enabled = false;
            }
            else
            {
                m_ItemContent.ParentSlot.Overlay.enabled = !m_EnoughIngredsToCraft;
            }
        }

        private void RefreshIngredientsAreaLabel()
        {
            var langManager = LanguageManager.Instance;

            // NOT_DEF falls through to the experiment label.
            if (m_CurrMode == EMakingMode.CREATING_KNOWN)
            {
                m_IngredientsLabel.text = langManager.GetTextValue("gui.potionMakingPanel.ingredientsLabel.makingKnownRecipe");
            }
            else
            {
                m_IngredientsLabel.text = langManager.GetTextValue("gui.potionMakingPanel.ingredientsLabel.experiment");
            }
        }


        #endregion INVENTORY MANIPULATION



        #region INGREDIENTS

        private void RemoveAllIngredients()
        {
            // No redraw happens per slot, but each removal still recomputes the matched recipe.
            // Callers refresh afterwards as needed.
            for (int i = 0; i < m_IngredientsContent.Length; i++)
            {
                RemoveIngredient(i, refresh: false);
            }
        }

        public void RemoveIngredient(ItemPrototype item)
        {
            // Removes every slot holding this prototype, and each removal refreshes the panel.
            for (int i = 0; i < m_IngredientsContent.Length; i++)
            {
                if (m_IngredientsContent[i].Content == item)
                {
                    RemoveIngredient(i);
                }
            }
        }

        public void RemoveIngredient(Recipe.Ingredient item)
        {
            for (int i = 0; i < m_IngredientsContent.Length; i++)
            {
                if (m_IngredientsContent[i].Ingredient == item)
                {
                    RemoveIngredient(i);
                }
            }
        }

        public void RemoveIngredient(int ingrIdx, bool refresh = true)
        {
            // Clears the slot first, so the recipe search below only sees the remaining slots.
            m_IngredientsContent[ingrIdx].ClearContentNonRecursive();
            m_IngredientsContent[ingrIdx].ShowCount(string.Empty);

            SetPotionToCreateBasedOnChosenIngreds();

            if (refresh)
            {
                Refresh();
            }
        }

        public void AddIngredient(ItemPrototype item, int slotIdx = -1, bool setContent = true)
        {
            if (item != null)
            {
                // -1 means pick the slot from the item's prototype.
                if (slotIdx == -1)
                {
                    slotIdx = GetProperIngredSlot(item);
                }

                if (slotIdx == -1)
                {
                    return;
                }

                // Passing setContent false skips filling the slot but still refreshes and
                // recomputes the recipe.
                if (setContent)
                {
                    m_IngredientsContent[slotIdx].SetContentNonRecursive(item);
                }
            }

             // Also runs for a null item.
             Refresh();

            // Runs after Refresh; when a recipe matches, SetPotionToCreate then redraws the
            // counts, button and hint again.
            SetPotionToCreateBasedOnChosenIngreds();
        }

        /// <summary>
        /// After a craft response, clears slots whose items ran out. Content slots clear when
        /// CountStacks is 0 or less; recipe-ingredient slots clear when no fitting item remains.
        /// </summary>
        private void OnRecipeCrafted(CmdCraft.Response resp)
        {
            for (int i = 0; i < m_IngredientsContent.Length; i++)
            {
                if (m_IngredientsContent[i].Content != null)
                {
                    if (g.Player.Inventory.CountStacks(m_IngredientsContent[i].ContentProto) <= 0)
                    {
                        m_IngredientsContent[i].ClearContentNonRecursive();
                    }
                }
                else if (m_IngredientsContent[i].Ingredient != null)
                {
                    int availableItems = GetAvailableItemsForIngredient(m_IngredientsContent[i].Ingredient, g.Player.Inventory);

                    if (availableItems == 0)
                    {
                        m_IngredientsContent[i].ClearContentNonRecursive();
                    }
                }
            }
            Refresh();

            // In EXPERIMENT the slots may have changed, so the matched recipe is searched again.
            if (m_CurrMode == EMakingMode.EXPERIMENT)
            {
                SetPotionToCreateBasedOnChosenIngreds();
            }
        }



        #endregion INGREDIENTS



        #region RESULTING_POTION

        #endregion RESULTING_POTION



        /// <summary>
        /// Resets the recipe state along with the result slot.
        /// </summary>
        private void RemoveResultingPotion()
        {
            m_CurrentRecipe = null;
            m_CurrentRecipeIsKnown = false;

            m_ItemContent.RemoveContent();
            m_PotionItem = null;
        }

        public void SetPotionToCreate(Recipe recipe, bool setIngredients = true, bool markAsKnown = false)
        {
            var itemOrContainer = recipe.ItemProduct.Item;

            m_CurrentRecipe = recipe;

            // markAsKnown can only set the flag, never clear it. Otherwise the flag keeps whatever
            // value it already had, which SetPotionToCreateBasedOnChosenIngreds sets before
            // calling.
            if (markAsKnown)
            {
                m_CurrentRecipeIsKnown = true;
            }

            m_ItemContent.SetContent(itemOrContainer, m_CurrentRecipeIsKnown);

            if (setIngredients)
            {
                // Slots are filled in recipe order; slots beyond the recipe's ingredient count are
                // cleared. For example, with 2 ingredients and 3 slots, slots 0 and 1 are set and
                // slot 2 is cleared.
                for (int i = 0; i < m_IngredientsContent.Length; i++)
                {
                    if (i < m_CurrentRecipe.Ingredients.Length)
                    {
                        m_IngredientsContent[i].SetContent(m_CurrentRecipe.Ingredients[i]);
                    }
                    else
                    {
                        m_IngredientsContent[i].ClearContentNonRecursive();
                    }
                }
            }

            // The same steps as Refresh, except the tab colours.
            RefreshIngredientCountAndOverlay();
            RefreshCreateButton();
            RefreshResRecipeAvailability();
            RefreshHintText();
        }

        private void SetPotionToCreateBasedOnChosenIngreds()
        {
            // Collects each inventory item whose prototype equals some slot's content into the
            // scratch buffer. It then picks the first recipe those items can craft, or for which
            // every component is present at least once. Entries left null in the buffer stand for
            // nothing.
            Recipe currentRecipe = null;

            // RECALCULATE RESULT & Inventory
            if (m_AllPotionRecipes == null || m_AllPotionRecipes.Count == 0)
            {
                // Without loaded recipes the previous result is kept untouched.
                return;
            }

            ArrayUtility.Fill(_tmpIngredients, null);

            int i = 0;

            foreach (var ingrItem in g.Player.Inventory.AllItems)
            {
                foreach (var ingrSlot in m_IngredientsContent)
                {
                    if (ingrItem.Prototype == ingrSlot.Content)
                    {

                        _tmpIngredients[i++] = ingrItem;
                        // The break adds each inventory item only once, even when two slots hold
                        // the same prototype.
                        break;
                    }
                }
            }

            ItemArrayWrapper ingredientArrayProxy = new ItemArrayWrapper(_tmpIngredients);

            foreach (Recipe recipe in m_AllPotionRecipes)
            {                
                bool ingredientsMakeRecipe = DoIngredsMakeRecipe(recipe, ingredientArrayProxy, out var ingrAmountForRecipe);

                if (ingredientsMakeRecipe)
                {
                    currentRecipe = recipe;
                    break;
                }

                // A recipe that cannot be crafted yet still matches when every component is
                // present at least once, so the player sees the potion these items lead to.
                if (ingrAmountForRecipe)
                {
                    currentRecipe = recipe;
                    break;
                }
            }
            

            m_CurrentRecipe = currentRecipe;
            m_CurrentRecipeIsKnown = false;

            // No match clears the result without any refresh; callers refresh afterwards.
            if (m_CurrentRecipe == null)
            {
                m_ItemContent.RemoveContent();
                m_PotionItem = null;
                return;
            }

            // Set here and kept, because SetPotionToCreate is called with markAsKnown false.
            m_CurrentRecipeIsKnown = RecipeIsKnown(m_CurrentRecipe);
            SetPotionToCreate(currentRecipe, setIngredients: false, markAsKnown: false);
        }

        private int GetProperIngredSlot(ItemPrototype proto)
        {
            // Items whose prototype ID equals 2343 go to slot 1; every other item goes to slot 0.
            if ((int)proto.ID == 2343)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        private bool RecipeIsKnown(Recipe recipe)
        {
            var player = ylands.g.Player;
            var knowHow = player.KnowHow;

            // A recipe counts as known only if EvaluateRecipes, given the player's known recipes
            // and inventory, returns an option with its ID.
            foreach (Crafting.Option option in Crafting.EvaluateRecipes(knowHow.KnownRecipes, player.Inventory, null))
            {
                if (option.Recipe.ID == recipe.ID)
                    return true;
            }

            return false;
        }

        private bool DoIngredsMakeRecipe(Recipe rec, ItemArrayWrapper ingredientArrayProxy, out bool bHaveAtLeastOneOfEachIngredient)
        {
            Crafting.Option option = Crafting.EvaluateRecipe(rec, ingredientArrayProxy, null);

            // The out flag is true when every entry of ComponentCounts is nonzero. The return
            // value is true when the evaluated option's Count is above 0.
            bHaveAtLeastOneOfEachIngredient = true;

            for (int i = 0; i < option.ComponentCounts.Length; i++)
            {
                if (option.ComponentCounts[i] == 0)
                {
                    bHaveAtLeastOneOfEachIngredient = false;
                    break;
                }
            }

            return option.Count > 0;
        }

        private int GetAvailableItemsForIngredient(Recipe.Ingredient ingredient, ItemArrayWrapper container)
        {
            int itemCount = 0;
            // Sums the stack sizes of all fitting items; for example, stacks of 5 and 3 give 8.
            foreach (Item item in container.AllItems)
            {
                if (Crafting.FitsIngredient(ingredient, item.Prototype))
                {
                    itemCount += item.Count;
                }
            }

            return itemCount;
        }

        private int GetIngredientCountInRecipe(Recipe recipe, ItemPrototype item)
        {
            // Returns the required count of the first ingredient the prototype fits, or 0 when
            // none fits.
            foreach (var ingred in recipe.Ingredients)
            {
                if (Crafting.FitsIngredient(ingred, item))
                {
                    return ingred.Count;
                }
            }

            return 0;
        }




        #region BUTTON CALLBACKS

        public void OnInventorySelect()
        {
            // Switching modes clears the slots and result, scrolls the list to the top and
            // redraws. On first use the grid refresh repeats on the next frame.
            if (m_CurrMode == EMakingMode.EXPERIMENT)
                return;

            m_CurrMode = EMakingMode.EXPERIMENT;

            RefreshIngredientsAreaLabel();

            RemoveAllIngredients();
            RemoveResultingPotion();
            m_ItemGridScrollbar.value = 1f;

            Refresh();

            RefreshGrid(delayed: !m_InventoryShown);
            m_InventoryShown = true;

        }

        public void OnRecipesSelect()
        {
            if (m_CurrMode == EMakingMode.CREATING_KNOWN)
                return;

            m_CurrMode = EMakingMode.CREATING_KNOWN;

            RefreshIngredientsAreaLabel();

            RemoveAllIngredients();
            RemoveResultingPotion();
            m_ItemGridScrollbar.value = 1f;
                    
            Refresh();

            RefreshGrid(delayed: !m_RecipesShown);
            m_RecipesShown = true;
        }

        public void OnCreatePressed()
        {
            if (m_CurrentRecipe != null)
            {
                // Crafts one potion. The refresh 0.2 seconds later comes on top of the one
                // OnRecipeCrafted runs on the response.
                CmdCraft.Fire(m_CurrentRecipe, 1);
                StartCoroutine(DelayedRefresh());
            }
        }


        private IEnumerator DelayedRefresh()
        {
            yield return YieldersUtil.WaitForSeconds(0.2f);

            Refresh();
        }

        public void OnClosePressed()
        {
            g.PanelManager.GoBackInPanelSuccession();
        }

        #endregion BUTTON CALLBACKS



        #region DEPRECATED
        #endregion DEPRECATED

        #region INPUT


        /// <summary>
        /// The cursor stays visible while this panel holds input focus.
        /// </summary>
        bool InputSink.HasCursor { get { return true; } }

        void InputSink.OnFocusChange(InputSinkFocusChange change)
        {
        }

        /// <summary>
        /// Returns false for every frame input without handling it.
        /// </summary>
        bool InputSink.ProcessInput(FrameInput input)
        {
            return false;
        }

        #endregion INPUT

        #region SCROLLBAR

        public void OnItemGridScrollbarChange()
        {
            // Repopulates the grid at the scrollbar's new offset.
            RefreshGrid();
        }

        #endregion SCROLLBAR
    }
}
