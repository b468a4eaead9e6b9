/*
 * Drives the edit-mode toolbar, which toggles frozen game time and the editor's character mode
 * from buttons or key bindings, and offers play and hint buttons. Enable shows or hides the panel
 * and records the state. RefreshButtons redraws the time-freeze sprite and key labels after each
 * toggle and on controller-type changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUIPanelEditModeControls : MonoBehaviour
	{
		public Button m_TimeFreezeButton;
		public Text m_TimeFreezeButtonText;
		public Text m_ChangeModeButtonText;
		public Text m_PlayButtonText;

		public Sprite m_SpriteTimeFreezeOn;
		public Sprite m_SpriteTimeFreezeOff;
        public Sprite m_SpriteCharModeOn;
        public Sprite m_SpriteCharModeOff;
        public Image m_SpriteTimeFreeze;
        public Image m_SpriteCharMode;

        public YGUIHintPanel m_HintPanel;

		/// <summary>
		/// Mirrors the last value given to Enable and is read through IsActive.
		/// </summary>
		bool m_IsActive = false;

		// buildin methods

		private void Awake()
		{
			gameObject.SetActive(false);
		}

		public void Init()
		{
			CControls.OnControllerTypeChanged += RefreshButtons;
			g.OnGameReady += HandleGameReady;

			gameObject.SetActive (false);
		}

		private void OnEnable()
		{
			// Removing before adding leaves one subscription per handler, even when Init already
			// added them or the panel is enabled again.
			CControls.OnControllerTypeChanged -= RefreshButtons;
			g.OnGameReady -= HandleGameReady;
			CControls.OnControllerTypeChanged += RefreshButtons;
			g.OnGameReady += HandleGameReady;
		}

		private void OnDisable()
		{
			CControls.OnControllerTypeChanged -= RefreshButtons;
			g.OnGameReady -= HandleGameReady;
		}

		private void HandleEditModeToggled(bool toggled)
		{
			Enable (toggled);
		}
		private void HandleGameReady()
		{
		}

		void Update()
		{
            // Unity calls Update only on active components, so keys are polled only while the
            // panel is shown, and only once bindings are loaded.
            if (Keybindings.CurrentBindings == null) return;
            if (Keybindings.Get(ActionTrigger.EDITOR_TIME_FREEZE_TOGGLE).Down) OnFreezeButtonPressed();
            if (Keybindings.Get(ActionTrigger.EDITOR_CHAR_MODE_TOGGLE).Down) OnModeChangeButtonPressed();
        }

		public void Enable( bool enable )
		{
			if (enable) 
			{
				gameObject.SetActive (true);
				RefreshButtons ();
			} 
			else 
			{
				gameObject.SetActive (false);
			}

			m_IsActive = enable;
		}

        void RefreshButtons()
		{
			// Until a world and bindings exist, the sprite and labels keep their previous content.
			if (g.GameState == null || g.GameState.World == null || Keybindings.CurrentBindings == null ) 
				return;

			if (g.GameState.World.Time.PauseGameTime) 
			{
				m_SpriteTimeFreeze.sprite = m_SpriteTimeFreezeOff;
			}
			else 
			{
				m_SpriteTimeFreeze.sprite = m_SpriteTimeFreezeOn;
			}

            // Each label shows the primary key of its binding in brackets, so a rebind shows up at
            // the next refresh.
            m_TimeFreezeButtonText.text = "[" + Keybindings.Get(ActionTrigger.EDITOR_TIME_FREEZE_TOGGLE).Primary.Key.GetRepName() + "]";
            m_ChangeModeButtonText.text = "[" + Keybindings.Get(ActionTrigger.EDITOR_CHAR_MODE_TOGGLE).Primary.Key.GetRepName() + "]";
			m_PlayButtonText.text = string.Empty;

		}

		private void HandleAliveStateChange( bool alive )
		{
			if (!alive && !m_IsActive)
				Enable (true);
		}

		public void HandlePlrStateChange( bool alive )
		{
			// Hides the panel only when the player is not alive and the panel is shown; true does
			// nothing.
			if (!alive && m_IsActive)
				Enable (false);
		}


		public bool IsActive
		{
			get { return m_IsActive; }
		}

        public void EnableHintPanel( bool enable )
        {
            m_HintPanel.gameObject.SetActive( enable );
        }

        public void ToggleHintPanel()
        {
            m_HintPanel.gameObject.SetActive(!m_HintPanel.gameObject.activeInHierarchy);
        }


        // on events

        public void OnFreezeButtonPressed()
		{
			// Inverts the current pause state, then refreshes so the sprite matches the new value.
			FreezeTimeHelper.FreezeTime (!g.GameState.World.Time.PauseGameTime);
			RefreshButtons ();
		}

		public void OnModeChangeButtonPressed()
		{
			CGameModeManager.Instance.EditMode.ToogleMode ();
			RefreshButtons ();
		}

		public void OnPlayButtonPressed()
		{
			CGameModeManager.PlayGame ();
		}

        public void OnHintButtonPressed()
        {
            ToggleHintPanel();
        }
    }

}
