/*
 * Shows an inventory item as a possible pot ingredient and, on control -1, adds its prototype to
 * the pot-making panel. SetContent clears first, then assigns the icon, hides the overlay, enables
 * dragging and refreshes the count. RemoveContent clears the slot, blanks the count and disables
 * dragging. Hovering shows a name-and-durability tooltip and scales the slot up, and leaving hides
 * the hint and scales it back.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ylands.gui
{
  public class YGUISlotContentInventoryPotIngredients : YGUISlotContent
  {
    private Item m_ContentItem;

    public void SetContent(Item item)
    {
      this.RemoveContent();
      if (item == null)
        return;
      this.m_ContentItem = item;
      this.AssignStandardItem(item);
      this.m_ParentSlot.OverlayEnabled = false;
      this.ToggleDragIfPossible(true);
      this.RefreshCount();
    }

    public override void RemoveContent()
    {
      this.m_ContentItem = (Item) null;
      this.ClearSlot();
      this.RefreshCount();
      this.ToggleDragIfPossible(false);
    }

    public Item Content
    {
      get
      {
        return this.m_ContentItem;
      }
    }

    public void RefreshCount()
    {
      // RefreshCount does nothing without a parent slot.
      if (!(bool) ((Object) this.ParentSlot))
        return;
      // The count is blank for no item or a single item; a stack of 3 shows "3".
      this.ParentSlot.CountText = this.m_ContentItem == null || this.m_ContentItem.Count <= 1 ? string.Empty : this.m_ContentItem.Count.ToString();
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
        return hintName;
      }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
      base.OnPointerEnter(eventData);
      YGUISlotContent.ContentHoveredOver = (YGUISlotContent) this;
      if ((bool) ((Object) YGUISlotContent.s_ContentDragged))
        return;
      if (this.m_ContentItem != null)
      {
        g.Tooltip.Show(this.ContentHintName, this.m_ParentSlot.TooltipPos, -1f, true, 0.0f, false);
        if ((Object) CSingleton<YGUIIneractionHintManager>.Instance != (Object) null)
          CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
      }
      this.SetScaleAnimated(4f);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
      base.OnPointerExit(eventData);
      YGUISlotContent.ContentHoveredOver = (YGUISlotContent) null;
      if ((Object) CSingleton<YGUIIneractionHintManager>.Instance != (Object) null)
        CSingleton<YGUIIneractionHintManager>.Instance.HideHint();
      this.SetScaleAnimated(1f);
    }

    protected override void OnExecute(int controlId)
    {
      base.OnExecute(controlId);
      // Only control -1 with an item present reaches the panel.
      if (this.m_ContentItem == null || controlId != -1)
        return;
      this.SetScaleAnimated(1f);
      // Only the prototype is passed, so the panel receives the item's kind rather than this item
      // instance.
      g.YCanvasGUI.PotMakingPanel.AddIngredient(this.m_ContentItem.Prototype, -1, true);
    }
  }
}
