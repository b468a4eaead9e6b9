using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ylands.gui
{
    /// <summary>
    /// Full-screen image put right below the panel that has focus, so clicks meant for what lies
    /// under the panel land here instead. A click on it is reported through OnBlockerClicked.
    /// </summary>
    public class YGUIClickBlocker : CSingleton<YGUIClickBlocker>, IPointerClickHandler
    {
        public enum EBlockerVisbility
        {
            ALWAYS_VISIBLE,
            INVISIBLE
        }

        public Image m_Image;

        public event Action OnBlockerClicked = () => { };

        void Awake()
        {
            if (SingletonInit(this))
            {
                if (m_Image == null)
                {
                    m_Image = gameObject.AddMissingComponent<Image>();
                }
                gameObject.SetActive(false);
            }
        }

        void OnDestroy()
        {
            SingletonDestroy();
        }

        /// <summary>
        /// Places the blocker in the panel's parent, just below the panel. A visible blocker dims
        /// what lies under it with the given alpha; an invisible one only catches clicks.
        /// </summary>
        public void Show(Transform panel, EBlockerVisbility visibility, float dimmerAlpha)
        {
            transform.SetParent(panel.parent, false);
            // Moved to the end first, so the panel's index is not shifted by the blocker leaving
            // a place before it.
            transform.SetAsLastSibling();
            transform.SetSiblingIndex(panel.GetSiblingIndex());

            m_Image.color = new Color(0f, 0f, 0f, visibility == EBlockerVisbility.ALWAYS_VISIBLE ? dimmerAlpha : 0f);
            m_Image.raycastTarget = true;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnBlockerClicked();
        }
    }
}
