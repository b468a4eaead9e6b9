using System;
using UnityEngine;

/// <summary>
/// Host of the game's sky: the date, time and place of the world, the time running on while
/// continuousTimeAdvance is set, and each frame the sky dome and its lights made by
/// YlandsSilverLiningSky. It also tells sunrise and sunset for a day and place.
/// </summary>
public class YlandsSilverLining : MonoBehaviour
{
    /// <summary>
    /// Ambient colour deep in a cave.
    /// </summary>
    public static Color CaveAmbientColor = new Color(0.05f, 0.05f, 0.06f, 1f);

    public double latitude = 50.0;
    public double longitude;
    public double timeZone;

    public int year = 2000;
    public int month = 7;
    public int day = 5;
    public int hour = 12;
    public int minutes;
    public bool dateSet;

    public bool continuousTimeAdvance = true;
    public bool hasCumulusClouds = true;

    public float sunSizeFactor = 1f;
    public float moonSizeFactor = 1f;
    public float sunLightScale = 1f;
    public float moonLightScale = 1f;
    public float ambientLightScale = 1f;

    public float AmbientBoostLumaThreshold = 0.1f;
    public Color AmbientBoostColor = new Color(0.3f, 0.35f, 0.5f, 1f);
    public float CaveAmbientIntensity = 0.3f;

    public Material skyMaterial;
    public bool doFog = true;

    public Color daySkyLight = new Color(0.8f, 0.85f, 0.9f, 1f);
    public Color nightSkyLight = new Color(0.05f, 0.06f, 0.1f, 1f);

    private YlandsSilverLiningSky _sky;
    private readonly SilverLiningEphemeris _ephemeris = new SilverLiningEphemeris();
    private float _seconds;

    /// <summary>
    /// Light of the sky: from the night colour to the day colour as the sun rises.
    /// </summary>
    public Color SkyLight { get; private set; }

    void Start()
    {
        _sky = new YlandsSilverLiningSky(this, 0.5f, 0.5f);
    }

    void Update()
    {
        // In play the sky shows the game's time of day.
        var clock = ylands.CGameTimeManager.Instance;
        if (clock != null)
        {
            float seconds = clock.GameDayTimeSeconds;
            hour = (int)(seconds / 3600f);
            minutes = (int)(seconds / 60f) % 60;
            _seconds = seconds % 60f;
        }
        else if (continuousTimeAdvance)
        {
            _seconds += Time.deltaTime;
            for (; _seconds >= 60f; _seconds -= 60f)
            {
                if (++minutes < 60)
                    continue;
                minutes = 0;
                hour = (hour + 1) % 24;
            }
        }

        SilverLiningTime time = CurrentTime();
        SilverLiningLocation location = CurrentLocation();
        _ephemeris.Update(time, location);
        float sunHeight = _ephemeris.GetSunPositionHorizon().y;
        SkyLight = Color.Lerp(nightSkyLight, daySkyLight, Mathf.Clamp01(sunHeight * 4f + 0.5f));

        if (_sky != null && skyMaterial != null)
        {
            _sky.UpdateEphemeris(time, location);
            _sky.ApplyToUnity(skyMaterial, doFog);
        }
    }

    SilverLiningTime CurrentTime()
    {
        var time = new SilverLiningTime();
        time.SetDate(year, month, day);
        time.SetTime(hour, minutes, (int)_seconds, timeZone, false);
        return time;
    }

    SilverLiningLocation CurrentLocation()
    {
        var location = new SilverLiningLocation();
        location.SetLatitude(latitude);
        location.SetLongitude(longitude);
        return location;
    }

    /// <summary>
    /// Hours of sunrise and sunset on the day of time at the place, found minute by minute. With
    /// the sun up or down all day both are 0 and permaDaylight tells which.
    /// </summary>
    public void CountSunsetAndSunrise(SilverLiningTime time, SilverLiningLocation location, out float sunriseTime, out float sunsetTime, out bool permaDaylight)
    {
        sunriseTime = 0f;
        sunsetTime = 0f;
        var ephemeris = new SilverLiningEphemeris();
        var probe = new SilverLiningTime();
        probe.SetDate(time.Year, time.Month, time.Day);

        bool wasUp = false;
        for (int minute = 0; minute <= 24 * 60; minute++)
        {
            probe.SetTime(Math.Min(minute / 60, 23), minute == 24 * 60 ? 59 : minute % 60, 0, time.TimeZone, time.DaylightSavingTime);
            ephemeris.Update(probe, location);
            bool up = ephemeris.GetSunPositionHorizon().y > 0f;
            if (minute == 0)
            {
                wasUp = up;
                continue;
            }
            if (up && !wasUp)
                sunriseTime = minute / 60f;
            else if (!up && wasUp)
                sunsetTime = minute / 60f;
            wasUp = up;
        }

        probe.SetTime(12, 0, 0, time.TimeZone, time.DaylightSavingTime);
        ephemeris.Update(probe, location);
        permaDaylight = ephemeris.GetSunPositionHorizon().y > 0f;
    }
}
