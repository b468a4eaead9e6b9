/*
 * Sky component around a YlandsSilverLining instance. A static switch for the dynamic sky raises
 * an event, and each instance maps it onto cumulus-cloud visibility. Outside the starter scene,
 * once the game state exists, it copies the world's latitude, longitude and time zone into the
 * sky. It then computes sunrise and sunset for the world's date and passes them to
 * CGameTimeManager.
 */
using System;
using UnityEngine;

namespace ylands
{
public class CSileverLiningSky : MonoBehaviour
{
    public bool m_InstantUpdate = true;
    public GameObject m_Content;
    public YlandsSilverLining m_SL;
    public Light[] m_Lights;
    public static float LightIntensityForStarterScene;

    public static event Action OnDynamicSkyChanged = () => { };
    public static bool DynamicSkyEnabled { get; private set; }
    /// <summary>
    /// The event fires only on a real change, so repeating the current value does nothing.
    /// </summary>
    public static void EnableDynamicSky(bool enabled)
    {
        if (enabled != DynamicSkyEnabled)
        {
            DynamicSkyEnabled = enabled;
            OnDynamicSkyChanged();
        }
    }

    void Awake()
    {
        m_Content.SetActive(true);
        // Clouds are not set here, so m_SL keeps its own setting until the switch next changes.
        OnDynamicSkyChanged += OnCloudVisibilityChanged;
    }

    void OnDestroy()
    {
        OnDynamicSkyChanged -= OnCloudVisibilityChanged;
    }

    void EnableLights()
    {
        foreach (var light in m_Lights)
        {
            light.enabled = true;
        }
    }

    //---------------------------------------------------------------------	

    void OnCloudVisibilityChanged()
    {
        m_SL.hasCumulusClouds = DynamicSkyEnabled;
    }

    void Start()
    {
        if (!g.IsInStarterScene)
        {
            // When the game state is not ready yet, setup is deferred to OnGameReady.
            if (g.GameState != null)
            {
                InitSky();
            }
            else
            {
                g.OnGameReady += InitSky;
            }
        }
    }

    void InitSky()
    {
        var settings = g.GameState.Settings;

        // With no settings, the sky and sun times are left unchanged.
        if (settings != null)
        {
            m_SL.latitude = settings.mLatitude;
            m_SL.longitude = settings.mLongitude;
            m_SL.timeZone = settings.mTimeZoneAdjustment;

            // The clock's day periods follow the sun of the yland's day and place.
            var time = new SilverLiningTime();
            time.SetDate(settings.mYlandDateTime.Year, settings.mYlandDateTime.Month, settings.mYlandDateTime.Day);
            // Noon local time on the world's date is used as the reference for the sunrise and
            // sunset calculation.
            time.SetTime(12, 0, 0, settings.mTimeZoneAdjustment, false);
            var location = new SilverLiningLocation();
            location.SetLatitude(settings.mLatitude);
            location.SetLongitude(settings.mLongitude);
            float sunrise, sunset;
            bool permaDaylight;
            m_SL.CountSunsetAndSunrise(time, location, out sunrise, out sunset, out permaDaylight);
            CSingleton<CGameTimeManager>.Instance.SetSunriseAndSunset(sunrise, sunset);
        }
    }

    //---------------------------------------------------------------------
}
}
