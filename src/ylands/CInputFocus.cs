/*
 * Keeps a stack of input sinks whose top holds input focus, and tells sinks when they gain or lose
 * it. PushSink moves an already stacked sink to the top or appends a new one. PopSink removes a
 * sink from any position and notifies the new top only if the top changed. After a focus change,
 * on every Update and on application focus, the cursor's visibility and lock state follow the
 * current sink's HasCursor. Once singleton setup succeeds on awake, a DefaultModeInputSink is
 * pushed as the base of the stack.
 */
using UnityEngine;
using System.Collections.Generic;
using ylands.gui;

namespace ylands {
    public class CInputFocus : CSingleton<CInputFocus>, IOrderlyInitialized {
        List<InputSink> m_SinkStack = new List<InputSink>();

        public CInputFocus() {
        }
        public void PushSink(InputSink sink) {
            if(sink == null) {
                Debug.LogWarning("null input sink push");
                return;
            }

            // Captured before the stack changes so that LOST goes to the old top and GAINED to the
            // new one.
            InputSink prev = this.Current;
            if(prev == sink)
                return;

            // deal with reentrant sinks by swapping into place
            int existingIndex = m_SinkStack.IndexOf(sink);
            // Swapping does not keep the order: pushing A onto [A, B, C] gives [C, B, A], so C
            // drops to the bottom.
            if(existingIndex != -1)
                m_SinkStack.Swap(existingIndex, m_SinkStack.Count - 1);
            else
                m_SinkStack.Add(sink);

            // prev is null only while the stack is empty, as on the first push from OIAwake.
            if(prev != null)
                prev.OnFocusChange(InputSinkFocusChange.LOST);
            this.Current.OnFocusChange(InputSinkFocusChange.GAINED);

            this.RefreshCursorState();
        }

        public void PopSink(InputSink sink) {
            if(sink == null) {
                Debug.LogWarning("invalid input sink pop (pop null sink)");
                return;
            }
            int i = m_SinkStack.IndexOf(sink);
            if(i == -1)
                return;

            // If the popped sink is not the top, the top stays the same. The popped sink still
            // gets LOST, but no sink gets GAINED.
            InputSink last = this.Current;

            m_SinkStack.RemoveAt(i);
            sink.OnFocusChange(InputSinkFocusChange.LOST);

            InputSink cur = this.Current;
            // When the stack becomes empty, nothing gains focus and the cursor is left as it was.
            if(cur != null && cur != last) {
                this.Current.OnFocusChange(InputSinkFocusChange.GAINED);
                this.RefreshCursorState();
            }
        }

        void Update() {
            this.RefreshCursorState();
        }

        void RefreshCursorState() {
            InputSink current = this.Current;
            if(current != null)
                ShowCursor(current.HasCursor);
        }

        /// <summary>
        /// The lock state is set on every call. The raycaster, visibility and saved position are
        /// only touched when visibility actually changes.
        /// </summary>
        public static void ShowCursor(bool bShowCursor) {
            if(!bShowCursor && Cursor.visible) {
                // Saves the cursor position before hiding it, so it can be restored the next time
                // the cursor is shown.
                ScreenCursor.SavePosition();
            }
            
            if(bShowCursor)
                Cursor.lockState = CursorLockMode.None;
            else
                Cursor.lockState = CursorLockMode.Locked;

            if(bShowCursor == Cursor.visible)
                return;

            if(gui.g.YCanvasGUI != null)
                gui.g.YCanvasGUI.GraphicRaycasterEnabled = bShowCursor;

            Cursor.visible = bShowCursor;

            // Restores the position only when at least one save exists.
            if(bShowCursor && ScreenCursor.SavesLength > 0) {
                ScreenCursor.LoadPosition();
            }
        }

        void OnApplicationFocus(bool focusGained) {
            this.RefreshCursorState();
        }

        public InputSink Current
        {
            get { return (m_SinkStack.Count > 0) ? m_SinkStack.Back() : null; }
        }
        public bool HasFocus(InputSink sink) {
            return this.Current == sink;
        }


        void IOrderlyInitialized.OIAwake()
        {
            // The base sink is pushed only when SingletonInit reports success.
            if (this.SingletonInit(this, true, true))
            {
                PushSink(new DefaultModeInputSink());
            }
        }

        void IOrderlyInitialized.OIDestroy()
        {
            this.SingletonDestroy();
        }

    }
}
