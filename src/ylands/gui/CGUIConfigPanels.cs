/*
 * Holds references to the settings-menu panels, exposes them through read-only properties, and
 * publishes the component as a static Instance so other code can reach any panel. Instance is
 * valid only between this component's Awake and its OnDestroy, and is null otherwise.
 */
using UnityEngine;

namespace ylands.gui
{
    public class CGUIConfigPanels : MonoBehaviour
    {
        #region EDITOR_REFERENCES

        /// <summary>
        /// Nothing in this class assigns these fields, so a reference left unset stays null and its
        /// property returns null.
        /// </summary>
        public CGUIPanelConfig m_PanelMenuConfig;

        public CGUIPanelConfigGFX m_PanelMenuConfigGFX;
        public CGUIPanelConfigAudio m_PanelMenuConfigAudio;

        public CGUIPanelKeybindings m_PanelMenuKeybinds;
        public CGUIPanelChangeKeybinging m_PanelMenuKeybindsChange;

        public CGUIPanelConfigConfirm m_PanelMenuConfirm;

        public CGUIPanelConfigControls m_PanelMenuControls;

        public CGUIPanelCredits m_PanelMenuCredits;

        public CGUIPanelRedeem m_PanelMenuRedeem;

        #endregion

        #region PROPERTIES

        public CGUIPanelConfig ConfigPanelTop { get { return m_PanelMenuConfig; } }

        public CGUIPanelConfigAudio ConfigPanelAudio { get { return m_PanelMenuConfigAudio; } }
        public CGUIPanelConfigGFX   ConfigPanelGFX { get { return m_PanelMenuConfigGFX; } }

        public CGUIPanelKeybindings ConfigPanelKeybinds { get { return m_PanelMenuKeybinds; } }
        public CGUIPanelChangeKeybinging ConfigPanelKeybindsChange { get { return m_PanelMenuKeybindsChange; } }

        public CGUIPanelConfigConfirm ConfigPanelConfirmation { get { return m_PanelMenuConfirm; } }

        public CGUIPanelConfigControls ConfigPanelControls { get { return m_PanelMenuControls; } }
        public CGUIPanelCredits ConfigPanelCredits { get { return m_PanelMenuCredits; } }
        public CGUIPanelRedeem ConfigPanelRedeem { get { return m_PanelMenuRedeem; } }

        public static CGUIConfigPanels Instance { get; private set; }
        #endregion

        #region UNITY_FUNCTIONS

        void Awake()
        {
            // If a second component wakes later, it overwrites Instance, and the last one to wake
            // wins.
            Instance = this;
        }
        void OnDestroy()
        {
            // The check keeps a destroyed, already replaced component from clearing the newer
            // Instance.
            if (Instance == this) Instance = null;
        }
        #endregion
    }
}
