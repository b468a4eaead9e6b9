// Stand-in for the SilverLining sky library's SilverLiningSky: the sky model's values (Perez and
// Hosek-Wilkie coefficients, zenith and sun/moon chromaticities, light colours and scales) held at
// a plain clear-day setting, with the ephemeris (placed from the time and place given) and stars,
// and the colour helpers that derived skies call. No radiance is computed.
using System;
using UnityEngine;

public class SilverLiningSky
{
    protected SilverLiningEphemeris ephemeris = new SilverLiningEphemeris();
    protected SilverLiningStars stars;

    protected double Ax, Bx, Cx, Dx, Ex, Ay, By, Cy, Dy, Ey, AY, BY, CY, DY, EY;
    protected double xZenith = 0.3, yZenith = 0.3, YZenith = 10.0;
    protected double xMoon = 0.3, yMoon = 0.3, YMoon;
    protected double sunx = 0.3, suny = 0.3, sunY = 1.0;
    protected double moonx = 0.3, moony = 0.3, moonY;
    protected double[,] hosekWilkieCoeffs = new double[3, 9];
    protected double[] hosekWilkieRadiances = new double[3];
    protected float perezBlend = 1f;
    protected double isothermalEffect = 1.0;
    protected double duskZenithLuminance = 0.2, duskZenithLuminanceFadeEnd = 0.1;
    protected float sunDistance = 1000f, moonDistance = 1000f;
    protected float sunWidthDegrees = 0.5f, moonWidthDegrees = 0.5f;
    protected Vector3 sunTransmittedLuminance = Vector3.one, moonTransmittedLuminance = Vector3.one * 0.1f;
    protected SilverLiningMatrix3 XYZ2RGBcomp = SilverLiningMatrix3.Identity();
    protected Matrix4x4 XYZ2RGB4comp = Matrix4x4.identity;
    protected Color sunLightColor = Color.white, moonLightColor = new Color(0.1f, 0.1f, 0.15f), skyLight = new Color(0.4f, 0.45f, 0.5f);
    protected float sunLightScale = 1f, moonLightScale = 1f, ambientLightScale = 1f;
    protected bool isOvercast;
    protected float overcastBlend, overcastTransmission = 1f;
    protected float fogThickness = 1e20f;
    protected int sphereSegments = 32;
    protected float caveIntensity, minCaveLightIntensity = 0.2f;
    protected bool colorFilterActive;
    protected Color colorToFilter = Color.white;
    protected float maxColorFilterBlend, colorFilterBlendStartDifference;
    protected Shader starFogShader, starNoFogShader;

    /// <summary>Places the sun and moon for the time and place.</summary>
    public void UpdateEphemeris(SilverLiningTime time, SilverLiningLocation location)
    {
        ephemeris.Update(time, location);
    }

    /// <summary>The sun's light colour while it is above the horizon, the moon's otherwise.</summary>
    protected Color GetSunOrMoonColor()
    {
        return ephemeris.GetSunPositionHorizon().y > 0 ? sunLightColor * sunLightScale : moonLightColor * moonLightScale;
    }

    protected static double RADIANS(double degrees) { return degrees * Math.PI / 180.0; }

    public static float GetLuma(Color color) { return 0.299f * color.r + 0.587f * color.g + 0.114f * color.b; }

    /// <summary>Scales the vector down so that its largest component is at most one.</summary>
    public static void scaleDownToOne(ref Vector3 v)
    {
        float max = Mathf.Max(v.x, Mathf.Max(v.y, v.z));
        if (max > 1f)
            v /= max;
    }

    /// <summary>Applies the display gamma (1 / 2.2) to each component.</summary>
    public static void ApplyGamma(ref Vector3 v)
    {
        const float gamma = 1f / 2.2f;
        v = new Vector3(Mathf.Pow(v.x, gamma), Mathf.Pow(v.y, gamma), Mathf.Pow(v.z, gamma));
    }
}
