/*
 * Item detail panel for either an inventory item or a catalog entry, chosen through the static
 * SelectedItem and SelectedCatalogEntry before the panel opens. Opening runs _Show, one frame late
 * the first time; it sets up the action buttons, subscribes to world and local updates about the
 * shown item, and fills the name, extraction and breakdown lists. Closing removes those
 * subscriptions and clears the selection. Most action handlers open the item count panel and fire
 * the matching command, and extract, break down and destroy re-open the preview afterwards. A
 * non-null _inContainer disables drop, repair and destroy and turns Equip into a container equip
 * or withdraw.
 */
namespace ylands.gui
{
    using UnityEngine;
    using UnityEngine.UI;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class YGUIItemPreviewPanel : CGUIPanel, InputSink
    {
        private static Item _selectedItem;
        private static ICatalogEntry _selectedCatalogEntry;
        /// <summary>
        /// Built when a non-null catalog entry is assigned; GetItemEquipmentSlot and OnEquip fall
        /// back to its item when no item is selected, and setting the entry to null does not reset
        /// it.
        /// </summary>
        private static HotbarSlotData _entryHotbarData;
        /// <summary>
        /// Closing the panel clears the selection but does not touch this field.
        /// </summary>
        public static ContainerModule _inContainer;

        // Fields
        public YGUIExtractableElement[] m_ExtractableElements;
        public YGUISlotContentItemPreview m_ItemSlotContent;
        public Text m_ExtractionInValidText;
        public Button m_ExtractButton;
        public Button m_DestroyButton;
        public Button m_BreakButton;
        public Button m_DropButton;
        public Button m_EquipButton;
        public Button m_PutToInvButton;
        public Button m_RepairButton;
        public Button m_RechargeButton;
        public GameObject m_ZoomAndRotateCtrlHintGOKeyboard;
        public GameObject m_ZoomAndRotateCtrlHintGOGamepad;
        /// <summary>
        /// Makes _Show return early while the panel is already shown; closing resets it.
        /// </summary>
        private bool m_IsActive;
        public Text m_ItemName;
        public Text m_BreakDownResult;
        public Text m_CurrentChargeInfo;
        /// <summary>
        /// Zero until the first _Show, which is the case OnOpenOrClose defers by a frame.
        /// </summary>
        private int _timesShown;
        private const string INFINITY = "∞";

        // Properties
        public static Item SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; }
        }

        /// <summary>
        /// The setter always clears the selected item first, then reselects the entry's hotbar item
        /// when the entry produces ITEM data, so a catalog entry can set both selections.
        /// </summary>
        public static ICatalogEntry SelectedCatalogEntry
        {
            get { return _selectedCatalogEntry; }
            set
            {
                _selectedCatalogEntry = value;
                _selectedItem = null;
                if (_selectedCatalogEntry != null)
                {
                    _entryHotbarData = _selectedCatalogEntry.CreateHotbarSlotData();
                    if (_entryHotbarData.Type == HotbarSlotContentType.ITEM)
                    {
                        _selectedItem = _entryHotbarData.Item;
                    }
                }
            }
        }

        protected override void OnOpenOrClose(bool open)
        {
            base.OnOpenOrClose(open);
            if (open)
            {
                // The GameObject is activated before StartCoroutine, since Unity cannot start a
                // coroutine on an inactive object; only the first opening waits a frame.
                if (this._timesShown > 0)
                {
                    this._Show();
                }
                else
                {
                    base.gameObject.SetActive(true);
                    base.StartCoroutine(this.ShowNextFrameCoro());
                }
            }
            else
            {
                // Each removal mirrors a subscription made in _Show; the C# event removals match
                // because delegates built from the same instance method compare equal.
                WorldUpdateSubscription.Unsubscribe<WuEntityDestroy>(new Action<WuEntityDestroy>(this.OnEntityDestroyed));
                LocalOnly<WuItemCountChange>.Subscriptions -= new Action<WuItemCountChange>(this.OnItemCountChanged);
                LocalOnly<WuInventoryRemove>.Subscriptions -= new Action<WuInventoryRemove>(this.OnItemRemoved);
                WorldUpdateSubscription.Unsubscribe<CmdRepairItem.Response>(new Action<CmdRepairItem.Response>(this.OnItemRepaired));
                WorldUpdateSubscription.Unsubscribe<WuChargeItem>(new Action<WuChargeItem>(this.OnItemCharged));
                CControls.OnControllerTypeChanged -= new Action(this.HandleControllerChange);
                this.m_IsActive = false;
                // Clearing the entry clears the item again through its setter.
                SelectedItem = null;
                SelectedCatalogEntry = null;
                // Undoes the notifications made in _Show: the toggle event reports closed and the
                // item screen texts come back.
                YGUICanvas.OnItemPreviewPanelToggled.Invoke(false);
                CSingleton<CItemScreenTextManager>.Instance.ShowTexts = true;

                g.Tooltip.Hide();
            }
        }

        private void _Show()
        {
            if (this.m_IsActive)
            {
                return;
            }
            this._timesShown++;
            bool isCatalogEntryPreview = _selectedCatalogEntry != null;
            // Extraction starts disabled with the invalid label shown, and GetExtractableParts
            // sets the real state later in this method.
            m_ExtractionInValidText.enabled = true;
            m_ExtractButton.interactable = false;
            m_DropButton.interactable = (_selectedItem != null) && !isCatalogEntryPreview && _inContainer == null;
            if (_selectedItem != null && !isCatalogEntryPreview)
            {
                this.m_RepairButton.interactable = this.CanItemBeRepaired() && _inContainer == null;
                // The repair button is hidden entirely when the item itself carries
                // ItemRepairKitFacet or sits in a container.
                this.m_RepairButton.gameObject.SetActive(_selectedItem.Entity.Prototype.GetFacet<ItemRepairKitFacet>() == null && _inContainer == null);
            }
            else
            {
                this.m_RepairButton.interactable = false;
            }
            this.m_IsActive = true;
            YGUICanvas.OnItemPreviewPanelToggled.Invoke(true);
            g.Tooltip.Hide();
            CSingleton<YGUIIneractionHintManager>.Instance.HideHint();
            CSingleton<CItemScreenTextManager>.Instance.ShowTexts = false;

            WorldUpdateSubscription.Subscribe<WuEntityDestroy>(new Action<WuEntityDestroy>(this.OnEntityDestroyed));
            LocalOnly<WuInventoryRemove>.Subscriptions += new Action<WuInventoryRemove>(this.OnItemRemoved);
            LocalOnly<WuItemCountChange>.Subscriptions += new Action<WuItemCountChange>(this.OnItemCountChanged);
            WorldUpdateSubscription.Subscribe<CmdRepairItem.Response>(new Action<CmdRepairItem.Response>(this.OnItemRepaired));
            WorldUpdateSubscription.Subscribe<WuChargeItem>(new Action<WuChargeItem>(this.OnItemCharged));
            CControls.OnControllerTypeChanged += new Action(this.HandleControllerChange);
            if (SelectedItem != null)
            {
                this.m_ItemSlotContent.SetContent(SelectedItem);
            }
            else if (_selectedCatalogEntry != null)
            {
                this.m_ItemSlotContent.SetContent(SelectedCatalogEntry);
            }
            else
            {
                this.m_ItemSlotContent.RemoveContent();
            }

            // Visible only when both selections are set, which happens when a catalog entry's
            // hotbar data is an item.
            m_PutToInvButton.gameObject.SetActive(_selectedItem != null && _selectedCatalogEntry != null);
            // Called with null to set up the recharge button and charge text; the handler ignores
            // its argument.
            OnItemCharged(null);
            GetExtractableParts();
            GetBreakableParts();
            m_EquipButton.interactable = CanItemBeEquipped();
            RefreshName();
            RefreshRotateAndZoomControlsHint();
        }

        public void HandleControllerChange()
        {
            this.RefreshRotateAndZoomControlsHint();
        }

        private void RefreshRotateAndZoomControlsHint()
        {
            this.m_ZoomAndRotateCtrlHintGOKeyboard.SetActive(!g.GamepadActive);
            this.m_ZoomAndRotateCtrlHintGOGamepad.SetActive(g.GamepadActive);
        }

        /// <summary>
        /// Enables recharge only when the item is rechargeable, its truncated charge differs from
        /// the maximum (7.9 of 8 gives 7, so it stays enabled), and the inventory holds at least
        /// one full charger. The charge line shows the truncated charge, or the not-chargeable text
        /// when there is no module or no item.
        /// </summary>
        private void OnItemCharged(WuChargeItem obj)
        {
            m_RechargeButton.interactable = false;
            if (_selectedItem != null)
            {
                RechargeableModule rechargableModule = _selectedItem.Entity.GetModule<RechargeableModule>();
                var charger = ylands.g.Player.Inventory.AllChargersFromInventory.Where(x => x.IsFull);
                m_RechargeButton.interactable = _selectedItem.IsRechargeable
                    && (int) rechargableModule.CurrentCharge != rechargableModule.Facet.MaxCharge
                    && charger.Count() > 0;
                if (rechargableModule != null)
                {
                    m_CurrentChargeInfo.text = ylands.g.LangManager.GetTextValue("chargeable.CurrentCharge") + " : " + (int) rechargableModule.CurrentCharge + "/" + rechargableModule.Facet.MaxCharge;
                }
                else
                {
                    m_CurrentChargeInfo.text = ylands.g.LangManager.GetTextValue("chargeable.NotChargeable");
                }
            }
            else
            {
                m_CurrentChargeInfo.text = ylands.g.LangManager.GetTextValue("chargeable.NotChargeable");
            }
        }

        /// <summary>
        /// Runs _Show one frame after the first opening.
        /// </summary>
        private System.Collections.IEnumerator ShowNextFrameCoro()
        {
            yield return null;
            this._Show();
            yield break;
        }

        private void OnItemRepaired(CmdRepairItem.Response r)
        {
            // Recomputed without the container check, though repair never fires unless
            // CanItemBeRepaired passes.
            this.m_RepairButton.interactable = this.CanItemBeRepaired();
        }

        private void OnEntityDestroyed(WuEntityDestroy wu)
        {
            // The panel closes when the shown item's entity id matches the destroyed one.
            if ((SelectedItem != null) && (wu._entityId == SelectedItem.Uid))
            {
                OnDefaultCancel();
            }
        }

        private void OnItemCountChanged(WuItemCountChange item)
        {
            // Only the name depends on the count, so only the name is refreshed.
            if ((SelectedItem != null) && (item.Item == SelectedItem))
            {
                this.RefreshName();
            }
        }

        private void OnItemRemoved(WuInventoryRemove item)
        {
            if ((SelectedItem != null) && (item.RemovedItem == SelectedItem))
            {
                OnDefaultCancel();
            }
        }

        /// <summary>
        /// Builds the title as "Name (∞)" for infinite-use items, "Name (5)" for a count of 5, and
        /// plain "Name" for 1; catalog entries always get (∞). The result then goes through
        /// PerformTextMagic.
        /// </summary>
        private void RefreshName()
        {
            this.m_ItemName.text = string.Empty;
            if (SelectedItem != null)
            {
                if (SelectedItem.InfiniteUse)
                {
                    this.m_ItemName.text = string.Format("{0} (∞)", SelectedItem.NameTr);
                }
                else if (SelectedItem.Count > 1)
                {
                    this.m_ItemName.text = string.Format("{0} ({1})", SelectedItem.NameTr, SelectedItem.Count);
                }
                else
                {
                    this.m_ItemName.text = SelectedItem.NameTr;
                }
            }
            else
            {
                // This branch reads SelectedCatalogEntry, so one of the two selections must be set
                // when this runs.
                this.m_ItemName.text = string.Format("{0} (∞)", SelectedCatalogEntry.LocalizedName);
            }
            m_ItemName.text = CTextTools.PerformTextMagic(m_ItemName.text);
        }

        /// <summary>
        /// Returns the selected item's slot, otherwise the catalog hotbar item's slot, otherwise
        /// INVALID.
        /// </summary>
        private EquipmentSlot GetItemEquipmentSlot()
        {
            if (_selectedItem != null)
            {
                return _selectedItem.Prototype.EquipSlot;
            }
            if (_entryHotbarData.Type == HotbarSlotContentType.ITEM)
            {
                return _entryHotbarData.Item.Prototype.EquipSlot;
            }
            return EquipmentSlot.INVALID;
        }

        private bool CanItemBeEquipped()
        {
            // Catalog entries that produce an item also pass, because the entry setter fills
            // _selectedItem.
            return _selectedItem != null;
        }

        private bool CanItemBeRepaired()
        {
            // Repair needs a valid repair target, an item without the ImmutableCatalogReference
            // flag, and no container.
            return CmdRepairItem.IsValidRepairTarget(_selectedItem) && (_selectedItem.Flags & ItemFlags.ImmutableCatalogReference) == ItemFlags.None && _inContainer == null;
        }

        public void OnDone()
        {
            g.PanelManager.GoBackInPanelSuccession();
        }

        public void OnClosePressed()
        {
            g.PanelManager.GoBackInPanelSuccession();
        }

        public void OnExtract()
        {
            if (_selectedItem != null)
            {
                // The count panel gets 1 and the item's Count twice as its numbers; its callback
                // fires extraction only for a positive y, but re-opens the preview for x in every
                // case.
                g.YCanvasGUI.ItemCountPanel.Init(1, _selectedItem.Count, _selectedItem.Count, _selectedItem, (x, y) => 
                {
                    if (y > 0)
                    {
                        HarvestCommandBase<CmdExtractItemIngredients>.Fire(x, y);
                    }
                    g.YCanvasGUI.ShowPreviewPanel(x);
                }, false, 1, true);
            }
        }

        public void OnBreakDown()
        {
            if (_selectedItem != null)
            {
                // Same pattern as OnExtract, but it fires a breakdown command.
                g.YCanvasGUI.ItemCountPanel.Init(1, _selectedItem.Count, _selectedItem.Count, _selectedItem, (x, y) =>
                {
                    if (y > 0)
                    {
                        HarvestCommandBase<CmdBreakdownItem>.Fire(x, y);
                    }
                    g.YCanvasGUI.ShowPreviewPanel(x);
                }, false, 1, true);
            }
        }

        public void OnRechargeDown()
        {
            if (_selectedItem != null)
            {
                // The button state updates when the WuChargeItem subscription fires OnItemCharged.
                CmdChargeItem.Fire(_selectedItem);
            }
        }

        public void OnDestroy()
        {
            if (_selectedItem != null)
            {
                // Same pattern as OnExtract, but it fires CmdDestroyItem.
                g.YCanvasGUI.ItemCountPanel.Init(1, _selectedItem.Count, _selectedItem.Count, _selectedItem, (x, y) => 
                {
                    if (y > 0)
                    {
                        CmdDestroyItem.Fire(x, y);
                    }
                    g.YCanvasGUI.ShowPreviewPanel(x);
                }, false, 1, true);
            }
        }

        public void OnPutToInventory()
        {
            // Builds fresh hotbar data from the catalog entry and claims its item, so a catalog
            // entry must be selected.
            YGUICharPanel.ClaimCatalogItem(_selectedCatalogEntry.CreateHotbarSlotData().Item);
        }

        public void OnDrop()
        {
            if (_selectedItem != null)
            {
                // Unlike extract, break down and destroy, dropping does not re-open the preview.
                g.YCanvasGUI.ItemCountPanel.Init(1, SelectedItem.Count, SelectedItem.Count, _selectedItem, (x, y) => 
                {
                    if (y > 0)
                    {
                        CmdDrop.Fire(x, y);
                    }
                }, false, 1, true);
            }
        }

        public void OnEquip()
        {
            if (!this.CanItemBeEquipped())
            {
                return;
            }
            // Inside a container, equippable items are equipped from the container; other items
            // are withdrawn into the first empty inventory slot if one exists (index at least 0),
            // and the panel goes back either way.
            if (_inContainer != null)
            {
                if (_selectedItem == null)
                {
                    return;
                }
                if (_selectedItem.Prototype.EquipSlot != EquipmentSlot.INVALID)
                {
                    CmdContainerEquip.Fire(_inContainer, _selectedItem);
                }
                else
                {
                    int freeHotbarSlot = ylands.g.Player.Inventory.FirstEmptySlot;
                    if (freeHotbarSlot >= 0)
                    {
                        CmdContainerWithdraw.Fire(_inContainer, _selectedItem, freeHotbarSlot);
                    }
                }
                g.PanelManager.GoBackInPanelSuccession();
            }
            else
            {
                // Falls back to the catalog entry's hotbar item when no item is selected.
                Item equipItem = _selectedItem;
                if (equipItem == null)
                {
                    equipItem = _entryHotbarData.Item;
                }
                if (equipItem == null)
                {
                    return;
                }
                EquipmentSlot slot = equipItem.Prototype.EquipSlot;
                if (slot != EquipmentSlot.INVALID)
                {
                    if (equipItem != null)
                    {
                        CmdEquip.Fire(equipItem, slot);
                        g.PanelManager.GoBackInPanelSuccession();
                    }
                }
                else
                {
                    int emptySlot = -1;
                    // Scans hotbar slots 0 to 8 and remembers the first empty one, but keeps
                    // scanning. A slot holding an equivalent item wins and is activated: with slot
                    // 2 empty and slot 5 holding the item, slot 5 is activated.
                    for (int i = 0; i < 9; i++)
                    {
                        HotbarSlotData item = ylands.g.Player.GetHotbarSlot(i);
                        if (item.Type == HotbarSlotContentType.EMPTY)
                        {
                            if (emptySlot < 0)
                            {
                                emptySlot = i;
                            }
                        }
                        else if (item.HoldsEquivalentItem(equipItem))
                        {
                            CmdHotbarActivate.Fire_Slot(i);
                            g.PanelManager.GoBackInPanelSuccession();
                            return;
                        }
                    }
                    if (emptySlot >= 0)
                    {
                        CmdHotbarSet.Fire(new HotbarSlotData(equipItem), emptySlot, false, true);
                        g.PanelManager.GoBackInPanelSuccession();
                        return;
                    }
                    // Reached only when no slot held the item and none was empty.
                    g.ShowWarning(LanguageManager.Instance.GetTextValue("general.message.noSpaceInHotbar"));
                }
            }
        }

        public void OnRepair()
        {
            if (this.CanItemBeRepaired())
            {
                CmdRepairItem.Fire(_selectedItem);
            }
        }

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

        /// <summary>
        /// Every path returns false; the close action calls OnDefaultCancel, and the chat check
        /// changes nothing about the result.
        /// </summary>
        bool InputSink.ProcessInput(FrameInput input)
        {
            if (input.EvtDown(ActionTrigger.ABSTRACT_CLOSE))
            {
                if (this.OnDefaultCancel())
                {
                    return false;
                }
            }
            if (CController._EnterChatEvt(input))
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Fills extractable elements in order, so m_ExtractableElements must be at least as long
        /// as the extracted item list; catalog entries skip the list.
        /// </summary>
        private void GetExtractableParts()
        {
            this.HideExtractableElements();
            int slot = 0;
            if ((SelectedItem != null) && (SelectedCatalogEntry == null))
            {
                foreach (ItemCountPair pair in CmdExtractItemIngredients.GetExtractedItems(SelectedItem.Prototype))
                {
                    this.m_ExtractableElements[slot].Init(pair);
                    slot++;
                }
            }
            // With no extractable parts, or with a catalog entry, the button is disabled and the
            // label shown; catalog entries get the cube wording.
            bool dismantleAllowed = slot > 0 && _selectedCatalogEntry == null;
            m_ExtractButton.interactable = dismantleAllowed;
            m_ExtractionInValidText.enabled = !dismantleAllowed;
            m_ExtractionInValidText.text = (SelectedCatalogEntry == null) ? ylands.g.LangManager.GetTextValue("gui.ingame.itemDetailPanel.labelCantDismantle") : ylands.g.LangManager.GetTextValue("gui.ingame.itemDetailPanel.labelCantDismantleCube");
        }

        private void HideExtractableElements()
        {
            foreach (YGUIExtractableElement element in this.m_ExtractableElements)
            {
                element.Hide();
            }
        }

        /// <summary>
        /// Decrements the count and returns true when more than one was held before: 3 becomes 2
        /// and returns true, 1 becomes 0 and returns false.
        /// </summary>
        private bool RemoveSelItem()
        {
            bool lastOne = SelectedItem.Count > 1;
            SelectedItem.Count--;
            return lastOne;
        }

        /// <summary>
        /// Resets to the break button first, then fills the breakdown text: cube text for catalog
        /// entries, empty-list text when there is no item, otherwise the prototype's source
        /// elements.
        /// </summary>
        private void GetBreakableParts()
        {
            m_BreakButton.gameObject.SetActive(true);
            m_DestroyButton.gameObject.SetActive(false);
            if (SelectedCatalogEntry != null)
            {
                this.m_BreakDownResult.text = LanguageManager.Instance.GetTextValue("gui.ingame.itemDetailPanel.labelBreaksIntoListCube");
                m_BreakButton.interactable = false;
                return;
            }
            if (SelectedItem == null)
            {
                this.m_BreakDownResult.text = LanguageManager.Instance.GetTextValue("gui.ingame.itemDetailPanel.labelBreaksIntoListEmpty");
                m_BreakButton.interactable = false;
                return;
            }
            bool destroyOnly = false;
            ItemCountPair[] sourceElements = SelectedItem.Object.Prototype.SourceElements;
            m_BreakDownResult.text = string.Empty;
            if ((sourceElements == null) || (sourceElements.Length == 0))
            {
                this.m_BreakDownResult.text = LanguageManager.Instance.GetTextValue("gui.ingame.itemDetailPanel.labelBreaksIntoListEmpty");
                destroyOnly = true;
            }
            else
            {
                // Formats one element per line, adding the count only above 1: Wood×3 and Stone×1
                // give "Wood (3x)\nStone".
                for (int i = 0; i < sourceElements.Length; i++)
                {
                    this.m_BreakDownResult.text = this.m_BreakDownResult.text + sourceElements[i].Item.NameTr;
                    if (sourceElements[i].Count > 1)
                    {
                        Text resultText = this.m_BreakDownResult;
                        resultText.text = resultText.text + " (" + sourceElements[i].Count + "x)";
                    }
                    if (i < (sourceElements.Length - 1))
                    {
                        this.m_BreakDownResult.text = this.m_BreakDownResult.text + "\n";
                    }
                }
            }
            this.m_BreakButton.interactable = (sourceElements != null) && (sourceElements.Length > 0) && _selectedCatalogEntry == null;
            // Items with no source elements also get the destroy button, and destroy is allowed
            // only outside a container.
            if (ItemUtils.IsClass(SelectedItem.Prototype, KnownTags.Essence) || destroyOnly)
            {
                //Essences can not be broken, only destroyed
                m_BreakButton.gameObject.SetActive(false);
                m_DestroyButton.gameObject.SetActive(true);
                m_DestroyButton.interactable = true && _inContainer == null;
            }
        }

        // Properties
        public bool IsActive
        {
            get { return this.m_IsActive; }
        }
    }
}
