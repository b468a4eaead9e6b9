using UnityEngine;
using ylands;

public class CStarterLight : MonoBehaviour {
    public Light m_Light;
    public Light m_SunLight;

	// Update is called once per frame
	void Update () {
        float sunLight = CDayTimeColorizer.GetLuma(m_SunLight.color);
        // Lamp turns on when sun luma drops below 0.3 and off at 0.3 or more.
        m_Light.enabled = ( sunLight < 0.3f );
    }
}
