/*
 * Holds one item for an item change slot. SetContent clears first, then stores and draws whatever
 * item it is given, null included. The hint text is always empty, and the execute and pointer
 * handlers only call the base class.
 */
using UnityEngine.EventSystems;

namespace ylands.gui
{
  public class YGUISlotContentItemChange : YGUISlotContent
  {
    private Item m_Item;

    public void SetContent(Item item)
    {
      this.RemoveContent();
      this.m_Item = item;
      this.AssignStandardItem(item);
    }

    public override void RemoveContent()
    {
      base.RemoveContent();
      this.m_Item = (Item) null;
    }

    protected override void OnExecute(int controlId)
    {
      base.OnExecute(controlId);
    }

    public Item ContentItem
    {
      get
      {
        return this.m_Item;
      }
    }

    public override string ContentHintName
    {
      get
      {
        return string.Empty;
      }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
      base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
      base.OnPointerExit(eventData);
    }
  }
}
