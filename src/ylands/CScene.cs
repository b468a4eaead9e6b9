/*
 * Drives leaving a running game. ExitAsync ignores repeated calls through a static flag, takes the
 * StartUp teardown stack, decides whether to save, reports mission analytics and then starts
 * ExitProcessCoro on the ApplicationQuit singleton. That coroutine starts loading the target scene
 * with activation held back, covers the screen, may capture a screenshot, stops simulation and
 * networking, and starts or reuses a save. For QuitApp it waits for the save and quits; otherwise
 * it tears down game mode, terrain, teardown actions, scripts and globals before activating the
 * new scene. ResetExitFlag re-arms the flag when a scene starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using ylands.gui;
using ylands.mp;
using ylands.persistence;

namespace ylands
{
    public static class CScene
    {
        /// <summary>
        /// Lets callers use the exit methods on a value and write a bool test such as if
        /// (CScene.Instance) through the implicit conversion.
        /// </summary>
        public static readonly CallProxy Instance = new CallProxy();

        private static bool _exitting = false;

        /// <summary>
        /// Starter and EmptyScene are also scene names: ExitProcessCoro loads mode.ToString(), so
        /// renaming a member changes which scene loads.
        /// </summary>
        public enum ExitMode
        {
            QuitApp,
            Starter,
            EmptyScene,
        }
        
        public struct CallProxy
        {
            public void ExitThroughEmptyScene()
            {
                CScene.ExitAsync(ExitMode.EmptyScene);
            }
            
            public void ExitToMainMenu()
            {
                CScene.ExitAsync(ExitMode.Starter);
            }
            
            public void ExitAsync(bool exitToMenu = false, bool emptyScreen = false)
            {
                // emptyScreen takes precedence over exitToMenu, and with both false the
                // application quits.
                if (emptyScreen)
                {
                    CScene.ExitAsync(ExitMode.EmptyScene);
                }
                else if (exitToMenu)
                {
                    CScene.ExitAsync(ExitMode.Starter);
                }
                else
                {
                    CScene.ExitAsync(ExitMode.QuitApp);
                }
            }
        
            // Whether a scene is ready for gameplay i.e. neither loading nor exiting
            public static implicit operator bool(CallProxy proxy) => g.IsGameReady;
        }

        public static void ExitAsync(ExitMode mode)
        {
            // Saves by default except in scenario editor mode.
            ExitAsync(mode, !g.IsScenarioEditorMode, null);
        }

        public static void ExitAsync(ExitMode mode, bool save, Func<Coroutine> onBeforeSceneSwitch)
        {
            // While an exit is in progress, later calls are ignored together with their mode, save
            // choice and callback.
            if (!_exitting)
            {
                _exitting = true;
                Debug.LogFormat("Ylands Scene Exit: start at {0:HH:mm:ss}, mode={1}", DateTime.Now, mode.ToString());

                YlandsSceneStats.Instance.Running = false;

                // dump and remove StartUp state
                StartUp start = UnityEngine.Object.FindObjectOfType<StartUp>();
                Stack<Action> teardownSequence;
                if (start)
                {
                    // The stack is taken before StartUp is destroyed; ExitProcessCoro later pops
                    // it, so the action pushed last runs first.
                    teardownSequence = start.TearDownSequence;
                    UnityEngine.Object.DestroyImmediate(start);
                }
                else
                {
                    teardownSequence = new Stack<Action>();
                }

                // Saving is further ruled out in editor mode, in debug sessions, without a game
                // state and on clients; analytics are reported whenever a game state exists.
                save &= !g.IsScenarioEditorMode;

                // Record how long the game was played
                if (g.GameState != null)
                {
                    save &= !g.GameState.Settings.mDebugSession;

                    var isTutorialWorld = g.GameState.Scenario.Guid == YSaveManager.TutorialGuid;
                    // Whole seconds of real time since StartUp.LastStartSeconds, truncated.
                    var missionDuration = (int) (Time.realtimeSinceStartup - StartUp.LastStartSeconds);

                    Analytics.ReportMissionCompleted(
						g.GameState.Settings,
						YlandSession.SessionGuid,
						g.Player,
						g.IsClient,
						missionDuration, 
						isTutorialWorld);
                }
                else
                {
                    save = false;
                }
                
                save &= !g.IsClient;

                g.SetCurrentPhase(GameLifecyclePhase.SavingBeforeCleaningUp);
                MonoBehaviour teardownHost = CSingleton<ApplicationQuit>.Instance;
                teardownHost.StartCoroutine(ExitProcessCoro(teardownSequence, teardownHost, mode, save, onBeforeSceneSwitch));
            }
        }

        [ExecuteOnYlandSceneStartup]
        static void ResetExitFlag()
        {
            _exitting = false;
        }

        static IEnumerator StoreCurrentScreenshot(YlandSaveData saveData)
        {
            // Waits for the end of the frame, re-renders the active camera into a screen-sized
            // render texture and reads it back. It then crops to 16:9, scales to 640x360 and
            // encodes JPEG at quality 70, with a frame wait between steps to spread the cost.
            yield return YieldersUtil.EndOfFrame;

            int resWidth = Screen.width;
            int resHeight = Screen.height;
            var rt = new RenderTexture(resWidth, resHeight, 24);
            Camera activeCamera = g.Camera;
            activeCamera.targetTexture = rt;

            Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);

            activeCamera.Render();
            RenderTexture.active = rt;
            screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
            activeCamera.targetTexture = null;
            RenderTexture.active = null;
            UnityEngine.Object.Destroy(rt);
            yield return YieldersUtil.EndOfFrame;

            // 16:9 image
            screenShot.CropTexture(16, 9);
            yield return YieldersUtil.EndOfFrame;

            //Resize image 
            screenShot.ScaleTexture(640, 360, true);
            yield return YieldersUtil.EndOfFrame;

            // Encode to Jpeg
            var bytes = screenShot.EncodeToJPG(70);
            UnityEngine.Object.Destroy(screenShot);
            saveData.ScreenshotJPGBytes = bytes.MakeSegment();
        }

        private static IEnumerator ExitProcessCoro(Stack<Action> teardownSequence, MonoBehaviour host, ExitMode mode, bool save, Func<Coroutine> onBeforeSceneSwitch)
        {
			// start loading target scene
			AsyncOperation loadOp = null;
			if (mode != ExitMode.QuitApp)
			{
				loadOp = SceneManager.LoadSceneAsync(mode.ToString());
				loadOp.allowSceneActivation = false;
                
                if (mode == ExitMode.Starter
                    && CStarterScene.GetStarterCoro == null)
                {
                    // Fills in the starter intro coroutine only when none is set yet.
                    CStarterScene.GetStarterCoro = starter => starter.StartTurnCamDownFromSkyCoro();
                }
			}
			
			if (g.WithUi)
			{
				gui.g.PanelManager.CloseAllPanels();

				if (save)
				{
					var saveData = g.Saves.GetSaveData(g.GameState.Settings);
					yield return host.StartCoroutine(StoreCurrentScreenshot(saveData));
				}
				
				if (CSingleton<CCameraManager>.Instance)
				{
                    YGUILoadingScreen.LoadingTexture = CSingleton<CCameraManager>.Instance.GetSkyTexture();
                    if (CSingleton<CCameraManager>.Instance.activeCamera)
					{
                        CSingleton<CCameraManager>.Instance.activeCamera.Deactivate();
					}
				}
				
                CSingleton<UiLoadingOverlay>.Instance.ActivateImageOverlay(YGUILoadingScreen.LoadingTexture, Color.white);
                CSingleton<UiLoadingOverlay>.Instance.IsLoadingSignEnabled = true;
				Coroutine fadeCoro = CSingleton<UiLoadingOverlay>.Instance.FadeAlpha(0, 1, 0.5f);

				// we don't have time for any other tricks
				gui.g.YCanvasGUI.m_MapPanel.Finish();

				// Destroy input collector so no active action is collected during clear-up
				UnityEngine.Object.Destroy(CSingleton<CFrameInputCollector>.Instance);

				CreateDummyListener();

				if (g.LocalState != null)
				{
					Player lastAvatar = g.LocalState.Player;
					// The local player is cleared before the terrain areas of interest are
					// dropped.
					g.LocalState.ChangeLocalPlayer(null);

					g.GameState.World.Engine.GetYlandsLoadStrategy().ClearAreasOfInterest();
					// This is a cheaty way to keep the camera positioned
					// where it is when exiting the scene, while the main
					// and sub local state Loci are re-initialized for the
					// next scene.
					g.LocalState.Locus.Target = lastAvatar;
				}
			}

            DrmWatcher.Instance.StopTrialTimer();
			
			if (Server.Instance != null)
			{
				Server.Instance.DropAllConnections();
			}
			
			// From this point on we are on our own, no more in-game callbacks, everything immutable
			// will be done by main thread only

			Debug.Log("Ylands Scene Exit: stopping simulation");

			Catch.All(() =>
				{
					g.World.StopSimulation();
				}
			);
			
			Coroutine saveCoro = null;
			if (save)
			{
				// An autosave already running is awaited instead of starting a second one; a new
				// save pauses the world unless the app is quitting.
				saveCoro = CSingleton<GameSaver>.Instance.CurrentSaveCoro;
				if (saveCoro == null)
				{
					bool pauseWorld = (mode != ExitMode.QuitApp);
					saveCoro = CSingleton<GameSaver>.Instance.Save(pauseWorld, SaveGameCause.AutoOnExit, true);
				}
				
				if (g.WithUi)
                {
                    CSingleton<UiLoadingOverlay>.Instance.SetBottomProgressText(
						"gui.general.labelSaveInProgressWarning".LocalizeBase());
				}
			}
			
			if (mode == ExitMode.QuitApp)
			{
				// On this path loadOp is null and never used; yielding a null saveCoro just waits
				// one frame before quitting.
				yield return saveCoro;
				Quitter.Quit();
				yield break;
			}

			if (g.GameState != null)
			{
				Debug.Log("Ylands Scene Exit: modemanager teardown");

				CGameModeManager.Instance.OnEnd();
                g.SetCurrentPhase(GameLifecyclePhase.CleaningUp);
				
				CommonLogic.Shutdown(null);

				if (g.World.Engine != null)
				{
					// wait till all Okz go away (wait for flushing voxels)
					Debug.Log("Ylands Scene Exit: unloading terrain");
					// Polls once per frame until the engine reports no loaded blocks; there is no
					// timeout.
					while (g.World.Engine.GetLoadedBlockCount() > 0)
					{
						yield return null;
					}
				}
				
				Debug.Log("Ylands Scene Exit: misc cleanup");

				Catch.All(() =>
				{
					// Reset local state
					if (g.LocalState != null)
						g.LocalState.ChangeLocalPlayer(null);
				});

				Catch.All(() =>
				{
					TaskExecutor.Shutdown();
				
					if (CSingleton<CMasterMixer>.Instance)
					{
						CSingleton<CMasterMixer>.Instance.DisableAudio();
					}
					AudioListener.volume = 0;
				});

				yield return null;
				Debug.Log("Ylands Scene Exit: auto teardown");

				Catch.All(() =>
				{
					if (CSingleton<YGUIIneractionHintManager>.Instance)
					{
						CSingleton<YGUIIneractionHintManager>.Instance.CleanUp();
					}

					// Pops until empty, running teardown actions in the reverse of the order they
					// were pushed.
					while (teardownSequence.Count > 0)
					{
						teardownSequence.Pop()();
					}
				});

				yield return null;
				// end old game clean-up
				Catch.All(() =>
				{
					g.CurrentScripts.End();
				});
			}
			
			if (g.GameState != null && g.IsClient)
			{
				// Clients drop their locally held save data for this game.
				g.Saves.RemoveSaveData(g.GameState.Settings);
			}
				
			CGameModeManager.SetMode(null);
			PersistentBiomeData.ClearCachedData();
			PersistentCaveBiomeData.ClearCachedData();
			
			g.ClearGlobalsOnEndPlay();
				
			Debug.Log("Ylands Scene Exit: exit/load starter");
			
			// need to wait for save to finish otherwise the engine is put to garbage
			yield return saveCoro;

			if (g.WithUi)
			{
                CSingleton<UiLoadingOverlay>.Instance.IsLoadingSignEnabled = false;
                CSingleton<UiLoadingOverlay>.Instance.SetBottomProgressText(String.Empty);
			}

			// Gives the caller a last coroutine to await before the new scene is shown.
			if (onBeforeSceneSwitch != null)
			{
				yield return onBeforeSceneSwitch();
			}

			// Activation is allowed only now, so the target scene never appears before teardown
			// and saving finish.
			loadOp.allowSceneActivation = true;
			yield return loadOp;
		}

		private static IEnumerator FinishSceneSwitch(string targetScene)
		{
            yield break;
		}
		
        /// <summary>
        /// Disables every existing AudioListener and adds a new enabled one, leaving it as the only
        /// enabled listener while the old scene's objects are destroyed.
        /// </summary>
        private static void CreateDummyListener()
		{
            var aud = UnityEngine.Object.FindObjectsOfType<AudioListener>();
            for (int i = 0; i < aud.Length; ++i)
            {
	            aud[i].enabled = false;
            }
			var go = new GameObject("_DummyAudioListener");
			var listener = go.AddComponent<AudioListener>();
			listener.enabled = true;
		}
	}
}
