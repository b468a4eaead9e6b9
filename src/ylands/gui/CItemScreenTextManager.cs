/*
 * Shows a single on-screen text for the entity currently in focus, reusing text objects from a
 * stack of unused ones. It listens to the local player's movement start and end, and moves those
 * subscriptions whenever the player changes. The text is hidden while the player moves or when
 * ShowTexts is turned off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ylands;

namespace ylands.gui {

    public class CItemScreenTextManager : CSingleton<CItemScreenTextManager> {

        bool m_ShowTexts = false;
		bool m_ActorMoves = false;

		YGUIItemScreenText m_FocusedText = null;

        Stack<YGUIItemScreenText> m_Unused = new Stack<YGUIItemScreenText>();

        void Awake() {
            SingletonInit(this);
        }

        void Start() {
            LocalCallbacks.OnPlayerChange += OnPlayerChanged;
            OnPlayerChanged(null, g.Player);
        }

		void OnPlayerChanged(Player oldPlayer, Player newPlayer){

			if (oldPlayer != null) {
                oldPlayer.Callbacks.OnMoveStart -= HandleMovementStart;
                oldPlayer.Callbacks.OnMoveEnd -= HandleMovementEnd;
			}

            if (newPlayer != null) {
                newPlayer.Callbacks.OnMoveStart += HandleMovementStart;
                newPlayer.Callbacks.OnMoveEnd += HandleMovementEnd;
            }

		}

        void OnDestroy() {
            LocalCallbacks.OnPlayerChange -= OnPlayerChanged;
            // Passing the current player as the old one detaches the movement handlers before the
            // singleton goes away.
            OnPlayerChanged(g.Player, null);
            SingletonDestroy();
        }

        public void AddUnusedScreenText(YGUIItemScreenText text) {
            m_Unused.Push(text);
        }

        /// <summary>
        /// Pops a returned text when one is available; otherwise it loads the prefab, binds it to
        /// the active camera and parents it here without keeping its world position.
        /// </summary>
        YGUIItemScreenText AllocateScreenText() {
            if (m_Unused.Count > 0) {
                return m_Unused.Pop();
            }

            var go = Instantiate(Base.Assets.AssetManager.Instance.Load("Prefabs/Essentials/YItemScreenText")) as GameObject;
            var t = go.GetComponent<YGUIItemScreenText>();
            t.Init(CCameraManager.Instance.activeCameraComp);
            t.m_Parent = this;

            go.transform.SetParent(transform, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.name = "ScreenText";

            return t;
        }

        public void Highlight(Focusable focus) {

			if (!m_ShowTexts || m_ActorMoves) {
				return;
			}

			// Compares entities rather than focusables, so refocusing the same entity keeps the
			// text that is shown.
			var entity = m_FocusedText == null ? null : m_FocusedText.Focusable.Entity;
			var newEnt = focus.Entity;

            if (entity == newEnt) {
				return;
			}

			if (m_FocusedText != null){
				m_FocusedText.Hide();
                m_FocusedText = null;
			}

			// A focus with no entity only clears the previous text.
			if (focus.Entity != null) {
				m_FocusedText = AllocateScreenText();
                m_FocusedText.Show(focus);
				m_FocusedText.Highlight(true);
			}

		}

		/// <summary>
		/// Clears the text only when the focusable's entity is the one being shown.
		/// </summary>
		public void Remove(Focusable focusable) {

			if (m_FocusedText != null && focusable.Entity == m_FocusedText.Focusable.Entity) {
				m_FocusedText.Hide();
                m_FocusedText = null;
			}

		}

		void RemoveItemScreenText(YGUIItemScreenText screenText) {
			screenText.Hide();
		}

        void HandleMovementStart() {
			m_ActorMoves = true;
			// Unity's bool conversion is false for both null and destroyed objects.
			if ((bool)m_FocusedText)
				m_FocusedText.Hide();
		}

		void HandleMovementEnd() {
			m_ActorMoves = false;
		}

        public bool ShowTexts {
            get {
                return m_ShowTexts;
            }
            set {
                if (m_ShowTexts == value) {
                    return;
                }

                m_ShowTexts = value;

                // Turning texts on shows nothing until the next Highlight call.
                if (!m_ShowTexts && m_FocusedText) {
                    m_FocusedText.Hide(true);
                }

            }
        }

	}
}
