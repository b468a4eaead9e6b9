/*
 * Runs the startup screen. It picks a background from the time of day of the last save, requires a
 * launcherToken argument, backs up saves on a new version, and waits for the DRM login. After a
 * successful login, Commence decides between a first-run path and a normal path. The first run
 * goes straight into the tutorial. The normal path imports and loads asset bundles through
 * AssetManager, unless local resources are forced. The static _directlyToYlands flag and _state
 * are shared: Commence sets them, Update reads them for the progress label, and
 * TransitionToNextSceneCoro reads them to choose between StartTutorialDirect and an async scene
 * load.
 */
using System;
using System.IO;
using Base.Assets;
using Base.Utils;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ylands;
using ylands.gui;
using ylands.mp;
using ylands.persistence;

namespace Base.Assets
{
	public class Preloader : MonoBehaviour
	{
		/// <summary>
		/// Drives the label that Update shows. Initialize shows an empty label, the two bundle
		/// states show a percentage, and Done shows a starting message unless the tutorial is
		/// started directly.
		/// </summary>
		public enum State
		{
			Initialize,
			ImportingBundles,
			LoadingBundles,
			Done
		}

		private Preloader.State _state;
		private float _progress;
		public bool m_NoRaftInImage;
		public string NextScene;
		public Text[] UpdateTexts;
		public bool ForceLocalResources;
		public bool ForceCleanCache;
		public Text ProgressText;
		public GameObject InfoTextGo;
		public Image m_ProgressbarImg;
		public CanvasGroup m_BlackOverlayCG;
		public GameObject[] m_InteractiveGOs;
		public GameObject[] m_DelayedParticles;
		public ylands.gui.UiOkMessageBox MessageBox;
		public RawImage m_BackgroundImage;
		public Color m_AmbColorDay;
		public Color m_AmbColorNight;
		public Color m_AmbColorMorning;
		public Color m_AmbColorEvening;
		public bool m_FreezeLoad;

		private Texture2D m_BackgroundImageTexture;
		public ResourceExcludeState ResourcesMode;
		public bool ForceFirstRun;
		/// <summary>
		/// Stays null until the DRM callback fires. Start and TransitionToNextSceneCoro poll it
		/// frame by frame.
		/// </summary>
		private Nullable<DrmWatcher.InitialLoginResult> _drmLoginResult;

		/// <summary>
		/// Static, so the value is shared by every Preloader instance. Commence writes it, and
		/// Update and TransitionToNextSceneCoro read it.
		/// </summary>
		private static bool _directlyToYlands = false;

		private void InitializeDrm()
		{
			this._drmLoginResult = null;
			// The code and message are ignored; only the result matters. Any result other than
			// Success leads to the launcher and quit.
			Action<DrmWatcher.InitialLoginResult, int, string> cb = delegate(DrmWatcher.InitialLoginResult result, int code, string message)
			{
				this._drmLoginResult = new Nullable<DrmWatcher.InitialLoginResult>(result);
			};
			DrmWatcher.Instance.InitialLoginAndLoadAccountInfo(cb);
		}

		private static void LauncherAndQuit()
		{
			// A new launcher is started only when an existing one cannot be focused. The game
			// quits in both cases.
			if (!global::ylands.Launcher.FocusLauncher())
			{
				global::ylands.Launcher.StartLauncher();
			}
			global::ylands.Quitter.Quit();
		}

		private void Awake()
		{
			if (Commandline.Has("muted"))
			{
				AudioListener.pause = true;
			}
			InitBackground();
		}

		private void OnDestroy()
		{
		}

		private void InitBackground()
		{
			// The default "DayX" matches no case, so a missing preference falls through to the day
			// image and colour.
			string dayTime = PlayerPrefs.GetString("lastGameSaved.dayTime", "DayX");
			string imageName = string.Empty;
			Color ambientSkyColor = this.m_AmbColorDay;
			switch (dayTime)
			{
			case "Day":
				imageName = "PreloaderBcgDay";
				ambientSkyColor = this.m_AmbColorDay;
				break;
			case "Evening":
				imageName = "PreloaderBcgEvening";
				ambientSkyColor = this.m_AmbColorEvening;
				break;
			case "Morning":
				imageName = "PreloaderBcgMorning";
				ambientSkyColor = this.m_AmbColorMorning;
				break;
			case "Night":
				imageName = "PreloaderBcgNight";
				ambientSkyColor = this.m_AmbColorNight;
				break;
			default:
				imageName = "PreloaderBcgDay";
				ambientSkyColor = this.m_AmbColorDay;
				break;
			}
			// The ambient colour is applied even if the texture fails to load below.
			RenderSettings.ambientSkyColor = ambientSkyColor;
			if (this.m_NoRaftInImage)
			{
				// For example, "Night" with the flag set loads
				// "PreloaderBackgrounds/PreloaderBcgNightNoRaft".
				imageName += "NoRaft";
			}
			this.m_BackgroundImageTexture = (Resources.Load("PreloaderBackgrounds/" + imageName) as Texture2D);
			// If loading fails, the RawImage keeps whatever texture it already had.
			if (this.m_BackgroundImageTexture != null)
			{
				this.m_BackgroundImage.texture = this.m_BackgroundImageTexture;
			}
		}

		private void FreeBackgroundTexture()
		{
			if (this.m_BackgroundImageTexture != null)
			{
				this.m_BackgroundImage.texture = null;
				UnityEngine.Object.Destroy(this.m_BackgroundImageTexture);
			}
		}

		private IEnumerator Start()
		{
			// Without the argument, only a message box is shown. Its button runs LauncherAndQuit,
			// and the rest of startup never runs.
			if (!Commandline.Has("launcherToken"))
			{
				string message = string.Empty;
				string requiresLauncher = LocalizeExt.LocalizeBase("general.requiresLauncher", false);
				this.MessageBox.Show(message, requiresLauncher, LocalizeExt.LocalizeBase("general.quit", false), new Action(Preloader.LauncherAndQuit));
				yield break;
			}
			CoroHostProvider.CoroHost = ApplicationQuit.Instance;
			if (Commandline.Has("new-version"))
			{
				// A failed backup is only logged, and startup goes on.
				try
				{
					Debug.Log("New game version detected, backing saves up.");
					global::ylands.g.Saves.BackupSaves();
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("failed to backup saves due to {0}", new object[]
					{
						ex
					});
				}
			}
			// The login runs while translations load. The loop below then waits one frame at a
			// time for the callback to set the result.
			this.InitializeDrm();
			global::ylands.LanguageManager.Instance.FireCallbacks();
			global::ylands.g.LangManager.LoadTranslations();
			while (this._drmLoginResult == null)
			{
				yield return null;
			}
			if (this._drmLoginResult.Value != DrmWatcher.InitialLoginResult.Success)
			{
				Preloader.LauncherAndQuit();
			}
			else
			{
				this.Commence();
			}
			yield break;
		}

		private void Commence()
		{
			this.m_BlackOverlayCG.gameObject.SetActive(true);
			// The particles are switched off here and switched back on by FadeOverlayOut once the
			// overlay is fully clear.
			base.StartCoroutine(this.FadeOverlayOut());
			this.ToggleDelayedParticles(false);
			// The flag marks a first run. It stays true only if the plays save folder is missing
			// or empty and no saved config exists. ForceFirstRun sets it back to true in any case.
			bool flag = true;
			string saveFolderPath = YSaveManager.GetSaveFolderPath(YSaveManager.PlaysDirectory);
			if (Directory.Exists(saveFolderPath) && Directory.GetFiles(saveFolderPath).Length > 0)
			{
				flag = false;
			}
			if (GameConfig.HasSomeSavedConfig())
			{
				flag = false;
			}
			if (this.ForceFirstRun)
			{
				flag = true;
			}
			if (flag)
			{
				this.NextScene = "Ylands";
				this.ForceCleanCache = true;
				_directlyToYlands = true;
			}
			else
			{
				_directlyToYlands = false;
			}
			AssetManager instance = AssetManager.Instance;
			// Local resources are used only when both the inspector flag is set and resources are
			// included in the build.
			instance.ForceLocalResources = (this.ForceLocalResources && this.ResourcesMode == ResourceExcludeState.Included);
			if (this.ForceCleanCache)
			{
				instance.CleanCache();
			}
			// In this case no bundles are imported, so the state jumps straight to Done and the
			// scene transition starts.
			if (instance.ForceLocalResources)
			{
				this._state = State.Done;
				base.StartCoroutine(this.TransitionToNextSceneCoro());
			}
			else
			{
				string assetBundleManifestPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\YlandsLauncher\\Downloaded\\DepotDownload";
				if (!string.IsNullOrEmpty(assetBundleManifestPath))
				{
					instance.InitializeOffline(assetBundleManifestPath);
					this._state = State.ImportingBundles;
					// The first delegate runs once the bundles are up to date and starts
					// PreloadCoro. The second stores progress, which Update turns into the
					// percentage shown.
					instance.EnsureUpdated(this, delegate
					{
						base.StartCoroutine(this.PreloadCoro());
					}, delegate(float progress, int current, int total)
					{
						this._progress = progress;
					});
				}
				this.SetUpdatesTexts();
			}
		}

		private IEnumerator PreloadCoro()
		{
			this._state = State.LoadingBundles;
			// Yielding one frame lets Update show the new state before the bundle load starts.
			yield return null;
			this.m_ProgressbarImg.CrossFadeAlpha(0.5f, 2.75f, true);
			DateTime start = DateTime.Now;
			yield return base.StartCoroutine(AssetManager.Instance.LoadAllAssetBundleCoro(this, null, delegate(float progress, int current, int total)
			{
				this._progress = progress;
			}));
			Debug.LogFormat("Preload took {0}s", new object[]
			{
				(DateTime.Now - start).TotalSeconds
			});
			this._state = State.Done;
			foreach (GameObject gameObject in this.m_InteractiveGOs)
			{
				// Every interactive object and its children get a "Freeze" message once loading
				// has finished.
				gameObject.BroadcastMessage("Freeze");
			}
			yield return YieldersUtil.WaitForSeconds(1f);
			// Waiting for the end of the frame lets the current frame finish rendering before
			// CreateLoadingScreenshot is called.
			yield return YieldersUtil.EndOfFrame;
			YGUILoadingScreen.CreateLoadingScreenshot();
			yield return null;
			base.StartCoroutine(this.TransitionToNextSceneCoro());
			yield break;
		}

		private IEnumerator TransitionToNextSceneCoro()
		{
			// The login result is checked again here, and nothing is loaded unless it is Success.
			while (this._drmLoginResult == null)
			{
				yield return null;
			}
			if (this._drmLoginResult.Value != DrmWatcher.InitialLoginResult.Success)
			{
				yield break;
			}
			if (_directlyToYlands)
			{
				this.StartTutorialDirect();
			}
			else
			{
				YGUILoadingScreen.DirectLoad = false;
				AsyncOperation asyncLoader = SceneManager.LoadSceneAsync(this.NextScene);
				// With activation off, Unity holds the load's progress at 0.9. The loop waits for
				// that point and then lets the scene activate.
				asyncLoader.allowSceneActivation = false;
				while (asyncLoader.progress < 0.9f)
				{
					yield return YieldersUtil.EndOfFrame;
				}
				asyncLoader.allowSceneActivation = true;
			}
			yield break;
		}

		private void Update()
		{
			string textValue;
			switch (this._state)
			{
			case State.ImportingBundles:
				// Progress is truncated to a whole percent: 0.457 becomes 45.
				textValue = global::ylands.LanguageManager.Instance.GetTextValue("preloader.currentState.importingBundles", false) + " (" + (int)(this._progress * 100f) + "%)";
				break;
			case State.LoadingBundles:
				textValue = global::ylands.LanguageManager.Instance.GetTextValue("preloader.currentState.processingBundles", false) + " (" + (int)(this._progress * 100f) + "%)";
				break;
			case State.Done:
				if (_directlyToYlands)
				{
					textValue = string.Empty;
				}
				else
				{
					textValue = global::ylands.LanguageManager.Instance.GetTextValue("preloader.currentState.startingGame", false);
				}
				break;
			default:
				textValue = string.Empty;
				break;
			}
			this.ProgressText.text = textValue;
		}

		private void StartTutorialDirect()
		{
			// The setup steps run in order: audio, plugins, preset games, saves, data source, then
			// callbacks. After that, the tutorial scenario is loaded, a random avatar is given the
			// scenario's first player role, and a host server is started. Any exception is only
			// logged, and the method returns.
			try
			{
				CStarterScene.InitAudioStatic();
				CStarterScene.InitPluginsStatic();
				CStarterScene.CopyPresetGames();
				global::ylands.g.Saves.InitSaves(false);
				DataSource.InitSingleton();
				AutoInvokeMethod.ExecuteCallbacks(0);
				ScenarioSettings tutorialScenario = global::ylands.g.Saves.GetTutorialScenario();
				ScenarioSaveData scenarioSaveData = global::ylands.g.Saves.GetScenarioSaveData(tutorialScenario);
				ScenarioWorld scenarioWorld = scenarioSaveData.LoadScenarioWorld();
				YlandSettings ylandSettings = scenarioWorld.ExactYland.LoadSettings();
				YlandSaveData playSave = CStarterScene.CreatePlaySave(tutorialScenario, ref ylandSettings);
				ScenarioAvatarDescriptor scenarioAvatarDescriptor = new ScenarioAvatarDescriptor();

				PlayerSetupUtility.GenerateRandomAvatarData(out scenarioAvatarDescriptor.Character, out scenarioAvatarDescriptor.Name);
				scenarioAvatarDescriptor.RoleId = tutorialScenario.PlayerRoles[0].Uid;
				StartUp.Starter = new HostGamePlayMode(playSave, scenarioAvatarDescriptor);
				CommonLogic.StartServer();
				YGUILoadingScreen.DirectLoad = true;
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		private void SetUpdatesTexts()
		{
			// UpdateTexts needs at least four entries. They show the next, current, previous and
			// second-previous minor versions.
			this.UpdateTexts[0].text = this.CreateUpdateText(1);
			this.UpdateTexts[1].text = this.CreateUpdateText(0);
			this.UpdateTexts[2].text = this.CreateUpdateText(-1);
			this.UpdateTexts[3].text = this.CreateUpdateText(-2);
		}

		private string CreateUpdateText(int updateDelta)
		{
			int minorVersion = GameVersion.CurrentVersionMinor + updateDelta;
			int currentVersionMajor = GameVersion.CurrentVersionMajor;
			// Any minor version below 1 gives an empty string. For example, with version 1.05, a
			// delta of 1 gives "1.06" followed by the text for key "gameVersion.update.6", and a
			// delta of -2 gives "1.03" with key "gameVersion.update.3".
			if (minorVersion - 1 < 0)
			{
				return string.Empty;
			}
			return string.Format("{0}.{1:D2}", currentVersionMajor, minorVersion) + " " + global::ylands.LanguageManager.Instance.GetTextValue("gameVersion.update." + minorVersion.ToString(), false);
		}

		private void ToggleDelayedParticles(bool enable)
		{
			foreach (GameObject gameObject in this.m_DelayedParticles)
			{
				// Null entries in the array are skipped.
				if (gameObject != null)
				{
					gameObject.SetActive(enable);
				}
			}
		}

		private IEnumerator FadeOverlayOut()
		{
			this.m_BlackOverlayCG.alpha = 1f;
			// The overlay stays black for 1.5 s. It then loses 2 alpha per second, so it clears in
			// about 0.5 s.
			yield return YieldersUtil.WaitForSeconds(1.5f);
			while (this.m_BlackOverlayCG.alpha > 0f)
			{
				yield return null;
				this.m_BlackOverlayCG.alpha -= Time.deltaTime * 2f;
			}
			this.ToggleDelayedParticles(true);
			yield break;
		}

		private IEnumerator FadeOverlayIn()
		{
			while (this.m_BlackOverlayCG.alpha < 1f)
			{
				yield return null;
				this.m_BlackOverlayCG.alpha += Time.deltaTime * 2f;
			}
			yield break;
		}

		public void OnLauncherBypassedButtonClicked()
		{
		}
	}
}
