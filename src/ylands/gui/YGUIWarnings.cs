using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    /// <summary>
    /// One line of warning text over the game. A new warning replaces the shown one and starts
    /// its time on screen again; when the time is up the text fades out.
    /// </summary>
    public class YGUIWarnings : CSingleton<YGUIWarnings>
    {
        public Text m_Text;

        /// <summary>
        /// Seconds a warning stays fully visible before it fades.
        /// </summary>
        public float m_ShowTime = 3f;
        public float m_FadeTime = 0.5f;

        Coroutine m_HideCoro;

        void Awake()
        {
            if (SingletonInit(this))
            {
                m_Text.text = string.Empty;
            }
        }

        void OnDestroy()
        {
            SingletonDestroy();
        }

        public void ShowMessage(string message)
        {
            if (m_HideCoro != null)
            {
                StopCoroutine(m_HideCoro);
            }

            m_Text.text = message;
            m_Text.CrossFadeAlpha(1f, 0f, true);
            YGUICanvas.OnWarningShown();

            m_HideCoro = StartCoroutine(HideCoro());
        }

        IEnumerator HideCoro()
        {
            yield return YieldersUtil.WaitForSeconds(m_ShowTime);
            m_Text.CrossFadeAlpha(0f, m_FadeTime, true);
            yield return YieldersUtil.WaitForSeconds(m_FadeTime);
            m_Text.text = string.Empty;
            m_HideCoro = null;
        }
    }
}
