/*
 * Runs a dyeing panel where the player picks an item and a dye, previews the result and applies
 * it. Opening the panel runs _Show, which marks it active, hides item screen texts and refreshes.
 * Closing runs _Hide, which clears the slots and restores the tooltip, hotbar and hint state. The
 * chosen item and dyes are held in m_ItemToDye and m_Dyes and shown in slot contents. Adding or
 * removing either calls Refresh, which sets the dye button, repopulates the inventory grid from
 * the scrollbar and updates both previews. AddDye always writes index 0, and the previews and the
 * apply command read only that slot.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui {
public class YGUIDyeingPanel : CGUIPanel, InputSink {


    private bool m_IsActive = false;

    public Scrollbar m_ItemGridScrollbar;
    public YGUISlotGridInventoryDyeing m_InventoryGrid;
    public Button m_DyeButton;
    public YGUISlotContentDyes[] m_DyesContent;
    public YGUISlotContentDyedItem m_ItemContent;
    public YGUISlotContentDyedItemPreview m_ItemPreview;
    public CGUICharacterColorizerPreview m_CharPreview;

    private Item m_ItemToDye;
    /// <summary>
    /// Three entries, though AddDye only ever writes index 0.
    /// </summary>
    private Item[] m_Dyes = new Item[3];

    protected override void OnInit() {
        base.OnInit();
    }

    protected override void OnOpenOrClose(bool open) {
        base.OnOpenOrClose(open);
        if( open ) {
            _Show();
        } else {
            _Hide();
        }
    }


    private IEnumerator HackRepositionChar() {
        yield return 0;
        // Waits one frame, then sets the character preview to a fixed local position.
        m_CharPreview.gameObject.transform.localPosition = new Vector3(105f, -305f, -55.5f);
    }


    private void _Show() {
        // _Show and _Hide both check m_IsActive, so a repeated open or close does nothing.
        if( m_IsActive == true ) {
            return;
        }
        m_IsActive = true;
        YGUICanvas.OnDyeingPanelToggled(true);
        CSingleton<CItemScreenTextManager>.Instance.ShowTexts = false;
        
        // The list opens at its top (the bar's value 1), where Refresh fills it from.
        m_ItemGridScrollbar.value = 1f;

        Refresh();
    }

    private void _Hide() {
        if( m_IsActive == false ) {
            return;
        }
        m_IsActive = false;
        ClearDyes();
        ClearItem();
        YGUICanvas.OnDyeingPanelToggled(false);
        g.Tooltip.Hide();

        CSingleton<CItemScreenTextManager>.Instance.ShowTexts = true;

        g.YHotbar.ReactivateSelectedHotbarSlot(true);

        CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
    }

    private void _SetButtonColor(Button button, Color color) {
        ColorBlock buttonColor = new ColorBlock();
        buttonColor = button.colors;
        buttonColor.normalColor = color;
        button.colors = buttonColor;
    }

    public void OnClosePressed() => g.PanelManager.GoBackInPanelSuccession();

    /// <summary>
    /// Scrollbar value 1 is the top, so the grid gets 1 - value: 1 maps to 0, and 0.25 maps to
    /// 0.75.
    /// </summary>
    public void OnItemGridScrollbarChange() => m_InventoryGrid.PopulateGrid(1f - m_ItemGridScrollbar.value);

    public void OnApplyDyeColor() {
        CmdDyeObject.Fire(m_ItemToDye, m_Dyes[0]);
        // The dye command fires first; clearing the slots waits a frame.
        StartCoroutine(DelayedClear());
    }

    private IEnumerator DelayedClear() {
        // The item is captured before the wait, and after both slots are cleared it is shown again
        // in the item slot.
        Item item = m_ItemToDye;
        yield return 0;
        ClearDyes();
        ClearItem();
        m_ItemContent.SetContent(item);
    }

    /// <summary>
    /// The panel reports a cursor, but ProcessInput handles nothing and returns false.
    /// </summary>
    bool InputSink.HasCursor => true;
    void InputSink.OnFocusChange(InputSinkFocusChange change) {}
    bool InputSink.ProcessInput(FrameInput input) {
        return false;
    }

    public void Refresh() {
        // The dye button is usable only when an item and a first dye are both set.
        m_DyeButton.interactable = m_ItemToDye != null && m_Dyes[0] != null;

        m_InventoryGrid.PopulateGrid(1f - m_ItemGridScrollbar.value);

        RefreshPreviewDyedItem();
        RefreshCharPreview();

        // Every refresh schedules the one-frame repositioning of the character preview.
        StartCoroutine(HackRepositionChar());
    }

    private void ClearDyes() {
        foreach( YGUISlotContentDyes dye in m_DyesContent ) {
            dye.RemoveContent();
        }
        // Refreshes here only while inactive, which is the case when _Hide calls this after
        // clearing m_IsActive.
        if( !m_IsActive ) {
            Refresh();
        }
    }

    private void ClearItem() {
        m_ItemContent.RemoveContent();
        RefreshPreviewDyedItem();
    }

    public void AddDye(Item item, int dyeIdx = -1, bool setContent = true) {
        dyeIdx = 0; // no reason to split dyes, used to overwrite old dye, dumb UX
        if( CmdDyeObject.IsDyeItem(item) ) {
            if( setContent ) {
                m_DyesContent[dyeIdx].SetContent(item);
            }
            m_Dyes[dyeIdx] = item;
        }
        // Refresh runs whether or not the item was accepted as a dye.
        Refresh();
    }

    /// <summary>
    /// Returns the first null index, or -1 when all three entries are filled.
    /// </summary>
    private int GetFreeDyeSlot() {
        for( int i = 0; i < m_Dyes.Length; i++ ) {
            if( m_Dyes[i] == null ) return i;
        }
        return -1;
    }

    public void RemoveDye(Item item) {
        for( int i = 0; i < m_Dyes.Length; i++ ) {
            // Matching is by reference; every matching entry is cleared, and each match triggers
            // its own Refresh.
            if( m_Dyes[i] == item ) {
                m_Dyes[i] = null;
                m_DyesContent[i].RemoveContent();
                Refresh();
            }
        }
    }

    public void AddItemToDye(Item item) {
        if( CmdDyeObject.IsDyeableItem(item) ) {
            // The ItemToColorize setter already refreshes, so this path refreshes twice.
            ItemToColorize = item;
            m_ItemContent.SetContent(item);
            Refresh();
        }
    }

    public void RemoveItemToDye() {
        if( ItemToColorize != null ) {
            ItemToColorize = null;
            m_ItemContent.SetContent(null);
            Refresh();
        }
    }
    
    public void RefreshPreviewDyedItem() {
        // The preview is emptied first and refilled only when both an item and a first dye are
        // set.
        m_ItemPreview.RemoveContent();
        if( ItemToColorize != null && m_Dyes[0] != null ) {
            m_ItemPreview.SetContent(ItemToColorize, m_Dyes[0].Prototype.DyeColor.Value);
        }
    }

    private void RefreshCharPreview() {
        if( ItemToColorize != null && m_Dyes[0] != null ) {
            m_CharPreview.PreviewItem(ItemToColorize, m_Dyes[0].Prototype.DyeColor.Value);
        } else {
            // Without a complete item-and-dye pair, the character preview falls back to its own
            // refresh.
            m_CharPreview.Refresh();
        }
    }

    public bool IsItemUsed(Item item) {
        if( m_ItemToDye == item ) {
            return true;
        }
        for( int i = 0; i < m_Dyes.Length; i++ ) {
            if( m_Dyes[i] == item ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Setting the item refreshes the whole panel, including the dye button state.
    /// </summary>
    public Item ItemToColorize {
        get => m_ItemToDye;
        set {
            m_ItemToDye = value;
            Refresh();
        }
    }

    /// <summary>
    /// Exposes the live array itself, so writes through it change the panel's dye state.
    /// </summary>
    public Item[] Colorizers => m_Dyes;
}
}
