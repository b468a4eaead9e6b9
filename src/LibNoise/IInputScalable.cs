/*
 * Lets a noise module's X, Y and Z input scales be set and read back.
 */
namespace LibNoise
{
    public interface IInputScalable
    {
        void SetScales(double scaleX, double scaleY, double scaleZ);
        void GetScales(out double scaleX, out double scaleY, out double scaleZ);
    }
}
