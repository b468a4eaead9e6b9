/*
 * Shows the credits roll. Opening the panel loads the "CreditsNameList" text asset, runs it
 * through CTextTools.PerformTextMagic and wraps headlines and quoted names in rich-text colour
 * tags. It then starts ScrollCor, which moves the content upward and hides it when done. OnDone
 * clears the names, stops the coroutine and returns to the previous panel. The coroutine is
 * started and stopped by its string name, so renaming ScrollCor without updating those strings
 * breaks both calls.
 */
namespace ylands.gui {
    using UnityEngine;
    using UnityEngine.UI;
    using ylands;
    using System.Collections;
    using Base.Assets;

    public class CGUIPanelCredits : CGUIPanel {
        public GameObject m_ScrollRectContent;

        public Text m_NamesText;
        public Text m_TechText;
        public RectTransform m_ContentRectTransform;
        public RectTransform m_RectRectTransform;
        public GameObject m_MF;

        private float m_ContentHeight;

        private const float SCROLL_SPEED = 0.025f;

        private AudioSource m_AudSource;
        private float m_OrigMusicVol;

        public CanvasGroup m_ScrollContentCG;

        protected override void OnInit() {
            if (m_AudSource == null) {
                m_AudSource = GetComponent<AudioSource>();
            }
            base.OnInit();
        }

        protected override void OnOpenOrClose(bool open) {
            base.OnOpenOrClose(open);

            if (open) {
                // Initial position of text, don't show it yet.
                m_ContentRectTransform.localPosition = new Vector3(
                    m_ContentRectTransform.localPosition.x, -99999, 0);

                m_NamesText.text = string.Empty;
                RefreshNames();
                gameObject.SetActive(true);

                // Stopping first means a reopen restarts the scroll from the bottom instead of
                // leaving two coroutines writing the same position.
                StopCoroutine("ScrollCor");
                StartCoroutine("ScrollCor");

                if (m_MF) {
                    m_MF.SetActive(false);
                }
            }
        }

        private void RefreshNames() {
            TextAsset names = AssetManager.Instance.Load("CreditsNameList") as TextAsset;
            // If the asset is missing, a fixed message replaces the list and both the tech text
            // processing and the colouring are skipped.
            if (names == null) {
                m_NamesText.text = "CREDITS NOT FOUND\n\n\nTHIS GAME OBVIOUSLY JUST SORT OF HAPPENED\n\n\n\n";
                return;
            }

            m_NamesText.text = CTextTools.PerformTextMagic(names.text);
            m_TechText.text = CTextTools.PerformTextMagic(m_TechText.text);

            ColorizeNameList();
        }

        /// <summary>
        /// Colouring applies three rules. A line is a headline if it is first, or if it follows an
        /// empty line or a lone "\r" left by splitting CRLF text on '\n'. Replacing " '" opens a
        /// colour and "' " closes it, so "A 'B' C" becomes "A '&lt;color=…&gt;B'&lt;/color&gt; C".
        /// Empty and "\r" lines are unchanged by both replacements, so the check on lines[i - 1]
        /// still sees them.
        /// </summary>
        private void ColorizeNameList() {
            string[] lines = m_NamesText.text.Split('\n');

            // We are going to rebuild this from scratch.
            // Think twice when modifying!
            m_NamesText.text = string.Empty;

            for (int i = 0; i < lines.Length; i++) {

                // Department headlines
                if (i == 0 || string.IsNullOrEmpty(lines[i - 1]) || lines[i - 1].Equals("\r")) {
                    lines[i] = "<color=#FEA444>" + lines[i] + "</color>";
                }

                // First name
                lines[i] = lines[i].Replace(" '", " '<color=#F2BE85>");

                // Last name
                lines[i] = lines[i].Replace("' ", "'</color> ");

                m_NamesText.text += lines[i] + "\n";
            }
            // The trailing blank lines pad the bottom of the list.
            m_NamesText.text += "\n\n\n";
        }

        /// <summary>
        /// Parks the content far below the view and waits one frame before showing it and reading
        /// its height. It then lerps y from -350 to 1.5 × height. i grows by smoothDeltaTime ×
        /// 0.025, so a full pass takes about 40 seconds. For a height of 2000, the end y is 3000
        /// and y at i = 0.5 is 1325. The content is made transparent again at the end.
        /// </summary>
        IEnumerator ScrollCor() {
            m_ContentRectTransform.localPosition = new Vector3(
                m_ContentRectTransform.localPosition.x, -99999, 0);

            yield return null;
            m_ScrollContentCG.alpha = 1;

            m_ContentHeight = m_ContentRectTransform.sizeDelta.y;

            Vector3 initLocPos = m_ContentRectTransform.localPosition;
            initLocPos.y = -350;
            Vector3 endLocPos = m_ContentRectTransform.localPosition;
            endLocPos.y = m_ContentHeight * 1.5f;

            for (float i = 0; i < 1; i += Time.smoothDeltaTime * SCROLL_SPEED) {
                m_ContentRectTransform.transform.localPosition = Vector3.Lerp(initLocPos, endLocPos, i);
                yield return null;
            }

            m_ScrollContentCG.alpha = 0;
        }

        public void OnDone() {
            m_NamesText.text = string.Empty;
            StopCoroutine("ScrollCor");
            m_ScrollContentCG.alpha = 0;

            g.PanelManager.GoBackInPanelSuccession();
        }
    }
}
