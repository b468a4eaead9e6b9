// Stand-in for the engine (UnityEngine.UI.InputField): keeps its text; a change fires onValueChanged, ending the edit (or Enter while focused) fires onEndEdit.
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
        int m_ActivatedFrame = -1;
        public int caretPosition { get; set; }

        public string text
        {
            get { return m_Text; }
            set
            {
                // contentType is not applied here, so every character is kept; the engine filters
                // characters for types such as IntegerNumber.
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
            // Focus is set at once here; the engine sets it in the next LateUpdate.
            isFocused = true;
            m_ActivatedFrame = Time.frameCount;
        }

        // A focused field ends its edit on Enter, as the engine's single-line field does when it takes the key; the
        // Enter of the frame that focused it is not its own.
        void LateUpdate()
        {
            if (isFocused && m_ActivatedFrame != Time.frameCount && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
                DeactivateInputField();
        }

        public void DeactivateInputField()
        {
            if (!isFocused)
                return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        /// <summary>
        /// shift is ignored: there is no selection to extend, so the caret simply moves to the end.
        /// </summary>
        public void MoveTextEnd(bool shift) { caretPosition = m_Text.Length; }

        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); }

        public virtual void OnSubmit(BaseEventData eventData) { ActivateInputField(); }
    }
}
