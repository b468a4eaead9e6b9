/*
 * Three noise quality levels, from Low through Standard to High.
 */
namespace LibNoise
{
    public enum NoiseQuality
    {
        Low,
        Standard,
        High
    }
}
