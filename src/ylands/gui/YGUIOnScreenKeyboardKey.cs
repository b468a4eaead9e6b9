/*
 * A single on-screen keyboard button that sends its click to the shared keyboard instance
 * according to its key type. Character keys send their current label text, which ShowLines sets,
 * while the case and special-character keys switch the layout. Every other type goes to
 * SpecKeyPressed.
 */
using System;
using UnityEngine;
using UnityEngine.UI; 

namespace ylands.gui
{
    /// <summary>
    /// Plone klavesu
    /// </summary>
    public class YGUIOnScreenKeyboardKey : MonoBehaviour
    {
        public enum EKeyType
        {
            CHARKEY, DONE, BACKSPACE, SPACE, LEFT, RIGHT, SPECCHARS, CASE          
        }

        public Text m_text;
        public Button m_Button;

        public EKeyType m_SpecKey;

        void Awake()
        {
            // The listener is added once in Awake, and there is no matching removal in OnDestroy.
            m_Button.onClick.AddListener(OnButtonClick);
        }

        void OnButtonClick()
        {
            // YGUIOnScreenKeyboard.Instance has to be set when a button is clicked.
            if (m_SpecKey == EKeyType.CHARKEY)
                YGUIOnScreenKeyboard.Instance.KeyPressed(Text);
            else if(m_SpecKey == EKeyType.SPECCHARS)
            {
                YGUIOnScreenKeyboard.Instance.ToggleExtCharacters();
            }
            else if(m_SpecKey == EKeyType.CASE)
            {
                YGUIOnScreenKeyboard.Instance.ToggleCase();
            }
            else
            {
                YGUIOnScreenKeyboard.Instance.SpecKeyPressed(m_SpecKey);
            }
                
        }

        /// <summary>
        /// Reads and writes the label text directly. For character keys this is also the string
        /// sent to the keyboard.
        /// </summary>
        public String Text
        {
            get
            {
                return m_text.text;
            }
            set
            {
                m_text.text = value;
            }
        }             
    }
}
