/*
 * Drives the character panel, which has three tabs (inventory, crafting, catalog), each backed by
 * its own slot grid; the mode is never stored and is read back from which grid is ActiveGrid.
 * Opening runs _Show, which saves the HUD visibility, applies any workstation or stored container,
 * picks a grid and populates it. Closing runs _Hide, which reverses those steps. Filter buttons
 * and the search field feed an uppercase search string and a Tag into the active grid, and
 * RefreshSearchHintText reads that same filter state to build its label. A container shown beside
 * the grid is tracked by uid through a world-update subscription, and can be stored so it reopens
 * when the panel returns inside another panel's chain. Player callbacks are wired in OnEnable and
 * OnDisable, so they only fire while the panel object is active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ylands.gui
{
	/// <summary>
	/// Implements InputSink so the panel receives per-frame input through ProcessInput, in addition
	/// to the ProcessEvents polling inherited from CGUIPanel.
	/// </summary>
	public class YGUICharPanel : CGUIPanel, InputSink
	{
		/// <summary>
		/// CurrentMode is derived from ActiveGrid rather than stored, so a mode change always goes
		/// through assigning a grid.
		/// </summary>
		public enum EMode
		{
			INVENTORY,
			CRAFTING,
			CATALOG
		}

		#region editor fields
		public YGUISlotGridInventory m_InventoryGrid;
		public YGUISlotGridCatalog m_CatalogGrid;
		public YGUISlotGridCrafting m_CraftingGrid;

		public Scrollbar m_ItemGridScrollbar;
		public Text m_CharName;
		public Text m_CharStatusText;
		public Text m_SearchHintText;
		public YGUICraftingOutput m_CraftingOuput;
		public YGUIWorkstationArea m_WorkstationArea;

		public GameObject m_CategoriesFilterBottom;
		public GameObject m_CategoriesFilterBottomCrafting;
		public GameObject m_CategoriesFilterBottomEmpty;
		public GameObject m_CategoriesFilterRight;
		public GameObject m_CategoriesFilterRightEmpty;
		public CanvasGroup m_CanvasGroup;

		public Button m_GameLogicButton;

		public InputField m_SearchField;
		#endregion

		/// <summary>
		/// Holds the selected class filter, where Tag.Invalid means no class. SwitchToMode resets
		/// it, SwitchToNamedFilter sets it, and RefreshSearchHintText reads it to decide whether to
		/// show a category label.
		/// </summary>
		Tag m_CurrentSortingClass;
		bool m_ReselectPrevClassActive = false;
		/// <summary>
		/// Guards _Show and _Hide so repeated calls do nothing. ShowContainerPanel and
		/// HandlePlrStateChange also read it to tell whether the panel is on screen.
		/// </summary>
		bool m_IsActive = false;
		/// <summary>
		/// Starts true, so outside the catalog no category label appears until a filter is chosen.
		/// SwitchToNamedFilter and OnSearchFieldChange both clear it together with
		/// m_ShowingAllObjects.
		/// </summary>
		bool m_ShowingAllItems = true;

		#region mode buttons
		public Button m_InventoryButton;
		public Button m_CraftingButton;
		public Button m_CatalogButton;

		public Color m_TabBcgColorActive;
		public Color m_TabBcgColorNonactive;
		public Color m_TabTextColorActive;
		public Color m_TabTextColorNonactive;
		public Text m_CraftButtonText;
		#endregion

		#region button pressing
		public Button m_FilterButtonAll;

		public Text m_SearchHintLocationText;
		/// <summary>
		/// Backing field for ActiveFilterButton. It stays null until the first _Show selects the
		/// All button.
		/// </summary>
		Button m_SelectedFilterButton = null;
		/// <summary>
		/// Set for 0.1 s after the search field ends editing, and passed to ProcessInputCommon
		/// during that window.
		/// </summary>
		bool m_IngoreInput;
		bool m_ShowingAllObjects;
		#endregion

		bool m_PanelShrunk = false;

		#region container stuff
		public GameObject m_ContainerPanel;
		public YGUISlotGridContainer m_ContainerGrid;
		public YGUISlotGridEquip m_EquipmentGrid;
		public Text m_ContainerName;
		/// <summary>
		/// The container shown right now. HideContainerPanel clears it, and StoredActiveContainer
		/// keeps a copy across a hide so the next _Show can reopen it.
		/// </summary>
		ContainerModule m_ActiveContainer = null;
		/// <summary>
		/// Compared against the ids of destroyed entities in OnEntityDestroy. It is reset to
		/// Yuid.Empty when the container panel hides.
		/// </summary>
		Yuid m_ContainerUid;

		ContainerModule m_ActiveContainerStored = null;
		#endregion

		/// <summary>
		/// HUD visibility captured by _Show and restored unchanged by _Hide.
		/// </summary>
		YGUICanvas.EHUDState m_OrigHudVisState;

		public Image m_IconInventory;
		public Image m_IconCrafting;
		public Image m_IconCatalog;

		public GameObject m_CharacterContent;
		public GameObject m_CraftingContent;

		public Button[] m_CatalogCategoryButts;
		public Button[] m_CatalogCategoryEditModeButts;
		public Button[] m_ExtraButtons;

		public Button m_SearchFieldButton;
		public Button m_CloseButton;

		static UiDropHandler s_inventoryDropHandler;
		static UiDropHandler s_favsDropHandler;

		#region properties
		/// <summary>
		/// Set by callers before the panel opens. A non-null value makes _Show start in crafting
		/// mode with the workstation area, and _Hide clears it so the next plain open does not.
		/// </summary>
		public WorkstationModule ActiveWorkstation { get; set; }
		#endregion

		#region properties
		/// <summary>
		/// Null until the first SwitchToMode or Force call. CurrentMode throws while it is null, so
		/// code that may run earlier checks it first.
		/// </summary>
		public YGUISlotGridCharPanelBase ActiveGrid { get; private set; }
		#endregion

		#region FirstTimeInit
		/// <summary>
		/// Runs on every open (see OnOpenOrClose), and the base result decides whether the setup
		/// below runs at all.
		/// </summary>
		protected override bool FirstTimeInit()
		{
			if (!base.FirstTimeInit()) {
				return false;
			}

			// sync visibility
			m_InventoryGrid.gameObject.SetActive(false);
			m_CatalogGrid.gameObject.SetActive(false);
			m_CraftingGrid.gameObject.SetActive(false);
			base.gameObject.SetActive(true);

			m_CharName.text = g.Player.Name.ToUpper();
			m_SearchField.text = string.Empty;
			m_CharStatusText.text = LanguageManager.Instance.GetTextValue("actor.states.feelingFine");

			// The submitted string is ignored; the listener only triggers the short cancel-key
			// suppression in OnInputFieldEditStop.
			m_SearchField.onEndEdit.AddListener((string a) => {
				OnInputFieldEditStop(this.m_SearchField);
			});

			// init drop destination handlers
			YGUIPanelButton invBtn = m_InventoryButton.GetComponentInParent<YGUIPanelButton>();
			// Drop handlers are called with onlyCheck true to ask whether a drop would be
			// accepted, and with false to perform it. Returning true accepts the drop. Here a
			// catalog entry that yields an item opens the claim-count dialog.
			invBtn.DropHandler = (self, dropped, onlyCheck) => {
				// we need the dropped item to be a catalog entry to be able to buy it
				YGUISlotContentCatalog catalogContent = dropped as YGUISlotContentCatalog;
				if (catalogContent == null) {
					return false;
				}

				HotbarSlotData data = catalogContent.Entry.CreateHotbarSlotData();
				if (data.Item == null) {
					return false;
				}

				if (!onlyCheck) {
					ClaimCatalogItem(data.Item);
				}

				return true;
			};

			// Looked up by child object name, so the hierarchy must contain an object named
			// exactly this.
			var favoritesHintText = MiscExtensions.FindChildRecursive(this.transform, "Filter Button Favorites");
			YGUIPanelButton favBtn = favoritesHintText.GetComponent<YGUIPanelButton>();
			favBtn.DropHandler = (self, dropped, onlyCheck) => {
				YGUISlotContentCatalog catalogContent = dropped as YGUISlotContentCatalog;
				if (catalogContent == null) {
					return false;
				}

				// we need the dropped item to support favoriting
				if (catalogContent.Entry == null || !catalogContent.Entry.SupportsFavoriting) {
					return false;
				}

				// An accepted drop on Favorites flips the entry's favorite state and redraws its
				// star symbol on the dragged content.
				if (!onlyCheck) {
					catalogContent.Entry.ToggleFavorite();
					catalogContent.RefreshFavoriteSymbol();
				}

				return true;
			};

			return true;
		}
		#endregion

		#region Open / close
		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);
			// On open, a stored container is dropped when no other panel is active, so a fresh
			// open does not reappear with an old container. This must run before _Show, which
			// reads StoredActiveContainer.
			if (open) {
				FirstTimeInit();
				if (CGUIPanel.s_ActivePanel == null) {
					ReleaseCurrentActiveContainer();
				}
				_Show();
				YGuiUtility.UpscaleGUIForLargerResolutions(transform, 1.5f);
			}
			else {
				// On close, the stored container is kept only while another panel is being
				// enabled. That is the same condition under which _Hide stores the current
				// container, so the two checks pair up.
				if (CGUIPanel._panelBeingEnabled == null) {
					ReleaseCurrentActiveContainer();
				}
				_Hide();
			}

			YGUICanvas.OnCharPanelToggled(open);
		}

		/// <summary>
		/// Returns the hovered catalog entry only when the search field is not focused and the
		/// entry supports favoriting, and null otherwise. This keeps the favorite key from acting
		/// while the user is typing a search.
		/// </summary>
		public ICatalogEntry GetEntryToFavorite()
		{
			if (!IsSearchFieldFocused()) {
				var catalogContent = YGUISlotContent.ContentHoveredOver as YGUISlotContentCatalog;
				if (catalogContent != null) {
					var entry = catalogContent.Entry;
					if (entry != null && entry.SupportsFavoriting) {
						return entry;
					}
				}
			}

			return null;
		}

		public bool IsSearchFieldFocused()
		{
			var currSel = EventSystem.current.currentSelectedGameObject;
			if (currSel != null && currSel == m_SearchField.gameObject) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Per-frame polling. A tab key matching the current mode closes the panel, while any other
		/// tab key switches mode. Both paths return early, skipping scrolling, hotbar handling and
		/// the base processing for that frame.
		/// </summary>
		public override void ProcessEvents()
		{
			// check for special shortcut keys
			if (!IsSearchFieldFocused()) {
				if (IsATPressed(ActionTrigger.TOGGLE_INVENTORY)) {
					if (CurrentMode == EMode.INVENTORY) {
						g.PanelManager.GoBackInPanelSuccession();
					}
					else {
						OnSetModeInventory();
					}

					return;
				}
				else if (IsATPressed(ActionTrigger.TOGGLE_CRAFTING)) {
					if (CurrentMode == EMode.CRAFTING) {
						g.PanelManager.GoBackInPanelSuccession();
					}
					else {
						OnSetModeCrafting();
					}

					return;
				}
			}

			var entry = GetEntryToFavorite();
			if (entry != null) {
				if (IsATPressed(ActionTrigger.FAVORITE_FOCUSED_ENTRY)) {
					if (YGUISlotContent.ContentHoveredOver != null) {
						YGUISlotContent.ContentHoveredOver.ToggleFavorite();
					}

					// refresh the current grid if the filter is set to favorites
					if (CatalogGrid.GetFilterMode() == CatalogFilterMode.Favorites) {
						CatalogGrid.RefreshAfterFavoriteChanged();
						CatalogGrid.PopulateGrid();
					}
				}
			}

			ScrollScrollbar(m_ItemGridScrollbar);
			EvaluateHotbarSlotChange();
			base.ProcessEvents();
		}

		/// <summary>
		/// Any non-zero wheel input moves exactly one step, whatever its size: with numberOfSteps =
		/// 5 each notch adds ±1/4 = 0.25. The &gt; 1 check keeps the divisor (numberOfSteps - 1)
		/// above zero.
		/// </summary>
		static void ScrollScrollbar(Scrollbar scrollBar)
		{
			const float step = 1f;
			float val = Input.GetAxis("Mouse ScrollWheel");

			if (val != 0f && (scrollBar.numberOfSteps > 1)) {
				scrollBar.value += step / (scrollBar.numberOfSteps - 1) * Mathf.Sign(val);
			}
		}

		/// <summary>
		/// _Hide deactivates this object, so these subscriptions only live while the panel is open.
		/// OnDisable must remove exactly the same handlers.
		/// </summary>
		void OnEnable()
		{
			ylands.g.Player.Callbacks.OnGUIStateStageChange += OnStateStageChange;
			ylands.g.Player.Callbacks.OnHpChanged += RefreshCharStateIndicator;
			ylands.g.Player.Callbacks.OnAliveStateChange += HandlePlrStateChange;
			ylands.g.Player.Callbacks.OnAttributeValueChange += HandlePassiveSkillChange;
			ylands.g.Player.Callbacks.OnActiveHotbarSlotChange += HandleHotbarChange;
		}

		void OnDisable()
		{
			ylands.g.Player.Callbacks.OnGUIStateStageChange -= OnStateStageChange;
			ylands.g.Player.Callbacks.OnHpChanged -= RefreshCharStateIndicator;
			ylands.g.Player.Callbacks.OnAliveStateChange -= HandlePlrStateChange;
			ylands.g.Player.Callbacks.OnAttributeValueChange -= HandlePassiveSkillChange;
			ylands.g.Player.Callbacks.OnActiveHotbarSlotChange -= HandleHotbarChange;
		}

		/// <summary>
		/// Reopening keeps the previous ActiveGrid, so the panel returns in the last mode unless a
		/// workstation forces crafting.
		/// </summary>
		void _Show()
		{
			if (m_IsActive) {
				return;
			}

			// Base position. A workstation moves X to 110 and a container moves it to 100.
			transform.localPosition = new Vector3(0, 35f, 0);
			m_IsActive = true;
			m_OrigHudVisState = g.YCanvasGUI.HUDVisState;
			// A fully hidden HUD is made visible while the panel is open; _Hide restores the
			// captured state.
			if (m_OrigHudVisState == YGUICanvas.EHUDState.NothingVisible) {
				g.YCanvasGUI.SetVisibility(YGUICanvas.EHUDState.HUDVisible);
			}
			m_EquipmentGrid.UnhighlightSlots();
			ResetPanelSizeAndAlpha();

			// start in crafting mode if a workstation is being opened
			if (ActiveWorkstation != null) {
				ShowWorkstationArea();
				m_CraftingGrid.SetWorkstation(ActiveWorkstation);
			}
			else if (m_WorkstationArea.IsActive) {
				HideWorkstationArea();
				m_CraftingGrid.SetWorkstation(null);
			}

			CSingleton<CItemScreenTextManager>.Instance.ShowTexts = false;
			CSingleton<YGUIIneractionHintManager>.Instance.HideHint();

			// Runs before the mode check so tab visibility matches the catalogue skill. It
			// tolerates a null ActiveGrid.
			OnCatalogueAccessChanged();

			if (ActiveGrid == null) {
				SwitchToMode(YGUICharPanel.EMode.INVENTORY);
			}
			RefreshCraftingButtonText(null);

			// Workaround for a bug: If we don't call this method with a ~bit of delay
			// we suffer from some UI layout malfunction
			if (InitedThisFrame) {
				// Invoked by method name, so renaming Populate would silently stop this delayed
				// fill.
				Invoke("Populate", 0.05f);
			}
			else {
				RefreshItemGrid();
			}

			if (m_SelectedFilterButton == null) {
				ActiveFilterButton = m_FilterButtonAll;
			}
			RefreshCharStateIndicator(g.Player);
			RefreshSearchHintText();

			// Reopens a container kept from a previous hide; otherwise makes sure the container
			// panel is closed.
			if (StoredActiveContainer != null) {
				ShowContainerPanel(StoredActiveContainer);
			}
			else {
				HideContainerPanel();
			}

			RefreshNavigation();
			RefreshModeIcons();
			CSingleton<YGUIFloatItemText>.Instance.Hide();
		}

		void _Hide()
		{
			if (!m_IsActive) {
				return;
			}

			// A drag in progress is returned to its origin before the panel is deactivated.
			if (YGUISlotContent.ContentDragged != null) {
				YGUISlotContent.ContentDragged.ReturnDraggedInst();
			}

			m_IsActive = false;
			ResetPanelSizeAndAlpha();
			g.Tooltip.Hide();
			base.gameObject.SetActive(false);
			CSingleton<CItemScreenTextManager>.Instance.ShowTexts = true;
			g.YHotbar.ReactivateSelectedHotbarSlot(true);
			CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();
			CSingleton<YGUISlotPreview>.Instance.HideSlotPreview(true);

			// if the char panel is shown as part of another panel's success chain,
			// open the container in that panel instead
			if (CGUIPanel._panelBeingEnabled != null) {
				// Must run before HideContainerPanel, which nulls m_ActiveContainer; reversing
				// them would store null.
				StoreCurrentActiveContainer();
			}
			HideContainerPanel();

			// Cleared so the next open without a workstation does not start in crafting.
			ActiveWorkstation = null;
			g.YCanvasGUI.SetVisibility(m_OrigHudVisState);
		}
		#endregion

		#region refresh methods
		void RefreshModeIcons()
		{
			m_IconInventory.gameObject.SetActive(CurrentMode == EMode.INVENTORY);
			m_IconCrafting.gameObject.SetActive(CurrentMode == EMode.CRAFTING);
			m_IconCatalog.gameObject.SetActive(CurrentMode == EMode.CATALOG);
		}

		public void RefreshSearchHintText()
		{
			var lm = LanguageManager.Instance;
			m_SearchHintText.text = lm.GetTextValue("gui.general.inputFieldSearchPlaceholder");
			m_SearchHintLocationText.text = string.Empty;

			// Outside the catalog, a label appears only when a specific class is chosen and
			// neither "all" flag is set. In the catalog, it is suppressed only for Class mode with
			// no tag. For example, the catalog in Favorites mode shows the catalog grid's own hint
			// text.
			bool isNonspecialCategory = CurrentMode != EMode.CATALOG
				? !(m_ShowingAllObjects || m_ShowingAllItems || m_CurrentSortingClass == Tag.Invalid)
				: !(m_CatalogGrid.GetFilterMode() == CatalogFilterMode.Class && m_CurrentSortingClass == Tag.Invalid);
			if (isNonspecialCategory) {
				// Item grid is now filtered by specific category/type -
				// we will display that in a frail search field label
				string prefix = null;
				// The prefix wording depends on whether a search string is active: an empty field
				// gets the plain category prefix.
				if (string.IsNullOrEmpty(m_SearchField.text)) {
					prefix = lm.GetTextValue("gui.itemList.activeCategoryPrefix");
				}
				else {
					prefix = lm.GetTextValue("gui.itemList.searchResultsFoundInCategoryPrefix");
				}

				string locCatName = null;
				if (CurrentMode != EMode.CATALOG) {
					if (m_CurrentSortingClass.IsValid) {
						locCatName = m_CurrentSortingClass.Info.NameTr;
					}
					else {
						locCatName = LanguageManager.Instance.GetTextValue("items.category.all");
					}
				}
				else {
					locCatName = m_CatalogGrid.GetLocalizedSearchHintText();
				}

				this.m_SearchHintLocationText.text = string.Format("({0} {1})", prefix, locCatName);
			}
		}

		public void ClearSearchString()
		{
			m_SearchField.text = string.Empty;
		}

		/// <summary>
		/// Grids always receive the search text in uppercase.
		/// </summary>
		string CurrentSearchString {
			get {
				return m_SearchField.text.ToUpper();
			}
		}

		/// <summary>
		/// Compares by reference, so any grid that is neither the inventory nor the crafting grid
		/// reads as CATALOG.
		/// </summary>
		public EMode CurrentMode {
			get {
				if (ActiveGrid == null) {
					throw new Exception("invalid state: no grid selected");
				}

				return ActiveGrid == m_InventoryGrid ? EMode.INVENTORY : ActiveGrid == m_CraftingGrid ? EMode.CRAFTING : EMode.CATALOG;
			}
		}

		/// <summary>
		/// Non-stackable items (max stack 1) use the free inventory slot count as the limit, so
		/// with 7 free slots the dialog ranges 1..7 and starts at 7. The callback fires the claim
		/// command only for a positive count.
		/// </summary>
		public static void ClaimCatalogItem(Item catalogItem)
		{
			int maxCount = catalogItem.Prototype.MaxStackCount;

			if (maxCount == 1) {
				maxCount = g.Player.Inventory.FreeSlotCount;
			}

			g.YCanvasGUI.ItemCountPanel.Init(1, maxCount, maxCount, catalogItem,
				delegate(Item x, int y) {
					if (y > 0) {
						CmdClaimCatalogItem.Fire(catalogItem, y);
					}
				}, false, 1);
		}

		#endregion

		/// <summary>
		/// Does nothing when the grid is already active. Otherwise it resets the filter to All,
		/// clears the search and the class, and only then calls OnSwitchToThis, so the new grid
		/// starts unfiltered.
		/// </summary>
		void SwitchToMode(EMode value)
		{
			YGUISlotGridCharPanelBase newGrid = value == EMode.CATALOG
											? m_CatalogGrid as YGUISlotGridCharPanelBase
											: value == EMode.CRAFTING
											? m_CraftingGrid as YGUISlotGridCharPanelBase
											: m_InventoryGrid as YGUISlotGridCharPanelBase;

			if (newGrid == ActiveGrid) {
				return;
			}

			// Assigned first because SetupVisualsForMode, CurrentMode and OnSwitchToThis all
			// depend on the new grid.
			ActiveGrid = newGrid;
			ActiveFilterButton = m_FilterButtonAll;
			SetupVisualsForMode(value);
			m_SearchField.text = string.Empty;
			m_CurrentSortingClass = Tag.Invalid;
			ActiveGrid.OnSwitchToThis(CurrentSearchString, m_CurrentSortingClass);

			if (value == YGUICharPanel.EMode.CRAFTING) {
				YGUICanvas.OnCrafingPanelToggled(true);
			}
			else if (value == YGUICharPanel.EMode.CATALOG) {
				YGUICanvas.OnCatalogPanelToggled(true);
			}

			// A class button pressed earlier but now hidden in this mode is replaced by a
			// simulated press of All. If no class button was ever pressed, All is pressed after
			// two frames instead.
			if (SelectedFilterClassButton) {
				if (!SelectedFilterClassButton.isActiveAndEnabled) {
					SimulateFilterButtonPress(m_FilterButtonAll.gameObject);
				}
			}
			else {
				StartCoroutine(SwitchAllFilterAfterTwoFramesCoro());
			}

			CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();
			OnCatalogueAccessChanged();
			ResetListenersAndButtons();
			RefreshButtonSelector();
		}

		/// <summary>
		/// Unlike SwitchToMode, this leaves the filter, search text and toggle events untouched; it
		/// only swaps the grid and the visuals.
		/// </summary>
		public void ForceCraftingMode()
		{
			ActiveGrid = m_CraftingGrid;
			SetupVisualsForMode(EMode.CRAFTING);
		}

		public void ForceCatalogMode()
		{
			ActiveGrid = m_CatalogGrid;
			SetupVisualsForMode(EMode.CATALOG);
		}

		/// <summary>
		/// Waits two frames before pressing All, which gives the newly activated grid and buttons
		/// time to be enabled.
		/// </summary>
		IEnumerator SwitchAllFilterAfterTwoFramesCoro()
		{
			yield return null;
			yield return null;
			SimulateFilterButtonPress(m_FilterButtonAll.gameObject);
		}

		void ShowWorkstationArea()
		{
			// Switching to crafting first means the workstation area opens on the crafting grid.
			SwitchToMode(EMode.CRAFTING);
			m_WorkstationArea.Show(ActiveWorkstation);
			transform.localPosition = new Vector3(110f, 35f, 0);
		}

		void HideWorkstationArea()
		{
			m_WorkstationArea.Hide();
		}

		void SetupVisualsForMode(EMode mode)
		{
			// Grids are populated at offset 1 - value, so a value of 1 puts the list at its start.
			m_ItemGridScrollbar.value = 1f;

			// Character content is shared by inventory and catalog; crafting shows its own
			// content.
			m_CharacterContent.SetActive(mode == EMode.INVENTORY || mode == EMode.CATALOG);
			m_CraftingContent.SetActive(mode == EMode.CRAFTING);

			m_InventoryGrid.gameObject.SetActive(mode == EMode.INVENTORY);
			m_CatalogGrid.gameObject.SetActive(mode == EMode.CATALOG);
			m_CraftingGrid.gameObject.SetActive(mode == EMode.CRAFTING);

			m_CraftingGrid.SetWorkstation(ActiveWorkstation);
			if (ActiveWorkstation != null) {
				m_WorkstationArea.RefreshHints();
			}

			ToggleCatalogCatgButtons(mode == EMode.CATALOG);

			m_InventoryButton.GetComponent<Image>().color = mode == EMode.INVENTORY ? m_TabBcgColorActive : m_TabBcgColorNonactive;
			m_CraftingButton.GetComponent<Image>().color = mode == EMode.CRAFTING ? m_TabBcgColorActive : m_TabBcgColorNonactive;
			m_CatalogButton.GetComponent<Image>().color = mode == EMode.CATALOG ? m_TabBcgColorActive : m_TabBcgColorNonactive;

			// Each tab button must have a child named "Text" for its label to be recoloured.
			m_InventoryButton.transform.Find("Text").GetComponent<Text>().color = mode == EMode.INVENTORY ? m_TabTextColorActive : m_TabTextColorNonactive;
			m_CraftingButton.transform.Find("Text").GetComponent<Text>().color = mode == EMode.CRAFTING ? m_TabTextColorActive : m_TabTextColorNonactive;
			m_CatalogButton.transform.Find("Text").GetComponent<Text>().color = mode == EMode.CATALOG ? m_TabTextColorActive : m_TabTextColorNonactive;
		}

		/// <summary>
		/// Also points the inherited wheel and right-stick scroll targets at the active grid's own
		/// scrollbar.
		/// </summary>
		void Populate()
		{
			ActiveGrid.PopulateGrid();
			m_ScrBarToScrollWMWheel = ActiveGrid.m_ScrollBar;
			m_ScrBarToScrollWRStick = ActiveGrid.m_ScrollBar;
		}

		#region panel shrinking and scaling
		/// <summary>
		/// i grows by deltaTime*10, so the lerp lasts about 0.1 s. The final call snaps to the
		/// exact target, because the loop exits before i reaches 1. revert false shrinks scale and
		/// alpha to 0.15; revert true restores both to 1.
		/// </summary>
		IEnumerator ShrunkPanel(bool revert)
		{
			Vector3 initScale = transform.localScale;
			Vector3 targetScale = revert ? Vector3.one : Vector3.one * 0.15f;
			float initAlpha = m_CanvasGroup.alpha;
			float targetAlpha = revert ? 1f : 0.15f;

			for (float i = 0; i < 1f; i += (Time.deltaTime * 10)) {
				SetPanelSizeAndAlpha(Vector3.Lerp(initScale, targetScale, i), Mathf.Lerp(initAlpha, targetAlpha, i));
				yield return null;
			}
			SetPanelSizeAndAlpha(targetScale, targetAlpha);
		}

		/// <summary>
		/// Used when the panel shows and hides so a shrink in progress never carries over.
		/// </summary>
		public void ResetPanelSizeAndAlpha()
		{
			SetPanelSizeAndAlpha(Vector3.one, 1f);
		}

		void SetPanelSizeAndAlpha(Vector3 size, float alpha)
		{
			this.transform.localScale = size;
			m_CanvasGroup.alpha = alpha;
		}
		#endregion

		#region hotbar
		void EvaluateHotbarSlotChange()
		{
			if (g.PanelManager.IsATPressed(ActionTrigger.NEXT_HOTBAR_ITEM)) {
				g.YHotbar.SelectNextSlot();
			}
			else if (g.PanelManager.IsATPressed(ActionTrigger.PREV_HOTBAR_ITEM)) {
				g.YHotbar.SelectPrevSlot();
			}
		}
		#endregion

		#region außenrum
		/// <summary>
		/// Builds one line per active condition from g.Player. Health below 0.25 reads dying, below
		/// 0.5 hurt seriously, and below 0.8 hurt, so 0.4 gives hurtSeriously. Stage indices 1 and
		/// 2 of each checked state pick the mild and severe text; any other index adds nothing. An
		/// empty result falls back to the default text.
		/// </summary>
		void RefreshCharStateIndicator(Player player)
		{
			var lm = LanguageManager.Instance;
			string defaultMsg = lm.GetTextValue("actor.states.feelingFine");
			string newString = string.Empty;
			if (g.Player == null) {
				return;
			}

			const float maxHPratio = 0.8f;
			StatisticValue hp = g.Player.GetStateValue(0);
			if (hp.Percentage < 0.25f) {
				newString = AddStateToString(newString, "actor.states.overallHP.dying");
			}
			else if (hp.Percentage < 0.5f) {
				newString = AddStateToString(newString, "actor.states.overallHP.hurtSeriously");
			}
			else if (hp.Percentage < maxHPratio) {
				newString = AddStateToString(newString, "actor.states.overallHP.hurt");
			}

			int hungrystage = g.Player.GetStateStage(1).Idx;
			if (hungrystage == 1) {
				newString = AddStateToString(newString, "actor.states.hungry");
			}
			else if (hungrystage == 2) {
				newString = AddStateToString(newString, "actor.states.starving");
			}

			int coldstage = g.Player.GetStateStage(4).Idx;
			if (coldstage == 1) {
				newString = AddStateToString(newString, "actor.states.cold");
			}
			else if (coldstage == 2) {
				newString = AddStateToString(newString, "actor.states.freezing");
			}

			int hotstage = g.Player.GetStateStage(5).Idx;
			if (hotstage == 1) {
				newString = AddStateToString(newString, "actor.states.feelingHot");
			}
			else if (hotstage == 2) {
				newString = AddStateToString(newString, "actor.states.feelingExtremelyHot");
			}

			m_CharStatusText.text = string.IsNullOrEmpty(newString) ? defaultMsg : newString;
		}

		/// <summary>
		/// Joins with a newline only after the first entry: "" plus A gives "A", then plus B gives
		/// "A\nB".
		/// </summary>
		string AddStateToString(string currStr, string stateKey)
		{
			string state = LanguageManager.Instance.GetTextValue(stateKey);

			if (!string.IsNullOrEmpty(currStr)) {
				currStr += "\n";
			}
			currStr += state;

			return currStr;
		}

		void OnStateStageChange(UnitStateStage stage, bool silent)
		{
			RefreshCharStateIndicator(g.Player);
		}
		#endregion

		#region ui logic
		/// <summary>
		/// ActiveFilterButton was last set by OnCategoryHilight, so the highlighted button becomes
		/// the remembered class button that SwitchToMode later checks.
		/// </summary>
		public void OnFilterButtonPressed(string className)
		{
			m_ItemGridScrollbar.value = 1f;

			SelectedFilterClassButton = ActiveFilterButton;
			SwitchToNamedFilter(className);
			RefreshItemGrid();
		}

		public void OnTakeAllContainerContentPressed()
		{
			CmdContainerTakeAll.Fire(this.m_ActiveContainer);
			// Hints are refreshed by method name after 0.1 s rather than immediately.
			Invoke("RefreshButtonHints", 0.1f);
		}

		/// <summary>
		/// Sends a submit event so the button reacts exactly as if the user had pressed it,
		/// including its onClick handlers.
		/// </summary>
		static void SimulateFilterButtonPress(GameObject buttonObject)
		{
			ExecuteEvents.Execute<ISubmitHandler>(
				buttonObject,
				new BaseEventData(EventSystem.current),
				ExecuteEvents.submitHandler);
		}

		/// <summary>
		/// Parses a button's filter name. A trailing [OBJECTS] or [ITEMS] marker sets the item mode
		/// and is removed. Names starting with an underscore pick special catalog filters. Any
		/// other name has a trailing '*' dropped and underscores turned into spaces before
		/// Tag.FromName; for example "A_B*" becomes "A B". A lookup exception is logged and leaves
		/// the tag Invalid.
		/// </summary>
		void SwitchToNamedFilter(string filterName)
		{
			m_ShowingAllObjects = false;
			m_ShowingAllItems = false;

			CatalogFilterMode? catalogFilter = null;
			Tag tag = Tag.Invalid;
			CatalogItemFilterMode itemFilterMode = CatalogItemFilterMode.ALL;

			if (filterName.Contains("[OBJECTS]")) {
				filterName = filterName.Remove(filterName.LastIndexOf("[OBJECTS]"), "[OBJECTS]".Length);
				itemFilterMode = CatalogItemFilterMode.OBJECTS;
			}
			else if (filterName.Contains("[ITEMS]")) {
				filterName = filterName.Remove(filterName.LastIndexOf("[ITEMS]"), "[ITEMS]".Length);
				itemFilterMode = CatalogItemFilterMode.ITEMS;
			}

			if (filterName == "_ITEMS" || filterName == "_OBJECTS") {
				tag = Tag.Invalid;
			}
			else if (filterName == "_TRENDING") {
				catalogFilter = CatalogFilterMode.Trending;
			}
			else if (filterName == "_FAVORITES") {
				catalogFilter = CatalogFilterMode.Favorites;
			}
			else if (filterName == "_THEMES") {
				catalogFilter = CatalogFilterMode.Themes;
			}
			else {
				try {
					if (filterName.EndsWith("*")) {
						filterName = filterName.Substring(0, filterName.Length - 1);
					}

					filterName = filterName.Replace("_", " ");
					tag = Tag.FromName(filterName);
				}
				catch (Exception e) {
					Debug.LogException(e);
				}
			}

			// Reached with "_OBJECTS" or "_ITEMS" unchanged, because the branch above does not
			// rewrite those names.
			if (filterName.Equals("_OBJECTS")) {
				m_ShowingAllObjects = true;
				filterName = "INVALID";
			}
			else if (filterName.Equals("_ITEMS")) {
				m_ShowingAllItems = true;
				filterName = "INVALID";
			}

			// The search is cleared and the grid told about the empty string before the class
			// change, so the new filter is not combined with stale text.
			m_SearchField.text = string.Empty;

			ActiveGrid.OnFilterStringChanged(CurrentSearchString);
			m_CurrentSortingClass = tag;
			ReselectPrevCategory = false;

			// Special catalog filters go through SetFilterMode; otherwise the item mode is set and
			// the active grid receives the class tag.
			if (catalogFilter != null) {
				m_CatalogGrid.SetFilterMode((CatalogFilterMode)catalogFilter, itemFilterMode,
					(catalogFilter == CatalogFilterMode.Themes) ? tag : Tag.Invalid);
			}
			else {
				m_CatalogGrid.SetItemMode(itemFilterMode);
				ActiveGrid.OnFilterClassChanged(m_CurrentSortingClass);
			}
			RefreshSearchHintText();
		}

		public void OnSearchFieldChange()
		{
			m_ShowingAllObjects = false;
			m_ShowingAllItems = false;

			m_ItemGridScrollbar.value = 1f;
			ActiveGrid.OnFilterStringChanged(CurrentSearchString);
			// While the on-screen keyboard is active, the grid is rebuilt even if the panel
			// reports inactive.
			bool keepFocus = YGUIOnScreenKeyboard.Instance.IsActive;
			RefreshItemGrid(keepFocus);
			RefreshSearchHintText();
		}

		public void OnSearchFieldClear()
		{
			m_SearchField.text = string.Empty;
			OnSearchFieldChange();
		}

		public void OnSearchFieldSubmit()
		{
			ylands.g.Controller.bSkipNextFrameInput = true;
			ylands.g.Controller.bSkipNextFrameInput = true;
		}

		public void OnInputFieldEditEnd()
		{
			RefreshSearchHintText();
		}

		/// <summary>
		/// Offset 1 - value maps a scrollbar at its start (1) to offset 0.
		/// </summary>
		void RefreshContainerGrid()
		{
			m_ContainerGrid.PopulateGrid(1f - m_ContainerGrid.m_ScrollBar.value);
		}

		/// <summary>
		/// Rebuilds at the current scroll offset only when the panel is active or the caller forces
		/// it.
		/// </summary>
		public void RefreshItemGrid(bool evenWhenNotActive = false)
		{
			if (IsActive || evenWhenNotActive) {
				ActiveGrid.PopulateGrid(1f - m_ItemGridScrollbar.value);
			}
		}

		/// <summary>
		/// Works out which key triggered the close. The inventory key switches to inventory only
		/// from crafting (catalog falls through to closing), and the crafting key switches unless
		/// crafting is already shown.
		/// </summary>
		public void OnClosePressed()
		{
			if (IsATPressed(ActionTrigger.TOGGLE_CHARACTER_PANEL)) {
				g.PanelManager.GoBackInPanelSuccession();
			}
			else if (IsATPressed(ActionTrigger.TOGGLE_INVENTORY) && CurrentMode != EMode.INVENTORY && CurrentMode != EMode.CATALOG) {
				OnSetModeInventory();
			}
			else if (IsATPressed(ActionTrigger.TOGGLE_CRAFTING) && CurrentMode != EMode.CRAFTING) {
				OnSetModeCrafting();
			}
			else {
				g.PanelManager.GoBackInPanelSuccession();
			}
		}

		public void OnSetModeInventory()
		{
			YGUICanvas.OnGUIElementClicked();
			SwitchToMode(EMode.INVENTORY);
			RefreshItemGrid();
			RefreshModeIcons();
		}

		public void OnSetModeCrafting()
		{
			g.YCanvasGUI.InitCraftingPanelBugHack();
			YGUICanvas.OnGUIElementClicked();
			SwitchToMode(EMode.CRAFTING);
			RefreshItemGrid();
			RefreshModeIcons();
		}

		public void OnSetModeCatalog()
		{
			g.YCanvasGUI.InitCatalogPanelBugHack();
			YGUICanvas.OnGUIElementClicked();
			SwitchToMode(EMode.CATALOG);
			RefreshItemGrid();
			RefreshModeIcons();
		}

		/// <summary>
		/// Only applies under keyboard selection or a gamepad, and moves UI selection to the tab of
		/// the current mode.
		/// </summary>
		void RefreshButtonSelector()
		{
			if (!YGUIMenuItemSelector.KeyboarSelectionActive && !g.GamepadActive) {
				return;
			}

			Button sel = null;
			if (CurrentMode == EMode.CATALOG) {
				sel = m_CatalogButton;
			}
			else if (CurrentMode == EMode.CRAFTING) {
				sel = m_CraftingButton;
			}
			else if (CurrentMode == EMode.INVENTORY) {
				sel = m_InventoryButton;
			}

			if (sel == null) {
				EventSystem.current.SetSelectedGameObject(null);
			}
			else {
				EventSystem.current.SetSelectedGameObject(sel.gameObject);
			}
		}

		public void OnItemGridScrollbarChange()
		{
			RefreshItemGrid();
		}

		public void OnContainerGridScrollbarChange()
		{
			RefreshContainerGrid();
		}

		/// <summary>
		/// For 0.1 s, panel buttons ignore the cancel key and ProcessInputCommon receives the
		/// ignore flag. ResetIngoreCancelKeyFlag, called by name, clears both.
		/// </summary>
		public void OnInputFieldEditStop(InputField input)
		{
			YGUIPanelButton.IgnoreCancelKey = true;
			m_IngoreInput = true;
			Invoke("ResetIngoreCancelKeyFlag", 0.1f);
		}

		void ResetIngoreCancelKeyFlag()
		{
			m_IngoreInput = false;
			YGUIPanelButton.IgnoreCancelKey = false;
		}
		#endregion

		void HandlePassiveSkillChange(PlayerAttribute skill, float a)
		{
			OnCatalogueAccessChanged();
		}

		void HandleHotbarChange()
		{
			RefreshButtonHints();
		}

		/// <summary>
		/// Closes the panel on death, but only while it is shown.
		/// </summary>
		public void HandlePlrStateChange(bool alive)
		{
			if (!alive && m_IsActive) {
				g.PanelManager.GoBackInPanelSuccession();
			}
		}

		#region interface InputSink
		#pragma warning disable s1144
		bool InputSink.HasCursor {
			get {
				return true;
			}
		}

		void InputSink.OnFocusChange(InputSinkFocusChange change)
		{
		}

		/// <summary>
		/// A favorite key-down over a catalog entry only redraws the symbol and, in Favorites mode,
		/// rebuilds the grid; ProcessEvents performs the toggle itself. Returning false there, or
		/// for the inventory toggle event, skips ProcessInputCommon.
		/// </summary>
		bool InputSink.ProcessInput(FrameInput input)
		{
			// check For favoriting input
			var catalogContent = YGUISlotContent.ContentHoveredOver as YGUISlotContentCatalog;
			if (catalogContent != null) {
				var entry = catalogContent.Entry;
				if (input.EvtDown(ActionTrigger.FAVORITE_FOCUSED_ENTRY)) {
					if (entry.SupportsFavoriting) {
						if (YGUISlotContent.ContentHoveredOver != null) {
							YGUISlotContent.ContentHoveredOver.RefreshFavoriteSymbol();
						}

						// refresh the current grid if the filter is set to favorites
						if (CatalogGrid.GetFilterMode() == CatalogFilterMode.Favorites) {
							CatalogGrid.RefreshAfterFavoriteChanged();
							CatalogGrid.PopulateGrid();
						}
						return false;
					}
				}
			}

			if (CController._ToggleInventoryEvt(input))
				return false;
			return ProcessInputCommon(input, m_SearchField, m_IngoreInput, m_ItemGridScrollbar);
		}
		#pragma warning restore s1144
		#endregion

		IEnumerator RemoveTextFieldHilight()
		{
			yield return null;
			m_SearchField.MoveTextEnd(shift: true);
		}

		public void OnCategoryHilight(Button button)
		{
			ActiveFilterButton = button;
		}

		public YGUISlotGridCatalog CatalogGrid {
			get {
				return this.m_CatalogGrid;
			}
		}

		public YGUISlotGridInventory InventoryGrid {
			get {
				return this.m_InventoryGrid;
			}
		}

		public YGUISlotGridCrafting CraftingGrid {
			get {
				return this.m_CraftingGrid;
			}
		}

		public YGUICraftingOutput CraftingOutputGUI {
			get {
				return m_CraftingOuput;
			}
		}

		public Tag CurrentSortingClass {
			get {
				return m_CurrentSortingClass;
			}
		}

		public bool ReselectPrevCategory {
			get {
				return m_ReselectPrevClassActive;
			}
			set {
				m_ReselectPrevClassActive = value;
			}
		}

		/// <summary>
		/// Entries whose recipe produces an entity get the construct label; a null recipe or an
		/// item recipe gets the craft label.
		/// </summary>
		public void RefreshCraftingButtonText(Recipe recipe)
		{
			if (recipe != null && recipe.EntityProduct != null) {
				m_CraftButtonText.text = LanguageManager.Instance.GetTextValue("gui.ingame.characterPanel.buttonConstructSelected");
			}
			else {
				m_CraftButtonText.text = LanguageManager.Instance.GetTextValue("gui.ingame.characterPanel.buttonCraftSelected");
			}
		}

		public Text CharStatusText {
			get {
				return m_CharStatusText;
			}
			set {
				m_CharStatusText = value;
			}
		}

		public ContainerModule ActiveContainer {
			get {
				return m_ActiveContainer;
			}
		}

		public ContainerModule StoredActiveContainer {
			get {
				return m_ActiveContainerStored;
			}
			set {
				m_ActiveContainerStored = value;
			}
		}

		public YGUIWorkstationArea WorkstationArea {
			get {
				return m_WorkstationArea;
			}
		}

		Button SelectedFilterClassButton { get; set; }

		/// <summary>
		/// Setting the same button does nothing. Otherwise the old button's highlight is turned
		/// off, the new one's is turned on, and the search hint is rebuilt.
		/// </summary>
		Button ActiveFilterButton {
			get {
				return m_SelectedFilterButton;
			}
			set {
				if (m_SelectedFilterButton == value) {
					return;
				}
				if (m_SelectedFilterButton != null) {
					YGUICategoryButtonColor.SetVisualState(m_SelectedFilterButton, false);
				}
				m_SelectedFilterButton = value;
				YGUICategoryButtonColor.SetVisualState(m_SelectedFilterButton, true);

				RefreshSearchHintText();
			}
		}

		/// <summary>
		/// Opens the panel first if it is hidden. The container is then assigned and stored
		/// straight away, so a later hide inside a panel chain keeps it. Subscribing to entity
		/// destruction lets OnEntityDestroy close the panel if the container disappears.
		/// </summary>
		public void ShowContainerPanel(ContainerModule container)
		{
			// While a container is open, the catalog uses WithItems; HideContainerPanel restores
			// WithEverything.
			CatalogGrid.FilterFlags = CatalogFilterFlags.WithItems;

			if (!m_IsActive) {
				g.PanelManager.ShowPanel(this);
			}

			m_ActiveContainer = container;
			StoreCurrentActiveContainer();
			m_ContainerUid = container.Entity.Uid;
			m_ContainerPanel.SetActive(true);
			m_ContainerGrid.OnOpen(container);

			if (m_ContainerName) {
				m_ContainerName.text = container.Entity.NameTr;
			}

			transform.localPosition = new Vector3(100, 35f, 0);

			WorldUpdateSubscription.Subscribe<WuEntityDestroy>(OnEntityDestroy);
		}

		public void StoreCurrentActiveContainer()
		{
			StoredActiveContainer = m_ActiveContainer;
		}

		public void ReleaseCurrentActiveContainer()
		{
			m_ActiveContainerStored = null;
		}

		public void HideContainerPanel()
		{
			m_ActiveContainer = null;
			m_ContainerUid = Yuid.Empty;
			// The grid is told whether no stored container remains, which tells it if this close
			// also ends the stored state.
			m_ContainerGrid.OnClose(m_ActiveContainerStored == null);
			m_ContainerPanel.SetActive(false);
			CatalogGrid.FilterFlags = CatalogFilterFlags.WithEverything;

			WorldUpdateSubscription.Unsubscribe<WuEntityDestroy>(OnEntityDestroy);
		}

		/// <summary>
		/// Only the destruction of the container currently shown closes the panel; other entities
		/// are ignored.
		/// </summary>
		void OnEntityDestroy(WuEntityDestroy wed)
		{
			if (wed._entityId == m_ContainerUid) {
				HideContainerPanel();
			}
		}


		/// <summary>
		/// The coroutine is started and stopped by name so StopCoroutine can find it. A new run
		/// begins from the current scale and alpha, so toggling mid-animation reverses smoothly.
		/// </summary>
		public bool PanelShrunk {
			get {
				return m_PanelShrunk;
			}
			set {
				if (m_PanelShrunk == value) {
					return;
				}

				StopCoroutine("ShrunkPanel");

				m_PanelShrunk = value;
				if (value) {
					StartCoroutine("ShrunkPanel", false);
				}
				else {
					StartCoroutine("ShrunkPanel", true);
				}
			}
		}


		void RefreshFeatures()
		{
		}

		/// <summary>
		/// The catalog tab appears only with the CATALOGUE passive skill. Category buttons need
		/// that skill and catalog mode, and editor buttons additionally need scenario editor mode.
		/// ActiveGrid is checked before CurrentMode because CurrentMode throws while it is null.
		/// </summary>
		void OnCatalogueAccessChanged()
		{
			bool _hasCatalogue = ylands.g.Player.HasPassiveSkill(PlayerAttribute.CATALOGUE);

			m_CraftingButton.gameObject.SetActive(true);
			m_CatalogButton.gameObject.SetActive(_hasCatalogue);
			m_InventoryButton.gameObject.SetActive(true);

			ToggleCatalogCatgButtons(_hasCatalogue && (ActiveGrid != null) && (CurrentMode == EMode.CATALOG));
			ToggleCatalogCatgEditorButtons(_hasCatalogue && (ActiveGrid != null) && (CurrentMode == EMode.CATALOG) && g.IsScenarioEditorMode);

			FillInExtraEmptyCatgButtons();
			RefreshNavigation();
		}

		void RefreshNavigation()
		{
			YGuiUtility.SetNavigation(m_CloseButton.gameObject, m_InventoryButton.gameObject, new Vector2(-1f, 0f));
			YGuiUtility.SetNavigation(m_SearchFieldButton.gameObject, m_CraftingButton.gameObject, new Vector2(0f, 1f));
		}

		#region gui toggling
		/// <summary>
		/// Null array entries are skipped. When the category buttons are off, the bottom
		/// placeholder is the crafting variant in crafting mode and the empty one otherwise,
		/// including before any grid exists.
		/// </summary>
		void ToggleCatalogCatgButtons(bool active)
		{
			foreach (var butt in m_CatalogCategoryButts) {
				if (butt != null) {
					butt.gameObject.SetActive(active);
				}
			}

			m_CategoriesFilterBottom.SetActive(active);
			m_CategoriesFilterRight.SetActive(active);
			m_CategoriesFilterRightEmpty.SetActive(!active);
			m_CategoriesFilterBottomEmpty.SetActive((!active &&
												((ActiveGrid == null) || (CurrentMode != EMode.CRAFTING))));
			m_CategoriesFilterBottomCrafting.SetActive((!active &&
												((ActiveGrid != null) && (CurrentMode == EMode.CRAFTING))));
		}

		void ToggleCatalogCatgEditorButtons(bool active)
		{
			foreach (var butt in m_CatalogCategoryEditModeButts) {
				if (butt != null) {
					butt.gameObject.SetActive(active);
				}
			}
		}

		/// <summary>
		/// numEmpty stays 0, so every extra button is deactivated.
		/// </summary>
		void FillInExtraEmptyCatgButtons()
		{
			int numEmpty = 0;
			for (int bi = 0; bi < m_ExtraButtons.Length; bi++) {
				m_ExtraButtons[bi].gameObject.SetActive(bi < numEmpty);
			}
		}
		#endregion

		public YGUISlotGridEquip EquipGrid {
			get {
				return m_EquipmentGrid;
			}
		}
	}
}
