/*
 * Shows an inventory item on a loadout screen and handles its drag-and-drop itself. OnDrop sets
 * m_DroppedOverSt and passes the dragged content and this slot to
 * YGUISlotContentInteractions.Evaluate. OnEndDrag starts the reset-to-start coroutine, takes the
 * ground-drop path only when that flag is unset, then clears the flag and turns grid layout back
 * on. On execute, control -2 puts the item in the dynamic hotbar slot and -1 opens its preview;
 * both read the player's inventory at InventoryIdx.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ylands.gui
{
  public class YGUISlotContentInventoryLoadOut : YGUISlotContent
  {
    private Item m_ContentItem;

    public void SetContent(Item item)
    {
      this.RemoveContent();
      if (item == null)
        return;
      this.m_ContentItem = item;
      this.AssignStandardItem(item);
      if (item.Count > 1)
        this.m_ParentSlot.CountText = item.Count.ToString();
      else
        this.m_ParentSlot.CountText = string.Empty;
    }

    public override void RemoveContent()
    {
      this.m_ContentItem = (Item) null;
      this.m_ParentSlot.CountText = string.Empty;
      this.ClearSlot();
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
        return this.m_ContentItem.NameTr;
      }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
      // A slot whose content cannot be dragged skips all end-of-drag handling.
      if (!this.m_ParentSlot.ContentDraggable)
        return;
      this.StartCoroutine(this.ResetToStartPosDel());
      // The ground-drop path runs only when no OnDrop set the flag, and here it only logs an
      // error.
      if (!this.m_DroppedOverSt)
        this.DroppedContentToGround();
      // Clearing the flag makes the next drag start without a recorded drop.
      this.m_DroppedOverSt = false;
      this.ParentSlotGrid.GLGEnabled = true;
    }

    public override void DroppedContentToGround()
    {
      Debug.LogError((object) "obsolete");
    }

    public override void OnDrop(PointerEventData eventData)
    {
      if (this.m_ParentSlot.ContentImmutable)
        return;
      // The flag is set before checking for dragged content, so a drop with nothing dragged still
      // counts as handled.
      this.m_DroppedOverSt = true;
      if (!((Object) YGUISlotContent.s_ContentDragged != (Object) null))
        return;
      YGUISlotContentInteractions.Evaluate(YGUISlotContent.s_ContentDragged, (YGUISlotContent) this, false);
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
      base.OnPointerEnter(eventData);
      YGUISlotContent.ContentHoveredOver = (YGUISlotContent) this;
      // Unlike the other inventory slots, the tooltip here is shown even while something is being
      // dragged.
      if (this.m_ContentItem == null)
        return;
      g.Tooltip.Show(this.ContentHintName, this.m_ParentSlot.TooltipPos, 0.0f, false, 0.0f, false);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
      base.OnPointerExit(eventData);
      YGUISlotContent.ContentHoveredOver = (YGUISlotContent) null;
    }

    protected override void OnExecute(int controlId)
    {
      base.OnExecute(controlId);
      if (controlId == -2)
      {
        // Control -2 binds the inventory item to the dynamic hotbar slot when the slot holds one.
        if (this.InventoryIdx <= -1 || g.Player.Inventory[this.InventoryIdx] == null)
          return;
        g.YHotbar.SetDynamicSlotContent(new HotbarSlotData(g.Player.Inventory[this.InventoryIdx]), true);
      }
      else
      {
        // Any control other than -2 or -1, or an empty inventory entry, does nothing.
        if (controlId != -1 || this.InventoryIdx <= -1 || g.Player.Inventory[this.InventoryIdx] == null)
          return;
        g.YCanvasGUI.ShowPreviewPanel(g.Player.Inventory[this.InventoryIdx]);
      }
    }

    public Item ItemContent
    {
      get
      {
        return this.m_ContentItem;
      }
    }
  }
}
