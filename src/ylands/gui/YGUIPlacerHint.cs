/*
 * Positions and fills a building-placement hint. On each enable or controller type change, Refresh
 * shifts the hint horizontally and switches between keyboard and gamepad element groups. It also
 * decides which modifier hint shows and writes the current key bindings into the keyboard
 * elements. Show subscribes to controller type changes, while Hide and OnDestroy unsubscribe.
 */
using UnityEngine;
using ylands;

namespace ylands.gui
{
    public class YGUIPlacerHint : MonoBehaviour
    {
        public YGuiInteractionHintElement m_ElementUp;
        public YGuiInteractionHintElement m_ElementDown;
        public YGuiInteractionHintElement m_ElementRotate;

        public YGuiInteractionHintElement m_ElementUpGamepad;
        public YGuiInteractionHintElement m_ElementDownGamepad;
        public YGuiInteractionHintElement m_ElementRotateGamepad;

        public YGuiInteractionHintElement m_ElementModifier;
        public YGuiInteractionHintElement m_ElementModifierGamepad;

        public GameObject m_KeyboardGroup;
        public GameObject m_GamepadGroup;

        public void Show()
        {
            gameObject.SetActive(true);
            // Each Show adds a handler, so pair it with Hide to keep the handler from being added
            // twice.
            CControls.OnControllerTypeChanged += HandleControllerTypeChanged;
        }

        public void Hide()
        {
            CControls.OnControllerTypeChanged -= HandleControllerTypeChanged;
            gameObject.SetActive(false);
        }

        void OnEnable()
        {
            Refresh();
        }

        public void Refresh()
        {
            // True only when CGameModeManager exists and HasPlayerCharacterForm returns false.
            var gamemodeHasCharacterTypePlayer = CGameModeManager.Instance != null ? !CGameModeManager.Instance.HasPlayerCharacterForm() : false;
            var pos = RT.anchoredPosition3D;
            // Example: with 200 px of blocked left side the hint sits at x = 230; otherwise it
            // sits at x = 30.
            pos.x = gamemodeHasCharacterTypePlayer ? g.EditorGUI.CurrLeftSideBlockedWidth + 30f : 30f;
            RT.anchoredPosition3D = pos;

            var isGamepad = CSingleton<CControls>.Instance.ActiveControllerType == ControllerType.GAMEPAD;

            m_KeyboardGroup.SetActive(!isGamepad);
            m_GamepadGroup.SetActive(isGamepad);

            // The keyboard modifier hint shows only in that case and never with a gamepad. The
            // gamepad modifier hint shows whenever a gamepad is active.
            m_ElementModifier.gameObject.SetActive(gamemodeHasCharacterTypePlayer && !isGamepad);
            m_ElementModifierGamepad.gameObject.SetActive(isGamepad);

            // Only keyboard labels are written from the current bindings; gamepad elements are not
            // changed here.
            if (!isGamepad)
            {
                m_ElementUp.ElementText = Keybindings.Get(ActionTrigger.BUILDING_INCREASE_HEIGHT).DisplayString;
                m_ElementDown.ElementText = Keybindings.Get(ActionTrigger.BUILDING_DECREASE_HEIGHT).DisplayString;
                m_ElementRotate.ElementText = Keybindings.Get(ActionTrigger.BUILDING_ROTATE_Y).DisplayString;
            }
        }

        /// <summary>
        /// Looks up the RectTransform on first use and caches it.
        /// </summary>
        private RectTransform RT
        {
            get
            {
                if (m_RectTransform == null)
                {
                    m_RectTransform = this.GetComponent<RectTransform>();
                }
                return m_RectTransform;
            }
        }
        private RectTransform m_RectTransform;

        private void HandleControllerTypeChanged()
        {
            Refresh();
        }

        private void OnDestroy()
        {
            CControls.OnControllerTypeChanged -= HandleControllerTypeChanged;
        }
    }

}
