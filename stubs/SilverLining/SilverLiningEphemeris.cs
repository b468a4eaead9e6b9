// Stand-in for the SilverLining sky library's SilverLiningEphemeris: where the sun and moon stand
// for a time and place, in the horizon frame (x east, y up, z north), from the plain solar
// declination and hour angle; the moon is taken opposite the sun, its phase from its synodic age.
using System;
using UnityEngine;

public class SilverLiningEphemeris
{
    Vector3 m_Sun = Vector3.up;
    Vector3 m_Moon = Vector3.down;
    double m_MoonPhaseAngle;

    public void Update(SilverLiningTime time, SilverLiningLocation location)
    {
        DateTime utc = time.ToUniversalTime();
        double dayOfYear = utc.DayOfYear - 1 + utc.TimeOfDay.TotalHours / 24.0;
        double declination = -23.44 * Math.Cos(2 * Math.PI / 365.0 * (dayOfYear + 10)) * Math.PI / 180.0;
        double solarHours = utc.TimeOfDay.TotalHours + location.GetLongitude() / 15.0;
        double hourAngle = (solarHours - 12.0) * 15.0 * Math.PI / 180.0;
        double latitude = location.GetLatitude() * Math.PI / 180.0;

        double up = Math.Sin(latitude) * Math.Sin(declination) + Math.Cos(latitude) * Math.Cos(declination) * Math.Cos(hourAngle);
        double east = -Math.Cos(declination) * Math.Sin(hourAngle);
        double north = Math.Cos(latitude) * Math.Sin(declination) - Math.Sin(latitude) * Math.Cos(declination) * Math.Cos(hourAngle);
        m_Sun = new Vector3((float)east, (float)up, (float)north);
        m_Moon = -m_Sun;

        const double synodicMonth = 29.530588853;
        double age = ((utc - new DateTime(2000, 1, 6, 18, 14, 0, DateTimeKind.Utc)).TotalDays % synodicMonth + synodicMonth) % synodicMonth;
        m_MoonPhaseAngle = age / synodicMonth * 2.0 * Math.PI;
    }

    public Vector3 GetSunPositionHorizon() { return m_Sun; }
    public Vector3 GetMoonPositionHorizon() { return m_Moon; }
    public double GetMoonPhaseAngle() { return m_MoonPhaseAngle; }
    public double GetMoonRotation() { return 0.0; }
}
