/*
 * Each frame tints the bar between the night and day colours by the luma of the sun light's
 * colour.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands;

public class CStarterBarColor : MonoBehaviour {

    public Image m_Bar;
    public Light m_SunLight;
    public Color m_DayColor;
    public Color m_NightColor;

    void Update () {
        float sunLight = CDayTimeColorizer.GetLuma(m_SunLight.color);

        m_Bar.color = Color.Lerp(m_NightColor, m_DayColor, sunLight);
	}
}
