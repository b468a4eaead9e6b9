using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    /// <summary>
    /// The one tooltip of the interface: a box with a text, placed at the position it is shown
    /// for. Showing a new text replaces the one shown.
    /// </summary>
    public class YGUITooltip : CSingleton<YGUITooltip>
    {
        public GameObject m_Panel;
        public Text m_Text;

        /// <summary>
        /// Seconds a delayed tooltip waits before it appears, so passing over items does not
        /// flash their names.
        /// </summary>
        public float m_ShowDelay = 0.5f;

        Coroutine m_ShowCoro;
        bool m_FollowPointer;
        float m_Offset;

        void Awake()
        {
            if (SingletonInit(this))
            {
                m_Panel.SetActive(false);
            }
        }

        void OnDestroy()
        {
            SingletonDestroy();
        }

        /// <summary>
        /// Shows the translation of a text id.
        /// </summary>
        public void ShowID(string textId, Vector3 position, float defaultHintTimeout = -1f, bool delayed = true, float offset = 0f, bool followPointer = false)
        {
            Show(g.LangManager.GetTextValue(textId), position, defaultHintTimeout, delayed, offset, followPointer);
        }

        /// <summary>
        /// Shows the text at the position, raised by offset. A positive timeout hides it after so
        /// many seconds, otherwise it stays until Hide. A delayed tooltip appears after
        /// m_ShowDelay; one that follows the pointer moves with it.
        /// </summary>
        public void Show(string text, Vector3 position, float defaultHintTimeout = -1f, bool delayed = true, float offset = 0f, bool followPointer = false)
        {
            Hide();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            m_Text.text = text;
            m_Offset = offset;
            m_FollowPointer = followPointer;
            transform.position = position + Vector3.up * offset;
            m_ShowCoro = StartCoroutine(ShowCoro(delayed ? m_ShowDelay : 0f, defaultHintTimeout));
        }

        public void Hide()
        {
            if (m_ShowCoro != null)
            {
                StopCoroutine(m_ShowCoro);
                m_ShowCoro = null;
            }
            m_FollowPointer = false;
            m_Panel.SetActive(false);
        }

        IEnumerator ShowCoro(float delay, float timeout)
        {
            if (delay > 0f)
            {
                yield return YieldersUtil.WaitForSeconds(delay);
            }

            // Drawn over the panels that share its parent.
            transform.SetAsLastSibling();
            m_Panel.SetActive(true);

            if (timeout > 0f)
            {
                yield return YieldersUtil.WaitForSeconds(timeout);
                m_Panel.SetActive(false);
            }
            m_ShowCoro = null;
        }

        void Update()
        {
            if (m_FollowPointer)
            {
                transform.position = Input.mousePosition + Vector3.up * m_Offset;
            }
        }
    }
}
