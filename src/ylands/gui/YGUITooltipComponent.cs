/*
 * Passes m_TooltipText to the tooltip at this object's position when the pointer enters, and hides
 * the tooltip on exit. Both handlers do nothing when no game mode manager exists or the player has
 * a character form, and enter also skips an empty text.
 */
namespace ylands.gui {

    using UnityEngine;
    using UnityEngine.EventSystems;
    using ylands;

	public class YGUITooltipComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

		// Set this in studio
		public string m_TooltipText;

		#region Pointer Enter

		public void OnPointerEnter(PointerEventData eventData) {
			
			if(CGameModeManager.Instance == null || CGameModeManager.Instance.HasPlayerCharacterForm()) {
				return;
			}
			
			if(!string.IsNullOrEmpty(m_TooltipText)) {
				g.Tooltip.ShowID(m_TooltipText, this.transform.position);
			}
		}

		public void OnPointerExit(PointerEventData eventData) {
			
			if(CGameModeManager.Instance == null || CGameModeManager.Instance.HasPlayerCharacterForm()) {
				return;
			}
			
            g.Tooltip.Hide();
		}

		#endregion
		
	}
}
