/*
 * Shows a speech or sound bubble over a world position or an entity, placed on screen each
 * LateUpdate. ShowCor shows a bubble for a time set by the text length; ShowIndefinitely shows it
 * until FadeOutAndHide is called. Both end in Hide, which returns the bubble to
 * YGUITextBubbleManager. Every Show informs the manager, which reuses bubbles and orders them by
 * the CurrSqrDist written in SetEntityPos. LightCheck dims bubbles that are not sounds according
 * to the light at their position. TempHide, ShowTempHidden and RemoveTempHidenFlag let the manager
 * hide bubbles while panels are open.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using ylands.gui;

namespace ylands.gui
{
    public class YGUITextBubble : MonoBehaviour
    {
        public Text m_Text;
        public Image m_Image;

        Entity m_LinkedToEnt;    // can be null
        bool m_sound;           // if this is not a sound, only show it indoors in the light
        Vector3 m_WorldPos;

        /// <summary>
        /// Cached on the first show. LateUpdate skips positioning until it is set.
        /// </summary>
        RectTransform rt;

        Collider m_EntCollider;

        /// <summary>
        /// Set during a fade-in and cleared when the fade-out starts. A bubble shown again while
        /// still visible keeps its image alpha instead of flashing from zero.
        /// </summary>
        bool m_WasVisible;

        /// <summary>
        /// Squared distance to the active camera from the last positioning. It is 0 until the first
        /// positioning.
        /// </summary>
        float m_CurrSqrDist;

        /// <summary>
        /// Guards against two LightCheck loops. It must be cleared whenever the loop is stopped
        /// from outside.
        /// </summary>
        bool m_LightCheckCorRuns;
        bool m_TempHidden;

        public CanvasGroup m_CanvasGroup;

        const float FADE_IN_DUR = 0.25f;
        const float FADE_OUT_DUR = 1.0f;

        /// <summary>
        /// 25 is a distance of 5 units, within which the bubble keeps full size.
        /// </summary>
        public float FULLSCALE_DIST_SQR = 25.0f;
        public float ZEROSCALE_DIST_SQR = 500.0f;   // sqrt(500) = 22.36

        /// <summary>
        /// Polled each frame by ShowIndefinitely and reset by ShowUntilFadeoutRequest. This keeps
        /// an old request from ending a new showing at once.
        /// </summary>
        bool _bFadeOutRequested;


        public void Show(string text, Entity entity, bool sound)
        {
            m_sound = sound;

            m_LinkedToEnt = entity;

            // The collider's height later sets how far above the entity the bubble sits.
            m_EntCollider = m_LinkedToEnt.Transform.GetComponent<Collider>();

            _Show(text);
        }

        public void Show(string text, Vector3 pos, bool sound)
        {
            m_sound = sound;
            m_WorldPos = pos;
            m_LinkedToEnt = null;

            _Show(text);
        }

        void _Show(string text)
        {
            // Each show clears the temporary hiding, so a reused bubble becomes visible again.
            ShowTempHidden();

            if (rt == null)
            {
                rt = GetComponent<RectTransform>();
            }

            enabled = true;
            gameObject.SetActive(true);
            transform.SetAsFirstSibling();

            m_Text.text = CTextTools.PerformTextMagic(text);

            // Adds the bubble to the manager's active list used for ordering and temporary hiding.
            YGUITextBubbleManager.Instance.OnBubbleActivated(this);

            // Stopping first lets a reused bubble restart its timers instead of running two show
            // cycles. It also ends the light loop, so its flag is cleared here as well.
            StopAllCoroutines();
            m_LightCheckCorRuns = false;
            StartCoroutine(ShowCor());
            StartCoroutine(UpdateSize());
            StartCoroutine(LightCheck());
        }

        IEnumerator UpdateSize()
        {
            int lineCount = m_Text.cachedTextGenerator.lineCount;
            if (m_Text.text.Trim().Length > 0)
            {
                // Non-blank text waits until the text generator reports lines, then waits one more
                // frame before the line count is taken.
                while (lineCount == 0)
                {
                    yield return null;
                    lineCount = m_Text.cachedTextGenerator.lineCount;
                }
            }
            yield return null;
            lineCount = m_Text.cachedTextGenerator.lineCount;
            RectTransform rt = m_Image.GetComponent<RectTransform>();
            // Each line is 24 units high, plus two lines of padding: 3 lines give 24 * 5 = 120.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, 24*(lineCount + 2));
        }

        public void Hide()
        {
            StopAllCoroutines();
            // StopAllCoroutines ends LightCheck without its own cleanup, so the flag is reset by
            // hand.
            m_LightCheckCorRuns = false;

            gameObject.SetActive(false);
            enabled = false;
            // Clearing the link keeps GetBubbleToUse from matching this idle bubble to its old
            // entity.
            m_LinkedToEnt = null;

            YGUITextBubbleManager.Instance.OnBubbleDeactivated(this);
        }

        void OnDisable()
        {
            // Deactivating the object stops all its coroutines, so the light loop must be allowed
            // to start again.
            m_LightCheckCorRuns = false;
        }

        IEnumerator ShowCor()
        {
            // Integer division: 25 characters give 3 + 2 = 5 seconds after the 0.25 s fade-in.
            float showDur = 3.0f + (m_Text.text.Length / 10);
            if (!m_WasVisible)
            {
                m_Image.CrossFadeAlpha(0.0f, 0.0f, true);
            }
            m_Image.CrossFadeAlpha(1.0f, FADE_IN_DUR, true);

            m_Text.CrossFadeAlpha(0.0f, 0.0f, true);
            m_Text.CrossFadeAlpha(1.0f, FADE_IN_DUR, true);

            m_WasVisible = true;

            yield return YieldersUtil.WaitForSeconds(FADE_IN_DUR);

            yield return YieldersUtil.WaitForSeconds(showDur);

            m_WasVisible = false;

            // The text fades over 1 s, but Hide runs 0.5 s later.
            m_Text.CrossFadeAlpha(0.0f, 1.0f, true);

            yield return YieldersUtil.WaitForSeconds(FADE_IN_DUR);

            m_Image.CrossFadeAlpha(0.0f, FADE_IN_DUR, true);

            yield return YieldersUtil.WaitForSeconds(FADE_IN_DUR);

            Hide();
        }

        public void FadeOutAndHide()
        {
            _bFadeOutRequested = true;
        }

        /// <summary>
        /// Shows the bubble until FadeOutAndHide is requested.
        /// </summary>
        public void ShowUntilFadeoutRequest(string text, Vector3 pos, bool sound)
        {
            m_sound = sound;
            m_WorldPos = pos;
            ShowTempHidden();

            if (rt == null)
            {
                rt = GetComponent<RectTransform>();
            }

            enabled = true;
            gameObject.SetActive(true);
            transform.SetAsFirstSibling();

            m_Text.text = CTextTools.PerformTextMagic(text);

            _bFadeOutRequested = false;

            StopAllCoroutines();

            YGUITextBubbleManager.Instance.OnBubbleActivated(this);

            StartCoroutine(ShowIndefinitely());
            StartCoroutine(UpdateSize());
            StartCoroutine(LightCheck());
        }

        /// <summary>
        /// Used by ShowUntilFadeoutRequest: fades in and waits for the fade out request.
        /// </summary>
        IEnumerator ShowIndefinitely()
        {
            if (!m_WasVisible)
            {
                m_Image.CrossFadeAlpha(0.0f, 0.0f, true);
            }
            m_Image.CrossFadeAlpha(1.0f, FADE_IN_DUR, true);

            m_Text.CrossFadeAlpha(0.0f, 0.0f, true);
            m_Text.CrossFadeAlpha(1.0f, FADE_IN_DUR, true);

            m_WasVisible = true;

            yield return YieldersUtil.WaitForSeconds(FADE_IN_DUR);

            // Waits frame by frame until FadeOutAndHide sets the flag.
            while(!_bFadeOutRequested)
            {
                yield return null;
            }

            m_WasVisible = false;

            m_Text.CrossFadeAlpha(0.0f, 1.0f, true);

            yield return YieldersUtil.WaitForSeconds(FADE_IN_DUR);

            m_Image.CrossFadeAlpha(0.0f, FADE_IN_DUR, true);

            yield return YieldersUtil.WaitForSeconds(FADE_IN_DUR);

            Hide();
        }

        void LateUpdate()
        {
            // LateUpdate runs after the frame's other updates have moved entities.
            if (g.IsGameReady && rt)
            {
                SetEntityPos();
            }
        }

        IEnumerator LightCheck()
        {
            // A second loop exits at once while one already runs.
            if(m_LightCheckCorRuns)
                yield break;

            m_LightCheckCorRuns = true;
            while (true)
            {
                yield return YieldersUtil.WaitForSeconds(0.5f);

                float brightness = 1.0f;

                if(!m_sound)
                {
                        // The light is sampled at m_WorldPos; when the bubble follows an
                        // entity, SetEntityPos keeps it at the entity's position.
                        float res = CSingleton<CGameTimeManager>.Instance.SunLightIntensity;
                        res += LightUtils.GetLightIntensity(m_WorldPos);

                        if (res >= 0.3f)
                        {
                            // 1.6 units above the player position is used as the viewpoint. Within
                            // 1.5 units of it, a lit bubble gets extra brightness; at 1 unit, 0.5
                            // * 4 = 2 is added.
                            float distToCamera = Vector3.Distance(g.Player.Position + Vector3.up * 1.6f, m_WorldPos);
                            if (distToCamera < 1.5f)
                            {
                                res += (1.5f - distToCamera) * 4.0f;
                            }
                        }

                        // Below 3 the brightness is the cube root of res / 3: res 0.375 gives
                        // 0.125, which becomes an alpha of 0.5. At 3 or more the alpha stays 1.
                        if (res < 3.0f)
                        {
                            float oldBright = brightness;
                            brightness = res / 3.0f;
                            brightness = Mathf.Pow(brightness, 1.0f / 3.0f);
                            brightness = Mathf.Min(oldBright, brightness);
                        }
                }

                m_CanvasGroup.alpha = brightness;
            }
        }

        void SetEntityPos()
        {
            Vector3 entityPos = Vector3.zero;
            if (m_LinkedToEnt != null)
            {
                float height = 2.0f;
                if (m_EntCollider)
                {
                    // The collider's full height. Without a collider the bubble sits 2 units above
                    // the entity.
                    height = Mathf.Abs(m_EntCollider.bounds.extents.y) * 2.0f;
                }
                if (m_LinkedToEnt != null && m_LinkedToEnt.Transform != null)
                {
                    entityPos = m_LinkedToEnt.Transform.position + Vector3.up * height;
                    m_WorldPos = entityPos;
                }
                else
                {
                    entityPos = m_WorldPos;
                }
            }
            else
            {
                entityPos = m_WorldPos;
            }

            // find camera and check where the world space position will be on screen.

            CCamera cam = ylands.g.CameraMgr.activeCamera;
            if(cam)
            {
                // A negative z means the point is behind the camera. The bubble is then hidden and
                // not moved.
                Vector3 bubblePos = cam.cameraComp.WorldToScreenPoint(entityPos);


                if(m_TempHidden)
                {
                    m_Text.enabled = false;
                    m_Image.enabled = false;
                }
                else
                {
                    m_Text.enabled = bubblePos.z >= 0;
                    m_Image.enabled = bubblePos.z >= 0;
                }

                if (bubblePos.z < 0)
                    return;

                float canvasScaleFactor = g.YCanvasGUI.Scaler.scaleFactor;
                float resolutionScaler = CvarBase<float, CvarGfxScreenResolutionScale>.Value;

                // Force positioning the label, otherwise it will be relative to  the center of the gui and not the canvas.
                rt.anchoredPosition = new Vector2(bubblePos.x/resolutionScaler, -Screen.height + bubblePos.y/resolutionScaler) / canvasScaleFactor;

                // Squared distances avoid a square root. Scale is linear in squared distance:
                // 262.5 gives 1 - 237.5 / 475 = 0.5.
                float sqrMag = (entityPos - ylands.g.CameraMgr.activeCameraTr.position).sqrMagnitude;
                m_CurrSqrDist = sqrMag;
                float newScale = 0.0f;

                if(sqrMag > ZEROSCALE_DIST_SQR)
                {
                    newScale = 0.0f;
                }
                else if (sqrMag < FULLSCALE_DIST_SQR)
                {
                    newScale = 1.0f;
                }
                else
                {
                    // lerp between getting bigger and smaller
                    newScale = 1.0f - (sqrMag - FULLSCALE_DIST_SQR) / (ZEROSCALE_DIST_SQR - FULLSCALE_DIST_SQR);
                }

                float thresholdCutOff = FADE_IN_DUR;
                // Scales below 0.25 are not applied, so a distant bubble keeps its last scale; 450
                // would give 0.105 and is skipped.
                if(newScale >= thresholdCutOff)
                {
                    transform.localScale = Vector3.one * newScale;
                }
            }
        }

        public void TempHide()
        {
            m_TempHidden = true;
            m_Text.enabled = false;
            m_Image.enabled = false;
        }
        public void ShowTempHidden()
        {
            m_Text.enabled = true;
            m_Image.enabled = true;
            m_TempHidden = false;
        }
        /// <summary>
        /// Only the flag is cleared. LateUpdate re-enables the text and image on its next pass
        /// while the bubble is in front of the camera.
        /// </summary>
        public void RemoveTempHidenFlag()
        {
            m_TempHidden = false;
        }

        public bool IsTempHidden {get{return m_TempHidden;}}
        public Entity LinkedToEnt {get{return m_LinkedToEnt; } set {m_LinkedToEnt = value ;}}
        public bool IsActive { get { return gameObject.activeInHierarchy; } }
        public float CurrSqrDist {get{return m_CurrSqrDist;}}
    }
}
