/*
 * Shows one discovered multiplayer session as a list button. Init fills the host, world and
 * scenario labels from the session's descriptor and shows either the LAN or the internet icon.
 * Selecting the button records it as the owning panel's selection. Pressing it asks that panel to
 * join the session as a client and then hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ylands.mp;

namespace ylands.gui
{
    public class YGUIOnlineGameButton : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler 
    {

        public Text m_HostName;

        public Text m_GameName;

        public Text m_PlayerCount;

        public Text m_Desc;

        public GameObject m_LanImage;

        public GameObject m_NetImage;


        SessionInfo m_Session;
        CGUIPanelLifeModeYlandListOnline m_Panel;

        /// <summary>
        /// When the descriptor token is null the labels keep their previous text; otherwise the
        /// player count is blanked.
        /// </summary>
        public void Init( SessionInfo session , CGUIPanelLifeModeYlandListOnline panel, bool isLan)
        {
            m_Panel = panel;
            SessionDescriptorToken token = session.Descriptor;
            m_Session = session;
            if ( token != null)
            {
                m_HostName.text = token.HostUsername;
                m_GameName.text = token.YlandName;
                m_Desc.text = ScenarioSettings.GetLocalizedNameStatic(token.ScenarioName, token.LocalizeScenarioName);
                m_PlayerCount.text = string.Empty;
            }
            m_LanImage.SetActive(isLan);
            m_NetImage.SetActive(!isLan);
        }

        public void OnSelect(BaseEventData eventData)
        {
            m_Panel.SelectedButton = this;
        }
        
        /// <summary>
        /// Clears the panel's selection only if it still points here, so a newer selection is not
        /// lost.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            if ( m_Panel.SelectedButton == this)
            {
                m_Panel.SelectedButton = null;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            
        }

        /// <summary>
        /// Relies on Init having run, since m_Panel is set only there.
        /// </summary>
        public void OnPress()
        {
            m_Panel.OnPlayClient(Session);

            g.PanelManager.HidePanel(m_Panel);
        }

        public SessionInfo Session
        {
            get { return m_Session; }
        }


    }
}
