// Stand-in for the engine (UnityEngine.UI.InputField): keeps its text; a change fires onValueChanged, ending the edit fires onEndEdit.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [System.Serializable]
        public class OnChangeEvent : UnityEvent<string> { }
        [System.Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        string m_Text = string.Empty;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public bool isFocused { get; private set; }
        public int caretPosition { get; set; }

        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? string.Empty;
                if (characterLimit > 0 && newText.Length > characterLimit)
                    newText = newText.Substring(0, characterLimit);
                if (m_Text == newText)
                    return;
                m_Text = newText;
                if (textComponent != null)
                    textComponent.text = newText;
                if (caretPosition > newText.Length)
                    caretPosition = newText.Length;
                onValueChanged.Invoke(newText);
            }
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
                return;
            isFocused = true;
        }

        public void DeactivateInputField()
        {
            if (!isFocused)
                return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public void MoveTextEnd(bool shift) { caretPosition = m_Text.Length; }

        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); }

        public virtual void OnSubmit(BaseEventData eventData) { ActivateInputField(); }
    }
}
