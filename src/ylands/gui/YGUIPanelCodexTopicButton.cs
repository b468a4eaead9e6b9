/*
 * Runs one codex topic entry, which colors its background from its selection and hover state and
 * passes read marking to its tutorial hint entry. Selecting it sets the highlighted-selected
 * color, and the enter and leave handlers choose between highlighted and resting colors depending
 * on whether it is selected.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui {
    public class YGUIPanelCodexTopicButton : MonoBehaviour {
        public Color m_ColorDefault;
        public Color m_ColorSelected;
        public Color m_ColorHighlighted;
        public Color m_ColorHighlightedSelected;
        public Button m_Button;
        public Image m_ReadIndicator;
        public Image m_ImageBcg;
        public Text m_Text;

        private TutorialHintEntry m_HintEntry = null;

        public int Idx { get; set; }
        private bool IsSelected { get; set; }

        private void Awake() {
            // Replaces any inspector-assigned m_Button with the Button on this object.
            m_Button = gameObject.GetComponent<Button>();
            m_ImageBcg.color = m_ColorDefault;
        }

        public void ToggleSelection(bool selected) {
            IsSelected = selected;
            // Selecting uses the highlighted-selected color; m_ColorSelected appears only after a
            // leave handler runs.
            m_ImageBcg.color = (selected ? m_ColorHighlightedSelected : m_ColorDefault);
        }

        public string ButtonText { set => m_Text.text = value; }

        public void OnEnter() => m_ImageBcg.color = (IsSelected ? m_ColorHighlightedSelected : m_ColorHighlighted);
        public void OnLeave() => m_ImageBcg.color = (IsSelected ? m_ColorSelected : m_ColorDefault);
        public void OnEnterMouse() => m_ImageBcg.color = (IsSelected ? m_ColorHighlightedSelected : m_ColorHighlighted);
        public void OnLeaveMouse() => m_ImageBcg.color = (IsSelected ? m_ColorSelected : m_ColorDefault);
        public void RefreshReadState() {
            if( m_HintEntry == null ) {
                return;
            }
        }

        public void MarkAsRead() {
            if( m_HintEntry == null ) return;
            // An entry already marked read is not marked again.
            if( m_HintEntry.IsMarkedRead() ) return;
            m_HintEntry.MarkAsRead();
            RefreshReadState();
        }

        public TutorialHintEntry HintEntry {
            get => m_HintEntry;
            set {
                m_HintEntry = value;
                RefreshReadState();
            }
        }
    }
}
