/*
 * Implements an on-screen keyboard for gamepad text entry into an InputField. Init copies the
 * field's text into a local label and puts a caret index at its end. Key presses edit that label
 * at the caret, and each edit is pushed back to the input field, whose change event is then
 * raised. A blinking "|" character is inserted into and removed from the label text, so each edit
 * removes it first and uses caret positions counted without it. The key labels are refilled from a
 * base or an extended character set, the extended one including Czech or Spanish letters for those
 * languages. Closing plays an animation and then goes back in the panel succession after a short
 * delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUIOnScreenKeyboard : CGUIPanel
    {
        private enum EKeyboarContent
        {
            BASE, EXTENDED
        }

        /// <summary>
        /// The first instance to wake becomes the static instance, but any instance being destroyed
        /// clears it.
        /// </summary>
        public static YGUIOnScreenKeyboard Instance;

        public YGUIOnScreenKeyboardKey[] m_KButtons;
        public Transform m_ButtonsTransform;
        public GameObject m_ButtonPrefab;
        public GameObject m_Panel;
        public Image m_Bcg;
        public Text m_Text;
        public Animator m_Animator;

        /// <summary>
        /// Caret index into m_Text.text counted without the "|" marker, kept between 0 and the text
        /// length.
        /// </summary>
        private int m_CarePos;
        private bool m_UppercaseActive;
        private EKeyboarContent m_KeyboarContent;
        private RectTransform m_RT;

        private InputField m_InputField;

        /// <summary>
        /// Base layout of 40 characters. ShowLines writes them into m_KButtons by index, so at
        /// least 40 key buttons are needed.
        /// </summary>
        private char[] m_Chars = new char[]
        {
            '1','2','3','4','5','6','7','8','9','0',
            'Q','W','E','R','T','Y','U','I','O','P',
            'A','S','D','F','G','H','J','K','L','\'',
            'Z','X','C','V','B','N','M',',','.','?'
        };

        /// <summary>
        /// 25 symbols. In extended mode they are followed by any local letters, giving 40 keys for
        /// Czech, 34 for Spanish and 25 otherwise.
        /// </summary>
        private char[] m_CharsExt = new char[]
        {
            '!','@','#','$','%','^','&','*','(',')',
            '_','+','-','[',']',';',':','\\','<','>',
            '?','/','\"','£','€'
        };

        private char[] m_CharsLocalCze = new char[]
        {
            'á','é','ě','í','ů',
            'ú','ý','ž','č',
            'ď','ň','ó','ř','š','ť'            
        };

        private char[] m_CharsLocalSpa = new char[]
        {
            '¿','¡',
            'á','é','í',
            'ñ','ó',
            'ú','ü'
        };

        void Awake()
        {
            m_RT = GetComponent<RectTransform>();

            if (Instance == null)
                Instance = this;

            // The panel child is activated while the keyboard object itself starts hidden and
            // disabled until opened.
            m_Panel.SetActive(true);
            gameObject.SetActive(false);
            m_Bcg.gameObject.SetActive(false);

            enabled = false;
        }

        private void PositionPanel()
        {
            m_RT.anchoredPosition3D = new Vector3(0, 0, -200);
        }

        void OnDestroy()
        {
            Instance = null;
        }

        public void Init(InputField inputField)
        {
            this.m_InputField = inputField;
            // Strips any "|" from the field's text, since that character serves as the caret
            // marker. Example: "abc" gives caret position 3.
            m_Text.text = m_InputField.text.Replace("|", String.Empty);
            m_CarePos = m_Text.text.Length;
        }

        protected override void OnOpenOrClose(bool open)
        {
            base.OnOpenOrClose(open);

            // The background's visibility follows the open state.
            m_Bcg.gameObject.SetActive(open);
    
            if (open == true)
            {
                //animate blend
                m_Bcg.CrossFadeAlpha(0, 0, true);
                m_Bcg.CrossFadeAlpha(1, 1f, true);

                StopAllCoroutines();
                // Subscribed while open and removed on close, so switching away from a gamepad
                // closes the keyboard.
                CControls.OnControllerTypeChanged += HandleControllerTypeChange;

                PositionPanel();
                enabled = true;
                // Removes all general control hints while the keyboard is shown.
                CSingleton<YGUIGeneralControlHint>.Instance.UnRegisterAllControls();
                RefreshKeyboard();
                m_Animator.SetBool("PanelIn", true);
                // The caret coroutine waits until Init has set an input field before blinking.
                StartCoroutine(ShowManualCaretCor());
            }
            else
            {
                CControls.OnControllerTypeChanged -= HandleControllerTypeChange;
                enabled = false;
                StopAllCoroutines();
                CGUIPanel.ActiveInputField = null;
            }
        }

        private IEnumerator CloseDelayed()
        {
            // The delay lets the close animation play before the panel succession steps back.
            yield return YieldersUtil.WaitForSeconds(0.35f);
            ReturnsFromOnScreenKeyboard = true;
            g.PanelManager.GoBackInPanelSuccession();
        }

        private void HandleControllerTypeChange()
        {
            if (g.GamepadActive == false)
            {
                Close();
            }
        }

        private void RefreshKeyboard()
        {
            //return if gui is being closed (dont work with gui scenarios)
            if (IsBeingClosed) return;

            // Only "cs" and "es" add local letters; every other language gets an empty array.
            char[] localChars = new char[]{};
            switch(ylands.g.LangManager.LoadedLanguage)
            {
                case "cs": localChars = m_CharsLocalCze; break;
                case "es": localChars = m_CharsLocalSpa;break;
            }                
            
            switch(m_KeyboarContent)
            {
                case EKeyboarContent.BASE: ShowLines(m_Chars);break;
                default:      
                {        
                    // Extended keys are the symbols followed by the local letters.
                    char[] chars = new char[m_CharsExt.Length+localChars.Length];
                    m_CharsExt.CopyTo(chars, 0);
                    localChars.CopyTo(chars, m_CharsExt.Length);
                    ShowLines(chars);
                }break;
            }
        }

        public void ToggleCase()
        {
            //return if gui is being closed (dont work with gui scenarios)
            if (IsBeingClosed) return;

            m_UppercaseActive = !m_UppercaseActive;
            RefreshKeyboard();
        }

        public void ToggleExtCharacters()
        {
            //return if gui is being closed (dont work with gui scenarios)
            if (IsBeingClosed) return;

            if (m_KeyboarContent == EKeyboarContent.BASE)
                m_KeyboarContent = EKeyboarContent.EXTENDED;
            else
                m_KeyboarContent = EKeyboarContent.BASE;

            RefreshKeyboard();
        }

        public void OnMoveCursorLeft()
        {
            //return if gui is being closed (dont work with gui scenarios)
            if (IsBeingClosed) return;

            // Clamps at 0. Restarting the blink coroutine makes the caret visible right after the
            // move.
            m_CarePos--;
            if (m_CarePos < 0)
                m_CarePos = 0;

            StopAllCoroutines();
            StartCoroutine(ShowManualCaretCor());
        }

        public void OnMoveCursorRight()
        {
            //return if gui is being closed (dont work with gui scenarios)
            if (IsBeingClosed) return;

            // The caret is clamped to the length of the text without the "|", so moving right
            // at the end of the text does nothing.
            m_CarePos++;
            // The marker is removed before clamping so the length does not count the "|".
            RemoveManualCaret();
            if (m_CarePos > m_Text.text.Length)
                m_CarePos = m_Text.text.Length;

            StopAllCoroutines();
            StartCoroutine(ShowManualCaretCor());
        }

        IEnumerator ShowManualCaretCor()
        {
           // Yields each frame until an input field is set.
           while(m_InputField == null)
            {
                yield return null; 
            }

            RemoveManualCaret();

            while (true)
            {
                ShowManualCaret();

                yield return new WaitForSeconds(0.5f);

                RemoveManualCaret();

                yield return new WaitForSeconds(0.5f);
            }
        }

        private void RemoveManualCaret()
        {
            m_Text.text = m_Text.text.Replace("|", String.Empty);
        }

        private void ShowManualCaret()
        {
            // Inserts the marker at the caret index. Example: "abc" with caret 1 becomes "a|bc".
            // Callers remove any existing marker first so only one is present.
            m_Text.text = m_Text.text.Substring(0, m_CarePos) + "|" + m_Text.text.Substring(m_CarePos, m_Text.text.Length - m_CarePos);
        }

        private void Close()
        {
            //block closing if already closing
            if (IsBeingClosed) return;
            //play close animation
            m_Animator.SetBool("PanelIn", false);
            // Hides the background at once, while the panel plays its close animation.
            m_Bcg.CrossFadeAlpha(0, 0, true);

            StopAllCoroutines();

            // Set before the delayed close starts, so key handlers and further Close calls are
            // ignored from here on.
            IsBeingClosed = true;

            StartCoroutine(CloseDelayed());
        }

        public void SpecKeyPressed(YGUIOnScreenKeyboardKey.EKeyType keyType)
        {
            //ignore if todn since input started
            if ((Time.realtimeSinceStartup - m_TimeOpened) < 0.15f) return;

            //return if gui is being closed (dont work with gui scenarios)
            if (IsBeingClosed) return;

            switch (keyType)
            {
                case YGUIOnScreenKeyboardKey.EKeyType.BACKSPACE:
                    {
                        // Example: "abc" with caret 2 removes index 1 to give "ac", and the caret
                        // moves to 1.
                        if (m_Text.text.Length > 0 && m_CarePos > 0)
                        {
                            RemoveManualCaret();
                            m_Text.text = m_Text.text.Remove(m_CarePos-1, 1);
                            OnMoveCursorLeft();

                            UpdateField();
                        }

                    } break;
                case YGUIOnScreenKeyboardKey.EKeyType.DONE:
                    {
                        // Marks the submit as player-initiated before closing.
                        CGUIPanel.PlayerInitedOnSubmit = true;
                        Close();                   
                    } break;
                // Other key types reaching this switch have no effect here.
                case YGUIOnScreenKeyboardKey.EKeyType.SPACE:
                    {
                        KeyPressed(" ");
                    }break;                
            }
        }

        private void UpdateField()
        {
            // The input field's text is updated and its change event raised only when
            // onValueChanged is non-null. The caret marker is shown again in either case.
            if (m_InputField.onValueChanged != null)
            {
                RemoveManualCaret();
                m_InputField.text = m_Text.text;
                m_InputField.onValueChanged.Invoke(m_InputField.text);
            }

            ShowManualCaret();
        }

        public void KeyPressed(String charStr)
        {
            //return if gui is being closed (dont work with gui scenarios)
            if (IsBeingClosed) return;

            RemoveManualCaret();

            // Inserts at the caret. Example: "ac" with caret 1 and "b" gives "abc"; the right move
            // then puts the caret at 2.
            m_Text.text = m_Text.text.Substring(0, m_CarePos) + charStr + m_Text.text.Substring(m_CarePos, m_Text.text.Length - m_CarePos);

            ShowManualCaret();
            OnMoveCursorRight();  

            UpdateField();
        }

        private void ShowLines(char[] chars)
        {
            ClearKeys();
            //set text
            for (int i = 0; i < chars.Length; i++)
            {
                var s = chars[i].ToString();

                // When m_UppercaseActive is set, labels are lowercased, otherwise uppercased;
                // symbols are unchanged. Character keys send their label text, so this decides the
                // inserted case.
                if (m_UppercaseActive)
                    s = s.ToLower();
                else
                    s = s.ToUpper();

                m_KButtons[i].Text = s;
            }   
        }

        private void ClearKeys()
        {
            // Blanks every key first so keys beyond the new character set show no label.
            for (int k = 0; k < m_KButtons.Length; k++)
            {   
                m_KButtons[k].Text = String.Empty;
            }           
        }          
    }
}
