/*
 * Shows the chat history and a text input row, and passes typed text to CChat.
 * ActivateChatTextInput shows the object, pushes this component onto g.InputFocus as an input sink
 * and focuses the field. While the input is active, ProcessInput handles the chat, history-recall
 * and close triggers, and Update keeps the input row snapped under the history background.
 * Submitting or cancelling pops the sink and hides the input row, and it also hides the whole
 * object when g.YCanvasGUI is not visible. RefreshConsoleHistory rebuilds the full history string
 * from every CChat entry each time it runs.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using ylands;

namespace ylands.gui
{
    /// <summary>
    /// Ingame chat window
    /// </summary>
    public class YGUIConsole : CSingleton<YGUIConsole>, InputSink
    {
        public RectTransform m_ConsoleInputPrefixRT;
        public RectTransform m_ConsoleHistoryBcgPrefixRT;
        public Image m_BcgImage;
        public Text m_ConsoleHistoryText;
        public InputField m_ConsoleInputField;


        /// <summary>
        /// These are opening rich-text tags chosen by entry type; RefreshConsoleHistory closes each
        /// entry with "&lt;/color&gt;", so every entry gets exactly one opening and one closing
        /// tag.
        /// </summary>
        string m_DefaultTalkColor = "<color=white>";
        string m_WhisperColor = "<color=grey>";
        string m_SystemInfoColor = "<color=lightblue>";
        string m_SystemWarningColor = "<color=red>";

        /// <summary>
        /// Holds the last string pushed through ConsoleHistoryText, which the getter returns
        /// instead of reading the Text component.
        /// </summary>
        string m_CompleteConsoleHistoryText;

        bool m_Active = false;

        /// <summary>
        /// Holds the frame of the last submit. ActivateChatTextInput refuses to reopen the input
        /// during that same frame.
        /// </summary>
        int _submitFrame = 0;
        /// <summary>
        /// Holds the real time of the last activation. ProcessInput ignores CHAT for 0.25 s after
        /// this moment.
        /// </summary>
        float _activatedTime = 0;

        bool m_ConsoleShownOnce = false;
        
        /// <summary>
        /// This is write-only from outside and has no effect until the next RefreshConsoleHistory
        /// call, which then blanks the text and hides the background.
        /// </summary>
        bool m_OutputDisabled=false;

        public bool OutputDisabled {
            set {
                m_OutputDisabled = value;
            }
        }

        void ShowInitMessage() {
            CChat.Instance.AddChatEntry(CChat.SystemMessage("type <color=orange>/changelog</color> to see latest changes"));
        }

        // Use this for initialization
        void Awake() {
            // The background stays hidden until RefreshConsoleHistory finds at least one entry.
            base.SingletonInit(this,true,true);
            m_BcgImage.enabled=false;
        }

        void OnDestroy() {
            base.SingletonDestroy();
        }

        void Start() {
            // Deactivates the whole console while the loading screen is visible and reactivates it
            // when the screen goes away.
            YGUILoadingScreen.Instance.OnLoadingScreenVisibilityChanged+= (bool visible) => {
                this.gameObject.SetActive(!visible);
            };
        }

	
        // Update is called once per frame
        void Update() {
            if( m_Active ) {
                SnapInputTextBelowBcg();
            }
        }

        void SnapInputTextBelowBcg() {
            // Places the input row 5 units right of the history background and 5 units below its
            // bottom edge. For example, a background height of 120 gives a y of -125.
            m_ConsoleInputPrefixRT.localPosition=new Vector3(5,
                                                            -m_ConsoleHistoryBcgPrefixRT.sizeDelta.y-5,
                                                             0);
        }

        public void CancelConsoleInput() {
            // Drops keyboard focus first, then hides the row and pops the sink; m_Active is
            // cleared so Update stops snapping the row.
            m_ConsoleInputField.DeactivateInputField();
            ShowInputText(false);
            g.InputFocus.PopSink(this);
            m_Active=false;

            if(!g.YCanvasGUI.IsVisible)
                gameObject.SetActive(false);
        }

        /// <summary>
        /// For example, a submit on frame 500 stores 500, so a call on frame 500 returns early and
        /// a call on frame 501 goes ahead.
        /// </summary>
        public void ActivateChatTextInput() {
            //protection against re-catching of the input in the same frame
            if(_submitFrame >= Time.frameCount)
                return;
            
            //for better figuring out that the chat has been open by
            //other key than chat (right now px, forward_arrow)
            _activatedTime = Time.realtimeSinceStartup;
            
            gameObject.SetActive(true);
            g.InputFocus.PushSink(this);
            m_Active = true;
            ShowInputText(true);
            m_ConsoleInputField.ActivateInputField();
            // Invoked by its name as a string, so renaming FixCaretPos stops this delayed call
            // without any compile error.
            Invoke("FixCaretPos", 0.1f);
        }

        void FixCaretPos() {
            // Finds the caret by its exact child name; if no child has that name, nothing moves.
            var caret=m_ConsoleInputField.transform.FindChild("InputField Input Caret");
            if(caret) {
                caret.localPosition=new Vector3(2,0,0);
            }
        }


        /// <summary>
        /// The frame is recorded before anything else so an activation in the same frame is
        /// blocked. The text goes to CChat before the field is cleared, and the history is rebuilt
        /// after processing so it includes any entries that processing added.
        /// </summary>
        public void ConsoleTextSubmited() {
            _submitFrame = Time.frameCount;
            g.InputFocus.PopSink(this);
            m_Active = false;
            ShowInputText(false);
            CChat.Instance.ProcessConsoleInput(m_ConsoleInputField.text);
            RefreshConsoleHistory();
            m_ConsoleInputField.text=string.Empty; 

            m_Active = false;
            if(!g.YCanvasGUI.IsVisible)
                gameObject.SetActive(false);
        }

        void ShowInputText(bool show) {
            m_ConsoleInputPrefixRT.gameObject.SetActive(show);
        }

        public void SetInputText(string text) {
            // Deactivating before setting the text and reactivating afterwards refocuses the field
            // on the new text; the caret is moved one frame later.
            m_ConsoleInputField.DeactivateInputField();
            m_ConsoleInputField.text = text;
            m_ConsoleInputField.ActivateInputField();
            //it will be done next frame anyway..
            StartCoroutine(MoveCaretDelayed());
        }
        
        System.Collections.IEnumerator MoveCaretDelayed() {
            yield return null;
            // The caret is moved only if the field still has focus after the one-frame wait.
            if(m_ConsoleInputField.isFocused)
                m_ConsoleInputField.MoveTextEnd(false); // shift selection
        }
         

        public void Submit() {
            ConsoleTextSubmited();
        }

        /// <summary>
        /// Entries are joined with '\n', with none before the first. An entry with origin "P1",
        /// type Whisper and text "hi" becomes "P1: &lt;color=grey&gt;hi&lt;/color&gt;"; an entry
        /// with an empty origin gets no prefix.
        /// </summary>
        public void RefreshConsoleHistory() {
            string history=string.Empty;
            var entires= CChat.Instance.GetChatEntries();
            foreach(var e in entires) {
                if(!string.IsNullOrEmpty(history))
                    history+='\n';
                
                if(!string.IsNullOrEmpty(e.origin))
                    history+=e.origin+": ";

                if(e.type==CChat.ChatEntry.Type.Whisper)
                    history+=m_WhisperColor;
                else if(e.type==CChat.ChatEntry.Type.SystemInfo)
                    history+=m_SystemInfoColor;
                else if(e.type==CChat.ChatEntry.Type.SystemWarning)
                    history+=m_SystemWarningColor;
                else
                    history+=m_DefaultTalkColor;

                history+=e.text+"</color>";
            }

            // The text is shown only when output is enabled and the HUD state is not
            // NothingVisible. Otherwise the text is set to empty and the background is hidden,
            // even if entries exist.
            if(!m_OutputDisabled && YGUICanvas.Instance.HUDVisState!=YGUICanvas.EHUDState.NothingVisible) {
                ConsoleHistoryText=history;
                m_BcgImage.enabled=CChat.Instance.GetChatEntries().Count>0;
            } else {
                ConsoleHistoryText=string.Empty;
                m_BcgImage.enabled=false;
            }
        }


        #region InputSink implementation
        bool InputSink.HasCursor {
            get {
                return false;
            }
        }

        void InputSink.OnFocusChange (InputSinkFocusChange isfc) {
        }

        /// <summary>
        /// Calls Select on every input frame to pull keyboard focus back to the field. Every branch
        /// returns false.
        /// </summary>
        bool InputSink.ProcessInput (FrameInput input) {
            //keyboard focus still elsewhere..
            m_ConsoleInputField.Select();

            if(input.EvtDown(ActionTrigger.CHAT)) {
                // A CHAT press within 0.25 s of activation is treated as the key that opened the
                // console, so it does not submit an empty line.
                if((Time.realtimeSinceStartup-_activatedTime)<0.25f) {
                    //got submit while waiting for keyboard focus to get from UI, ignore
                    return false;
                }
                Submit(); 
            } else if(input.EvtDown(ActionTrigger.CHAT_HISTORY_OLD))
                CChat.Instance.RecallPrevHistoryString();
            else if(input.EvtDown(ActionTrigger.CHAT_HISTORY_NEW))
                CChat.Instance.RecallNextHistoryString();
            else if(input.EvtDown(ActionTrigger.ABSTRACT_CLOSE))
                CancelConsoleInput();

            return false;
        }
        #endregion

        #region PROPERTIES
        public string ConsoleHistoryText {
            get {
                return m_CompleteConsoleHistoryText;
            }
            set {
                m_CompleteConsoleHistoryText=value;
                m_ConsoleHistoryText.text=m_CompleteConsoleHistoryText;
            }
        }
        /// <summary>
        /// IsActive and ConsoleVisible read the same flag, so setting ConsoleVisible also changes
        /// IsActive.
        /// </summary>
        public bool IsActive {
            get { return m_Active; }
        }
        public bool ConsoleVisible {
            get {
                return m_Active;
            }
            set {
                // Returns early when the value is unchanged, so setting the current value does not
                // toggle the object again.
                if(m_Active==value)
                    return;
                m_Active=value;
                gameObject.SetActive( m_Active );
                
                // Runs only while m_ConsoleShownOnce is false and sets it, so the init message
                // and stored entries are shown at most once.
                if(value && m_ConsoleShownOnce==false) {
                    m_ConsoleShownOnce=true;
                    ShowInitMessage();
                    CChat.Instance.ShowStoredEntries();
                }
            }
        }
        #endregion
    }
}
