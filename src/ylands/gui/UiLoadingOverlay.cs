/*
 * Shows a full-screen loading overlay that stays alive across scene loads. The overlay has an
 * optional image, two progress text lines and a spinner, all under one CanvasGroup whose alpha can
 * be faded. Awake keeps a single instance, adds the CanvasGroup and hides the overlay. FadeAlpha
 * runs its fade on ApplicationQuit.Instance and remembers it, so a new fade or disabling the
 * overlay stops the old one.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{

    public sealed class UiLoadingOverlay : CSingleton<UiLoadingOverlay>
    {
        public RawImage _overlayImage;
        public GraphicRaycaster _raycaster;
        public CanvasScaler _scaler;
        public Text _progressTextTop;
        public Text _progressTextBottom;
        public YGUILoadingSign _loadingCircle;

        /// <summary>
        /// Added in Awake. OverlayAlpha, and with it showing the overlay, need Awake to have run
        /// first.
        /// </summary>
        CanvasGroup _group;
        bool _loadingSignEnabled;
        /// <summary>
        /// The fade currently running on the coroutine host, or null. FadeAlphaCoro clears it when
        /// it finishes.
        /// </summary>
        Coroutine _currentFadeCoro;

        public bool IsOverlayActive
        {
            get { return gameObject.activeSelf; }
            set
            {
                // Setting the current state again does nothing, so the alpha reset and text
                // clearing only happen on a real change.
                if (value == IsOverlayActive)
                {
                    return;
                }
                gameObject.SetActive(value);

                if (value)
                {
                    // Showing always starts fully opaque, undoing any alpha left by an earlier
                    // fade.
                    OverlayAlpha = 1.0f;
                }
                else
                {
                    SetTopProgressText(string.Empty);
                    SetBottomProgressText(string.Empty);
                }

                // When splashscreen shows up, GameUI is not initialized yet
                if (g.YEventSystem != null)
                {
                    // Navigation events stay off while the overlay is shown, so input cannot move
                    // the selection in UI hidden behind it. Hiding turns them back on.
                    g.YEventSystem.sendNavigationEvents = !value;
                }
            }
        }

        public void SetBottomProgressText(String text)
        {
            _progressTextBottom.text = text;
        }

        public void SetTopProgressText(String text)
        {
            _progressTextTop.text = text;
        }

        public void ActivateLoadingSignOverlayOnly()
        {
            IsOverlayActive = true;
            IsLoadingSignEnabled = true;
            // Zero alpha keeps the image transparent, so only the spinner and texts show.
            OverlayImageColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        }

        public float OverlayAlpha
        {
            get { return _group.alpha; }
            set { _group.alpha = value; }
        }
        
        void OnDisable()
        {
            // The fade runs on another object's host, so disabling this object would not end it;
            // it is stopped here. FadeAlpha also calls this to cancel an older fade.
            if (_currentFadeCoro != null)
            {
                GetCoroHost().StopCoroutine(_currentFadeCoro);
                _currentFadeCoro = null;
            }
        }

        public void ActivateImageOverlay(Texture2D texture, Color color)
        {
            OverlayImageTexture = texture;
            OverlayImageColor = color;
            IsOverlayActive = true;
        }

        public Coroutine FadeAlpha(float from, float to, float duration)
        {
            OnDisable();
            var coroHost = GetCoroHost();
            // The returned Coroutine can be yielded on to wait for the fade to end.
            return _currentFadeCoro = coroHost.StartCoroutine(
                FadeAlphaCoro(from, to, duration));
        }

        MonoBehaviour GetCoroHost()
        {
            return ApplicationQuit.Instance;
        }

        IEnumerator FadeAlphaCoro(float from, float to, float duration)
        {
            OverlayAlpha = from;
            // Unscaled time keeps the fade running while Time.timeScale is zero. For a duration of
            // 2, half a second in gives progress 1 - 1.5 / 2 = 0.25.
            var tDone = Time.unscaledTime + duration;
            while (true)
            {
                var now = Time.unscaledTime;
                var progress = 1.0f - (tDone - now) / duration;
                if (progress >= 1.0f)
                {
                    break;
                }
                OverlayAlpha = Mathf.Lerp(from, to, progress);
                yield return null;
            }
            // The last frame can stop short of the target, so the end value is set exactly.
            OverlayAlpha = to;
            _currentFadeCoro = null;
        }

        public bool IsLoadingSignEnabled
        {
            get
            {
                return _loadingSignEnabled;
            }
            set
            {
                if (value == _loadingSignEnabled)
                {
                    return;
                }

                _loadingSignEnabled = value;

                // While the component is inactive only the flag changes. OnEnable starts the
                // spinner later if the flag is still set.
                if (isActiveAndEnabled)
                {
                    if (value)
                    {
                        _loadingCircle.Run(1.0f);
                    }
                    else
                    {
                        _loadingCircle.Stop();
                    }
                }
            }
        }

        public RawImage OverlayImage
        {
            get { return _overlayImage; }
        }

        public Color OverlayImageColor
        {
            get { return _overlayImage.color; }
            set { _overlayImage.color = value; }
        }

        public Texture2D OverlayImageTexture
        {
            get { return (Texture2D)_overlayImage.texture; }
            set { _overlayImage.texture = value; }
        }

        void OnEnable()
        {
            if (_loadingSignEnabled)
            {
                _loadingCircle.Run(1.0f);
            }
        }

        void Awake()
        {
            // A second instance fails SingletonInit and destroys itself.
            if (base.SingletonInit (this, false, false))
            {
                _group = gameObject.AddMissingComponent<CanvasGroup>();
                DontDestroyOnLoad(gameObject);

                OverlayImage.enabled = true;
                // The object is active during Awake, so this takes the setter's hide path: it
                // deactivates the object and clears both texts.
                IsOverlayActive = false;
                SetTopProgressText(String.Empty);
                SetBottomProgressText(String.Empty);

            } else
            {
                DestroyImmediate(gameObject);
            }
        }

        void Update()
        {
            YGUICanvas.UpdateCanvasSizeFactor(_scaler);
        }
    }

}
