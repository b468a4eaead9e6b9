using System;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    /// <summary>
    /// Message box with a title, a message and one button. The button hides the box and then
    /// runs the action given with the message.
    /// </summary>
    public class UiOkMessageBox : MonoBehaviour
    {
        public Text _title;
        public Text _message;
        public Text _buttonText;
        public Button _button;

        Action _onOk;

        void Awake()
        {
            _button.onClick.AddListener(OnOkPressed);
        }

        public void Show(string title, string message, string buttonText, Action onOk)
        {
            _title.text = title;
            _message.text = message;
            _buttonText.text = buttonText;
            _onOk = onOk;
            gameObject.SetActive(true);
        }

        public void OnOkPressed()
        {
            gameObject.SetActive(false);
            // Cleared before the call, so an action that shows a new message keeps it.
            Action onOk = _onOk;
            _onOk = null;
            if (onOk != null)
            {
                onOk();
            }
        }
    }
}
