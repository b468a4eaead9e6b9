/*
 * Shows an inventory item on the dyeing screen and passes it to the colorization panel on execute.
 * SetContent clears first, then assigns the icon, hides the overlay, enables dragging and sets the
 * count text; RemoveContent clears the slot and disables dragging. Hovering shows a
 * name-and-durability tooltip and scales the slot up, and leaving reverses it. On control -1, a
 * dyeable item is added as something to dye, a dye item is added as a dye, and any other item is
 * ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ylands.gui
{
  public class YGUISlotContentInventoryDyeables : YGUISlotContent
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
      if (item.Count > 1)
        this.m_ParentSlot.CountText = item.Count.ToString();
      else
        this.m_ParentSlot.CountText = string.Empty;
    }

    public override void RemoveContent()
    {
      this.m_ContentItem = (Item) null;
      this.ClearSlot();
      this.ToggleDragIfPossible(false);
    }

    public Item Content
    {
      get
      {
        return this.m_ContentItem;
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
        return hintName;
      }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
      base.OnPointerEnter(eventData);
      YGUISlotContent.ContentHoveredOver = (YGUISlotContent) this;
      // During a drag the slot still becomes the hover target, but no tooltip or scale-up is
      // shown.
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
      // Only control -1 does anything, and only when an item is present.
      if (this.m_ContentItem == null || controlId != -1)
        return;
      // The dyeable check runs first, so an item that passes both checks is treated as something
      // to dye rather than as a dye.
      if (CmdDyeObject.IsDyeableItem(this.m_ContentItem))
      {
        g.YCanvasGUI.ColorizationPanel.AddItemToDye(this.m_ContentItem);
        // The scale and tooltip are reset only when the item was actually handed to the panel.
        this.SetScaleAnimated(1f);
        g.Tooltip.Hide();
      }
      else
      {
        if (!CmdDyeObject.IsDyeItem(this.m_ContentItem))
          return;
        g.YCanvasGUI.ColorizationPanel.AddDye(this.m_ContentItem, -1, true);
        this.SetScaleAnimated(1f);
        g.Tooltip.Hide();
      }
    }
  }
}
