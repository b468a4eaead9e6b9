/*
 * Runs the main HUD canvas as a singleton component. It holds scene references to the HUD panels,
 * decides each frame whether the centre reticle or the weapon crosshair is shown, and re-applies
 * the canvas scale on a quarter-second loop. Awake sets the listed objects' starting active
 * states. Start builds the runtime panels and subscribes to game-ready, player-change and trial
 * events, and OnDestroy removes the trial and game-ready ones. HUD visibility cycles through three
 * EHUDState values and feeds IsVisible, while coroutines fade the m_GameExitSaveInfo overlay and a
 * wizard drives the character creator panel.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using ylands.gui;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ylands.net;



namespace ylands.gui
{
    /// <summary>
    /// Derives from CSingleton, so other code reaches it through
    /// CSingleton&lt;YGUICanvas&gt;.Instance; Awake does the canvas setup only when SingletonInit
    /// accepts this instance.
    /// </summary>
    public class YGUICanvas : CSingleton<YGUICanvas>
    {
        #region Types

        /// <summary>
        /// The three HUD modes that ToggleVisibility steps through in order. Only NothingVisible
        /// hides the canvas, and only HUDAndDebugVisible turns on the debug info text.
        /// </summary>
        public enum EHUDState
        {
            HUDVisible,
            NothingVisible,
            HUDAndDebugVisible
        }

        #endregion

        #region Tools Panel Events

        /// <summary>
        /// Each event starts as an empty lambda, so it can be invoked with no subscribers and no
        /// null check. Being static, handlers stay attached across canvas instances until they are
        /// removed with -=.
        /// </summary>
        public static Action<bool> OnGUIVisibiliteChanged = (a) => { };
        public static Action<bool> OnCharPanelToggled = (a) => { };
        public static Action<bool> OnInteractionPanelToggled = (a) => { };
        public static Action<bool> OnItemPreviewPanelToggled = (a) => { };
        public static Action<bool> OnSettingPanelToggled = (a) => { };
        public static Action<bool> OnPotionMakingPanelToggled = (a) => { };
        public static Action<bool> OnDyeingPanelToggled = (a) => { };
        public static Action<bool> OnGameLogicPanelToggled = (a) => { };
        public static Action<bool> OnIngamePanelToggled = (a) => { };
        public static Action<bool> OnTrialPanelToggled = (a) => { };
        public static Action<bool> OnCrafingPanelToggled = (a) => { };
        public static Action<bool> OnCatalogPanelToggled = (a) => { };
        public static Action<bool> OnFeedbackPanelToggled = (a) => { };
        public static Action<CGUIPanel> OnPanelOpened = (CGUIPanel a) => { };
        public static Action<CGUIPanel> OnPanelClosed = (CGUIPanel a) => { };
        public static Action OnWarningShown = () => { };
        public static Action OnGUIElementClicked = () => { };
        public static Action OnGUISliderDragged = () => { };
        public static Action OnGUIElementSelected = () => { };
        public static Action OnGUIElementSelectedHoverdOver = () => { };
        public static Action OnGUILanguageChanged = () => { };
        public static Action OnGUIItemDragStart = () => { };
        public static Action OnGUIItemDragEnd = () => { };

        #endregion

        public UiPanelMessageBox _messageBoxPanel;
        public YGUIHotbar m_HotbarPanel;
        public YGUICharPanel m_CharacterPanel;
        public YGUIItemPreviewPanel m_ItemPreviewPanel;
        public YGUIInteractionPanel m_InteractionPanel;
        public GameObject m_TargetReticle;
        public YGUIDebugInfoText m_DebugInfoText;
        public YGUIConsole m_Console;
        public YGUIOxygenIndicator m_OxygenIndicator;


        /// <summary>
        /// Created from prefab paths in CreateRuntimePanels rather than assigned in the inspector,
        /// so these are null until Start has run.
        /// </summary>
        CGUIPanelGameOverview m_GameOverviewPanel;
        CGUIPanelGameOverviewMP m_GameOverviewPanelMP;
        public GameObject m_GameExitSaveInfo;
        public Camera m_GUICamera;
        public GraphicRaycaster m_GraphicRaycaster;
        public CGUIPanelItemCount m_ItemCountPanel;
        public YGUIDyeingPanel m_ColorizationPanel;
        public YGUIPotionMakingPanel m_PotMakingPanel;
        public YGUIPlacerHint m_PlacerBaseHint;
        public CGUIPanelTutorialHint m_TutorialHintPanel;
        public YGUIPanelEditModeControls m_EditModeControlsPanel;
        public GameObject m_PlaytestingGo;
        public YGUIEditor m_Editor;

        public GameObject m_DraggedItemOverlay;

        public CGUIPanelSaveConfirmation m_SaveConfirmationPanel;
        public YGUIContextMenu m_ContextMenu;

        public YGUICrosshairController m_CrosshairController;
        public CGUIPanelGeneralConfirmation m_ConfirmationPanel;
        public YGUIMachineOperationPanel m_MachineOperationPanel;
        public GameObject m_LoadingScreen;
        public CGUIMap m_MapPanel;
        public YGUIActorDeadPanel m_ActorDeadPanel;
        public CGUITextInput m_TextInputPanel;
        public YGUIPanelCodex m_CodexPanel;
        public YGUITerraformer m_TerraformerHint;
        public YGUIPanelScenarioStartScreen m_ScenarioStartScreenPanel;
        private YGUIOnScreenKeyboard m_OnScreenPanel;

        /// <summary>
        /// Awake deactivates every entry of m_InitiallyNonActive first and then activates every
        /// entry of m_InitiallyActive, so an object listed in both ends up active; null entries are
        /// skipped.
        /// </summary>
        public GameObject[] m_InitiallyActive;
        public GameObject[] m_InitiallyNonActive;

        public GameObject m_NoStarterWarning;
        public GameObject m_EditorGUI;

        /// <summary>
        /// Cached by PerformInputFieldCheck and compared with the event system's selection each
        /// frame, so GetComponent&lt;InputField&gt; runs only when the selection changes.
        /// </summary>
        private GameObject m_LastSelectedGUIGameObject;
        private InputField m_SelectedInputField;

        private CanvasScaler m_CanvasScale;
        /// <summary>
        /// Mirrors m_Canvas.enabled. It starts true, so the first assignment of false through
        /// IsVisible really disables the canvas instead of being skipped as unchanged.
        /// </summary>
        private bool m_IsVisible = true;
        private Canvas m_Canvas;
        public YGuiLookAndFeel LookAndFeel = new YGuiLookAndFeel();

        public YGUICanvas.EHUDState HUDVisibilityState { get { return m_HUDVisibilityState; } private set { m_HUDVisibilityState = value; } }
        private EHUDState m_HUDVisibilityState = EHUDState.HUDVisible;

        private RectTransform _reticleTransform;

        private Outline _reticleOutline;

        /// <summary>
        /// Request flag read by UpdateReticle every frame; setting it changes nothing on screen
        /// until the next Update.
        /// </summary>
        public bool ReticleShown;

        /// <summary>
        /// Guards TryEnterFadeOut and TryExitFadeout so that repeated calls start at most one fade
        /// in each direction. ShowFadeScreen and HideFadeScreen neither read nor write it.
        /// </summary>
        private bool _bFadeScreenVisible;

        private bool _isTrialToggled;

        public CGUIPanelCharCreator _characterCreator;
        public CGUIPanelGameOverviewClient _roleSelection;
        public Transform _characterCreatorPosition;
        public RawImage _characterCreatorLoadingBackground;

        /// <summary>
        /// The model currently shown in the character creator; refreshVisuals replaces it and
        /// destroyVisuals sets it back to null.
        /// </summary>
        CActorModelVisuals _characterCreationVisuals;
        /// <summary>
        /// Both steps run every frame. UpdateReticle overwrites the reticle and crosshair active
        /// states, so one-off changes made elsewhere last only until the next Update.
        /// </summary>
        private void Update()
        {
            PerformInputFieldCheck();
            UpdateReticle();
        }

        void PerformInputFieldCheck()
        {
            // Compares the current selection with the one from the last frame and keeps the cached
            // InputField while nothing changes. Deselecting (null) clears the cache, and a
            // selected object without an InputField caches null, which makes InputFieldActive
            // false.
            if (EventSystem.current.currentSelectedGameObject != m_LastSelectedGUIGameObject)
            {
                m_LastSelectedGUIGameObject = EventSystem.current.currentSelectedGameObject;

                if (m_LastSelectedGUIGameObject == null)
                {
                    m_SelectedInputField = null;

                }
                else
                {
                    m_SelectedInputField = m_LastSelectedGUIGameObject.GetComponent<InputField>();
                }
            }
        }

        #region Callbacks


        private void Awake()
        {
            // The canvas setup runs only when SingletonInit returns true for this instance;
            // otherwise none of the fields below are set up here.
            if (SingletonInit(this, true, true))
            {
                m_Canvas = GetComponent<Canvas>();

                for (int i = 0; i < m_InitiallyNonActive.Length; i++)
                {
                    if (m_InitiallyNonActive[i])
                        m_InitiallyNonActive[i].SetActive(false);
                }

                for (int i = 0; i < m_InitiallyActive.Length; i++)
                {
                    if (m_InitiallyActive[i])
                        m_InitiallyActive[i].SetActive(true);
                }

                // The no-starter warning and the graphic raycaster begin off, so this canvas's
                // graphics receive no pointer raycasts until something sets
                // GraphicRaycasterEnabled to true.
                m_NoStarterWarning.SetActive(false);
                GraphicRaycasterEnabled = false;
            }
        }

        void OnDestroy()
        {
            OnTrialPanelToggled -= OnTrialToggled; // a static event: left, it keeps this canvas and its ended session
            // The form-change subscription is added only in HandleGameReady in scenario editor
            // mode, so it is removed under the same condition. The CGameModeManager check skips
            // the removal when that manager no longer exists.
            if (g.LocalState != null)
            {
                g.OnGameReady -= HandleGameReady;

                if (g.IsScenarioEditorMode)
                {
                    if (CGameModeManager.Instance)
                    {
                        CGameModeManager.Instance.EditMode.OnFormChange -= OnEditorFormChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Order matters here. The runtime panels exist before anything queries GameOverviewPanel,
        /// and _reticleTransform is cached before ReticlePositon or ReticleSize can use it. The
        /// call OnPlayerChanged(null, g.Player) hooks the current player at once and shows or hides
        /// the dead panel to match.
        /// </summary>
        void Start()
        {
            m_HotbarPanel.Init(false);
            CreateRuntimePanels();

            StartCoroutine(RefreshGUIScaler());

            m_TutorialHintPanel.InitCallbacks();

            _reticleTransform = m_TargetReticle.GetComponent<RectTransform>();
            // Adds an Outline only if one is missing, so running this setup again does not stack
            // outlines; the 0.3 offset gives a thin edge around the reticle image.
            _reticleOutline = m_TargetReticle.AddMissingComponent<Outline>();
            _reticleOutline.effectDistance = new Vector2(0.3f, 0.3f);

            m_HotbarPanel.SetVisible(false);

            ylands.g.OnGameReady += HandleGameReady;

            m_LoadingScreen.SetActive(true);
            LocalCallbacks.OnPlayerChange += OnPlayerChanged;
            OnPlayerChanged(null, g.Player);

            CatalogEntryLibrary.ReInit();

            OnTrialPanelToggled += OnTrialToggled;
            m_OxygenIndicator.SetupCallbacks();
        }

        /// <summary>
        /// Called once the game reports ready. In scenario editor mode it subscribes to form
        /// changes and applies the current form immediately, so the hotbar and console match before
        /// the first change event arrives.
        /// </summary>
        void HandleGameReady()
        {
            if (ylands.g.IsScenarioEditorMode)
            {
                CGameModeManager.Instance.EditMode.OnFormChange += OnEditorFormChanged;
                OnEditorFormChanged(CGameModeManager.Instance.HasPlayerCharacterForm());
                m_EditorGUI.SetActive(true);
            }

            RefreshPlaytestingSign();
            RefreshConsolePos();
        }

        /// <summary>
        /// Moves the console by (250, -65) from its anchor when the player has no character form,
        /// and puts it back at its anchor otherwise.
        /// </summary>
        public void RefreshConsolePos()
        {
            if (!CGameModeManager.Instance.HasPlayerCharacterForm())
            {
                m_Console.GetComponent<RectTransform>().anchoredPosition = new Vector3(250f, -65f);
            }
            else
            {
                m_Console.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// The hotbar reads HasPlayerCharacterForm directly, while the console uses the
        /// characterForm flag passed in.
        /// </summary>
        void OnEditorFormChanged(bool characterForm)
        {
            m_HotbarPanel.SetVisible(CGameModeManager.Instance.HasPlayerCharacterForm());
            m_Console.gameObject.SetActive(characterForm);
        }


        #endregion

        #region Panel handling

        // This method is for runtime created panels
        void CreateRuntimePanels()
        {
            // Each panel is instantiated from its prefab path under this canvas and then cast to
            // its concrete type, so a prefab whose panel is of another type makes the cast throw.
            m_GameOverviewPanel = (CGUIPanelGameOverview)CTools.CreateRuntimePanel("Prefabs/GUI/Game Overview Panel", transform);
            m_GameOverviewPanelMP = (CGUIPanelGameOverviewMP)CTools.CreateRuntimePanel("Prefabs/GUI/Game Overview Panel - MP", transform);
            m_OnScreenPanel = (YGUIOnScreenKeyboard)CTools.CreateRuntimePanel("Prefabs/GUI/OnScreenKeyboard Panel", transform);

            // Sibling indices set the draw order within the canvas, and later siblings render over
            // earlier ones; the on-screen keyboard at 48 sits above both overview panels.
            m_GameOverviewPanel.transform.SetSiblingIndex(35);
            m_GameOverviewPanelMP.transform.SetSiblingIndex(36);
            m_OnScreenPanel.transform.SetSiblingIndex(48);

            m_OnScreenPanel.transform.localPosition = new Vector3(0, 0, -200);
        }

        #endregion

        #region GUI Scaling Behaviour
        /// <summary>
        /// Endless coroutine that re-applies UpdateCanvasSizeFactor every 0.25 seconds, so a
        /// resolution change is picked up within a quarter second. It ends only when this
        /// component's coroutines are stopped or the component goes away.
        /// </summary>
        IEnumerator RefreshGUIScaler()
        {
            CanvasScaler cs = GetComponent<CanvasScaler>();

            while (true)
            {
                UpdateCanvasSizeFactor(cs);
                yield return YieldersUtil.WaitForSeconds(0.25f);
            }
        }

        #endregion

        #region Reticle
        /// <summary>
        /// (0.5, 0.5) anchors the reticle at the centre of its parent, because ReticlePositon
        /// writes the same value to anchorMin and anchorMax.
        /// </summary>
        public void ResetReticlePosition()
        {
            ReticlePositon = new Vector2(0.5f, 0.5f);
        }

        /// <summary>
        /// Only stores settings on the crosshair controller and sets the request flag. Whether the
        /// reticle or the crosshair actually appears is decided by UpdateReticle on the next frame.
        /// </summary>
        public void ShowCrosshair(bool enable,Sprite sprite,float linedistance,Vector2 size)
        {
            m_CrosshairController.Distance = linedistance;
            m_CrosshairController.CrosshairSprite = sprite;
            m_CrosshairController.Size = size;
            ReticleShown = enable;
        }
        public void UpdateCrosshairLinesDistance(float linedistance)
        {
            m_CrosshairController.Distance = linedistance;
        }

        /// <summary>
        /// In FPS camera mode the reticle is switched on only when the player holds no ranged
        /// weapon, and the crosshair controller follows the same condition. The next UpdateReticle
        /// can override both.
        /// </summary>
        public void UpdateCrosshairImage()
        {
            m_TargetReticle.SetActive(false);
            if (g.CameraMgr.activeCameraType == CCameraManager.ECameraType.FPS)
            {
                m_TargetReticle.SetActive(g.Player.ActiveRangedWeapon ==null );
            }
            if (g.Player != null)
                m_CrosshairController.gameObject.SetActive(g.Player.ActiveRangedWeapon == null);
        }

        /// <summary>
        /// The effect lasts only until the next Update, because UpdateReticle sets the reticle's
        /// active state every frame unless cleanup is in progress.
        /// </summary>
        public void ForceReticleEnable(bool enable = true)
        {
            m_TargetReticle.SetActive(enable);
        }

        private void UpdateReticle()
        {
            // only execute cross hair logic when needed
            if (g.IsCleaningUp)
            {
                return;
            }

            // The reticle or crosshair appears only when requested and no panel is current. An
            // active machine operating mode can veto it through IsCrosshairEnabled. In shooting
            // mode the crosshair takes over and the reticle turns off, so at most one of the two
            // is active. For example, ReticleShown true, no panel and ShootingMode true gives
            // crosshair on and reticle off; with ShootingMode false the reticle is on and the
            // crosshair off.
            bool shouldEnable = ReticleShown && g.PanelManager.Current == null;

            if ((g.MachineOperatingMode != null) && g.MachineOperatingMode.IsActive)
            {
                shouldEnable &= g.MachineOperatingMode.IsCrosshairEnabled;
            }

            bool crosshairEnable = shouldEnable && CSingleton<CCameraManager>.Instance.ShootingMode;
            shouldEnable &= !crosshairEnable;

            m_TargetReticle.SetActive(shouldEnable);
            CrosshairShown = crosshairEnable;
        }

        /// <summary>
        /// Reads and writes the crosshair object's own active flag (activeSelf), not whether it is
        /// active in the hierarchy.
        /// </summary>
        public bool CrosshairShown
        {
            get { return m_CrosshairController.gameObject.activeSelf; }
            set { m_CrosshairController.gameObject.SetActive(value); }
        }

        /// <summary>
        /// GetComponent runs on every get and set, so the reticle object must carry an Image
        /// component.
        /// </summary>
        public Color ReticleColor
        {
            get
            {
                return m_TargetReticle.GetComponent<Image>().color;
            }
            set
            {
                m_TargetReticle.GetComponent<Image>().color = value;
            }
        }

        /// <summary>
        /// The value is a normalised anchor in the parent's rect, from (0,0) at the bottom-left to
        /// (1,1) at the top-right. The setter keeps anchorMin and anchorMax equal so the reticle
        /// stays anchored to a single point, and the getter reports anchorMin. It works only after
        /// Start has cached _reticleTransform.
        /// </summary>
        public Vector2 ReticlePositon
        {
            get
            {
                return _reticleTransform.anchorMin;
            }
            set
            {
                _reticleTransform.anchorMin = value;
                _reticleTransform.anchorMax = value;
            }
        }

        /// <summary>
        /// Scales the reticle's local transform rather than changing its rect size.
        /// </summary>
        public Vector3 ReticleSize
        {
            get
            {
                return _reticleTransform.localScale;
            }
            set
            {
                _reticleTransform.localScale = value;
            }
        }

        #endregion

        #region Visibility Handling

        /// <summary>
        /// Each call moves one step through the cycle HUDVisible, NothingVisible,
        /// HUDAndDebugVisible and back to HUDVisible.
        /// </summary>
        public void ToggleVisibility()
        {
            switch (HUDVisibilityState)
            {
                case EHUDState.HUDVisible:
                    SetVisibility(EHUDState.NothingVisible);
                    break;

                case EHUDState.NothingVisible:
                    SetVisibility(EHUDState.HUDAndDebugVisible);
                    break;

                case EHUDState.HUDAndDebugVisible:
                    SetVisibility(EHUDState.HUDVisible);
                    break;
            }
        }

        /// <summary>
        /// Setting the state it already has returns early, so no refresh happens and no event
        /// fires. IsVisible is true for both HUD states, so moving between HUDVisible and
        /// HUDAndDebugVisible leaves the canvas on and only toggles the debug text. The interaction
        /// hint manager is refreshed on every real change.
        /// </summary>
        public void SetVisibility(EHUDState state)
        {
            if (this.HUDVisibilityState == state)
                return;

            this.HUDVisibilityState = state;
            IsVisible = (HUDVisibilityState != EHUDState.NothingVisible);

            // The debug text singleton is checked for null, while the hint manager below is used
            // without a check.
            if (CSingleton<YGUIDebugInfoText>.Instance != null)
            {
                CSingleton<YGUIDebugInfoText>.Instance.Toggle(HUDVisibilityState == EHUDState.HUDAndDebugVisible);
            }

            CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();
        }

        #endregion

        #region GUI Scale

        /// <summary>
        /// An optional config switch moves the scaler to screen-size scaling; otherwise the scaler
        /// keeps the mode it already has. At 1080 rows or fewer, the factor is screen area over
        /// 1280x960 = 1,228,800 pixels, capped at 1. For example, 1280x720 gives 921,600 /
        /// 1,228,800 = 0.75, and 1920x1080 gives 1.6875, capped to 1.0. Taller screens use
        /// Screen.height / 1080 in int arithmetic, capped at 2: 2160 gives 2 and 1440 gives 1.
        /// </summary>
        public static void UpdateCanvasSizeFactor(CanvasScaler cs)
        {
            if (GameConfig.GetBool("ScreenScaleCanvas", false))
                cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;

            if (Screen.height <= 1080)
            {
                int minResolutionX = 1280 * 960;
                int screenSpace = Screen.width * Screen.height;
                cs.scaleFactor = Mathf.Min((float)(screenSpace) / minResolutionX, 1.0f);
            }
            else
                cs.scaleFactor = Mathf.Min(Screen.height / 1080, 2.0f);
        }


        #endregion


        #region Fade in Transition

        /// <summary>
        /// Starts at most one fade-out, because the flag is set before the coroutine starts and a
        /// second call during the fade returns at once. The fade goes to full black and switches
        /// the main camera off.
        /// </summary>
        public void TryEnterFadeOut(string text)
        {
            if (_bFadeScreenVisible)
            {
                return;
            }

            _bFadeScreenVisible = true;

            StartCoroutine(FadeCameraOut(text, 1.0f, true));
        }

        /// <summary>
        /// Mirrors TryEnterFadeOut: a fade-in starts only if a fade-out was entered through
        /// TryEnterFadeOut.
        /// </summary>
        public void TryExitFadeout()
        {
            if (!_bFadeScreenVisible)
            {
                return;
            }

            _bFadeScreenVisible = false;

            StartCoroutine(FadeCameraIn());
        }

        /// <summary>
        /// Searches the scene by name on every access and does not cache the result. An object
        /// named "Canvas - Overlay" with a child named "Image" must exist.
        /// </summary>
        Image LoaderImage
        {
            get
            {
                return GameObject.Find("Canvas - Overlay").transform.FindChild("Image").GetComponent<Image>();
            }
        }

        /// <summary>
        /// Only enables or disables the text component; the overlay object's active state is left
        /// as it is.
        /// </summary>
        public void ToggleSavingText(bool show)
        {
            Text warningText = m_GameExitSaveInfo.transform.FindChild("Warning Text").GetComponent<Text>();
            warningText.enabled = show;
        }


        public void DisplayLoadingScreenShotOverSceneAsync(Texture2D loadingTexture)
        {
            StartCoroutine(DisplayLoadingScreenshotOverSceneCoro(loadingTexture));
        }

        /// <summary>
        /// Hides the hotbar and shows the given screenshot on the overlay, fading it from
        /// transparent to white over about 0.5 seconds, since t advances at 2 per second. The
        /// texture is also stored in YGUILoadingScreen.LoadingTexture. The loop ends once t reaches
        /// 1 without a final colour assignment, so the last frame is close to white but not exactly
        /// white.
        /// </summary>
        IEnumerator DisplayLoadingScreenshotOverSceneCoro(Texture2D loadingTexture)
        {
            m_HotbarPanel.SetVisible(false);

            RawImage image = m_GameExitSaveInfo.transform.FindChild("RawImage").GetComponent<RawImage>();
            image.texture = YGUILoadingScreen.LoadingTexture = loadingTexture;
            image.enabled = true;
            image.color = Color.white;

            m_GameExitSaveInfo.SetActive(true);
            var t = 0f;
            while (t < 1f)
            {
                image.color = Color.Lerp(new Color(0, 0, 0, 0), Color.white, t);
                yield return null;
                t += Time.deltaTime * 2;
            }

            yield break;

        }

        /// <summary>
        /// Activates the overlay, then lerps its background from the current colour to black at
        /// bcgAlpha over about 1.43 seconds, since t advances at 0.7 per second, and snaps to the
        /// exact target afterwards. Starting from the current colour lets a fade begin smoothly
        /// from a partly faded state. The text stays hidden during the fade and appears only at the
        /// end. With disableCam the main camera stops rendering, which FadeCameraIn undoes.
        /// </summary>
        public IEnumerator FadeCameraOut(string ovrlTextKey = "", float bcgAlpha = 1, bool disableCam = false)
        {
            FadeScreenActive = true;

            Image bcg = m_GameExitSaveInfo.GetComponent<Image>();
            Text warningText = m_GameExitSaveInfo.transform.Find("Warning Text").GetComponent<Text>();
            warningText.enabled = false;

            // An empty key keeps whatever text the label already holds.
            if (ovrlTextKey != string.Empty)
            {
                warningText.text = LanguageManager.Instance.GetTextValue(ovrlTextKey);
            }

            Color bcgInitColor = bcg.color;

            var t = 0f;
            while (t < 1f)
            {
                bcg.color = Color.Lerp(bcgInitColor, new Color(0, 0, 0, bcgAlpha), t);
                yield return null;
                t += Time.deltaTime * 0.7f;
            }
            bcg.color = new Color(0, 0, 0, bcgAlpha);

            warningText.enabled = true;

            // Camera.main is null when no enabled camera is tagged MainCamera, hence the check.
            if (disableCam && Camera.main)
            {
                Camera.main.enabled = false;
            }

            yield break;
        }

        /// <summary>
        /// Sets the overlay text directly, without localisation; a later FadeCameraOut with a
        /// non-empty key replaces it.
        /// </summary>
        public void ForceText(string message)
        {
            Text warningText = m_GameExitSaveInfo.transform.Find("Warning Text").GetComponent<Text>();
            warningText.text = message;
        }

        /// <summary>
        /// Re-enables the main camera first so the scene is rendering while the overlay fades. The
        /// background lerps from its current colour to fully transparent over about 1.43 seconds,
        /// and then the overlay object is deactivated through FadeScreenActive.
        /// </summary>
        public IEnumerator FadeCameraIn()
        {
            if (Camera.main)
            {
                Camera.main.enabled = true;
            }

            Debug.Log("FadeCameraIn");
            Image bcg = m_GameExitSaveInfo.GetComponent<Image>();
            Text warningText = m_GameExitSaveInfo.transform.Find("Warning Text").GetComponent<Text>();
            warningText.enabled = false;
            Color bcgInitColor = bcg.color;


            var t = 0f;
            while (t < 1f)
            {
                bcg.color = Color.Lerp(bcgInitColor, Color.clear, t);
                yield return null;
                t += Time.deltaTime * 0.7f;
            }

            FadeScreenActive = false;

            yield break;
        }

        /// <summary>
        /// StopAllCoroutines halts every coroutine started on this component, including any fade in
        /// progress, so the new fade is the only one writing the overlay colour.
        /// _bFadeScreenVisible is left unchanged here and in HideFadeScreen.
        /// </summary>
        public void ShowFadeScreen(string text = "", float alpha = 1.0f)
        {
            StopAllCoroutines();
            StartCoroutine(FadeCameraOut(text, alpha));
        }

        public void HideFadeScreen()
        {
            StopAllCoroutines();
            StartCoroutine(FadeCameraIn());
        }

        #endregion


        #region Item preview methods

        /// <summary>
        /// The preview panel reads its selection from static fields, so they are set before
        /// ShowPanel. This overload also clears the catalog entry and container left by earlier
        /// calls.
        /// </summary>
        public void ShowPreviewPanel(Item item)
        {
            YGUIItemPreviewPanel.SelectedCatalogEntry = null;
            YGUIItemPreviewPanel.SelectedItem = item;
            YGUIItemPreviewPanel._inContainer = null;

            g.PanelManager.ShowPanel(m_ItemPreviewPanel);
        }

        /// <summary>
        /// Same as ShowPreviewPanel(Item), but it also records the container the item sits in.
        /// </summary>
        public void ShowPreviewPanelForContainer(Item item, ContainerModule container)
        {
            YGUIItemPreviewPanel.SelectedCatalogEntry = null;
            YGUIItemPreviewPanel.SelectedItem = item;
            YGUIItemPreviewPanel._inContainer = container;

            g.PanelManager.ShowPanel(m_ItemPreviewPanel);
        }

        /// <summary>
        /// Sets the catalog entry and clears the container, but leaves SelectedItem as the last
        /// call set it.
        /// </summary>
        public void ShowPreviewPanel(ICatalogEntry entry)
        {
            YGUIItemPreviewPanel.SelectedCatalogEntry = entry;
            YGUIItemPreviewPanel._inContainer = null;

            g.PanelManager.ShowPanel(m_ItemPreviewPanel);
        }

        #endregion

        #region playtesting
        /// <summary>
        /// The sign is shown only for debug sessions. Its label on child 0 is the localised prefix,
        /// a space, then the scenario name, so that first child needs a Text component.
        /// </summary>
        void RefreshPlaytestingSign()
        {
            if (!ylands.g.GameState.Settings.mDebugSession)

            {
                m_PlaytestingGo.SetActive(false);

            }
            else
            {
                m_PlaytestingGo.SetActive(true);
                m_PlaytestingGo.transform.GetChild(0).GetComponent<Text>().text =
                    LanguageManager.Instance.GetTextValue("playtestGame.testedScebarioName") +
                    " " +
                    ylands.g.GameState.Scenario.Name;
            }
        }
        #endregion

        #region Context menu

        /// <summary>
        /// Opens the context menu only when the pointer is not over a UI element, so a click that
        /// lands on the GUI does not also open it.
        /// </summary>
        public void ShowContextMenu()
        {
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                m_ContextMenu.Show();
            }
        }

        /// <summary>
        /// Closing steps back one place in the panel manager's succession instead of hiding the
        /// menu directly.
        /// </summary>
        public void CloseContextMenu()
        {
            g.PanelManager.GoBackInPanelSuccession();
        }

        #endregion

        #region Trial Panel
        /// <summary>
        /// Stores the last value raised through OnTrialPanelToggled; IsTrialPanelActive returns it,
        /// and it starts false.
        /// </summary>
        private void OnTrialToggled(bool isToggled)
        {
            _isTrialToggled = isToggled;
        }

        public bool IsTrialPanelActive()
        {
            return _isTrialToggled;
        }

        #endregion

        #region Hint Panel
        public void ShowHintDelayed(string hintID)
        {
            StartCoroutine(ShowHintDelayedCor(hintID));
        }

        /// <summary>
        /// Waits one frame before showing the hint, so the hint is shown after the rest of the
        /// caller's frame has run.
        /// </summary>
        IEnumerator ShowHintDelayedCor(string hintID)
        {
            yield return null;
            TutorialHintPanel.ShowHint(hintID);
        }
        #endregion
        #region Getters / Setters

        /// <summary>
        /// The camera assigned to the Canvas component (worldCamera), which is a separate reference
        /// from m_GUICamera below.
        /// </summary>
        public Camera RenderCamera { get { return m_Canvas.worldCamera; } }
        public Camera GUICamera { get { return m_GUICamera; } }
        public Canvas YCanvas { get { return m_Canvas; } }
        public YGUICharPanel CharPanel { get { return m_CharacterPanel; } }
        public YGUIItemPreviewPanel ItemPreviewPanel { get { return m_ItemPreviewPanel; } }
        public YGUIInteractionPanel InteractionPanel { get { return m_InteractionPanel; } }
        public CGUIPanelGameOverview GameOverviewPanel { get { return m_GameOverviewPanel; } }
        public CGUIPanelGameOverviewMP GameOverviewPanelMP { get { return m_GameOverviewPanelMP; } }
        public CGUIPanelItemCount ItemCountPanel { get { return m_ItemCountPanel; } }
        public YGUIDyeingPanel ColorizationPanel { get { return m_ColorizationPanel; } }
        public YGUIPotionMakingPanel PotMakingPanel { get { return m_PotMakingPanel; } }
        public YGUIPanelScenarioStartScreen ScenarioStartScreenPanel { get { return m_ScenarioStartScreenPanel; } }
        public CGUIPanelGeneralConfirmation ConfirmationPanel { get { return m_ConfirmationPanel; } }

        public YGUIPanelEditModeControls EditModeControlsPanel { get { return m_EditModeControlsPanel; } }
        public YGUIPlacerHint PlacerBaseHint { get { return m_PlacerBaseHint; } }
        public YGUIHotbar HotbarPanel { get { return m_HotbarPanel; } }
        public GameObject DraggedItemOverlay { get { return m_DraggedItemOverlay; } }
        public EHUDState HUDVisState { get { return HUDVisibilityState; } }
        public YGUIConsole Console { get { return m_Console; } }
        public CGUIPanelTutorialHint TutorialHintPanel { get { return m_TutorialHintPanel; } }
        public CGUIPanelSaveConfirmation SaveConfirmationPanel { get { return m_SaveConfirmationPanel; } }
        public CGUITextInput TextInputPanel { get { return m_TextInputPanel; } }
        public YGUIPanelCodex CodexPanel { get { return m_CodexPanel; } }
        public CGUIMap MapPanel { get { return m_MapPanel; } }
        public YGUITerraformer TerraformerHint { get { return m_TerraformerHint; } }

        /// <summary>
        /// The setter returns early when the value is unchanged. Otherwise it toggles the canvas
        /// component, the debug text and the console, and toggles the hotbar only outside scenario
        /// and game editor modes. The new value is stored before OnGUIVisibiliteChanged fires, so
        /// handlers that read IsVisible see the new state.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return m_IsVisible;
            }
            set
            {
                if (m_IsVisible == value) return;

                m_Canvas.enabled = value;
                if (!g.IsScenarioEditorMode && !g.IsGameEditorMode)
                    m_HotbarPanel.SetVisible(value);
                m_DebugInfoText.gameObject.SetActive(value);
                m_Console.gameObject.SetActive(value);

                m_IsVisible = value;
                OnGUIVisibiliteChanged(value);
            }
        }

        /// <summary>
        /// True while the m_GameExitSaveInfo overlay is active in the hierarchy. FadeCameraOut sets
        /// it on at its start, and FadeCameraIn sets it off at its end.
        /// </summary>
        public bool FadeScreenActive
        {
            get
            {
                return this.m_GameExitSaveInfo.activeInHierarchy;
            }

            set
            {
                this.m_GameExitSaveInfo.SetActive(value);
            }
        }

        /// <summary>
        /// Fetches the CanvasScaler on first access and keeps it for later calls.
        /// </summary>
        public CanvasScaler Scaler
        {
            get
            {
                if (m_CanvasScale == null) m_CanvasScale = GetComponent<CanvasScaler>();
                return m_CanvasScale;
            }
        }

        public bool GraphicRaycasterEnabled
        {
            get
            {
                return m_GraphicRaycaster.enabled;
            }
            set
            {
                m_GraphicRaycaster.enabled = value;
            }
        }

        /// <summary>
        /// False when no InputField is selected. Otherwise it is true only while that field has
        /// keyboard focus, not merely while it is selected.
        /// </summary>
        public bool InputFieldActive
        {
            get
            {
                return (m_SelectedInputField == null) ? false : m_SelectedInputField.isFocused;
            }
        }

        public YGUIEditor Editor
        {
            get
            {
                return m_Editor;
            }
        }


        #endregion


        #region Machine operation panel
        /// <summary>
        /// The progress bar appears only when the mode is being enabled and the current machine
        /// mode asks for it; the hotbar is force-hidden for as long as the mode is on.
        /// </summary>
        public void EnableMachineOperationMode(bool enable)
        {
            m_MachineOperationPanel.gameObject.SetActive(enable && g.MachineOperatingMode.ShowProgressBar);
            m_HotbarPanel.ForceHidden = enable;
        }

        /// <summary>
        /// Unlike EnableMachineOperationMode, this also forces an interaction hint refresh.
        /// </summary>
        public void EnableVehicleControlMode(bool enable)
        {
            m_HotbarPanel.ForceHidden = enable;

            CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();
        }

        public void SetMachineStrengthBarAmount(float amount)
        {
            m_MachineOperationPanel.SetFillAmount(amount);
        }
        #endregion

        #region death

        /// <summary>
        /// The is Player tests also fail for null, so the first call from Start, where oldPlayer is
        /// null, only subscribes. The old player's handler is removed before the new one is added.
        /// The current alive state is applied at once, so the dead panel matches without waiting
        /// for an event.
        /// </summary>
        void OnPlayerChanged(Player oldPlayer, Player newPlayer)
        {
            if (oldPlayer is Player)
            {
                oldPlayer.Callbacks.OnAliveStateChange -= HandleAliveStateChange;
            }

            if (newPlayer is Player)
            {
                newPlayer.Callbacks.OnAliveStateChange += HandleAliveStateChange;
                HandleAliveStateChange(newPlayer.IsAlive);
            }
        }

        /// <summary>
        /// When dead, the dead panel is shown through the panel manager; when alive, it is hidden.
        /// </summary>
        void HandleAliveStateChange(bool alive)
        {
            if (!alive)
            {
                g.PanelManager.ShowPanel(m_ActorDeadPanel);
            }
            else
            {
                g.PanelManager.HidePanel(m_ActorDeadPanel);
            }
        }
        #endregion
        #region CharacterCreation Flow

        /// <summary>
        /// Sets up and opens the character creator. The panel receives three closures over
        /// _characterCreationVisuals (get, rebuild and destroy) plus done and cancel callbacks, and
        /// the initial role is then preselected. While the loading overlay is up, its image moves
        /// onto the creator's own background and revertOverlayState restores it; otherwise
        /// revertOverlayState does nothing. Both done and cancel revert the overlay, destroy the
        /// model and step back one panel.
        /// </summary>
        void CharacterCreationWizard(List<PlayerRole> roles, ScenarioAvatarDescriptor initial, Action<ScenarioAvatarDescriptor> onDone, Action onCancel)
        {

            // A no-op by default, so the done and cancel callbacks can call it unconditionally.
            Action revertOverlayState = () => { };

            bool m_oldLoadingOverlayState = CSingleton<UiLoadingOverlay>.Instance.IsOverlayActive;
            if (m_oldLoadingOverlayState)
            {
                var customImage = _characterCreatorLoadingBackground;
                customImage.texture = CSingleton<UiLoadingOverlay>.Instance.OverlayImageTexture;
                customImage.enabled = true;

                CSingleton<UiLoadingOverlay>.Instance.OverlayImage.enabled = false;
                revertOverlayState = () =>
                {
                    customImage.texture = null;
                    customImage.enabled = false;
                    CSingleton<UiLoadingOverlay>.Instance.OverlayImage.enabled = true;
                };
            }

            // Rebuilds the preview from scratch on each call. It destroys the old model,
            // instantiates character prefab 0 and removes every component except Transform,
            // Animator and CActorModelVisuals, which leaves a display-only model. The model sits
            // at the parent's origin with unit scale, while the parent is scaled by 260. The
            // callback cb runs synchronously at the end.
            Action<CharacterBodyDescriptor, Action> refreshVisuals = (body, cb) =>
            {

                if (_characterCreationVisuals)
                {
                    GameObject.Destroy(_characterCreationVisuals.gameObject);
                }
                GameObject visuals = GameObject.Instantiate(CActorBodyTypes.GetCharacterPrefab(g.DB.PrefabDb, 0).Prefab);
                foreach (var component in visuals.GetComponents<Component>())
                {
                    if (component is Transform || component is Animator || component is CActorModelVisuals)
                        continue;
                    GameObject.Destroy(component);
                }

                _characterCreationVisuals = visuals.GetComponent<CActorModelVisuals>();

                YGuiUtility.SanitizeGuiGo(visuals);

                _characterCreationVisuals = visuals.GetComponent<CActorModelVisuals>();
                // Slot swaps run SanitizeGuiGo again, so parts added when body slots change get
                // the same treatment as the initial model.
                _characterCreationVisuals.PostProcessSlotSwap = YGuiUtility.SanitizeGuiGo;
                _characterCreationVisuals.CareAboutShadowNoMirror = false;
                _characterCreationVisuals.SetBody(body);
                visuals.transform.parent = _characterCreatorPosition;
                visuals.transform.localPosition = Vector3.zero;
                visuals.transform.localScale = Vector3.one;
                visuals.transform.parent.localScale = Vector3.one * 260;
                cb();
            };

            // Builds a model with a default body on first use, so the panel gets a model back even
            // before any body has been set.
            Func<CActorModelVisuals> getVisuals = () =>
            {
                if (!_characterCreationVisuals)
                {
                    refreshVisuals(new CharacterBodyDescriptor(), () => { });
                }
                return _characterCreationVisuals;
            };


            Action destroyVisuals = () =>
            {
                if (_characterCreationVisuals)
                {
                    GameObject.Destroy(_characterCreationVisuals.gameObject);
                }
                _characterCreationVisuals = null;
            };


            // The result is built from the panel's selected role, body and name. The overlay is
            // restored before onDone runs; the model is destroyed and the panel succession steps
            // back after it.
            Action<CGUIPanelCharCreator> onDoneCallback = panel =>
            {
                var result = new ScenarioAvatarDescriptor
                {
                    RoleId = panel.Role.Uid,
                    Character = panel.BodyParts.BodyDescriptor,
                    Name = panel.ActorName
                };

                revertOverlayState();

                onDone(result);

                destroyVisuals();
                g.PanelManager.GoBackInPanelSuccession();
            };

            // Unlike the done path, the caller's onCancel runs last, after the model is destroyed
            // and the panel succession has stepped back.
            Action<CGUIPanelCharCreator> onCancelCallback = panel =>
            {
                revertOverlayState();

                destroyVisuals();
                g.PanelManager.GoBackInPanelSuccession();
                onCancel();
            };

            _characterCreator.Setup(getVisuals, refreshVisuals, destroyVisuals, onDoneCallback, onCancelCallback, roles);

            // A negative index means no dropdown option carries the initial role, and the dropdown
            // then keeps its current value.
            var roleIndex = DropdownUtility.FindOptionByPayload<PlayerRole>(_characterCreator.m_RoleDropdown, x => x.Uid == initial.RoleId);
            if (roleIndex >= 0)
            {
                DropdownUtility.ForceDirtyValue(_characterCreator.m_RoleDropdown);
                _characterCreator.m_RoleDropdown.value = roleIndex;
            }

            g.PanelManager.ShowPanel(_characterCreator);
        }

        /// <summary>
        /// Public entry point that forwards all four arguments unchanged to
        /// CharacterCreationWizard.
        /// </summary>
        public void RoleSelectionWizard(List<PlayerRole> roles, ScenarioAvatarDescriptor initial, Action<ScenarioAvatarDescriptor> onDone, Action onCancel)
        {
            CharacterCreationWizard(roles, initial, onDone, onCancel);

        }
        #endregion
        public void InitCraftingPanelBugHack()
        {
            StartCoroutine(InitCraftingPanelBugHackCor());
        }

        /// <summary>
        /// One frame after the call, if the character panel is active but its crafting grid is not
        /// active in the hierarchy, it forces crafting mode and steps back in the panel succession.
        /// It then waits another frame and shows the character panel again.
        /// </summary>
        IEnumerator InitCraftingPanelBugHackCor()
        {
            yield return null;
            if (g.CharPanel.IsActive && !g.CharPanel.CraftingGrid.gameObject.activeInHierarchy)
            {
                Debug.Log("Crafting hack activated");
                g.CharPanel.ForceCraftingMode();
                g.PanelManager.GoBackInPanelSuccession();
                yield return null;
                g.PanelManager.ShowPanel(g.CharPanel);
            }
        }

        public void InitCatalogPanelBugHack()
        {
            StartCoroutine(InitCreatorPanelBugHackCor());
        }

        /// <summary>
        /// Same sequence as the crafting version, but keyed on the catalog grid and
        /// ForceCatalogMode; InitCatalogPanelBugHack starts this one.
        /// </summary>
        IEnumerator InitCreatorPanelBugHackCor()
        {
            yield return null;
            if (g.CharPanel.IsActive && !g.CharPanel.CatalogGrid.gameObject.activeInHierarchy)
            {
                Debug.Log("Catalog hack activated");
                g.CharPanel.ForceCatalogMode();
                g.PanelManager.GoBackInPanelSuccession();
                yield return null;
                g.PanelManager.ShowPanel(g.CharPanel);
            }
        }
    }
}
