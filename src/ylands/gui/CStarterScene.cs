/*
 * Runs the starter (main menu) scene. Awake sets up logging, audio, preset scenario files and
 * saves; Start shows the starter menu and runs either a one-shot intro coroutine hook or a default
 * fade-in. Menu panels call the wizard methods, which chain panel callbacks (yland generation,
 * role and character choice) until HostYlandForPlay loads an existing save or builds a new one on
 * a worker thread and polls for it. Hosting, editing and joining all go through
 * LoadYlandAfterTurnToSky, which turns the camera up to the sky, fades sound, takes a loading
 * screenshot and then runs the action that sets StartUp.Starter. The backdrop follows the selected
 * data: the active yland model, the sky's date and location through m_SilverLining, and the actor
 * model of the most recent save.
 */
using UnityEngine;
using System.Collections;
using Base.Assets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.UI;
using ylands.mp;
using ylands;
using ylands.persistence;
using ylands.GameServerApi;

namespace ylands.gui
{
    /// <summary>
    /// Scene component whose static Instance is set in Awake and cleared in OnDestroy. Its
    /// inspector fields hold the panels and scene objects that the wizard and backdrop methods
    /// below drive.
    /// </summary>
    public class CStarterScene : MonoBehaviour
    {
        public UiOkMessageBox _genericMessageBox;

        //
        // Here's starter panels: to be assigned externally in inspector instead of looking for GameObject.Find(...)
        //
        public CGUIPanel m_StarterMenuPanel;
        public CGUIPanel m_PlayTypeSelPanel;
        public CGUIPanel m_YlandSelectionPanel;
        public CGUIPanel m_YlandOnlineSelectionPanel;
        public CGUIPanel m_CharCreationPanel;
        public CGUIPanel m_InvLoadOutPanel;
        public CGUIPanel m_ScenariosListPanel;

        public CGUIPanel m_GameOverviewPanelClient;
        public CGUIPanel m_GameOverviewPanel;
        public CGUIPanel m_GameOverviewPanelMP;

        public CGUIPanel m_ChangeLogPanel;
        public CGUIPanel m_EditScenariosListPanel;
        public CGUIPanelYlandCreator m_YlandCreationPanel;
        public CGUIPanel m_YlandCreationPanelSimple;
        public CGUIPanelGlobe m_GlobePanel;
        public CGUIPanel m_EditScenarioPanel;
        public CGUIPanel m_LoginPanel;
        public CGUIPanel m_GenConfirmPanel;
        public CGUIPanel m_ScenarioGameAdvOptsPanel;

        //
        // End of panel marker.
        //

        public GameObject m_GameLogo;
        #region Ylands related vars

        #region Actor vars
        /// <summary>
        /// Preview character for the recent save or the character creator. CreateActorVisuals
        /// replaces it, and HideRecentSaveSpecifics or the creator's cleanup callback destroys it.
        /// </summary>
        private GameObject m_Actor;
        public Camera m_Camera;
        #endregion

        #region Scene camera audio vars
        public AudioSource m_DolphinsAudio;
        public AudioSource m_BirdsAudio;
        #endregion

        #region Camera variables
        /// <summary>
        /// Anchor for the preview actor. The actor is parented to this transform's parent and
        /// placed at its world position.
        /// </summary>
        public Transform m_ActorPos;
        #endregion

        #region Recent Ylands info
        public Text m_RecentYlandInfoText;
        public Text m_RecentYlandInfoTextLabel;
        public Text m_RecentYlandInfoTextLabelGameType;
        public GameObject m_RecentYlandInfoBox;

        /// <summary>
        /// Sky component. SetDateAndLocation writes its time, date and coordinates.
        /// continuousTimeAdvance is switched off before the loading screenshot and on again when
        /// the camera turns back down.
        /// </summary>
        public YlandsSilverLining m_SilverLining;
        #endregion

        #region Loading Texts
        public Text m_LoadingText;

        /// <summary>
        /// Localization keys shown one after another by CycleCalculationTexts, one every 2.5
        /// seconds. Once the last key has been shown, the text stays on it.
        /// </summary>
        private string[] m_CalculationTexts = new []
        {
            "starter.mapInit.mildlyFunnyTexts.1",
            "starter.mapInit.mildlyFunnyTexts.2",
            "starter.mapInit.mildlyFunnyTexts.3",
            "starter.mapInit.mildlyFunnyTexts.4",
            "starter.mapInit.mildlyFunnyTexts.5"
        };
        #endregion

        #region Misc

        public GameObject m_Audio;

        public MeshRenderer[] m_SignsMeshRenderers;

        public Image m_YlandsMapBcg;

        public Animator m_MainCamAnimator;

        #endregion

        #endregion

        /// <summary>
        /// Points at the live scene component. OnDestroy clears it only if it still refers to this
        /// object.
        /// </summary>
        public static CStarterScene Instance { get; private set; }

        /// <summary>
        /// Backdrop island models. ShowYland keeps exactly one of them active.
        /// ShowRecentSaveSpecifics picks the index from the save's biome id minus one.
        /// </summary>
        public GameObject[] m_Ylands = new GameObject[5];

        /// <summary>
        /// Setup order: the auto-invoked callbacks run first, then the static Instance and the
        /// lifecycle phase are set, then one-time plugin logging runs. Backdrop 2 is shown as the
        /// default island. Audio starts next. Preset scenario files are written before
        /// YSaveManager.InitSaves(true) runs. The runtime overview panels are created last, and a
        /// dedicated server also starts its monitor here.
        /// </summary>
        void Awake()
        {
            Debug.Log("EnteredStarter");
            AutoInvokeMethod.ExecuteCallbacks(AutoInvocationPoint.Immediate);

            Instance = this;

            // Resets the global lifecycle phase, because the starter scene is outside any running
            // game.
            g._currentPhase = GameLifecyclePhase.None;

            // Guarded by a static flag, so the version and system information is logged only on
            // the first starter load in a process.
            InitPlugins();

            ShowYland(2);

            DataSource.InitSingleton();

            InitAudio();

            CopyPresetGames();

            YSaveManager.Instance.InitSaves(true);

            System.GC.Collect();

            CreateRuntimePanels();

            // A dedicated server has no menu to wait for, so the monitor starts immediately rather
            // than through the editor F8 key.
            if (g.IsDedicatedServer)
            {
                StartServerMonitor();
            }
        }

        /// <summary>
        /// Does nothing on a dedicated server. Otherwise it polls controllers when the controls
        /// singleton exists. In the editor only, F7 launches a dedicated server test and F8 starts
        /// the server monitor in this process.
        /// </summary>
        void Update()
        {
            if (!g.IsDedicatedServer)
            {
                if (CSingleton<CControls>.Instance)
                {
                    CSingleton<CControls>.Instance.PollControllers();
                }

                if (Application.isEditor && Input.GetKeyDown(KeyCode.F7))
                {
                    ServerMonitorBridge.LaunchDedicatedServerTest();
                }

                if (Application.isEditor && Input.GetKeyDown(KeyCode.F8))
                {
                    StartServerMonitor();
                }
            }

        }

        /// <summary>
        /// Created lazily by StartServerMonitor and kept across scene loads, so it outlives this
        /// component.
        /// </summary>
        GameObject _serverMonitor;
        ServerMonitorBridge _serverMonitorScript;

        /// <summary>
        /// Creates the monitor GameObject only on the first call and marks it DontDestroyOnLoad.
        /// Later calls reuse the same script and call StartDedicatedServer on it again.
        /// </summary>
        void StartServerMonitor()
        {
            if (_serverMonitor == null)
            {
                _serverMonitor = new GameObject();
                _serverMonitor.name = "ServerMonitorBridge";
                _serverMonitorScript = _serverMonitor.AddComponent<ServerMonitorBridge>();
                DontDestroyOnLoad(_serverMonitor);
            }

            _serverMonitorScript.StartDedicatedServer();
        }

        /// <summary>
        /// Updates the overlay's bottom text every frame with the localized header plus the
        /// generator's progress string, then calls onDone once. If the generator is already done,
        /// onDone runs on the first step and no text is written. Being static, it needs an
        /// instance's StartCoroutine to run.
        /// </summary>
        private static IEnumerator RunAfterGeneratorIsDoneCoro(CMapGenerator generator, Action onDone)
        {
            string progressBase = "progress.generatingMapData".LocalizeBase() + "\n";
            while (!generator.IsDone)
            {
                CSingleton<UiLoadingOverlay>.Instance.SetBottomProgressText(progressBase + generator.GetProgressString());
                yield return null;
            }
            onDone();
        }

        /// <summary>
        /// Chooses the wizard from the scenario's world type. NONE means a generated world: the
        /// explore scenario gets its own wizard, and any other scenario opens the yland generator.
        /// EXACT_YLAND loads the stored yland's settings; the tutorial skips GameOverviewWizard and
        /// goes straight to role selection. Other world types do nothing.
        /// </summary>
        public void StartGameWizard(ScenarioSettings scenarioSettings)
        {
            var scenarioData = YSaveManager.Instance.GetScenarioSaveData(scenarioSettings);
            var scenarioWorld = scenarioData.LoadScenarioWorld();

            switch (scenarioWorld.YlandDataType)
            {
                case ScenarioWorld.DataType.NONE:

                    if (scenarioSettings.Guid != YSaveManager.ExploreGuid)
                    {
                        SetupYlandWizard(scenarioSettings);
                    }
                    else
                    {
                        StartExploreGameWizard();
                    }
                    break;
                case ScenarioWorld.DataType.EXACT_YLAND:
                {
                    // Later steps change these settings, such as network visibility, so they work
                    // on the result of Clone() rather than on the loaded object.
                    YlandSettings settings = scenarioWorld.ExactYland.LoadSettings().Clone();

                    if (scenarioSettings.Guid != YSaveManager.TutorialGuid)
                    {
                        GameOverviewWizard(scenarioSettings, settings);
                    }
                    else
                    {
                        SelectRoleWizard(scenarioSettings, settings);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Sets up the simple and the advanced generator panels with mirror-image callbacks. "Done"
        /// on either one goes to GameOverviewWizard with its last generated settings. "Advanced"
        /// passes the last settings and result to the other panel, shows that panel and removes
        /// itself from the panel succession, so switching does not pile up back steps. "Cancel"
        /// goes back and stops tying the sky to the stored generator values.
        /// </summary>
        public void SetupYlandWizard(ScenarioSettings scenario)
        {
            // Setup generation panel.
            Action<CGUIPanelYlandCreatorSimple> genPanelOnDone =
                (panel) =>
            {
                GameOverviewWizard(scenario, panel.GetLastGeneratedSettings(true));
            };
            Action<CGUIPanelYlandCreatorSimple> genPanelAdvanced =
                (panel) =>
                {
                    m_PanelYlandCreation.SetGenerationResult(panel.GetLastGeneratedSettings(true), panel.LastResult);
                    g.PanelManager.ShowPanel(m_PanelYlandCreation);
                    g.PanelManager.RemovePanelFromSuccession(panel);
                };
            Action<CGUIPanelYlandCreatorSimple> genPanelOnCancel =
                (panel) =>
                {
                    g.PanelManager.GoBackInPanelSuccession();
                    ToggleMatchSkyWithStoredValues(false);
                };
            m_PanelYlandCreationSimple.Setup(scenario, genPanelOnDone, genPanelAdvanced, genPanelOnCancel);

            Action<CGUIPanelYlandCreator> genPanelOnDone2 =
                (panel) =>
                {
                    GameOverviewWizard(scenario, panel.GetLastGeneratedSettings(true));
                };
            Action<CGUIPanelYlandCreator> genPanelAdvanced2 =
                (panel) =>
                {
                    m_PanelYlandCreationSimple.SetGenerationResult(panel.GetLastGeneratedSettings(true), panel.LastResult);
                    g.PanelManager.ShowPanel(m_PanelYlandCreationSimple);
                    g.PanelManager.RemovePanelFromSuccession(panel);
                };
            Action<CGUIPanelYlandCreator> genPanelOnCancel2 =
                (panel) =>
                {
                    g.PanelManager.GoBackInPanelSuccession();
                    ToggleMatchSkyWithStoredValues(false);
                };

            // Uses the inspector globe panel when it is set and falls back to m_PanelGlobe when it
            // is null.
            m_PanelYlandCreation.m_GlobePanel = m_GlobePanel ?? m_PanelGlobe;
            m_PanelYlandCreation.Setup(scenario, genPanelOnDone2, genPanelAdvanced2, genPanelOnCancel2);

            // Turned on before the simple panel appears, so the backdrop sky follows the
            // generator's stored date and coordinates while the user edits them. Both cancel
            // callbacks turn it off.
            ToggleMatchSkyWithStoredValues(true);
            g.PanelManager.ShowPanel(m_PanelYlandCreationSimple);
        }

        /// <summary>
        /// Changes the passed settings in place: when hosting was chosen from the online list, the
        /// game's network visibility is set to NONE before role selection.
        /// </summary>
        public void GameOverviewWizard(ScenarioSettings scenario, YlandSettings settings)
        {
            if (CGUIPanelLifeModeYlandListOnline.HostingSelected)
            {
                settings.mNetworkVisibility = NetworkGameVisibility.NONE;
            }

            SelectRoleWizard(scenario, settings);
        }

        /// <summary>
        /// Offers only the one role given by `role`. On completion it closes every panel before
        /// hosting, while cancel merely hides the creator.
        /// </summary>
        public void CreateCharacterWizard(ScenarioSettings scenario, YlandSettings settings, Suid role)
        {
            Action<CGUIPanelCharCreator> onDone = (panel) =>
            {
                var playerRole = new ScenarioAvatarDescriptor
                {
                    RoleId = panel.Role.Uid,
                    Name = panel.ActorName,
                    Character = panel.BodyParts.BodyDescriptor,
                };

                g.PanelManager.CloseAllPanels();
                HostYlandForPlay(scenario, settings, playerRole);
            };

            Action<CGUIPanelCharCreator> optOnCancel = (panel) =>
            {
                g.PanelManager.HidePanel(panel);
            };

            var roles = new List<PlayerRole>()
            {
                scenario.FindRole(role)
            };

            g.PanelManager.ShowPanel(SetupCharCreatePanel(roles, onDone, optOnCancel));
        }

        /// <summary>
        /// Builds the list of roles that still have room. Without a save, every scenario role is
        /// offered. With a save, living avatars count against MaxPlayerCount. For example, a role
        /// with a maximum of 2 and two living avatars keeps 0 slots and is left out; with one of
        /// those avatars dead it keeps 1 slot and is offered. A null cancel makes
        /// SetupCharCreatePanel go back in the panel succession.
        /// </summary>
        public void SelectRoleWizard(ScenarioSettings scenario, YlandSettings settings)
        {
            // Captured by the completion callback, which fills it from the creator just before
            // hosting.
            var avatar = new ScenarioAvatarDescriptor();

            Action<CGUIPanelCharCreator> onDoneWithChar = (CGUIPanelCharCreator charCreator) =>
            {
                avatar.RoleId = charCreator.Role.Uid;
                avatar.Name = charCreator.ActorName;
                avatar.Character = charCreator.BodyParts.BodyDescriptor;

                HostYlandForPlay(scenario, settings, avatar);
            };

            List<PlayerRole> charCreatorRoles = null;

            if (g.Saves.SaveDataExists(settings))
            {
                charCreatorRoles = new List<PlayerRole>();

                var presentAvatars = g.Saves.GetSaveData(settings).LoadMinimalWorldInfo().PresentAvatars;

                for (int i = 0; i < scenario.PlayerRoles.Length; ++i)
                {
                    var role = scenario.PlayerRoles[i];

                    // Roles with unlimited player count are added here without the slot check.
                    if (role.HasUnlimitedPlayerCount)
                    {
                        charCreatorRoles.Add(role);
                    }

                    var availableSlots = role.MaxPlayerCount;

                    foreach (var a in presentAvatars)
                    {
                        if (a.RoleId == role.Uid && a.IsAlive)
                        {
                            --availableSlots;
                        }
                    }

                    if (availableSlots > 0)
                    {
                        charCreatorRoles.Add(role);
                    }
                }
            }
            else
            {
                charCreatorRoles = new List<PlayerRole>(scenario.PlayerRoles);
            }

            var charCreator = SetupCharCreatePanel(charCreatorRoles, onDoneWithChar, null);
            g.PanelManager.ShowPanel(charCreator);
        }

        /// <summary>
        /// Starts map generation before the character creator opens, so the map is computed in the
        /// background while the user edits the character. On completion the loading sign shows and
        /// RunAfterGeneratorIsDoneCoro waits for the generator. It then stores the result into the
        /// settings and uses the same map texture as screenshot before hosting. Cancel aborts the
        /// generator and goes back.
        /// </summary>
        void StartExploreGameWizard()
        {
            ScenarioSettings scenario = YSaveManager.Instance.GetExploreScenario();
            YlandSettings settings = CMapGenerator.CreateExploreSettings();
            CMapGenerator mapGenerator = CMapGenerator.GenerateMapInBackground(settings);

            Action<CGUIPanelCharCreator> onDone = (panel) =>
            {
                var scenarioPlayer = new ScenarioAvatarDescriptor()
                {
                    Name = panel.ActorName,
                    Character = panel.BodyParts.BodyDescriptor
                };

                CSingleton<UiLoadingOverlay>.Instance.ActivateLoadingSignOverlayOnly();

                StartCoroutine(RunAfterGeneratorIsDoneCoro(
                    mapGenerator,
                    () =>
                    {
                        CSingleton<UiLoadingOverlay>.Instance.IsOverlayActive = false;
                        var result = mapGenerator.GetResult();
                        CMapGenerator.StoreResultToSettings(result, settings);
                        settings.mTexture2D = CMapGenerator.CreateMapTexture(result);
                        settings.mScreenshot = settings.mTexture2D;

                        HostYlandForPlay(scenario, settings, scenarioPlayer);
                    })
                );
            };

            Action<CGUIPanelCharCreator> optOnCancel = (panel) =>
            {
                mapGenerator.Abort(false);
                g.PanelManager.GoBackInPanelSuccession();
            };

            g.PanelManager.ShowPanel(SetupCharCreatePanel(new List<PlayerRole>(scenario.PlayerRoles), onDone, optOnCancel));
        }

        /// <summary>
        /// Turns the camera to the sky, then installs the scenario edit mode for this scenario's
        /// save data and starts the server.
        /// </summary>
        public void EditScenarioWorld(ScenarioSettings scenarioSettings)
        {
            LoadYlandAfterTurnToSky(() =>
            {
                StartUp.Starter =
                    new GameScenarioEditMode(g.Saves.GetScenarioSaveData(scenarioSettings));
                CommonLogic.StartServer();
            });
        }

        /// <summary>
        /// Same flow as EditScenarioWorld, but the game edit mode works on an existing play save.
        /// </summary>
        public void EditGameWorld(YlandSettings ylandSettings)
        {
            LoadYlandAfterTurnToSky(() =>
            {
                StartUp.Starter =
                    new GameEditGameMode(g.Saves.GetSaveData(ylandSettings));
                CommonLogic.StartServer();
            });
        }

        /// <summary>
        /// The identity check stops an older scene object that is destroyed late from clearing a
        /// newer Instance.
        /// </summary>
        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Runs as a coroutine. The starter menu is shown at once and the camera is placed at the
        /// logged-in position. A GetStarterCoro hook, if set, is consumed and cleared, so it
        /// applies to one scene load only; otherwise StartDefaultCoro fades in from black.
        /// </summary>
        IEnumerator Start()
        {
            // Who cares about double-initializing DataSource? Not us!
            DataSource.InitSingleton();
            CGUIPanelLifeModeYlandListOnline.HostingSelected = false;

            CInputFocus.ShowCursor(true);

            StartCoroutine(RefreshGUIScaler());

            StartCoroutine(FadeInGeneralVolume());

            AttachOptionsPanels();

            g.PanelManager.ShowPanel(m_StarterMenuPanel);
            Camera.main.transform.position = m_LoggedCamPos;

            IEnumerator starterCoro;
            if (GetStarterCoro != null)
            {
                starterCoro = GetStarterCoro(this);
                GetStarterCoro = null;
            }
            else
            {
                starterCoro = StartDefaultCoro();
            }
            yield return StartCoroutine(starterCoro);
        }

        /// <summary>
        /// Picks the message key from the termination cause; any cause other than an admin kick or
        /// a session shutdown keeps the hostUnreachable text. The message box callback sets a
        /// shared Box flag, and the camera turn waits on that flag, so the menu comes back only
        /// after the user confirms.
        /// </summary>
        public IEnumerator StartAfterUnexpectedDisconnectCoro(ConnectionTerminationCause cause)
        {
            string header = "error.serverConnectionLost";
            string message = "connectionLossCause.hostUnreachable";
            string button = "gui.msgBox.ok";

            switch (cause)
            {
            case ConnectionTerminationCause.AdminKick:
                message = "connectionLossCause.adminKick";
                break;
            case ConnectionTerminationCause.SessionShutdown:
                message = "connectionLossCause.serverShutdown";
                break;
            default:
                break;
            }

            ClientConnectionProgress connectionProgress = GetConnectionProgress();

            var msgBoxConfirmed = new Box<bool>(false);

            connectionProgress.ShowMessageBox(
                header.LocalizeBase(),
                message.LocalizeBase(),
                button.LocalizeBase(),
                () => { msgBoxConfirmed.value = true; });

            yield return StartTurnCamDownFromSkyCoro(() => { return msgBoxConfirmed.value; });
        }

        /// <summary>
        /// Hides the main canvas and clears the overlay texts, then waits two frames. It pauses the
        /// camera animator, which records the animator's current rotation as the return
        /// orientation, and then points the camera straight up. The overlay fades from opaque to
        /// clear over 0.5 s. After the optional wait condition holds, the camera turns back to the
        /// recorded orientation and the GUI returns.
        /// </summary>
        public IEnumerator StartTurnCamDownFromSkyCoro(Func<bool> optWaitUntilBeforeTurn = null)
        {
            MainCanvasObject.SetActive(false);
            CSingleton<UiLoadingOverlay>.Instance.SetBottomProgressText(string.Empty);
            CSingleton<UiLoadingOverlay>.Instance.SetTopProgressText(string.Empty);
            CSingleton<UiLoadingOverlay>.Instance.IsLoadingSignEnabled = false;

            yield return null;
            yield return null;

            // Must come before the rotation below: PauseCameraAnimator stores the current
            // rotation, and that stored rotation is the target of the turn back.
            PauseCameraAnimator();

            Camera.main.transform.rotation = Quaternion.FromToRotation(Vector3.forward, Vector3.up);

            yield return CSingleton<UiLoadingOverlay>.Instance.FadeAlpha(1f, 0f, 0.5f);

            if (optWaitUntilBeforeTurn != null)
            {
                while (!optWaitUntilBeforeTurn())
                {
                    yield return null;
                }
            }

            yield return StartCoroutine(TurnCamFromSkyAndShowGuiCoro(_cameraAnimatorOrientation));

            CSingleton<UiLoadingOverlay>.Instance.IsOverlayActive = false;
        }

        /// <summary>
        /// Default intro: a black image overlay fades from alpha 1 to 0 over 0.5 s and is then
        /// switched off.
        /// </summary>
        public IEnumerator StartDefaultCoro()
        {
            CSingleton<UiLoadingOverlay>.Instance.ActivateImageOverlay(null, Color.black);

            yield return CSingleton<UiLoadingOverlay>.Instance.FadeAlpha(
                from: 1f,
                to: 0f, duration: 0.5f
            );

            CSingleton<UiLoadingOverlay>.Instance.IsOverlayActive = false;
        }

        /// <summary>
        /// Creates both game overview panels from prefabs under the pixel-perfect canvas and
        /// overwrites whatever the inspector assigned to these two fields.
        /// </summary>
        void CreateRuntimePanels()
        {
            Transform guiCanvas = GameObject.Find("Canvas (pixel perfect)").transform;

            m_GameOverviewPanel = CTools.CreateRuntimePanel("Prefabs/GUI/Game Overview Panel", guiCanvas);
            m_GameOverviewPanelMP = CTools.CreateRuntimePanel("Prefabs/GUI/Game Overview Panel - MP", guiCanvas);
        }

        /// <summary>
        /// Raises the listener volume by a third per second, so starting from 0 it reaches 1 after
        /// about 3 seconds.
        /// </summary>
        IEnumerator FadeInGeneralVolume()
        {
            while (AudioListener.volume < 1)
            {
                AudioListener.volume += Time.deltaTime / 3;
                yield return null;
            }
        }

        void ShowPostLoginScreen()
        {
        }

        /// <summary>
        /// Instantiates the config panels prefab under the pixel-perfect canvas and resets its
        /// local scale, position and rotation. It then moves the prefab to sibling index childCount
        /// - 6; with 10 children under the canvas that is index 4.
        /// </summary>
        void AttachOptionsPanels()
        {
            GameObject configPanels = Instantiate(AssetManager.Instance.Load("Prefabs/GUI/Config Panels")) as GameObject;
            configPanels.name = "Config Panels";
            configPanels.transform.SetParent(GameObject.Find("Canvas (pixel perfect)").transform);
            configPanels.transform.localScale = Vector3.one;
            configPanels.transform.localPosition = Vector3.zero;
            configPanels.transform.localEulerAngles = Vector3.zero;
            m_ConfigPanels = configPanels.GetComponent<CGUIConfigPanels>();
            m_ConfigPanels.transform.SetSiblingIndex(configPanels.transform.parent.childCount - 6);
        }

        /// <summary>
        /// Never ends on its own. Every 0.25 s it recomputes the canvas size factor, so resolution
        /// changes take effect while the scene runs.
        /// </summary>
        IEnumerator RefreshGUIScaler()
        {
            CanvasScaler cs = GameObject.Find("Canvas (pixel perfect)").GetComponent<CanvasScaler>();
            while (true)
            {
                YGUICanvas.UpdateCanvasSizeFactor(cs);
                yield return YieldersUtil.WaitForSeconds(0.25f);
            }
        }

        public void MoveCamFromLogScreen(bool moveToStartScreen = true, bool fastTrans = false)
        {
            StartCoroutine(MoveCamBetweenScreens(moveToStartScreen, fastTrans));
        }

        /// <summary>
        /// Slides the camera between the two fixed positions. Progress grows by fixedDeltaTime /
        /// speedAdj each frame, so the slide length is counted in frames: with fixedDeltaTime 0.02
        /// the normal speed (5) takes 250 frames and fast (0.1) takes 5. When moveToStartScreen is
        /// true the camera ends at m_LoggedCamPos and the login panel opens; otherwise it ends at
        /// m_UnLoggedCamPos and the starter menu opens.
        /// </summary>
        IEnumerator MoveCamBetweenScreens(bool moveToStartScreen = true, bool fastTrans = false)
        {
            Vector3 startPos = moveToStartScreen ? m_UnLoggedCamPos : m_LoggedCamPos;
            Vector3 endPos = moveToStartScreen ? m_LoggedCamPos : m_UnLoggedCamPos;

            m_GameLogo.SetActive(false);
            g.PanelManager.GoBackInPanelSuccession();

            float speedAdj = fastTrans ? 0.1f : 5f;

            for (float i = 0; i < 1; i += (Time.fixedDeltaTime / speedAdj))
            {
                float iSmooth = CTools.GetSmoothLerpValue(1f, i);
                Camera.main.transform.position = Vector3.Lerp(startPos, endPos, iSmooth);
                yield return null;
            }

            Camera.main.transform.position = endPos;

            if (!moveToStartScreen)
                g.PanelManager.ShowPanel(m_StarterMenuPanel);
            else
            {
                g.PanelManager.ShowPanel(m_LoginPanel);
            }
                
            m_GameLogo.SetActive(true);
        }

        /// <summary>
        /// Ignores indexes outside the array. Activates only the chosen island, and on it enables
        /// the child named "Audio Day" and disables "Audio Night" when those children exist.
        /// </summary>
        public void ShowYland(int idx)
        {
            if (idx < 0 || idx >= m_Ylands.Length)
                return;
            
            for (int i = 0; i < m_Ylands.Length; i++)
            {
                m_Ylands[i].SetActive(i == idx);

                if (i == idx)
                {
                    // Set up audio also...
                    Transform dayAudioTransform = m_Ylands[i].transform.FindChild("Audio Day");
                    Transform nightAudioTransform = m_Ylands[i].transform.FindChild("Audio Night");
                    if (dayAudioTransform)
                        dayAudioTransform.gameObject.SetActive(true);
                    if (nightAudioTransform)
                        nightAudioTransform.gameObject.SetActive(false);
                }
            }
        }
       
        /// <summary>
        /// Destroys any previous object in actorObject and instantiates character prefab 0. It
        /// places the new object beside root at root's position, four times normal size. The
        /// CharacterController is disabled and the BoltEntity is removed, so the copy stays a
        /// display-only model. Body and equipment are applied, and a dead avatar gets the
        /// animator's "Dead" flag.
        /// </summary>
        public static void CreateActorVisuals(ref GameObject actorObject, Transform root, CharacterBodyDescriptor body, EntityVariantId[] equipment, bool isDead)
        {
            if (actorObject)
                Destroy(actorObject);
            actorObject =
                Instantiate(CActorBodyTypes.GetCharacterPrefab(g.DB.PrefabDb, 0).Prefab);
            actorObject.transform.parent = root.transform.parent;
            actorObject.transform.position = root.position;

            var con = actorObject.GetComponent<CharacterController>();
            con.enabled = false;

            Destroy(actorObject.GetComponent<BoltEntity>());

            var parts = actorObject.GetComponent<CActorModelVisuals>();
            actorObject.transform.localScale = Vector3.one * 4f;
            parts.SetBody(body);
            CGUIPanelCharCreator.DisplayEquipment(parts, equipment);

            if (isDead)
            {
                var animator = actorObject.GetComponent<Animator>();
                animator.SetBool("Dead", true);
            }
        }

        /// <summary>
        /// Rebuilds the scene's own actor and caches its visuals in ActorBodyParts, which the
        /// character creator reads through SetupCharCreatePanel.
        /// </summary>
        public void CreateActorVisuals(CharacterBodyDescriptor body, EntityVariantId[] equipment, bool isDead)
        {
            CreateActorVisuals(ref m_Actor, m_ActorPos, body, equipment, isDead);
            ActorBodyParts = m_Actor.GetComponent<CActorModelVisuals>();
        }

        public static void InitAudioStatic()
        {
            CMusicTracks.CreateFolders();
            CMusicTracks.CopyInfo();
        }

        /// <summary>
        /// Sets up music folders and info, turns on the ambient audio object and starts the endless
        /// dolphin and bird volume loops.
        /// </summary>
        void InitAudio()
        {
            InitAudioStatic();
            m_Audio.SetActive(true);
            StartCoroutine(DoplhinSounds());
            StartCoroutine(BirdsSounds());

        }

        /// <summary>
        /// Logs the current date, the game version and the system hardware, then runs analytics
        /// one-time initialization and registers the common HTTP handlers.
        /// </summary>
        public static void InitPluginsStatic()
        {
            UnityEngine.Debug.Log(LogFileUtility.GetDateString(System.DateTime.Now));

            UnityEngine.Debug.Log(
                LogFileUtility.GetVersionString(
                    GameVersion.CurrentVersionMajor,
                    GameVersion.CurrentVersionMinor,
                    GameVersion.CurrentVersionSvn,
                    GameVersion.CurrentBranch
                )
            );

            string processorType = SystemInfo.processorType;
            UnityEngine.Debug.Log(
                LogFileUtility.GetSystemInfoString(
                    SystemInfo.operatingSystem,
                    processorType,
                    SystemInfo.systemMemorySize,
                    SystemInfo.graphicsDeviceName,
                    SystemInfo.graphicsDeviceVendor,
                    SystemInfo.graphicsMemorySize
                )
            );

            Analytics.OneTimeInitialize();
            HttpUtils.RegisterCommon();
        }

        /// <summary>
        /// Static, so it survives reloads of the starter scene and InitPlugins does its work once
        /// per process.
        /// </summary>
        static bool m_PluginsInitialized = false;

        void InitPlugins()
        {
            if (m_PluginsInitialized)
                return;
            m_PluginsInitialized = true;

            InitPluginsStatic();
        }

        /// <summary>
        /// Endless ambient loop. It picks a target volume between 0.012 and 0.018 and moves toward
        /// it by at most 1 per second; MoveTowards lands exactly on the target, so the inner loop
        /// ends. It then waits 1 to 5 seconds before picking the next target.
        /// </summary>
        IEnumerator DoplhinSounds()
        {
            while (true)
            {
                float targetVol = UnityEngine.Random.Range(0.012f, 0.018f);
                while (m_DolphinsAudio.volume != targetVol)
                {
                    m_DolphinsAudio.volume =
                        Mathf.MoveTowards(m_DolphinsAudio.volume, targetVol, Time.deltaTime);
                    yield return null;
                }
                yield return YieldersUtil.WaitForSeconds(1f + UnityEngine.Random.value * 4f);
            }
        }

        /// <summary>
        /// Same loop as the dolphin sounds, with a wider target range of 0.001 to 0.05.
        /// </summary>
        IEnumerator BirdsSounds()
        {
            while (true)
            {
                float targetVol = UnityEngine.Random.Range(0.001f, 0.05f);
                while (m_BirdsAudio.volume != targetVol)
                {
                    m_BirdsAudio.volume =
                        Mathf.MoveTowards(m_BirdsAudio.volume, targetVol, Time.deltaTime);
                    yield return null;
                }
                yield return YieldersUtil.WaitForSeconds(1f + UnityEngine.Random.value * 4f);
            }
        }

        /// <summary>
        /// Configures the single shared character creator panel and returns it, so each call
        /// replaces the callbacks from any earlier setup. A null cancel becomes "go back in the
        /// panel succession". The body provider reads ActorBodyParts when called, not now. The
        /// rebuild callback recreates the actor with no equipment and then calls the creator's
        /// continuation, and the cleanup callback destroys the actor.
        /// </summary>
        public CGUIPanelCharCreator SetupCharCreatePanel(List<PlayerRole> roles, Action<CGUIPanelCharCreator> onDone, Action<CGUIPanelCharCreator> optOnCancel)
        {
            if (optOnCancel == null)
            {
                optOnCancel = (panel) => { g.PanelManager.GoBackInPanelSuccession(); };
            }

            EntityVariantId[] equipment = new EntityVariantId[0];

            m_PanelCharCreator.Setup(
                () => ActorBodyParts,
                (body, cb) =>
                {
                    CreateActorVisuals(body, equipment, false);
                    cb();
                },
                () =>
                {
                    Destroy(m_Actor);
                },
                onDone,
                optOnCancel,
                roles
            );

            return m_PanelCharCreator;
        }

        /// <summary>
        /// Shows the loading sign and gets save data. A missing save is built on a worker thread
        /// through a Box that starts as null; an existing save is wrapped in an already-filled Box.
        /// Both cases then go through the same polling coroutine. ContinueGame passes a null avatar
        /// here.
        /// </summary>
        public void HostYlandForPlay(
            ScenarioSettings scenario,
            YlandSettings settings,
            ScenarioAvatarDescriptor avatar)
        {
            CSingleton<UiLoadingOverlay>.Instance.ActivateLoadingSignOverlayOnly();
            CSingleton<UiLoadingOverlay>.Instance.SetBottomProgressText(
                "progress.preparingSaveFile".LocalizeBase());

            Box<YlandSaveData> saveData;

            if (!g.Saves.SaveDataExists(settings))
            {
                saveData = CreatePlaySaveAsync(scenario, settings);
            }
            else
            {
                saveData = Box.Create(g.Saves.GetSaveData(settings));
            }

            StartCoroutine(HostYlandOnceReadyCoro(saveData, avatar));
        }

        /// <summary>
        /// Polls once per frame until the worker thread puts the save into the Box, then clears the
        /// loading text and starts the sky turn.
        /// </summary>
        private IEnumerator HostYlandOnceReadyCoro(
            Box<YlandSaveData> saveData,
            ScenarioAvatarDescriptor avatar)
        {
            while (saveData.value == null)
            {
                yield return null;
            }

            CSingleton<UiLoadingOverlay>.Instance.SetBottomProgressText(string.Empty);
            CSingleton<UiLoadingOverlay>.Instance.IsLoadingSignEnabled = false;

            LoadYlandAfterTurnToSky(() =>
            {
                // Editor-only switch: holding Left Shift when the turn finishes starts the save as
                // a dedicated server instead of a hosted game.
                if (Application.isEditor && Input.GetKey(KeyCode.LeftShift))
                {
                    StartUp.Starter = new DedicatedServerMode(saveData.value);
                }
                else
                {
                    StartUp.Starter = new HostGamePlayMode(saveData.value, avatar);
                }

                CommonLogic.StartServer();
            });
        }

        /// <summary>
        /// If this user's credentials already own an avatar in the save, the game is hosted with no
        /// new avatar. Otherwise the user picks a role first.
        /// </summary>
        public void ContinueGame(YlandSettings settings, ScenarioSettings scenario)
        {
            var data = g.Saves.GetSaveData(settings);

            AvatarInfo avatar = data.FindAvatarInfo(Credentials.Id);

            if (avatar == null)
            {
                SelectRoleWizard(scenario, settings);
            }
            else
            {
                HostYlandForPlay(scenario, settings, null);
            }
        }

        /// <summary>
        /// Reuses the ClientConnectionProgress already on this GameObject and adds one only if none
        /// exists, so the message box and connection attempt share one component.
        /// </summary>
        public ClientConnectionProgress GetConnectionProgress()
        {
            return gameObject.AddMissingComponent<ClientConnectionProgress>();
        }

        /// <summary>
        /// After the sky turn, installs the client play mode, starts a connection attempt, and lets
        /// the progress component receive the result of connecting to the session.
        /// </summary>
        public void JoinOnlineSession(SessionInfo session, string password)
        {
            LoadYlandAfterTurnToSky(() =>
            {
                StartUp.Starter = new ClientGamePlayMode();

                ClientConnectionProgress connectionProgress = GetConnectionProgress();
                connectionProgress.BeginAttempt();

                Client.Instance.ConnectToSession(session, password, Credentials.Id,
                    connectionProgress.OnConnectAttemptDone);
            });
        }

        public void LoadYlandAfterTurnToSky(Action gameStart)
        {
            StartCoroutine(TurnCamToSkyAndStartGameCoro(gameStart));
        }

        public void TurnCamFromSkyAndShowGuiAsync(Action onDone = null)
        {
            StartCoroutine(TurnCamFromSkyAndShowGuiCoro(_cameraAnimatorOrientation, onDone));
        }

        /// <summary>
        /// Hides the pixel-perfect canvas and recent-save box, fades sound and pauses the animator.
        /// It turns the camera straight up over 2 s, disables anti-aliasing and freezes sky time.
        /// After the end of the frame it captures the loading screenshot and shows it as a
        /// white-tinted overlay. One more frame passes before gameStart, so the overlay is on
        /// screen before the game starts loading.
        /// </summary>
        private IEnumerator TurnCamToSkyAndStartGameCoro(Action gameStart)
        {
            GameObject.Find("Canvas (pixel perfect)").SetActive(false);
            m_RecentYlandInfoBox.gameObject.SetActive(false);
            StartCoroutine(FadeSoundAway());

            PauseCameraAnimator();

            yield return StartCoroutine(
                OrientateCameraCoro(Quaternion.FromToRotation(Vector3.forward, Vector3.up), 2f, null));

            EnableAntiAliasing(false);

            m_SilverLining.continuousTimeAdvance = false;

            yield return YieldersUtil.EndOfFrame;

            YGUILoadingScreen.CreateLoadingScreenshot();

            CSingleton<UiLoadingOverlay>.Instance.ActivateImageOverlay(
                YGUILoadingScreen.LoadingTexture,
                Color.white
            );

            yield return null;

            gameStart();
        }

        /// <summary>
        /// The unlogged and logged camera positions differ only on x, by 22.8 units;
        /// MoveCamBetweenScreens slides between them.
        /// </summary>
        private readonly Vector3 m_UnLoggedCamPos = new Vector3(-25f, 1f, -15f);
        private readonly Vector3 m_LoggedCamPos = new Vector3(-2.2f, 1f, -15f);

        public CGUIPanel GameSelectionPanel { get { return m_YlandSelectionPanel; } }
        public CGUIPanelStartMenu StartMenuPanel { get { return m_PanelStarterMenu; } }

        public CGUIPanel ScenarioSelectionPanel { get { return m_ScenariosListPanel; } }

        public CGUIPanel EditScenarioPanel { get { return m_EditScenarioPanel; } }
        public CGUIPanel EditScenarioListPanel { get { return m_EditScenariosListPanel; } }


        public YGUIOnScreenKeyboard OnScreenPanel { get { return m_OnScreenKeyboard; } }

        public void EnableGenConfirmPanel(bool enable, string label, Action methodOnOk, Action methodOnCancel)
        {
            m_PanelConfirmation.Init(label, methodOnOk, methodOnCancel);
            g.PanelManager.ShowPanel(m_PanelConfirmation);
        }

        public void EnableChangeLogPanel(bool enable)
        {
            g.PanelManager.ShowPanel(m_PanelChangelog);
        }

        public YGUIGameRenamePanel RenameGamePanel { get { return m_RenameGamePanel; } }

        public void EnableGlobePanel(bool enable)
        {
            g.PanelManager.ShowPanel(m_PanelGlobe);
        }
        public void EnableGameOverviewPanel(bool enable)
        {
            g.PanelManager.ShowPanel(m_GameOverviewPanel);
        }

        /// <summary>
        /// Both overloads share one options panel; this one initializes it from a scenario, the
        /// next from a game's settings.
        /// </summary>
        public void EnableScenGameAdvOptionsPanel(bool enable, ScenarioSettings scenario, Vector3 pos, bool isScreenPos)
        {
            m_PanelGameAdvOptions.Init(scenario, pos, isScreenPos);

            g.PanelManager.ShowPanel(m_PanelGameAdvOptions);
        }

        public void EnableScenGameAdvOptionsPanel(bool enable, YlandSettings game, Vector3 pos, bool isScreenPos)
        {
            m_PanelGameAdvOptions.Init(game, pos, isScreenPos);
            
            g.PanelManager.ShowPanel(m_PanelGameAdvOptions);
        }

        public void EnableGameOverviewPanelMP(bool enable)
        {
            g.PanelManager.ShowPanel(m_GameOverviewPanelMP);
        }

        
        public static string SaveGamePath
        {
            get
            {
                return YSaveManager.GetSaveFolderPath(YSaveManager.PlaysDirectory);
            }
        }

        public static string SaveScenarioPath
        {
            get
            {
                return YSaveManager.GetSaveFolderPath("Scenarios");
            }
        }

        /// <summary>
        /// Writes every TextAsset under "PresetGamesRemovable" into the scenarios folder under the
        /// asset's name, replacing an existing file of that name. Each write has its own try/catch,
        /// so one failing file is logged and the rest are still written.
        /// </summary>
        public static void CopyPresetGames()
        {
            string kPresetGameFolder = SaveScenarioPath + Path.DirectorySeparatorChar;

            TextAsset[] presetGames = AssetManager.Instance.LoadAll<TextAsset>("PresetGamesRemovable");

            foreach (var presetGame in presetGames)
            {
                try
                {
                    string path = kPresetGameFolder + presetGame.name;

                    // Include the BOM.
                    System.IO.File.WriteAllBytes(path, presetGame.bytes);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }


        #region Spawning of the YlandSettings/ScenarioSettings object into a playable scene

        /// <summary>
        /// Synchronous counterpart of CreatePlaySaveAsync. A map image is built from the settings
        /// texture only for generated (NONE) worlds. The ref argument comes back as the new save's
        /// settings.
        /// </summary>
        public static YlandSaveData CreatePlaySave(ScenarioSettings scenario, ref YlandSettings settings)
        {
            var scenarioData = g.Saves.GetScenarioSaveData(scenario);

            ImageCodec.ImageDesc map = new ImageCodec.ImageDesc();
            
            if (scenarioData.LoadScenarioWorld().YlandDataType == ScenarioWorld.DataType.NONE)
            {
                map = new ImageCodec.ImageDesc(settings.mTexture2D);
            }

            return CreatePlaySaveAnyThread(scenarioData, ref settings, map);
        }

        /// <summary>
        /// Builds and stores a new play save. An exact yland's world is loaded with its players
        /// cleared, and its map and water depth data are copied in after serialization. A generated
        /// world is made from a settings clone, with the map PNG encoded up front. Scenario play
        /// data is attached before serializing so that it is saved. The new save is then registered
        /// and saved through g.Saves.
        /// </summary>
        private static YlandSaveData CreatePlaySaveAnyThread(
            ScenarioSaveData scenarioData, 
            ref YlandSettings settings,
            ImageCodec.ImageDesc map)
        {
            WorldData worldData = null;
            // To be called inside WorldData's post creation part.
            Action<YlandSaveData> postAction = null;

            var scenarioWorld = scenarioData.LoadScenarioWorld();
            var scenarioSettings = scenarioData.LoadScenarioSettings();

            switch (scenarioWorld.YlandDataType)
            {
            case ScenarioWorld.DataType.EXACT_YLAND:
            {
                var ylandData = scenarioWorld.ExactYland;

                worldData = ylandData.LoadWorld(ObjectSerializationFlags.SaveLoad, false, null);
                WorldData.ClearAllPlayers(worldData);

                postAction = (ddata) =>
                {
                    ddata.MapPngBytes = ylandData.MapPngBytes;
                    ddata.SetWaterDepthMapData(
                        ylandData.WaterDepthMapBytes, 
                        ylandData.mWaterDepthMapWorldPos, 
                        ylandData.mWaterDepthMapWorldSize);
                };
                break;
            }
            case ScenarioWorld.DataType.NONE:

                worldData = new WorldData(settings.Clone());

                var pngData = ImageCodec.Encode(map, System.Drawing.Imaging.ImageFormat.Png);

                postAction = (ddata) =>
                {
                    ddata.MapPngBytes = pngData.MakeSegment();
                };
                break;
            default:
                Debug.Log("Scenario world type not implemented");
                break;
            }

            // Keeps the caller's debug-session flag. After that, settings points at the world's
            // settings, so the fields below change what gets serialized.
            worldData.Settings.mDebugSession = settings.mDebugSession;
            settings = worldData.Settings;

            // Each play save gets a new Guid, so several games started from one scenario do not
            // collide.
            settings.mGuid = Guid.NewGuid();
            settings.mScenarioGuid = scenarioSettings.Guid;
            settings.mIsFavorite = false;
            settings.mAuthorSelrovelId = Credentials.Id;
            settings.mMultipleBiomes = scenarioSettings.Guid == YSaveManager.ExploreGuid;
            settings.mTimePlayed = 0.0f;

            worldData.GameTimeScale = settings.mInitialGameTimeScale;
            // Starting game time is the time of day in seconds: 06:30:15 gives 15 + 30*60 + 6*3600
            // = 23415. The date part is not included.
            int secs = settings.mYlandDateTime.Second +
                       settings.mYlandDateTime.Minute * 60 +
                       settings.mYlandDateTime.Hour * 3600;
            worldData.GameTimeSeconds = secs;

            var saveData = new YlandSaveData();

            worldData._scenarioData = scenarioData
                .LoadScenarioScripts()
                .GetInitialScenarioPlayData(worldData);

            saveData.SerializeWorldAndSettings(worldData, new ObjectWriteContext(ObjectSerializationFlags.SaveLoad, null), true);

            saveData.StoreScenario(scenarioData, true);

            // Runs after serialization, so the map and depth data are set on the save object
            // itself.
            postAction(saveData);

            g.Saves.RegisterNewSaveData(saveData);
            g.Saves.Save(saveData);

            return saveData;
        }

        /// <summary>
        /// Returns at once with a Box whose value is null; a new thread fills it when the save is
        /// done, and HostYlandOnceReadyCoro polls for that. The map ImageDesc is built on the
        /// calling thread, and DataSource.InitSingleton runs here before the worker starts. The ref
        /// update inside the thread changes only the captured parameter, never the caller's
        /// variable.
        /// </summary>
        public static Box<YlandSaveData> CreatePlaySaveAsync(
            ScenarioSettings scenario, 
            YlandSettings settings)
        {
            var scenarioData = g.Saves.GetScenarioSaveData(scenario);

            ImageCodec.ImageDesc mapImage = new ImageCodec.ImageDesc();

            if (scenarioData.LoadScenarioWorld().YlandDataType == ScenarioWorld.DataType.NONE)
            {
                mapImage = new ImageCodec.ImageDesc(settings.mTexture2D);
            }

            var rv = new Box<YlandSaveData>(null);

            DataSource.InitSingleton();

            new Thread(() => 
            {
                rv.value = CreatePlaySaveAnyThread(scenarioData, ref settings, mapImage);
            }).Start();

            return rv;
        }
        #endregion

        void SetActorFromMostRecentSave()
        {
        }


        [SerializeField]
        public GameObject m_EditModeConstructionModel;
        public GameObject Actor { get { return m_Actor; } set { m_Actor = value; } }
        /// <summary>
        /// Set by the instance CreateActorVisuals. The character creator reads it through the
        /// provider lambda.
        /// </summary>
        public CActorModelVisuals ActorBodyParts { get; private set; }
        YlandSettings m_YlandToModify;
        public YlandSettings YlandToModify { get { return m_YlandToModify; } set { m_YlandToModify = value; } }

        public CGUIConfigPanels ConfigPanels { get { return m_ConfigPanels; } }
        public YlandsSilverLining SilverLiningScr { get { return m_SilverLining; } }

        /// <summary>
        /// These four fields mirror the last values passed to SetDateAndLocation.
        /// </summary>
        private System.DateTime m_SaveDate;
        private double m_SaveLongitude;
        private double m_SaveLatitude;
        private int m_SaveTimeZoneAdjustement;

        public GameObject MainCanvasObject;
        public GameObject GuiCameraObject;
        /// <summary>
        /// Animator rotation saved by PauseCameraAnimator; the camera turns back to it when it
        /// comes down from the sky.
        /// </summary>
        private Quaternion _cameraAnimatorOrientation;
        /// <summary>
        /// Tracks whether the sky listeners are attached, so ToggleMatchSkyWithStoredValues adds or
        /// removes them once per change.
        /// </summary>
        private bool _matchingSkyWithStored;

        /// <summary>
        /// Enabling is skipped while an active actor is shown, so the construction model and the
        /// actor never appear together. Disabling always applies.
        /// </summary>
        public void ToggleConstrucionModel(bool enable)
        {
            if (enable && (m_Actor != null && m_Actor.gameObject.activeInHierarchy == true))
                return;
            // Streamline the construction model.
            m_EditModeConstructionModel.SetActive(enable);
        }

        /// <summary>
        /// Fills the recent-save box from a RecentPlayData and sets up the backdrop to match. The
        /// yland's biome id selects the island (id 3 gives index 2), and its date and location set
        /// the sky. For play saves the sky hour comes from the saved game time and the user's
        /// avatar is shown. A save with no yland settings shows the scenario icon and its modified
        /// date instead. The whole body sits in a try/catch, so a failure is logged and the box may
        /// stay partly filled.
        /// </summary>
        public void ShowRecentSaveSpecifics(RecentPlayData data)
        {
            YSaveManager.Instance.InitSaves(false);

            try
            {
                m_YlandsMapBcg.enabled = false;

                if (data.IsValid)
                {
                    AvatarInfo avatar = null;

                    ToggleConstrucionModel(false);

                    YlandSettings yinfo = data.GetYlandSettings();
                    ScenarioSettings sinfo = data.GetScenarioSettings();
                    if (yinfo != null)
                    {
                        ShowYland((int)yinfo.mBiomeAreaID - 1);
                        SetDateAndLocation(yinfo);
                    }

                    if (data.Type == RecentPlayType.Play) 
                    {
                        var minimalInfo = data.GetMinimalWorldInfo();

                        // Keeps the time of day only: 90061 seconds becomes 3661, which is 61
                        // minutes, so the sky shows 01:01.
                        var curTime = (int)minimalInfo.GameTimeSeconds;
                        curTime %= 86400;
                        var time = curTime / 60;

                        m_SilverLining.hour = time / 60;
                        m_SilverLining.minutes = time % 60;

                        var creds = Credentials.Id;

                        // The user's avatar is matched by credentials id; when none is found the
                        // preview actor is removed.
                        avatar = minimalInfo.PresentAvatars.FirstOrDefault(
                            x => x.SelrovelId == creds);

                        if (avatar != null)
                        {
                            CreateActorVisuals(
                                avatar.BodyDescriptor,
                                avatar.VisualSlotContent,
                                !avatar.IsAlive);
                        }
                        else
                        {
                            Destroy(m_Actor);
                            m_Actor = null;
                        }
                    }
                    else
                    {
                        // First time user is playing this..
                        ToggleConstrucionModel(true);
                    }

                    m_RecentYlandInfoBox.SetActive(true);

                    if (m_ContinueButtonText)
                    {
                        if (avatar != null)
                        {
                            m_ContinueButtonText.text =
                                LanguageManager.Instance.GetTextValue(
                                    "gui.starter.mainMenu.buttonContinue");
                        }

                        // A non-interactable continue button keeps its text but gets it wrapped in
                        // a color tag.
                        if (!m_ContinueButton.interactable)
                        {
                            m_ContinueButtonText.text =
                                string.Format("<color=#FEDBB3FF>{0}</color>",
                                    m_ContinueButtonText.text);
                        }
                    }

                    if (yinfo != null)
                    {
                        m_RecentYlandInfoTextLabelGameType.enabled = false;

                        // Prefers the avatar's name, falls back to the name stored in the
                        // settings, and uses "??" when both are missing.
                        string actorName = avatar == null ? yinfo.mActorName : avatar.Name;
                        if (actorName == null)
                        {
                            actorName = "??";
                        }

                        string displayName = actorName;

                        if (avatar != null && !avatar.IsAlive)
                        {
                            gameObject.SetActive(true);

                            m_RecentYlandInfoTextLabel.text = yinfo.mName;
                            m_RecentYlandInfoText.text = "<color=#FAB24D>"
                                                         + displayName.ToUpper() + "</color> " +
                                                         LanguageManager.Instance.GetTextValue("actor.isDead") +
                                                         "\n(" + CTools.GetDeathTextForCause(avatar.LastDieCause) +
                                                         ")";
                        }
                        else
                        {
                            string predescessorPart = string.Empty;
                            if (data.Type == RecentPlayType.Play)
                            {
                                m_RecentYlandInfoTextLabel.text = yinfo.mName;
                                string continuePlayingText = g.LangManager.GetTextValue(
                                    "gui.starter.continuePlayingText");
                                string characterName = "<color=#FAB24D>" + displayName.ToUpper() + "</color>";
                                string gameName = "<color=#FAB24D>" + yinfo.mName + "</color>";

                                // The scenario is looked up by the guid stored in the save, and
                                // its name is filled into the localized continue-playing format
                                // string.
                                var scenario = YSaveManager.Instance.GetScenarioSetting(
                                    yinfo.mScenarioGuid);
                                predescessorPart = scenario.Name;

                                m_RecentYlandInfoText.text = string.Format(continuePlayingText, characterName, predescessorPart) + " ( " + gameName + " )";
                            }
                            else
                            {
                                predescessorPart = "<color=#FAB24D>" + data.GetScenarioSettings().Name + "</color>";

                                m_RecentYlandInfoTextLabel.text = predescessorPart;
                                m_RecentYlandInfoText.text = g.LangManager.GetTextValue("gui.starter.ContinueEditing") + " " + predescessorPart;
                            }
                        }
                        m_LastYlandPlayedMap.enabled = true;

                        m_YlandsMapBcg.enabled = true;
                        if (data.Type == RecentPlayType.Play)
                        {
                            SetRecentMapImage(yinfo.mScreenshot);
                        }
                        else
                        {
                            SetRecentMapImage(sinfo.mIcon);
                        }
                    }
                    else
                    {
                        m_LastYlandPlayedMap.enabled = true;
                        m_YlandsMapBcg.enabled = true;
                        m_LastYlandPlayedMap.texture = sinfo.mIcon;
                        m_RecentYlandInfoTextLabel.text = sinfo.Name;
                        string date = sinfo.mModifiedDateTime.ToString("d. MMM yyyy").ToUpper();
                        string time = sinfo.mModifiedDateTime.ToString("HH:mm ").ToUpper();
                        m_RecentYlandInfoText.text = date + " " +
                                                     g.LangManager.GetTextValue(
                                                         "gui.starter.general.timePreposition") + "  " + time;
                    }
                }
                else
                {
                    HideRecentSaveSpecifics();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Sizes the map image by shape. A square yland preview gets 100x100 at (70, 117). Any
        /// other square texture gets 240x117 at (0, 117). A non-square texture gets 240x117 at the
        /// origin.
        /// </summary>
        private void SetRecentMapImage(Texture2D texture)
        {
            var tr = m_LastYlandPlayedMap.GetComponent<RectTransform>();
            if (texture.width == texture.height)
            {
                if (YGuiUtility.IsImageYlandPreview(texture))
                {
                    tr.sizeDelta = new Vector2(100, 100);
                    tr.anchoredPosition3D = new Vector3(70, 117, 0);
                }
                else
                {
                    tr.sizeDelta = new Vector2(240, 117);
                    tr.anchoredPosition3D = new Vector3(0, 117, 0);
                }
            }
            else
            {
                tr.sizeDelta = new Vector2(240, 117);
                tr.anchoredPosition3D = Vector3.zero;
            }

            m_LastYlandPlayedMap.texture = texture;
        }

        /// <summary>
        /// Each sign renderer is switched off first, and its child header renderers then copy that
        /// state, so all signs end hidden whatever `enable` is. `enable` only controls the
        /// recent-save texts and map image.
        /// </summary>
        public void ShowRelevantSignPost(bool enable)
        {
            // Disable signs mesh renderers
            foreach (MeshRenderer signMr in m_SignsMeshRenderers)
            {
                if (signMr != null)
                {
                    signMr.enabled = false;

                    foreach (Transform headerMesh in signMr.transform)
                    {
                        var hd = headerMesh.gameObject.GetComponent<MeshRenderer>();
                        if (hd)
                        {
                            hd.enabled = signMr.enabled;
                        }
                    }
                }
            }

            m_RecentYlandInfoText.enabled = enable;
            m_RecentYlandInfoTextLabel.enabled = enable;

            m_LastYlandPlayedMap.enabled = enable;
        }

        public void SetDateAndLocation(YlandSettings settings)
        {
            SetDateAndLocation(settings.mYlandDateTime, settings.mLongitude, settings.mLatitude);
        }

        /// <summary>
        /// Does nothing when the state does not change. The method group makes a new delegate on
        /// each call, but delegates with the same target and method compare equal, so removal
        /// detaches the ones added earlier. Enabling syncs the sky at once.
        /// </summary>
        public void ToggleMatchSkyWithStoredValues(bool enable)
        {
            if (enable != _matchingSkyWithStored)
            {
                System.Action listener = UpdateSkyFromStoredValues;

                if (enable)
                {
                    CGUIPanelYlandCreator.EnsureInitStoredValues();

                    CGUIPanelYlandCreator.m_StoredYlandDate.ChangeListener += listener;
                    CGUIPanelYlandCreator.m_StoredLat.ChangeListener += listener;
                    CGUIPanelYlandCreator.m_StoredLong.ChangeListener += listener;

                    UpdateSkyFromStoredValues();
                }
                else
                {
                    CGUIPanelYlandCreator.m_StoredYlandDate.ChangeListener -= listener;
                    CGUIPanelYlandCreator.m_StoredLat.ChangeListener -= listener;
                    CGUIPanelYlandCreator.m_StoredLong.ChangeListener -= listener;
                }

                _matchingSkyWithStored = enable;
            }
        }

        /// <summary>
        /// Copies the generator's stored date, longitude and latitude into the sky; it is called
        /// both directly and as the change listener.
        /// </summary>
        public void UpdateSkyFromStoredValues()
        {
            CGUIPanelYlandCreator.EnsureInitStoredValues();

            SetDateAndLocation(
                CGUIPanelYlandCreator.m_StoredYlandDate.Value, 
                (double)CGUIPanelYlandCreator.m_StoredLong.Value,
                (double)CGUIPanelYlandCreator.m_StoredLat.Value);
        }

        /// <summary>
        /// Converts the time of day to whole hours and minutes and drops the seconds: 14:37:50
        /// gives 52670 s, t = 877, h = 14 and t = 37. The time zone comes from the longitude.
        /// dateSet is set after all fields are written.
        /// </summary>
        public void SetDateAndLocation(
            System.DateTime date, double longitude, double latitude)
        {
            m_SaveDate = date;
            m_SaveLongitude = longitude;
            m_SaveLatitude = latitude;
            m_SaveTimeZoneAdjustement = CWorldCoordinates.GetTimeZoneAdjustment((float)longitude);

            int secs = m_SaveDate.Second + m_SaveDate.Minute * 60 +
                       m_SaveDate.Hour * 3600;
            int t = secs / 60;
            int h = t / 60;
            t %= 60;

            m_SilverLining.hour = h;
            m_SilverLining.minutes = t;
            m_SilverLining.latitude = m_SaveLatitude;
            m_SilverLining.longitude = m_SaveLongitude;
            m_SilverLining.timeZone = m_SaveTimeZoneAdjustement;
            m_SilverLining.day = m_SaveDate.Day;
            m_SilverLining.month = m_SaveDate.Month;
            m_SilverLining.year = m_SaveDate.Year;
            m_SilverLining.dateSet = true;
        }

        /// <summary>
        /// Clears the texts and map and destroys the preview actor. The construction model is also
        /// hidden, so the backdrop shows neither.
        /// </summary>
        public void HideRecentSaveSpecifics()
        {
            m_RecentYlandInfoText.text = string.Empty;
            m_RecentYlandInfoTextLabel.text = string.Empty;
            m_LastYlandPlayedMap.enabled = false;

            if (m_Actor != null)
            {
                Destroy(m_Actor);
            }

            m_Actor = null;
            ToggleConstrucionModel(false);
        }

        private bool IsWebPlayer()
        {
            return Application.isWebPlayer;
        }

        /// <summary>
        /// Length comes from UnityEngine.Random.Range(5, 10), whose integer maximum is exclusive,
        /// so it is 5 to 9 characters. Each character is drawn from the 36 capital letters and
        /// digits by a new System.Random.
        /// </summary>
        public string GenerateRandomSeed()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            System.Random random = new System.Random();
            return new string(Enumerable.Repeat(chars, UnityEngine.Random.Range(5, 10)).Select(s => s[random.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Scale rises by 1/duration units per second, so going from initScale to targetScale takes
        /// about (targetScale - initScale) * duration seconds. It stops silently if the transform
        /// is destroyed, and snaps to the target at the end.
        /// </summary>
        IEnumerator ScaleObjectIn(Transform objTransform, float initScale, float targetScale, float duration)
        {
            objTransform.localScale = Vector3.one * initScale;

            for (float i = initScale; i < targetScale; i += (Time.deltaTime / duration))
            {
                if (objTransform == null)
                    yield break;
                objTransform.localScale = Vector3.one * i;
                yield return null;
            }

            objTransform.localScale = Vector3.one * targetScale;
        }

        /// <summary>
        /// Endless loop that shows a new text every 2.5 s, fading it in from alpha 0 over 1 s. cur
        /// keeps counting past the last key, so after the fifth text nothing changes until the
        /// coroutine is stopped.
        /// </summary>
        IEnumerator CycleCalculationTexts()
        {
            int cur = 0;

            m_LoadingText.enabled = true;
            while (true)
            {

                if (cur < m_CalculationTexts.Length)
                {

                    m_LoadingText.CrossFadeAlpha(0, 0, true);
                    m_LoadingText.CrossFadeAlpha(1, 1, true);
                    m_LoadingText.text = LanguageManager.Instance.GetTextValue(m_CalculationTexts[cur]);
                }
                yield return YieldersUtil.WaitForSeconds(2.5f);
                cur++;
            }
        }

        /// <summary>
        /// Lowers the listener volume by 1 per second, so full volume is silent after about a
        /// second.
        /// </summary>
        IEnumerator FadeSoundAway()
        {
            while (AudioListener.volume > 0)
            {
                AudioListener.volume -= UnityEngine.Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Slerps from the rotation read at the start toward `to`, using GetSmoothLerpValue of the
        /// elapsed time, until that value reaches 1. Slerp clamps t to [0, 1], so larger values do
        /// not overshoot.
        /// </summary>
        IEnumerator OrientateCameraCoro(Quaternion to, float duration, Action onDone)
        {
            var cameraTransform = Camera.main.transform;
            Quaternion from = cameraTransform.rotation;

            float t = 0;
            float tStart = Time.time;

            while (t < 1f)
            {
                t = CTools.GetSmoothLerpValue(duration, (Time.time - tStart));
                Camera.main.transform.rotation = Quaternion.Slerp(from, to, t);

                yield return null;
            }

            if (onDone != null)
            {
                onDone();
            }
        }

        /// <summary>
        /// Switches the FXAA component on every camera that has one. Camera.allCameras lists only
        /// enabled cameras.
        /// </summary>
        private void EnableAntiAliasing(bool enabled)
        {
            foreach (var cam in Camera.allCameras)
            {
                var fxaa = cam.GetComponent<FXAA>();

                if (fxaa)
                {
                    fxaa.enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Resumes sky time and anti-aliasing and keeps the canvas hidden while the camera turns
        /// back over 2 s. Only after the turn does it re-enable the camera animator, so the
        /// animator takes over from the restored pose. The bottom bar is hidden, the canvas
        /// returns, and onDone runs last.
        /// </summary>
        private IEnumerator TurnCamFromSkyAndShowGuiCoro(Quaternion toOrientation, Action onDone = null)
        {
            m_SilverLining.continuousTimeAdvance = true;

            EnableAntiAliasing(true);

            var mainCanvas = MainCanvasObject;
            mainCanvas.SetActive(false);
            m_LoadingText.enabled = false;

            yield return StartCoroutine(
                OrientateCameraCoro(
                    to: toOrientation, 
                    duration: 2.0f,
                    onDone: null
                )
            );
                
            m_MainCamAnimator.enabled = true;
            m_RecentYlandInfoBox.gameObject.SetActive(true);
            BottomBarText.gameObject.SetActive(false);

            mainCanvas.SetActive(true);

            if (onDone != null) onDone();            
        }

        /// <summary>
        /// Must run before any code rotates the camera, because the rotation stored here is what
        /// the turn back restores.
        /// </summary>
        private void PauseCameraAnimator()
        {
            _cameraAnimatorOrientation = Camera.main.transform.rotation;
            m_MainCamAnimator.enabled = false;
        }

        public Text BottomBarText;
        public Button m_ContinueButton;
        public Text m_ContinueButtonText;
        public Light m_SunLight;
        public Light m_SignLight;
        public Canvas m_SignCanvas;
        public GameObject m_SignPost;
        public RawImage m_LastYlandPlayedMap;

        public CGUIPanelStartMenu m_PanelStarterMenu;
        
        //Yland Game Panels

        public CGUIPanelScenariosList m_PanelScenarioList;
        public CGUIPanelLifeModeYlandList m_PanelScenarioGamesList;
        public CGUIPanelYlandCreatorSimple m_PanelYlandCreationSimple;
        public CGUIPanelYlandCreator m_PanelYlandCreation;

        public CGUIPanelCharCreator m_PanelCharCreator;
        public CGUIPanelLifeModeYlandListOnline m_PanelOnlineGamesList;

        public CGUIPanelEditScenariosList m_PanelEditScenariosList;
        public YGUIScenarioGameAdvOptions m_PanelGameAdvOptions;
        public CGUIPanelScenarioEdit m_PanelScenarioEdit;
        public CGUIPanelGeneralConfirmation m_PanelConfirmation;
        public CGUIPanelGlobe m_PanelGlobe;
        public CGUIPanelChangelog m_PanelChangelog;

        public YGUIGameRenamePanel m_RenameGamePanel;

        public YGUIOnScreenKeyboard m_OnScreenKeyboard;

        CGUIConfigPanels m_ConfigPanels;

        private Color32[] m_WaterDepthMap;
        private const int m_WaterDepthMapResolution = 1024;

        ScenarioSettings m_ActiveDebugScenarioSettings;

        /// <summary>
        /// One-shot hook read and cleared by Start. Setting it before the starter scene loads
        /// replaces the default fade-in with a custom coroutine, such as
        /// StartAfterUnexpectedDisconnectCoro.
        /// </summary>
        static public System.Func<CStarterScene, IEnumerator> GetStarterCoro;
    }
}
