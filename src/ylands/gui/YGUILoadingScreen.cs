/*
 * Runs a full-screen loading overlay as a singleton, drawing through the UiLoadingOverlay
 * singleton. Enable shows or hides it, with optional fades. While the script is enabled, Update
 * polls a progress delegate every quarter second of real time for the bottom text. A coroutine
 * cycles random facts into the top text. A screenshot can be kept in a static texture and reused
 * as the background of later shows. Listeners hear about visibility changes through
 * OnLoadingScreenVisibilityChanged.
 */
using UnityEngine;
using System;
using System.Collections;
using ylands;

namespace ylands.gui
{
	/// <summary>
	/// Attention: This is not a panel, but implements input sink for some reason because it has its own "focus nesting" thats not related to the game's.
	/// </summary>
    public class YGUILoadingScreen : CSingleton<YGUILoadingScreen>, InputSink
    {
        /// <summary>
        /// When set before Start, Start blacks out the overlay and uses the tutorial loading label
        /// as the text prefix.
        /// </summary>
        public static bool DirectLoad = false;

        /// <summary>
        /// Shared progress source that returns an empty string, so Update keeps writing an empty
        /// bottom text when no stage is set.
        /// </summary>
        public static readonly Func<string> NullProgressDelegate = () => {return string.Empty;};

        private static Texture2D _loadingTexture;
        public static Texture2D LoadingTexture
        {
            get {return _loadingTexture;}

            // Assigning a different texture destroys the previous one at once. Anyone still
            // holding the old reference then has a destroyed object. Assigning the same texture
            // again does nothing.
            set
            {
                if (_loadingTexture != value)
                {
                    if (_loadingTexture)
                    {
                        DestroyImmediate(_loadingTexture);
                    }

                    YGUILoadingScreen._loadingTexture = value;
                }
            }
        }

        #region Callbacks
        
        /// <summary>
        /// Both callbacks start as empty lambdas so they can be invoked without null checks.
        /// Setting either to null would make the code that invokes it throw.
        /// </summary>
        public Action<bool> OnLoadingStateChange = (bool a) => {};
        
        public Action<bool> OnLoadingScreenVisibilityChanged = (bool a) => {};
        
        #endregion

        public bool IsVisible { get { return m_IsActive;}}
        /// <summary>
        /// Enable compares against this flag and returns early when the requested state matches.
        /// </summary>
        bool m_IsActive = false;
        bool m_FocusPushed = false;

        /// <summary>
        /// Start sets this to NullProgressDelegate. A null value stops Update from refreshing the
        /// progress text.
        /// </summary>
        public Func<string> QueryProgressDelegate = null;

        [HideInInspector]
        public string _loadingTextPrefix = string.Empty;

        private void Awake()
        {	
            SingletonInit(this);

            // Shows at once with no fade. This sets m_IsActive, so a later Enable(true) returns
            // early.
            Enable(true);

            // Any later StopAllCoroutines, such as in an immediate Hide, also stops this cycle.
            ToggleFactCycling(true);
        }

        private void OnDestroy()
        {
            SingletonDestroy();
        }

        /// <summary>
        /// Fits as an OnLoadingStateChange handler: it fades in or out over half a second.
        /// </summary>
        public void DefaultOnLoadingStateChange(bool loading)
        {
            if (loading)
            {
                Enable(true, 0.5f);
            }
            else
            {
                Enable(false, 0.5f);
            }
        }

        #region Progress indication

        /// <summary>
        /// Sets the callback that is used to query the progress state.
        /// </summary>
        public static void SetLoadingProgressStage(string localizedStageLabel, Func<float> GetStageProgress01)
        {
            // Does nothing when no instance exists, so a stage set before the loading screen is
            // created is dropped.
            if (CSingleton<YGUILoadingScreen>.Instance)
            {
                if (GetStageProgress01 != null)
                {
                    // The closure reads the prefix each time it runs, so prefix changes show on
                    // the next refresh. Example: prefix Loading, label Terrain and progress 0.4237
                    // give "Loading - Terrain (42.4%)". A progress of 1.3 is clamped and shows
                    // 100.0%.
                    CSingleton<YGUILoadingScreen>.Instance.QueryProgressDelegate = () => 
                    {
                        float progress = GetStageProgress01();
                        progress = Mathf.Clamp01(progress);
                        return string.Format("{0} - {1} ({2:0.0}%)",
                            CSingleton<YGUILoadingScreen>.Instance._loadingTextPrefix,
                            localizedStageLabel,
                            100f * progress);
                    };
                }
                else
                {
                    CSingleton<YGUILoadingScreen>.Instance.QueryProgressDelegate = NullProgressDelegate;
                }
            }            
        }

        /// <summary>
        /// Real-time deadline for the next progress refresh. Starting at 0 makes the first Update
        /// refresh at once.
        /// </summary>
        private float _tNextUpdate = 0f;
        #endregion

        private void Start()
        {
            // Replaces any delegate set through SetLoadingProgressStage between Awake and Start.
            QueryProgressDelegate = NullProgressDelegate;
            if (DirectLoad)
            {
                CSingleton<UiLoadingOverlay>.Instance.ActivateImageOverlay(null, Color.black);
                _loadingTextPrefix = LanguageManager.Instance.GetTextValue("loadingScreen.ylandBeingLoadedTutorial");
            }
            else
            {
                _loadingTextPrefix = LanguageManager.Instance.GetTextValue("loadingScreen.ylandBeingLoaded");
            }
            
        }

        private void Update()
        {
            // realtimeSinceStartup keeps advancing when timeScale is 0, so the text still
            // refreshes while the game is paused.
            if (QueryProgressDelegate != null && _tNextUpdate < Time.realtimeSinceStartup)
            {
                SetProgressText(QueryProgressDelegate());
                _tNextUpdate = Time.realtimeSinceStartup + 0.25f;
            }

            if (m_IsActive && m_FocusPushed && g.InputFocus != null)
            {
                g.InputFocus.PushSink(this);
                m_FocusPushed = false;
            }
        }

        public void SetProgressText(string text)
        {
            CSingleton<UiLoadingOverlay>.Instance.SetBottomProgressText(text);
        }

        public void SetFactText(string text)
        {
            CSingleton<UiLoadingOverlay>.Instance.SetTopProgressText(text);
        }

        /// <summary>
        /// A call that matches the current state returns early, so cb is not invoked when the
        /// screen is already hidden.
        /// </summary>
        public void Enable(bool enable, float fadeTime = 0f, Callback cb = new Callback())
        {
			if (m_IsActive == enable)
            {
                return;
            }
			
			this.m_IsActive = enable;

            if (enable)
            {
                Show(fadeTime);
            }
            else
            {
                Hide(fadeTime, cb);
            }
        }

        private void Show(float fadeTime = 0f)
        {
            // A stored screenshot is shown untinted; without one the overlay is plain black.
            CSingleton<UiLoadingOverlay>.Instance.ActivateImageOverlay(LoadingTexture, LoadingTexture ? Color.white : Color.black);
            CSingleton<UiLoadingOverlay>.Instance.IsLoadingSignEnabled = true;

            // A fade-in starts only for a positive fadeTime.
            if (fadeTime > 0f)
            {
                CSingleton<UiLoadingOverlay>.Instance.FadeAlpha(0f, 1f, fadeTime);
            }

            this.OnLoadingScreenVisibilityChanged(true);

            // Re-enables Update, which an immediate Hide turns off.
            enabled = true;
            this.gameObject.SetActive(true);
        }

        public void ToggleFactCycling(bool enable)
        {
            // Stops every coroutine on this component, including a running _FadeOut. Toggling
            // facts during a fade-out therefore cancels the pending hide and its callback.
            StopAllCoroutines();

            if (!enable)
            {
                SetFactText(string.Empty);
            }

            else
            {
                StartCoroutine(CycleFactsCoro());
            }
        }

        /// <summary>
        /// Copy the current game screen contents to <see cref="LoadingTexture"/>, 
        /// so that it can be used as background image of subsequent loading screens.
        /// </summary>
        public static void CreateLoadingScreenshot()
        {
            // Goes through the LoadingTexture setter, so any earlier screenshot is destroyed
            // first. ReadPixels copies from the currently active render target, so the result
            // depends on when in the frame this is called.
            LoadingTexture = new Texture2D(Screen.width, Screen.height);
            LoadingTexture.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
            LoadingTexture.Apply();
        }

        /// <summary>
        /// Releases <see cref="_loadingTexture"/>, returning to default loading background.
        /// </summary>
        public static void ClearLoadingScreenshot()
        {
            LoadingTexture = null;
        }

        private void Hide(float fadeTime = 0f, Callback onHidden = new Callback())
        {
            // Listeners are told about hiding right away, before any fade-out has finished.
            OnLoadingScreenVisibilityChanged(false);

            if (fadeTime <= 0f)
            {
                CSingleton<UiLoadingOverlay>.Instance.IsOverlayActive = false;

                // This also stops fact cycling. Show does not restart it, and Awake runs only
                // once, so ToggleFactCycling(true) must be called again to get facts back.
                StopAllCoroutines();
                g.InputFocus.PopSink(this);
                enabled = false;

                g.YEventSystem.sendNavigationEvents = true;

                this.gameObject.SetActive(false);

                CSingleton<CItemScreenTextManager>.Instance.ShowTexts = true;

                // The callback runs after the object has been deactivated.
                onHidden.Invoke();
            }
            else
            {
                // The callback travels into the coroutine and is invoked by the final immediate
                // Hide.
                StartCoroutine(_FadeOut(fadeTime, onHidden));
            }
        }

        private IEnumerator _FadeOut(float duration, Callback cb)
        {
            // Always fades over 0.5 s; duration only decides that this path is taken.
            yield return CSingleton<UiLoadingOverlay>.Instance.FadeAlpha(1f, 0f, 0.5f);
            Hide(0f, cb);
        }


        bool InputSink.HasCursor
        {
            get
            {
                return false;
            }
        }

        bool InputSink.ProcessInput(FrameInput input)
        {
            return false;
        }

        void InputSink.OnFocusChange(InputSinkFocusChange change)
        {
        }

        /// <summary>
        /// lastTimeShow starts at 0, so the first fact appears only once more than 3 s of real time
        /// have passed since startup and a CLoaderTexts instance exists. After that a new fact
        /// appears every 3 s.
        /// </summary>
        private IEnumerator CycleFactsCoro()
        {
            float lastTimeShow = 0f;
            float delay = 3f;

            while (true)
            {
                yield return null;

                if (Time.realtimeSinceStartup > lastTimeShow + delay && CSingleton<CLoaderTexts>.Instance)
                {
                    SetFactText(CSingleton<CLoaderTexts>.Instance.GetNextRandomString());
                    lastTimeShow = Time.realtimeSinceStartup;
                }
            }
        }

        /// <summary>
        /// Sets the enabled state of the FXAA component on every current camera that has one.
        /// Cameras without it are skipped.
        /// </summary>
        public static void EnableAntiAliasingBeforeCapturing(bool enabled)
        {
            foreach (var cam in Camera.allCameras)
            {
                FXAA fxaa = cam.GetComponent<FXAA>();
                if (fxaa)
                {
                    fxaa.enabled = enabled;
                }
            }
        }

    }
}
