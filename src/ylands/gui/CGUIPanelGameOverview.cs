/*
 * Drives the host-side game setup panel. When opened, it fills the visibility dropdown, and fills
 * a role dropdown from the ScenarioSettings given to Setup. It then matches the button labels, the
 * multiplayer segment and the player count label to the current widget values. Setup must run
 * before the panel opens, because opening reads the stored scenario. The widgets hold the
 * settings: RoleId, GameVisibility, TotalPlayersMax and Password read and write them directly.
 * Done and Back pass the panel to the callbacks stored by Setup, so the caller reads the chosen
 * values from the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class CGUIPanelGameOverview : CGUIPanel, InputSink
    {
        /// <summary>
        /// Objects switched on or off together by ToggleStarterSceneOnlies.
        /// </summary>
        public GameObject[] m_StarterSceneOnly;
        public Text m_VisibilityText;
        public Dropdown m_VisibilityDrop;
        public Dropdown m_GameTypeDrop;
        public Text m_DoneButtonText;
        public GameObject m_CancelButtonGo;
        [Space(10)]
        public Button m_MPSetupButton;
        public Text m_MPHint;
        public Slider m_GameSpeedSlider;
        public Text m_GameSpeedValueText;
        public Text m_PlayerRole;
        const float GAME_TIME_SPEED_MAX = 30;
        const float GAME_TIME_SPEED_MIN = 1;
        [Space(10)]
        public Sprite m_HandleEnabledSprite;
        public Sprite m_HandleDisabledSprite;
        public Image m_HandleImage;
        public Text[] m_TextsToShowDisabled;
        public Color m_BaseTextColor;
        public Color m_DisabledTextColor;
        public Button m_InputFieldButton;
        public Image m_InputFieldBcgImage;
        public InputField m_PassphraseInputField;
        [Space(10)]
        public Slider m_PlayerCountSlider;
        public Text m_PlayersCountText;
        /// <summary>
        /// Set by Setup and read when the panel opens; its PlayerRoles array fills the role
        /// dropdown and supplies the description text.
        /// </summary>
        ScenarioSettings _scenario;
        [Space, Header("Role text")]
        public GameObject m_SizeHint;
        public Text m_GameTypeText;
        public GameObject m_DoneButton;

        System.Action<CGUIPanelGameOverview> _onDone;
        System.Action<CGUIPanelGameOverview> _onCancel;

        public enum EVisibility
        {
            OFFLINE, ONLINE_ALL, ONLINE_FRIENDS
        }

        /// <summary>
        /// Only OFFLINE maps to NONE. Both online choices, including friends only, map to
        /// LAN_AND_INTERNET.
        /// </summary>
        public static NetworkGameVisibility TranslateGameVisibility(EVisibility vis)
        {
            return vis == EVisibility.OFFLINE 
                ? NetworkGameVisibility.NONE 
                : NetworkGameVisibility.LAN_AND_INTERNET;
        }

        /// <summary>
        /// The selected dropdown index, which is also the index into the scenario's PlayerRoles
        /// because SetDropDownValues adds one option per role in array order.
        /// </summary>
        public int RoleId
        {
            get { return m_GameTypeDrop.value; }
            set
            {
                m_GameTypeDrop.value = value;
                DropdownUtility.MatchCaptionTextToSelection(m_GameTypeDrop);
            }
        }

        public EVisibility GameVisibility
        {
            get
            {
                // Reads the enum payload stored on the selected option, not the index, so the
                // result follows the option's value whatever order the options have.
                var option = m_VisibilityDrop.options[m_VisibilityDrop.value];
                return DropdownUtility.GetPayload<EVisibility>(option);

            }
            set
            {
                // Selects the index of the option whose payload equals the requested value.
                m_VisibilityDrop.value =
                    DropdownUtility.FindOptionByPayload<EVisibility>(m_VisibilityDrop, x => x == value);

                DropdownUtility.MatchCaptionTextToSelection(m_VisibilityDrop);
            }
        }

        public int GetMaxConcurrentPlayersSetting()
        {
            // Enforces a floor of two: a slider value of 1 yields 2, while 8 stays 8.
            return Mathf.Max(TotalPlayersMax, 2);
        }

        public int TotalPlayersMax
        {
            // The slider value is rounded to the nearest whole number, so 3.6 reads as 4.
            get { return Mathf.RoundToInt(m_PlayerCountSlider.value); }
            set { m_PlayerCountSlider.value = value; }
        }

        public string Password
        {
            get { return m_PassphraseInputField.text; }
            set { m_PassphraseInputField.text = value; }
        }


        public void Setup(
            ScenarioSettings scenario,
            System.Action<CGUIPanelGameOverview> onDone,
            System.Action<CGUIPanelGameOverview> onCancel)
        {
            _onDone = onDone;
            _onCancel = onCancel;
            _scenario = scenario;
        }

        protected override void OnOpenOrClose(bool open)
        {
            base.OnOpenOrClose(open);

            // Each open rebuilds the dropdowns before the refresh calls run, since those calls
            // read the newly selected values; closing only runs the base handling.
            if (open)
            {
                SetDropDownValues();
                SetDoneButtonText();
                SetCancelButton();
                RefreshMPSetupButton();
                RefreshRoleText();
                RefreshMPSegment();
                RefreshPlayerCountText();
            }
        }

        void SetCancelButton()
        {
            // The cancel button is shown only in the starter scene.
            m_CancelButtonGo.SetActive(g.IsInStarterScene);
        }

        void SetDoneButtonText()
        {
            var lm = LanguageManager.Instance;

            if (g.IsInStarterScene)
                m_DoneButtonText.text = lm.GetTextValue("gui.general.closeMenuContinueToNext", false);
            else
                m_DoneButtonText.text = lm.GetTextValue("gui.general.closeMenuKeepChanges", false);
        }

        void RefreshRoleText()
        {
            m_PlayerRole.text = string.Empty;
        }

        void RefreshVisibilityText()
        {
            m_VisibilityText.text = GetVisibilityTypeStr(GameVisibility);
        }

        /// <summary>
        /// Maps each visibility value to its localized label; a value with no case yields an empty
        /// string.
        /// </summary>
        string GetVisibilityTypeStr(EVisibility vis)
        {
            string str = string.Empty;

            switch (vis)
            {
                case EVisibility.OFFLINE:
                    str = LanguageManager.Instance.GetTextValue(
                        "gui.ylandSettings.labelVisibilityType.disabled", false);
                    break;

                case EVisibility.ONLINE_ALL:
                    str = LanguageManager.Instance.GetTextValue(
                        "gui.ylandSettings.labelVisibilityType.enabledAll", false);
                    break;

                case EVisibility.ONLINE_FRIENDS:
                    str = LanguageManager.Instance.GetTextValue(
                        "gui.ylandSettings.labelVisibilityType.enabledFriends", false);
                    break;
            }

            return str;
        }

        void RefreshMPSetupButton()
        {
            // Multiplayer setup can be used for any visibility except OFFLINE.
            m_MPSetupButton.interactable = GameVisibility != EVisibility.OFFLINE;
        }

        void SetDropDownValues()
        {
            // setup host options
            m_VisibilityDrop.ClearOptions();
            // Only the first two enum values, OFFLINE and ONLINE_ALL, get options. They are added
            // in enum order, so option 0 is OFFLINE. Each option carries its enum value as payload
            // for GameVisibility.
            for (var i = 0; i < 2; i++)
            {
                var cur_option = (EVisibility)i;
                var option = DropdownUtility.CreateOption(GetVisibilityTypeStr(cur_option), cur_option);
                m_VisibilityDrop.options.Add(option);
            }

            // setup game mode /game role
            m_GameTypeDrop.options.Clear();

            // One option per role, in array order, with the role name passed through
            // CTextTools.PerformTextMagic.
            for (int i = 0; i < _scenario.PlayerRoles.Length; i++)
            {
                m_GameTypeDrop.options.Add(new Dropdown.OptionData());
                m_GameTypeDrop.options[i].text = CTextTools.PerformTextMagic(
                    _scenario.PlayerRoles[i].Name);
            }

            // Selecting the first role means the scenario needs at least one role, because
            // RefreshGameTypeText then indexes PlayerRoles with this value.
            m_GameTypeDrop.value = 0;
            DropdownUtility.MatchCaptionTextToSelection(m_GameTypeDrop);
            RefreshGameTypeText();
        }

        void RefreshGameTypeText()
        {
            // Shows the description of the role at the selected index.
            m_GameTypeText.text = CTextTools.PerformTextMagic(_scenario.PlayerRoles[RoleId].Description);
        }

        void RefreshMPSegment()
        {
            // Uses the index rather than the payload. Index 0 is OFFLINE, as SetDropDownValues
            // builds it, so index 1 (ONLINE_ALL) enables the segment.
            bool enable = m_VisibilityDrop.value > 0;

            // highlight network icon & sep handle
            m_HandleImage.sprite = enable ? m_HandleEnabledSprite : m_HandleDisabledSprite;

            // fade selective texts
            foreach (var text in m_TextsToShowDisabled)
            {
                text.color = enable ? m_BaseTextColor : m_DisabledTextColor;
            }


            // fade input field
            m_InputFieldButton.interactable = enable;
            m_PassphraseInputField.interactable = enable;
            // Fades the field background to a quarter opacity when disabled, over 0.1 seconds,
            // ignoring the time scale.
            m_InputFieldBcgImage.CrossFadeAlpha(enable ? 1.0f : 0.25f, 0.1f, true);

            // disable player slider
            m_PlayerCountSlider.interactable = enable;
        }

        // button
        public void OnBackPressed()
        {
            // Invokes the cancel callback stored by Setup, so Setup must have run first.
            _onCancel(this);
        }

        // button
        public void OnDonePressed(bool next = true)
        {
            // Invokes the done callback stored by Setup; the caller reads the chosen settings from
            // the panel passed in.
            _onDone(this);
        }
        
        public void ToggleStarterSceneOnlies(bool enable)
        {
            foreach (var go in m_StarterSceneOnly) CTools.ToggleGUIObject(go, enable);
        }


        /// <summary>
        /// Runs when the visibility dropdown changes; it reapplies the enabled state of the
        /// multiplayer segment and of the setup button.
        /// </summary>
        public void OnVisibilityValueChange()
        {
            RefreshMPSegment();
            RefreshMPSetupButton();
        }


        public void OnRoleChange()
        {
            RefreshGameTypeText();
            // Starts a coroutine so the focus move happens on a later frame rather than during
            // this change handler.
            StartCoroutine(RoleFocusHack());
        }

        IEnumerator RoleFocusHack()
        {
            // Waits one frame. Then, only when a gamepad is active, it moves the selection to the
            // Done button; otherwise the selection is left as it is.
            yield return null;

            if (g.GamepadActive)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(m_DoneButton);
            }
        }

        public void OnPassphraseChange()
        {

        }

        public void OnPlayerCountChange()
        {
            RefreshPlayerCountText();
        }

        void RefreshPlayerCountText()
        {
            // Shows the rounded slider value, so the label matches what TotalPlayersMax returns.
            m_PlayersCountText.text = TotalPlayersMax.ToString();
        }

        /// <summary>
        /// The panel takes part in input routing, but it returns false for every input, always
        /// reports a cursor and ignores focus changes.
        /// </summary>
        bool InputSink.ProcessInput(FrameInput input)
        {
            return false;
        }

        bool InputSink.HasCursor
        {
            get { return true; }
        }

        void InputSink.OnFocusChange(InputSinkFocusChange change)
        {
        }
    }
}
