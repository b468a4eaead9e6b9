/*
 * Each frame, sets the water material's shallow and deep colors between day and night values based
 * on the sun light's color.
 */
using UnityEngine;

namespace ylands
{
	public class WaterColorizer : MonoBehaviour {
		public Light m_SunLight;
		public Material m_WaterMaterial;


		public Color m_ShallowDay;
		public Color m_DeepDay;

		public Color m_ShallowNight;
		public Color m_DeepNight;


		public void Update ()
		{
			// A luma of 1 gives d = 0 (day colors), and 0.25 gives d = 0.75. Color.Lerp clamps d
			// to the 0 to 1 range.
			float d = 1.0f - CDayTimeColorizer.GetLuma(m_SunLight.color);

			m_WaterMaterial.SetColor("_ShallowWater", Color.Lerp(m_ShallowDay, m_ShallowNight, d));
			m_WaterMaterial.SetColor("_DeepWater", Color.Lerp(m_DeepDay, m_DeepNight, d));

		}
	}
}
