// Stand-in for the SilverLining sky library's SilverLiningLuminanceMapper: the display mapping
// constants (unit scales, a full rod/cone blend, a 100 cd/m2 display).
public static class SilverLiningLuminanceMapper
{
    public static void GetLuminanceScales(out double xyScale, out double YScale)
    {
        xyScale = 1.0;
        YScale = 1.0;
    }

    public static double GetRodConeBlend() { return 1.0; }

    public static double GetMaxDisplayLuminance() { return 100.0; }
}
