// Stand-in for the engine (UnityEngine.UI.Dropdown): keeps its options and chosen index; a change fires onValueChanged.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [System.Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        int m_Value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public RectTransform template { get; set; }

        public int value
        {
            get { return m_Value; }
            set
            {
                // With no options the value always ends up 0 here, and a nonzero value firing
                // onValueChanged on the way; the engine, in play mode, leaves the value unchanged
                // when there are no options.
                int newValue = Mathf.Clamp(value, 0, options.Count - 1);
                if (newValue < 0)
                    newValue = 0;
                if (m_Value == newValue)
                    return;
                m_Value = newValue;
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            var data = m_Value >= 0 && m_Value < options.Count ? options[m_Value] : null;
            if (captionText != null)
                captionText.text = data != null && data.text != null ? data.text : string.Empty;
            if (captionImage != null)
            {
                captionImage.sprite = data != null ? data.image : null;
                captionImage.enabled = captionImage.sprite != null;
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        // The list of options would be drawn: there is nothing to show or hide.
        public void Show() { }
        public void Hide() { }
    }
}
