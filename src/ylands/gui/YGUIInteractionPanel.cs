/*
 * Drives the workstation panel. It switches between an upgrades view (player inventory plus
 * upgrade info) and a crafting view (crafting grid plus output), and it also shows the installed
 * upgrades and the workstation content. EnableForWorkstation stores the module and then shows the
 * panel. Opening subscribes to world updates, and closing unsubscribes them. Any update about the
 * active workstation rebuilds all grids through RefreshPanel, and destruction of its entity closes
 * the panel. Upgrade add and remove commands are fired from here, and the local result is reported
 * in chat.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.gui;

namespace ylands.gui
{
	public class YGUIInteractionPanel : CGUIPanel, InputSink
	{
        /// <summary>
        /// Keeps _Show and _Hide idempotent so the world-update handlers are never subscribed or
        /// unsubscribed twice.
        /// </summary>
        private bool m_IsActive;
        /// <summary>
        /// Passed unchanged to ProcessInputCommon as its ignore flag.
        /// </summary>
        private bool m_IngoreInput;
        public WorkstationModule ActiveWorkstation { get; private set; }

        public Scrollbar m_ItemGridScrollbar;
        public InputField m_SearchField;

		public YGUICraftingOutput m_CraftingOutput;
        public YGUIWrkstUpgradeInfo m_UpgradeInfo;
        public YGUISlotGridCrafting m_CraftingGrid;
        public YGUISlotGridWrkstInventory m_InvImprovementsGridPM;
        public YGUISlotGridWrkstInventory m_InvImprovementsGridCM;
        public YGUISlotGridWrkstContent m_ContentGrid;
        public YGUISlotGridWrkstImprov m_ImprovGrid;

        public Button m_CraftingButton;
		public Button m_InvImprovButton;
        public Button m_AddUpgradeButton;

        public Text m_WorkstationName;

        private Item m_ActiveInventoryItemUpgrade;

        /// <summary>
        /// True shows the inventory upgrades grid with upgrade info. False shows the crafting grid
        /// with crafting output.
        /// </summary>
        private bool m_ActiveInputGridIsInv = true;

		protected override void OnInit()
		{
			base.OnInit();
           
        }

        /// <summary>
        /// _Show reads ActiveWorkstation, for example its model name, so the module is stored and
        /// handed to the crafting grid and output before the panel is shown.
        /// </summary>
        public void EnableForWorkstation(WorkstationModule module)
        {
            ActiveWorkstation = module;
            m_CraftingGrid.SetWorkstation(module);
            m_CraftingOutput.ActiveWorkstation = module;
            g.PanelManager.ShowPanel(this);
        }

       
        protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);

            if (open)
            {
                this._Show();
            }
            else
            {
                this._Hide();
            }

            // let tag to hide UI
            YGUICanvas.OnInteractionPanelToggled.Invoke(open);
        }

        void _Show()
        {
            if (this.m_IsActive)
            {
                return;
            }
            this.m_IsActive = true;
            // Each of these six subscriptions has a matching unsubscribe in _Hide. The handlers
            // act only on events that concern ActiveWorkstation.
            WorldUpdateSubscription.Subscribe<WuEntityDestroy>(this.OnWorkstationDestroyed);
            WorldUpdateSubscription.Subscribe<WuWorkstationUpgradeMod>(this.OnUpgradeMod);
            WorldUpdateSubscription.Subscribe<CmdWorkstationUpgradeMod.Response>(this.OnUpgradeModSelf);
            WorldUpdateSubscription.Subscribe<WuWorkstationJobStarted>(this.OnJobStarted);
            WorldUpdateSubscription.Subscribe<WuWorkstationJobCompleted>(this.OnJobFinished);
            WorldUpdateSubscription.Subscribe<WuWorkstationStashItemRemoved>(this.OnStashItemClaimed);

            if (this.m_WorkstationName != null)
            {
                this.m_WorkstationName.text = ActiveWorkstation.Model.Name.ToUpper();
            }
            else  {
                Debug.LogWarning("Warning: m_WorkstationName is null");
            }
            m_CraftingButton.interactable = true;
            this.RefreshActiveInputGridAndOutput();
            this.RefreshInstalledUpgradesGrid();
            this.RefreshContentGrid();
            // On-screen item texts are hidden while the panel is open, and _Hide turns them back
            // on.
            CSingleton<CItemScreenTextManager>.Instance.ShowTexts = (false);
        }

        void _Hide()
        {
            if (!this.m_IsActive)
            {
                return;
            }
            this.m_IsActive = false;

            WorldUpdateSubscription.Unsubscribe<WuEntityDestroy>(this.OnWorkstationDestroyed);
            WorldUpdateSubscription.Unsubscribe<WuWorkstationUpgradeMod>(this.OnUpgradeMod);
            WorldUpdateSubscription.Unsubscribe<CmdWorkstationUpgradeMod.Response>(this.OnUpgradeModSelf);
            WorldUpdateSubscription.Unsubscribe<WuWorkstationJobStarted>(this.OnJobStarted);
            WorldUpdateSubscription.Unsubscribe<WuWorkstationJobCompleted>(this.OnJobFinished);
            WorldUpdateSubscription.Unsubscribe<WuWorkstationStashItemRemoved>(this.OnStashItemClaimed);

            g.Tooltip.Hide();
            // The panel's GameObject is deactivated here, on top of the panel-manager close.
            base.gameObject.SetActive(false);

            CSingleton<CItemScreenTextManager>.Instance.ShowTexts = true;
            g.YHotbar.ReactivateSelectedHotbarSlot(true);

            CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
        }

        private void _SetButtonColor(Button button, Color color)
        {
            // ColorBlock is a struct. The copy from button.colors is edited and then assigned
            // back, because changing a field on the property value directly would not reach the
            // button.
            ColorBlock colors = new UnityEngine.UI.ColorBlock();
            colors = button.colors;
            colors.normalColor = color;
            button.colors = colors;
        }

		public void OnSearchFieldChange()
		{
			
		}

		public void OnSearchFieldSubmit()
		{
			g.Controller.bSkipNextFrameInput = true;

			g.Controller.bSkipNextFrameInput = true;
		}

		public void SetFilterString(string filter)
		{
			// A null filter clears the field instead of failing.
			m_SearchField.text = filter ?? string.Empty;
		}

		public void OnClosePressed()
		{
			g.PanelManager.GoBackInPanelSuccession();
		}

		public void OnItemGridScrollbarChange()
		{
            // The scrollbar value is inverted before being passed on. For example, 1.0 gives an
            // offset of 0, and 0.25 gives 0.75.
            if (m_ActiveInputGridIsInv)
                m_InvImprovementsGridPM.PopulateGrid(1.0f - m_ItemGridScrollbar.value);
            else
                m_CraftingGrid.PopulateGrid(1.0f - m_ItemGridScrollbar.value);
        }

        public void OnChangeGridUpgrades()
        {
            this.m_ActiveInputGridIsInv = true;
            this.RefreshActiveInputGridAndOutput(); 
        }

        public void OnChangeGridCraft()
        {
            this.m_ActiveInputGridIsInv = false;
            this.RefreshActiveInputGridAndOutput();
        }

        void RefreshInstalledUpgradesGrid()
        {
            m_ImprovGrid.Populate(0);
        }

        void RefreshContentGrid()
        {
            // The content grid is activated before it is populated, in case it was inactive in the
            // hierarchy.
            if (!m_ContentGrid.gameObject.activeInHierarchy)
            {
                m_ContentGrid.gameObject.SetActive(true);
            }
            m_ContentGrid.Populate(0);
        }

		void RefreshActiveInputGridAndOutput()
		{
			// All five widgets are hidden first, and then only the pair for the current mode is
			// enabled, so the two views never show together.
			m_CraftingGrid.gameObject.SetActive(false);
            m_InvImprovementsGridPM.gameObject.SetActive(false);
            m_InvImprovementsGridCM.gameObject.SetActive(false);
            m_CraftingOutput.gameObject.SetActive(false);
            m_UpgradeInfo.gameObject.SetActive(false);
            if (m_ActiveInputGridIsInv)
            {
                // Clears any previously shown upgrade so the info area starts empty until
                // SetActiveUpgradeInv picks an item.
                m_UpgradeInfo.ClearUpgrade();
                m_UpgradeInfo.gameObject.SetActive(true);
                m_InvImprovementsGridPM.gameObject.SetActive(true);
                m_InvImprovementsGridPM.PopulateGrid();
            }
            else
            {
                m_CraftingOutput.gameObject.SetActive(true);
                m_CraftingGrid.gameObject.SetActive(true);
                m_CraftingGrid.PopulateGrid();
            }
            // The two tab buttons get opposite visual states, so one always looks selected.
            YGUICategoryButtonColor.SetVisualState(m_CraftingButton, (!m_ActiveInputGridIsInv));
            YGUICategoryButtonColor.SetVisualState(m_InvImprovButton, m_ActiveInputGridIsInv);
        }
        /// <summary>
        /// Rebuilds all three areas, which are the active input grid, the installed upgrades and
        /// the content. The world-update handlers call it through RefreshPanelIfFocus.
        /// </summary>
        public override void RefreshPanel()
        {
            Debug.Log("REFRESH PANEL");
            this.RefreshActiveInputGridAndOutput();
            this.RefreshInstalledUpgradesGrid();
            this.RefreshContentGrid();
        }

        // --- Input sink ---

        bool InputSink.HasCursor
		{
			get
			{
				return true;
			}
		}

		void InputSink.OnFocusChange(InputSinkFocusChange change)
		{
		}

		bool InputSink.ProcessInput(FrameInput input)
		{
			// Input handling goes to the shared routine, together with the search field, the
			// ignore flag and the item grid scrollbar.
			return this.ProcessInputCommon(input, m_SearchField, m_IngoreInput, m_ItemGridScrollbar);
        }

        public void SetActiveUpgradeInv(Item item)
        {
            // The item is kept for AddSelUpgrade, and the info view is told whether the active
            // workstation accepts it.
            m_ActiveInventoryItemUpgrade = item;
            m_UpgradeInfo.ShowUpgrade(item, CanAddUpgrade(item));
        }

        bool CanAddUpgrade(ItemPrototype prot)
        {
            int _;
            int __;
            // Only the bool result is used; both out values are discarded.
            return this.ActiveWorkstation.CanAddUpgrade(prot, out _, out __);
        }

        bool CanAddUpgrade(Item item)
        {
            // No selected item means no upgrade can be added.
            if (item == null)
            {
                return false;
            }
            return CanAddUpgrade(item.Prototype);
        }

        public void AddSelUpgrade()
        {
            // The result comes back through OnUpgradeModSelf, and the grid refresh through the
            // OnUpgradeMod world update.
            CmdWorkstationUpgradeMod.FireAdd(ActiveWorkstation, m_ActiveInventoryItemUpgrade);
        }

        public void RemoveUpgrade(Item upgradeItem)
        {
            CmdWorkstationUpgradeMod.FireRemove(ActiveWorkstation, upgradeItem);
        }

        public void SelectInstalledUpgrade(Item upgradeItem)
        {
            m_UpgradeInfo.ShowInstalledUpgrade(upgradeItem);
        }

        void OnUpgradeModSelf(CmdWorkstationUpgradeMod.Response respose)
        {
            LanguageManager langManager = LanguageManager.Instance;
            // A message is shown only for a successful command with a local item, and bAdd picks
            // the installed or removed text. Failed results show nothing.
            if (respose.Result == CmdWorkstationUpgradeMod.RC.OK)
            {
                Item item = respose.Command.IssuerLocalItem;
                if (item != null)
                {
                    if (respose.Command.bAdd)
                    {
                        CChat.Info(langManager.GetTextValue("general.message.upgradeInstalled", false) + ": " + item.NameTr);
                    }
                    else
                    {
                        CChat.Info(langManager.GetTextValue("general.message.upgradeRemove", false) + ": " + item.NameTr);
                    }
                }
            }
        }

        /// <summary>
        /// Events for other workstations, or arriving while no workstation is set, are ignored.
        /// </summary>
        void RefreshPanelIfFocus(Yuid workstationModule)
        {
            if (this.ActiveWorkstation != null)
            {
                if (this.ActiveWorkstation.Uid == workstationModule)
                {
                    this.RefreshPanel();
                }
            }
        }

        void OnUpgradeMod(WuWorkstationUpgradeMod wu)
        {
            RefreshPanelIfFocus(wu.WorkstationModule);
        }

        void OnWorkstationDestroyed(WuEntityDestroy wu)
        {
            if (ActiveWorkstation != null)
            {
                // The comparison is with the workstation's entity Uid, not the module Uid, because
                // the destroy update carries an entity id.
                if(wu._entityId == ActiveWorkstation.Entity.Uid)
                {
                    g.PanelManager.GoBackInPanelSuccession();
                }
            }
        }

        void OnJobStarted(WuWorkstationJobStarted wu)
        {
            RefreshPanelIfFocus(wu.WorkstationModule);
        }

        void OnJobFinished(WuWorkstationJobCompleted wu)
        {
            RefreshPanelIfFocus(wu.WorkstationModule);
        }

        void OnStashItemClaimed(WuWorkstationStashItemRemoved wu)
        {
            RefreshPanelIfFocus(wu.WorkstationModule);
        }
    }
}
