/*
 * Light component that follows the day-time colorizer's light intensity, but only while the player
 * is within 20 units. A coroutine waits until a player exists, then checks distance and intensity.
 * It polls every 0.5 seconds near the player and every 2 seconds when far away.
 */
using UnityEngine;
using System.Collections;

namespace ylands
{
public class CLightObject : MonoBehaviour
{
    /// <summary>
    /// Squared distance (400), so the check avoids a square root.
    /// </summary>
    private const float m_MaxVisibleDistSqr = 20.0f * 20.0f;
    private Transform m_Transform;
    private Light m_LightSource;
    private CDayTimeColorizer m_Colorizer;

    //---------------------------------------------------------------------	

    void Awake()
    {

    }

    //---------------------------------------------------------------------	

    void Start()
    {
        m_Transform = transform;
        m_LightSource = GetComponent<Light>();
        if (!m_LightSource)
        {
            // A Light is added when the object has none, so m_LightSource is never null
            // afterwards.
            m_LightSource = gameObject.AddComponent<Light>();
        }
        StartCoroutine(AdjustLight());
    }

    //---------------------------------------------------------------------	

    private IEnumerator AdjustLight()
    {
        // CDayTimeColorizer's singleton must exist by the time this object's Start runs.
        m_Colorizer = CSingleton<CDayTimeColorizer>.Instance;
        bool beyondVisibleDist = false;

        while (true)
        {
            while (g.Player == null)
            {
                yield return null;
            }

            Vector3 eye = g.Player.Position;
            beyondVisibleDist = Vector3.SqrMagnitude(eye - m_Transform.position) > m_MaxVisibleDistSqr;

            // && binds tighter than ||, so this reads (enabled && intensity <= 0) || beyond range.
            // Being out of range always turns the light off.
            if (m_LightSource.enabled && m_Colorizer.currentLightIntensity <= 0f || beyondVisibleDist)
            {
                m_LightSource.enabled = false;
            }
            else if (!m_LightSource.enabled && m_Colorizer.currentLightIntensity > 0f && !beyondVisibleDist)
            {
                m_LightSource.enabled = true;
            }
            if (m_LightSource.enabled)
            {
                m_LightSource.intensity = m_Colorizer.currentLightIntensity;
            }
            // Distant lights are rechecked four times less often than near ones.
            if (beyondVisibleDist)
            {
                yield return YieldersUtil.WaitForSeconds(2f);
            }
            else
            {
                yield return YieldersUtil.WaitForSeconds(0.5f);
            }
        }
    }

    //---------------------------------------------------------------------	
}
}
