/*
 * SurfaceLevel is zero, so it is the default vertical mode.
 */
namespace ylands.scripts
{
    public enum VerticalMode
    {
        SurfaceLevel, SeaLevel
    }
}
