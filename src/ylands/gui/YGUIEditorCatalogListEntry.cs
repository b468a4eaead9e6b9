/*
 * One row in the editor catalog list. It shows an entry's label, shortened when too long, and
 * reports clicks and pointer hover to the catalog panel. Init stores the entry and its index,
 * chooses the selected or default colors, and dims disabled prototypes. Clicks are told apart with
 * a 0.3 s timer: a second click within that time counts as a double click, otherwise the timer
 * reports a single click. Both kinds end in the panel's OnEntrySelected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUIEditorCatalogListEntry : MonoBehaviour
    {
        Coroutine m_ClickEvalCoro;

        public int EntryHitIndex { get; private set; }
        public EditorCatalogEntry Entry { get; private set; }

        private ColorBlock m_DefaltColor;
        private ColorBlock m_SelectedColor;
        private ColorBlock m_DisabledColor;

        private Text m_Text;

        private string m_FullName;

        private Button m_Button;

        void Awake()
        {
            m_Button = GetComponent<Button>();
            m_DefaltColor = m_Button.colors;
            // The Color constructor takes 0–1 floats, so these byte values are divided by 255.
            m_DefaltColor.normalColor = new Color(197 / 255f, 201 / 255f, 204 / 255f);
            m_SelectedColor = m_DefaltColor;
            // The selected look uses the highlighted color as its normal color, so a selected row
            // looks hovered even when the pointer is elsewhere.
            m_SelectedColor.normalColor = m_SelectedColor.highlightedColor;
        }

        /// <summary>
        /// Found the first time it is needed, from the child named Text, and then cached.
        /// </summary>
        public Text EntryText
        {
            get
            {
                if(m_Text == null)
                {
                    m_Text = transform.FindChild("Text").GetComponent<Text>();
                }
                return m_Text;
            }
        }

        void SetColor(ColorBlock color)
        {
            m_Button.colors = color;
            // The label of a disabled prototype is drawn at quarter alpha.
            EntryText.canvasRenderer.SetAlpha(Entry.Prototype.GetDisabled() ? 0.25f : 1);
        }

        public void Init(int entryIndex, EditorCatalogEntry entry, int groupCount)
        {
            Entry = entry;
            // Uses struct value equality to compare this entry with the panel's selected entry.
            bool selected = entry.Equals(YGUIEditor.Instance.m_CatalogPanel.SelectedEntry);
            Color c = m_DefaltColor.normalColor;
            m_DefaltColor.fadeDuration = 0f;
            c.a = Entry.Prototype.GetDisabled() ? 0.25f : 1;
            m_DefaltColor.normalColor = c;
            SetColor(selected ? m_SelectedColor : m_DefaltColor);
            EntryHitIndex = entryIndex;

            // A group of more than one entry shows its count, as in Wall [3].
            string entryName = groupCount > 1 ? string.Format("{0} [{1}]", entry.LocalizedLabel, groupCount) : entry.LocalizedLabel;
            EntryText.text = entryName;
            // Cleared so that a reused row does not show an old tooltip. AdjustLongText sets it
            // again only when it shortens the text.
            m_FullName = string.Empty;

            AdjustLongText();
        }

        public void AdjustLongText()
        {
            int maxAllowedChars = 27;
            // This reads m_Text directly, so EntryText must have been used first, as Init does.
            if(m_Text.text.Length > maxAllowedChars)
            {
                m_FullName = m_Text.text;
                // Cuts at the last space at or before index 24, so the kept text plus "..." fits
                // in 27 characters. If there is no such space, it cuts at 24. For example, a
                // 30-character name with its last space at index 20 becomes its first 20
                // characters plus "...".
                int cutIdx = GetPrecedingSpace(maxAllowedChars - 3);
                if(cutIdx == 0)
                {
                    cutIdx = maxAllowedChars - 3;
                }
                m_Text.text = m_Text.text.Substring(0, cutIdx) + "...";
            }
        }

        int GetPrecedingSpace(int lastPosIdxChar)
        {
            // Index 0 is never checked, so a return of 0 means no space was found.
            for(int i = lastPosIdxChar; i > 0; i--)
            {
                if(m_Text.text[i] == ' ')
                {
                    return i;
                }
            }
            return 0;
        }

        public void OnEntryClicked()
        {
            // A running timer means this is a second click within 0.3 s. The pending single-click
            // report is cancelled and the click is handled as a double click.
            if(m_ClickEvalCoro != null)
            {
                StopCoroutine(m_ClickEvalCoro);
                m_ClickEvalCoro = null;
                OnEntryDblClicked();
            }
            else
            {
                m_ClickEvalCoro = StartCoroutine(ClickEval());
            }
        }

        System.Collections.IEnumerator ClickEval()
        {
            yield return new WaitForSeconds(0.3f);
            OnEntrySimpleClicked();
            m_ClickEvalCoro = null;
        }

        private void OnEntryDblClicked()
        {
            YGUIEditorCatalogPanel.Instance.OnEntrySelected(this, Entry);
        }

        private void OnEntrySimpleClicked()
        {
            YGUIEditorCatalogPanel.Instance.OnEntrySelected(this, Entry);
        }

        public void OnPointerEntered()
        {
            if(YGUIEditorCatalogPanel.Instance.SelectionList.IsActive)
            {
                YGUIEditorCatalogPanel.Instance.HideSelectionGrid(true);
            }
            YGUIEditorCatalogPanel.Instance.OnMouseOver(EntryHitIndex, Entry, transform.position.y);
            YGUIEditorCatalogPanel.Instance.HoveredGUIEntry = this;

            // The full name is set only when the label was shortened, so only shortened rows show
            // a tooltip.
            if(!string.IsNullOrEmpty(m_FullName))
            {
                g.Tooltip.Show(m_FullName, transform.position, 0f, false, 0f, false);
            }
        }

        public void OnPointerLeft()
        {
            YGUIEditorCatalogPanel.Instance.ShowPreview(-1, default(EditorCatalogEntry), 0f);
            YGUIEditorCatalogPanel.Instance.SelectionGridCloseHack();
            // Clears the hover reference only if it still points to this row, so a row entered in
            // the meantime keeps it.
            if(YGUIEditorCatalogPanel.Instance.HoveredGUIEntry == this)
            {
                YGUIEditorCatalogPanel.Instance.HoveredGUIEntry = null;
            }
            g.Tooltip.Hide();
        }

        public void Highlight()
        {
            SetColor(m_SelectedColor);
        }

        public void Unhighlight()
        {
            SetColor(m_DefaltColor);
        }
    }
}
