/*
 * Drives the top-level settings panel, writing volume, default camera, language, analytics and
 * hint choices straight into their config variables as the widgets change. The graphics preset is
 * an exception: it is applied only in OnDone, and a confirmation panel can roll it back.
 * StartConfiguration takes a snapshot of every tracked variable in a static dictionary, and
 * FinishConfiguration compares against it, reports each changed value to analytics and saves the
 * config, so the two are meant to enclose a settings session. Other buttons open sub-panels
 * (graphics, audio, controls, keybindings, credits, online settings), choosing their source by
 * whether the starter scene is loaded. A short info message fades in and out through a coroutine
 * that is restarted whenever a new message is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ylands;
using ylands.mp;

namespace ylands.gui
{
    /// <summary>
    /// general not specific config handling (handle events from elements sending data to cvars)
    /// 
    /// if you are creating additional config, you want to edit config-related script:
    /// GameConfig
    /// CGUIMenu (just add childern gui object to ConfigRoot gameobject as child)
    /// 
    /// </summary>
    public class CGUIPanelConfig : CGUIPanel
    {
        /// <summary>
        /// config ctors
        /// </summary>
        public Dropdown _dropVisualDetails;
        /// <summary>
        /// Slider range is the panel's own; the master volume variable holds the value divided by
        /// the slider's maxValue.
        /// </summary>
        public Slider _sliderMasterVolume;
        public Text _textMasterVolumeValue;
        public Dropdown _dropDefaultCamera;
        public Toggle _toggleGatherAnalytics;
        public Toggle _toggleShowHints;
        public Dropdown _dropLanguage;
        public Button m_ResetHints;

        public Button m_OnlineSettingsButt;
        public Button m_CreditsButt;
        public Button m_DoneButt;
        public Button m_ControlsButt;
        
        //gui elements 
        public Text m_InfoText;

        // coroutine info text
        private Coroutine m_InfoTextCor;

        //i use dictionary not to change old ingame cvar handling
        static Dictionary<string, object> _configValuesPreChange = new Dictionary<string, object>();
        /// <summary>
        /// Set by StartConfiguration and cleared by FinishConfiguration.
        /// </summary>
        private bool _configuring;

        public void Awake()
        {
            // Each listener writes its value immediately. Only the visual details dropdown waits
            // for OnDone.
            _sliderMasterVolume.onValueChanged.AddListener(OnSliderMasterVolumeChanged);

            _dropDefaultCamera.onValueChanged.AddListener(OnDropDefaultCameraChange);

            _dropVisualDetails.onValueChanged.AddListener(OnVisualDetailsChange);

            _dropLanguage.onValueChanged.AddListener(OnDropLanguageChange);

            _toggleShowHints.onValueChanged.AddListener(OnToggleTutorialHintsChanged);

            _toggleGatherAnalytics.onValueChanged.AddListener(OnToggleGatherAnalyticsChagned);

            m_ResetHints.onClick.AddListener(OnResetHints);
            SetupSpecificButtons();

            // Dropdown options hold localized captions, so they are rebuilt whenever the language
            // changes. OnDestroy removes this handler again.
            LanguageManager.Instance.OnLanguageChanged += SetupLocalizedTexts;
            SetupLocalizedTexts();
        }

        void OnDestroy()
        {
            LanguageManager.Instance.OnLanguageChanged -= SetupLocalizedTexts;
        }

        private void SetupLocalizedTexts()
        {
            // The camera options carry a bool payload (false for third person, true for first
            // person) and the language options carry the language's ToString() name. Later lookups
            // match on these payloads, not on option indices.
            SettingsLevelsUtility.InitializeDropdown(_dropVisualDetails, 3);
            _dropDefaultCamera.options.Clear();
            _dropDefaultCamera.options.Add(DropdownUtility.CreateOption(LocalizeExt.LocalizeBase("gui.configMenu.controlSettings.toggle3rdCam", false), false));
            _dropDefaultCamera.options.Add(DropdownUtility.CreateOption(LocalizeExt.LocalizeBase("gui.configMenu.controlSettings.toggleFPSCam", false), true));
            DropdownUtility.MatchCaptionTextToSelection(_dropDefaultCamera);

            _dropLanguage.options.Clear();
            foreach (CLanguages.Language language in CLanguages.LanguageList)
            {
                string languageName = CLanguages.GetTranslatedName(language);
                string key = language.ToString();
                _dropLanguage.options.Add(DropdownUtility.CreateOption(languageName, key));
            }        
            DropdownUtility.MatchCaptionTextToSelection(_dropLanguage);
        }

        private void SetupSpecificButtons()
        {
            // The online settings button appears only in a running game outside the scenario
            // editor, and the credits button appears only in the starter scene. Navigation then
            // links the controls and done buttons to whichever of the two is shown.
            m_OnlineSettingsButt.gameObject.SetActive(!g.IsInStarterScene && !g.IsScenarioEditorMode);
            m_CreditsButt.gameObject.SetActive(g.IsInStarterScene);
            
            //set navigation        
            GameObject leftObject = (g.IsInStarterScene == false) ? m_OnlineSettingsButt.gameObject : m_CreditsButt.gameObject;
            YGuiUtility.SetNavigation(m_ControlsButt.gameObject, leftObject, Vector2.right, true);
            YGuiUtility.SetNavigation(m_DoneButt.gameObject, leftObject, Vector2.left, true);
        }

        protected override void OnOpenOrClose( bool open )
        {
            base.OnOpenOrClose( open );

            // Widgets are refreshed from the current config each time the panel opens, so changes
            // made elsewhere show up.
            if (open)
                LoadCurrentSettings();
            else
            {
                m_InfoText.enabled = false;
                // Only the handle is dropped, so the next ShowInfoText starts a fresh coroutine
                // without calling StopCoroutine on it.
                m_InfoTextCor = null;
            }

            //hide buttons when settings window, not safe for null refs
            YGUICanvas.OnSettingPanelToggled(open);
        }

        void LoadCurrentSettings()
        {
            // With no preset level set (a custom graphics config), -1 is passed as the dropdown
            // value.
            SettingsLevelsUtility.SetDropdownValue(_dropVisualDetails, (int)(GfxQualityConfig.Current.PresetLevel ?? (GfxQualityPresetLevel)(-1)));
            // Assigning widget values can fire the listeners added in Awake, which write the same
            // values back and play the click sound. Example: with a stored volume of 0.5 and a
            // slider maxValue of 100, the slider shows 50 and the label "50".
            _sliderMasterVolume.value = CvarAudioMasterVolume.Value * _sliderMasterVolume.maxValue;
            _textMasterVolumeValue.text = ((int)_sliderMasterVolume.value).ToString();
            _dropDefaultCamera.value = DropdownUtility.FindOptionByPayload(_dropDefaultCamera, CvarControlsCameraDefaultIsFPS.Value);
            _dropLanguage.value = DropdownUtility.FindOptionByPayload(_dropLanguage, LanguageManager.Instance.LoadedLanguage);
            _toggleGatherAnalytics.isOn = CvarDataCollectionAllowed.Value;
            _toggleShowHints.isOn = CvarShowTutHints.Value;
        }

        void OnToggleTutorialHintsChanged(bool value)
        {
            CvarShowTutHints.Value = value;

            //sound
            YGUICanvas.OnGUIElementClicked();
        }

        void OnToggleGatherAnalyticsChagned(bool value)
        {
            CvarDataCollectionAllowed.Value = value;

            //sound
            YGUICanvas.OnGUIElementClicked();
        }

        void OnSliderMasterVolumeChanged(float newValue)
        {
            // Example: if maxValue is 100, dragging to 75 stores 0.75 and shows "75"; the label
            // truncates fractional slider values.
            CvarAudioMasterVolume.Value = newValue / _sliderMasterVolume.maxValue;
            _textMasterVolumeValue.text = ((int)newValue).ToString();

            //sound
            YGUICanvas.OnGUISliderDragged();
        }

        void OnDropLanguageChange(int newLanguage)
        {
            string languageName = DropdownUtility.GetOptionPayload<string>(_dropLanguage, newLanguage);

            // The language is reloaded only when the chosen payload differs from the one loaded,
            // so reselecting the current language does nothing.
            if (languageName != LanguageManager.Instance.LoadedLanguage)
            {
                LanguageManager.Instance.ChangeLanguage(languageName);
            }

            //sound
            YGUICanvas.OnGUIElementClicked();
        }

        /// <summary>
        /// Only plays the sound; the chosen preset is read and applied in OnDone.
        /// </summary>
        void OnVisualDetailsChange(int index)
        {
            //sound
            YGUICanvas.OnGUIElementClicked();
        }

        void OnDropDefaultCameraChange(int index)
        {
            CvarControlsCameraDefaultIsFPS.Value = DropdownUtility.GetOptionPayload<bool>(_dropDefaultCamera, index);

            //sound
            YGUICanvas.OnGUIElementClicked();
        }


        public void StartConfiguration()
        {
            // Replaces the whole snapshot, so each call starts a new comparison baseline for
            // FinishConfiguration.
            _configValuesPreChange.Clear();
            foreach( ConfigVariable cvar in TrackedCvars.All )
            {
                _configValuesPreChange[ cvar.Name ] = cvar.ValueAsObject;
            }

            _configuring = true;
       }

        public void FinishConfiguration()
        {
            // log cvars data
            foreach( ConfigVariable cvar in TrackedCvars.All )
            {
                object newValue = cvar.ValueAsObject;
                object oldValue;
                // A variable missing from the snapshot leaves oldValue null, so it is reported if
                // its current value is not null.
                _configValuesPreChange.TryGetValue( cvar.Name, out oldValue );

                if ( Equals( newValue, oldValue ) == false )
                {
                    // Values go to analytics as strings, with "null" for a null value.
                    Analytics.ReportOptions( cvar.Name, newValue != null ? newValue.ToString() : "null" );
                }

                // Refreshing the snapshot keeps a second call from reporting the same change
                // again.
                _configValuesPreChange[ cvar.Name ] = cvar.ValueAsObject;
            }
            
            _configuring = false;

            // Config is saved every time, even when nothing changed.
            GameConfig.Save();
        }

        public void OnEnterKeybindingsKeyboard()
        {
            OnEnterKeybindings(KeyboardBindings.Instance);
        }

        public void OnEnterKeybindingsGamepad()
        {
            OnEnterKeybindings(GamepadBindings.Instance);
        }

        private void OnEnterKeybindings(BindingsBase bindings)
        {
            // Outside the starter scene the menu opens the keybindings panel itself. In the
            // starter scene the panel is found through the SceneManager object, initialised with
            // the chosen bindings, then shown.
            if (!ylands.g.IsInStarterScene)
            {
                g.Menu.EnablePanelKeybingings(true, bindings);
                return;
            }

            CStarterScene starterScene = GameObject.Find("SceneManager").GetComponent<CStarterScene>();
            CGUIPanelKeybindings panelKeybindings = starterScene.ConfigPanels.ConfigPanelKeybinds;
            panelKeybindings.Init(bindings);
            g.PanelManager.ShowPanel(panelKeybindings);
        }

        public void OnResume()
        {
            g.PanelManager.GoBackInPanelSuccession();
        }

        public void OnOpenRedeemPanel()
        {
            g.PanelManager.ShowPanel( CGUIConfigPanels.Instance.ConfigPanelRedeem );
        }

        public void OnDone()
        {
            int visualLevel;
            // Nothing about graphics is applied when the selected option has no int payload.
            if (DropdownUtility.TryGetOptionPayload(_dropVisualDetails, _dropVisualDetails.value, out visualLevel))
            {
                // An unset preset maps to _COUNT, so any real level selected from the dropdown
                // counts as a change.
                var configCurrentPreset = GfxQualityConfig.Current.PresetLevel ?? GfxQualityPresetLevel._COUNT;
                if (visualLevel != (int)configCurrentPreset)
                {
                    var configToRollbackTo = GfxQualityConfig.Current;
                    // The new preset is applied at once so the player can judge it, and the
                    // previous config is kept for rollback.
                    GfxQualityConfig.SetCurrent(GfxQualityConfig.GetPreset((GfxQualityPresetLevel)visualLevel));
                    var panelConfirm = CGUIConfigPanels.Instance.ConfigPanelConfirmation;
                    // Cancelling restores the old graphics config. Either way, the top config
                    // panel's FinishConfiguration runs from here, not from this method.
                    panelConfirm.OnConfirmOrCancel = confirmed =>
                    {
                        if (!confirmed)
                            GfxQualityConfig.SetCurrent(configToRollbackTo);
                        CGUIConfigPanels.Instance.ConfigPanelTop.FinishConfiguration();
                    };
                    // The starter scene only hides the current panel, while in game every panel is
                    // closed before the confirmation is shown.
                    if (ylands.g.IsInStarterScene)
                        g.PanelManager.HidePanel(g.PanelManager.Current);
                    else
                        g.PanelManager.CloseAllPanels();
                    g.PanelManager.ShowPanel(panelConfirm);
                    // Returning here skips the FinishConfiguration and back-navigation below; the
                    // confirmation callback takes over finishing.
                    return;
                }
            }
            FinishConfiguration();
            g.PanelManager.GoBackInPanelSuccession();
        }

        public void OnOpenGFX()
        {
            CGUIPanelConfigGFX panel = ConfigPanels.ConfigPanelGFX;
            DisplayConfig display = null;
            GfxQualityConfig configGfx = null;
            int visualDetails;
            // The graphics panel gets the preset matching the dropdown, or null if the option has
            // no payload. The display config is always null here.
            if (DropdownUtility.TryGetOptionPayload(_dropVisualDetails, _dropVisualDetails.value, out visualDetails))
                configGfx = GfxQualityConfig.GetPreset((GfxQualityPresetLevel)visualDetails);
            panel.Setup(configGfx, display);
            g.PanelManager.ShowPanel(panel);
        }

        public void OnResetHints()
        {
            TutorialHintEntryProcessor.ResetHintReadState();
            // Confirms the reset with a localized message in the info text.
            ShowInfoText(ylands.g.LangManager.GetTextValue("general.message.hintsReset"));
        }

        public void OnOpenAudio()
        {
            g.PanelManager.ShowPanel( ConfigPanels.ConfigPanelAudio );
        }

        public void OnOpenCredtis()
        {
            // In game the credits panel comes from the menu's config panels, in the starter scene
            // from CGUIConfigPanels.Instance.
            if( !g.IsInStarterScene )
                g.PanelManager.ShowPanel( g.Menu.ConfigPanels.ConfigPanelCredits );
            else
                g.PanelManager.ShowPanel( ConfigPanels.ConfigPanelCredits );
        }

        public void OnOpenOnline()
        {
            CGUIPanelGameOverview gameOverviewPanel = g.YCanvasGUI.GameOverviewPanel;

            // The game state's settings object is changed in place by the done callback below,
            // with nothing copied.
            YlandSettings defaultSettings = ylands.g.GameState.Settings;
           
            // back
            
            Action<CGUIPanelGameOverview> OnBack = (CGUIPanelGameOverview panel) =>
            {
                g.PanelManager.HidePanel( panel );
            };

            // done
            Action<CGUIPanelGameOverview> OnDone = ( CGUIPanelGameOverview panel ) =>
            {
                // A null password from the panel is stored as an empty string. Host info is
                // flagged dirty only when the password or player limit actually changes.
                string oldPassword = defaultSettings.mMpPassword;
                defaultSettings.mMpPassword = panel.Password ?? string.Empty;
                if ( oldPassword != defaultSettings.mMpPassword )
                    GameVisibility.Instance.FlagHostInfoDirty();
                int maxConPlayers = defaultSettings.mMaxConcurrentPlayers;
                defaultSettings.mMaxConcurrentPlayers = panel.GetMaxConcurrentPlayersSetting();
                if ( maxConPlayers != defaultSettings.mMaxConcurrentPlayers )
                    GameVisibility.Instance.FlagHostInfoDirty();
                // Visibility is stored on the settings and also pushed to GameVisibility without a
                // change check.
                defaultSettings.mNetworkVisibility = CGUIPanelGameOverview.TranslateGameVisibility( panel.GameVisibility );
                GameVisibility.Instance.CurrentVisibility = defaultSettings.mNetworkVisibility;
                g.PanelManager.GoBackInPanelSuccession();
            };
            // Setup and ShowPanel run first, and the panel's fields are filled from the settings
            // afterwards.
            gameOverviewPanel.Setup( ylands.g.GameState.Scenario, OnDone, OnBack );
            g.PanelManager.ShowPanel( gameOverviewPanel );
            
            // show default
            gameOverviewPanel.GameVisibility = (defaultSettings.mNetworkVisibility == NetworkGameVisibility.NONE) ? CGUIPanelGameOverview.EVisibility.OFFLINE : CGUIPanelGameOverview.EVisibility.ONLINE_ALL;
            gameOverviewPanel.TotalPlayersMax = defaultSettings.mMaxConcurrentPlayers;
            gameOverviewPanel.m_VisibilityDrop.interactable = true;

            gameOverviewPanel.Password = defaultSettings.mMpPassword ?? string.Empty;
            // Game type cannot be changed from here; only visibility, player limit and password
            // are editable.
            gameOverviewPanel.m_GameTypeDrop.interactable = false;

            // disable starter scene only gui
            gameOverviewPanel.ToggleStarterSceneOnlies( false );

        }

        public void OnOpenControls()
        {
            g.PanelManager.ShowPanel( ConfigPanels.ConfigPanelControls );
        }

        CGUIConfigPanels ConfigPanels
        {
            get { return CGUIConfigPanels.Instance; }
        }

        #region info other text

        /// <summary>
        /// shows text in info panel, independent of actual config panel. To be used for simple status messages
        /// </summary>
        public void ShowInfoText(string text)
        {
            // The text changes at once. A message that is still showing is cut short, and its
            // timing restarts.
            m_InfoText.text = text;
            
            if( m_InfoTextCor != null )
                StopCoroutine( m_InfoTextCor );

            m_InfoTextCor = StartCoroutine( ShowInfoTextCor() );
        }

        /// <summary>
        /// Timeline: fades in over 0.25 s, stays until 3 s after the start, fades out over 0.25 s,
        /// then disables the text and clears the handle, about 3.25 s in all.
        /// </summary>
        IEnumerator ShowInfoTextCor()
        {
            //show helo label
            m_InfoText.enabled = true;
            
            //simulate fadein, v2 rc2 doesnt have graphic container
            m_InfoText.CrossFadeAlpha(0, 0, true);
            m_InfoText.CrossFadeAlpha(1, 0.25f, true);

            yield return YieldersUtil.WaitForSeconds(3);
            
            //simulate fadeout
            m_InfoText.CrossFadeAlpha(0, 0.25f, true);
            yield return YieldersUtil.WaitForSeconds(0.25f);

            m_InfoText.enabled = false;

            m_InfoTextCor = null;

            yield break;
        }
        #endregion

    }
}
