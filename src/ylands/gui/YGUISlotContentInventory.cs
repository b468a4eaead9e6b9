/*
 * Shows one player inventory item in a slot and turns pointer, gamepad and execute input on it
 * into game commands. SetContent always clears first through RemoveContent, then fills the icon,
 * size text, count, broken overlay or workstation upgrade highlight, and the hotbar index badge.
 * RemoveContent undoes this and refreshes the badge too. m_ContentItem drives the hint text and
 * the button conditions, while the execute and gamepad actions read the item again from
 * g.Player.Inventory at InventoryIdx.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ylands.gui
{
  public class YGUISlotContentInventory : YGUISlotContent
  {
    private Item m_ContentItem;
    private GameObject m_HotbarIdxParent;
    private Text m_HotbarIdxText;

    public void SetContent(Item item)
    {
      this.RemoveContent();
      if (item == null)
        return;
      this.m_ContentItem = item;
      this.AssignStandardItem(item);
      this.ParentSlot.SizeText = ItemUtils.GetBuildingMatBlockSizeString(item.Prototype);
      this.m_ParentSlot.Overlay.enabled = false;
      // The count stays blank for single items, so a stack of 5 shows "5" but a lone item shows
      // nothing.
      if (item.Count > 1)
        this.m_ParentSlot.CountText = item.Count.ToString();
      else
        this.m_ParentSlot.CountText = string.Empty;
      if (item.Object.Prototype.Disabled)
        this.m_SlotContentBcgImage.color = Color.magenta;
      // With a workstation open, the highlight shows whether the item fits as an upgrade, and the
      // broken overlay is skipped. The out slot and durability values are unused here.
      if (g.CharPanel.ActiveWorkstation != null)
      {
        int selectedSlot;
        int durabilityUnit;
        this.m_ParentSlot.HighlightEnabled = g.CharPanel.ActiveWorkstation.CanAddUpgrade(item.Prototype, out selectedSlot, out durabilityUnit);
      }
      else if (item.IsBroken)
      {
        this.m_ParentSlot.Overlay.enabled = true;
        this.m_ParentSlot.Overlay.color = g.LookAndFeel.BrokenItemOverlay;
      }
      if (this.ShouldShowPopAnim())
        this.ShowItemPopAnimation(true);
      this.ToggleDragIfPossible(true);
      this.RefreshHotbarIdxText();
    }

    public override void RemoveContent()
    {
      this.m_ContentItem = (Item) null;
      this.ClearSlot();
      this.ToggleDragIfPossible(false);
      this.RefreshHotbarIdxText();
    }

    public Item Content
    {
      get
      {
        return this.m_ContentItem;
      }
    }

    public int InventoryIdx
    {
      get
      {
        return this.SlotIdx;
      }
    }

    public override string ContentHintName
    {
      get
      {
        if (this.m_ContentItem == null)
          return string.Empty;
        string hintName = this.m_ContentItem.NameTr;
        if (ItemUtils.ItemHasDurability(this.m_ContentItem))
          hintName = hintName + "\n" + ItemUtils.GetDurabilityDesc(this.m_ContentItem);
        // The passive skill text is added with no separator, so any line break has to come from
        // that text itself.
        if (this.m_ContentItem.Prototype.OnEquipPassiveSkills.Length > 0 || this.m_ContentItem.Prototype.OnEquipPassiveAttributes.Length > 0)
          hintName += CPassiveSkillsTools.GetItemPassiveBoolSkillDesc(this.m_ContentItem.Prototype);
        if (this.m_ContentItem.Entity.Prototype.GetFacet<RangedWeaponFacet>() != null)
          hintName = hintName + "\n" + g.LangManager.GetTextValue("weapon.hint.requiresAmmo", false) + " : " + this.m_ContentItem.Entity.Prototype.GetFacet<RangedWeaponFacet>().TranslatedAmmoName();
        this.UpdateChargableInfo(this.m_ContentItem, ref hintName);
        return hintName;
      }
    }

    /// <summary>
    /// With a recharger module, the line shows 0 until the recharger is full and its capacity after
    /// that, over the rechargeable facet's maximum. Otherwise a rechargeable item shows its charge
    /// truncated to an int; for example, 37.8 of 100 reads "37/100". Items with neither module get
    /// no line.
    /// </summary>
    private void UpdateChargableInfo(Item contextItem, ref string str)
    {
      RechargeableModule module = contextItem.Entity.GetModule<RechargeableModule>();
      RechargerModule rechargerModule = contextItem.Entity.GetModule<RechargerModule>();
      if (rechargerModule != null)
        str = str + "\n" + g.LangManager.GetTextValue("chargeable.CurrentCharge", false) + " : " + (!rechargerModule.IsFull ? (object) 0.0f : (object) rechargerModule.Capacity) + "/" + (object) module.Facet.MaxCharge;
      else if (module != null)
        str = str + "\n" + g.LangManager.GetTextValue("chargeable.CurrentCharge", false) + " : " + (object) (int) module.CurrentCharge + "/" + (object) module.Facet.MaxCharge;
    }

    /// <summary>
    /// Condition names not listed here fall through to true. The listed ones need an item, plus an
    /// active hotbar slot or an active container where named.
    /// </summary>
    public override bool ButtonListenerValidForEvent(string condName)
    {
      switch (condName)
      {
        case "CanPutInHotbar":
          if (this.m_ContentItem == null || g.Player.GetActiveHotbarSlotIndex() < 0)
            return false;
          break;
        case "CanPutInContainer":
          if (this.m_ContentItem == null || g.CharPanel.ActiveContainer == null)
            return false;
          break;
        case "CanPerformEquip":
        case "CanShowItemInfo":
          if (this.m_ContentItem == null)
            return false;
          break;
      }
      return true;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
      base.OnPointerEnter(eventData);
      YGUISlotContent.ContentHoveredOver = (YGUISlotContent) this;
      // While something is being dragged, the hover still records this slot as the drop target but
      // shows no tooltip or scale-up.
      if ((bool) ((Object) YGUISlotContent.s_ContentDragged))
        return;
      if (this.m_ContentItem != null)
      {
        g.Tooltip.Show(this.ContentHintName, this.m_ParentSlot.TooltipPos, -1f, true, 0.0f, false);
        if ((Object) CSingleton<YGUIIneractionHintManager>.Instance != (Object) null)
          CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
      }
      // Scale 4 here is undone by the scale 1 in OnPointerExit.
      this.SetScaleAnimated(4f);
    }

    protected override void DropContent()
    {
      if (this.m_ContentItem == null)
        return;
      this.Drop(this.m_ContentItem);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
      base.OnPointerExit(eventData);
      YGUISlotContent.ContentHoveredOver = (YGUISlotContent) null;
      if ((Object) CSingleton<YGUIIneractionHintManager>.Instance != (Object) null)
        CSingleton<YGUIIneractionHintManager>.Instance.HideHint();
      this.SetScaleAnimated(1f);
    }

    public void OnEquipContentGamepad()
    {
      this.EquipItem();
    }

    public void OnShowItemInfoGamepad()
    {
      this.ShowItemPreview();
    }

    public void OnPutInContainerGamepad()
    {
      ContainerModule activeContainer = g.CharPanel.ActiveContainer;
      // Depositing needs an open container. When FirstEmptySlot is below 0 the container is full,
      // and a warning appears instead.
      if (this.m_ContentItem == null || activeContainer == null || !activeContainer.IsOpen)
        return;
      int firstEmptySlot = g.CharPanel.ActiveContainer.Content.FirstEmptySlot;
      if (firstEmptySlot >= 0)
        CmdContainerDeposit.Fire(g.CharPanel.ActiveContainer, this.m_ContentItem, firstEmptySlot);
      else
        CSingleton<YGUIWarnings>.Instance.ShowMessage(g.LangManager.GetTextValue("inventory.warning.noFreeSpace", false));
    }

    public void OnPutInHotbarGamepad()
    {
      int hotbarSlotIndex = g.Player.GetActiveHotbarSlotIndex();
      if (hotbarSlotIndex <= -1)
        return;
      // The hotbar data is built from the inventory entry at InventoryIdx rather than from
      // m_ContentItem.
      CmdHotbarSet.Fire(new HotbarSlotData(g.Player.Inventory[this.InventoryIdx]), g.Player.GetActiveHotbarSlotIndex(), true, false);
    }

    private void ShowItemPreview()
    {
      if (this.InventoryIdx <= -1 || g.Player.Inventory[this.InventoryIdx] == null)
        return;
      g.YCanvasGUI.ShowPreviewPanel(g.Player.Inventory[this.InventoryIdx]);
    }

    /// <summary>
    /// Equippable items go to their own equip slot. Other items become the dynamic hotbar content,
    /// and the panel stack steps back one. OnExecute checks the inventory entry for null before
    /// calling this method.
    /// </summary>
    private void EquipItem()
    {
      Item inventory = g.Player.Inventory[this.InventoryIdx];
      if (inventory.Prototype.EquipSlot != EquipmentSlot.INVALID)
      {
        CmdEquip.Fire(inventory, inventory.Prototype.EquipSlot);
      }
      else
      {
        g.YHotbar.SetDynamicSlotContent(new HotbarSlotData(inventory), true);
        g.PanelManager.GoBackInPanelSuccession();
      }
    }

    protected override void OnExecute(int controlId)
    {
      base.OnExecute(controlId);
      // Control -2 deposits into the first empty slot of an active container and does nothing when
      // that container is full. With no container, it equips instead. Control -1 opens the
      // preview. The tooltip is hidden after every control id.
      if (controlId == -2)
      {
        Item inventory = g.Player.Inventory[this.InventoryIdx];
        if (inventory == null)
          return;
        ContainerModule activeContainer = g.CharPanel.ActiveContainer;
        if (activeContainer != null)
        {
          int firstEmptySlot = activeContainer.Content.FirstEmptySlot;
          if (firstEmptySlot >= 0)
            CmdContainerDeposit.Fire(activeContainer, inventory, firstEmptySlot);
        }
        else
          this.EquipItem();
      }
      else if (controlId == -1)
      {
        this.ShowItemPreview();
        YGUICanvas.OnGUIElementClicked();
      }
      g.Tooltip.Hide();
    }

    public void RefreshHotbarIdxText()
    {
      // The badge is looked up once under the parent slot, as the "Hotbar Idx" child and its
      // "Text" child, and then cached. The lookup runs again on each refresh until it succeeds.
      if (!(bool) ((Object) this.m_HotbarIdxParent))
      {
        Transform child = ((Component) this.m_ParentSlot).transform.FindChild("Hotbar Idx");
        if ((bool) ((Object) child))
          this.m_HotbarIdxParent = ((Component) child).gameObject;
        if ((bool) ((Object) this.m_HotbarIdxParent))
        {
          Transform textChild = this.m_HotbarIdxParent.transform.FindChild("Text");
          if ((bool) ((Object) textChild))
            this.m_HotbarIdxText = ((Component) textChild).GetComponent<Text>();
        }
      }
      if ((Object) this.m_HotbarIdxText == (Object) null)
      {
        Debug.LogError((object) ("m_HotbarIdxText not found for " + (object) this.gameObject));
      }
      else
      {
        int hotbarSlotIdxForItem = -1;
        if (this.m_ContentItem != null)
        {
          hotbarSlotIdxForItem = g.YCanvasGUI.HotbarPanel.GetHotbarSlotIdxForItem(this.m_ContentItem);
          // The badge shows the hotbar index plus 2, so index 0 displays "2".
          this.m_HotbarIdxText.text = (hotbarSlotIdxForItem + 2).ToString();
        }
        // The badge is hidden when the slot is empty (the index stays -1) or when the item is not
        // on the hotbar.
        this.ToggleHotbarIdxText(!(hotbarSlotIdxForItem == -1));
      }
    }

    private void ToggleHotbarIdxText(bool show)
    {
      this.m_HotbarIdxParent.SetActive(show);
    }

    protected override void HighlightTargetSlot()
    {
      // Items with no equip slot, either INVALID or the enum's default value, highlight nothing.
      if (this.m_ContentItem == null || this.m_ContentItem.Prototype.EquipSlot == EquipmentSlot.INVALID || this.m_ContentItem.Prototype.EquipSlot == default (EquipmentSlot))
        return;
      g.CharPanel.EquipGrid.HighlightSlot(this.m_ContentItem.Prototype.EquipSlot);
    }

    protected override void UnHighlightTargetSlot()
    {
      g.CharPanel.EquipGrid.UnhighlightSlots();
    }
  }
}
