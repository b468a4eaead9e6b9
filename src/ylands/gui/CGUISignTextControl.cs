/*
 * Shows a sign's text in a floating bubble above the sign while the player is within 4 units,
 * using a coroutine that rechecks the distance every few seconds. Start reads the text from the
 * entity's SignPostModule and destroys this component when there is no CEntityScript. Signs whose
 * prototype class contains the game-logic tag are shown only to players with the SEE_GAME_LOGIC
 * skill. Language changes rerun the text processing on the stored raw text.
 */
using System;
using UnityEngine;

namespace ylands.gui
{
    public class CGUISignTextControl : MonoBehaviour
    {
        private bool IsGameLogic;

        public Vector3 SignOffset = new Vector3(0f, 1.75f, 0f);

        private YGUITextBubble _bubble;

        private string _text;

        /// <summary>
        /// The raw text is kept so that a language change or a newly shown bubble can reprocess it
        /// with CTextTools.PerformTextMagic.
        /// </summary>
        string origText;
        void OnChangeLanguage(LanguageManager languageManager)
        {
            SetSignText(origText);
        }

        void Awake()
        {
        }

        void OnDestroy()
        {
            // Pairs with the subscription in Start.
            LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
        }

        void Start()
        {
            LanguageManager.Instance.OnChangeLanguage += OnChangeLanguage;
            CEntityScript entityScript = GetComponent<CEntityScript>();
            if (!entityScript)
            {
                Destroy(this);
                return;
            }
            var entity = entityScript.Entity;
            IsGameLogic = entity.Prototype.Class.Contains(KnownTags.GameLogic);
            var sp = entity.GetModule<SignPostModule>();
            SetSignText(sp != null ? sp.Text : string.Empty);
            StartCoroutine(ProximityScan());
        }

        public void SignPostModule_TextChanged(string text)
        {
            SetSignText(text);
        }

        public void SetSignText(string text)
        {
            origText = text;
            _text = CTextTools.PerformTextMagic(text ?? string.Empty);
            // Only an already shown bubble is replaced at once; otherwise ProximityScan shows the
            // new text when the player comes near.
            if (_bubble)
            {
                _bubble.FadeOutAndHide();
                _bubble = CSingleton<YGUITextBubbleManager>.Instance.GetBubbleToUse(null);
                _bubble.ShowUntilFadeoutRequest(_text, transform.position + SignOffset, false);
            }
        }

        void RefreshText()
        {
            _text = CTextTools.PerformTextMagic(origText ?? string.Empty);
        }


        void OnDisable()
        {
            if (_bubble != null)
            {
                _bubble.gameObject.SetActive(false);
                _bubble = null;
            }
            // The scan stops here, which is why OnEnable starts it again.
            StopAllCoroutines();
        }

        void OnEnable()
        {
            StartCoroutine(ProximityScan());
        }

        System.Collections.IEnumerator ProximityScan()
        {
            while (true)
            {
                // Comparing the squared distance with 16 avoids a square root.
                if (g.Player != null && ((g.Player.Position - transform.position).sqrMagnitude <= 4f * 4f)
                    && (!IsGameLogic || g.Player.HasPassiveSkill(PlayerAttribute.SEE_GAME_LOGIC)))
                {
                    if (!_bubble)
                    {
                        RefreshText();
                        _bubble = CSingleton<YGUITextBubbleManager>.Instance.GetBubbleToUse(null);
                        _bubble.ShowUntilFadeoutRequest(_text, transform.position + SignOffset, false);
                    }
                }
                else if (_bubble)
                {
                    _bubble.FadeOutAndHide();
                    _bubble = null;
                }

                // A shown bubble is rechecked every 3 to 3.7 s and a hidden one every 0.8 to 1.5
                // s; the random part spreads the checks of many signs over different frames.
                float rechecktime = (_bubble ? 3f : 0.8f) + UnityEngine.Random.Range(0.0f, 0.7f);
                yield return YieldersUtil.WaitForSeconds(rechecktime);
            }
        }
    }
}
