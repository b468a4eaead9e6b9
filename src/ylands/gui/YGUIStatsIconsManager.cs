using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
	/// <summary>
	/// The local player's stat icons on the HUD. The health icons split the player's maximum HP
	/// evenly, each filled by its share of the current HP; Instance holds the last awakened copy.
	/// </summary>
	public class YGUIStatsIconsManager : MonoBehaviour
	{
		public static YGUIStatsIconsManager Instance;

		public Image[] m_HealthIcons;

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			// Cleared on destroy so callers see null rather than a destroyed object.
			Instance = null;
		}

		public void UpdateHealthIcons()
		{
			Player player = g.Player;
			if (player == null || m_HealthIcons == null || m_HealthIcons.Length == 0 || player.MaxHP <= 0)
				return;

			// For example 3 icons at 50 of 100 HP: 1.5 icons' worth, so full, half, empty.
			float filled = (float)player.HP / player.MaxHP * m_HealthIcons.Length;
			for (int i = 0; i < m_HealthIcons.Length; i++)
				m_HealthIcons[i].fillAmount = Mathf.Clamp01(filled - i);
		}
	}
}
