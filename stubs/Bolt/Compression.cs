// Stand-in for the middleware's compression settings: kept as given; values travel uncompressed.
namespace Bolt
{
    public struct PropertyFloatCompressionSettings
    {
        public int BitsRequired;
        public float Adjust;
        public float Read;
        public float Pack;

        public static PropertyFloatCompressionSettings Create() { return new PropertyFloatCompressionSettings { BitsRequired = 32 }; }

        public static PropertyFloatCompressionSettings Create(int bits, float adjust, float read, float pack)
        {
            return new PropertyFloatCompressionSettings { BitsRequired = bits, Adjust = adjust, Read = read, Pack = pack };
        }
    }

    public struct PropertyIntCompressionSettings
    {
        public int BitsRequired;
        public int Adjust;

        public static PropertyIntCompressionSettings Create() { return new PropertyIntCompressionSettings { BitsRequired = 32 }; }
        public static PropertyIntCompressionSettings Create(int bits, int adjust) { return new PropertyIntCompressionSettings { BitsRequired = bits, Adjust = adjust }; }
    }

    public struct PropertyVectorCompressionSettings
    {
        public PropertyFloatCompressionSettings X, Y, Z;

        public static PropertyVectorCompressionSettings Create(PropertyFloatCompressionSettings x, PropertyFloatCompressionSettings y, PropertyFloatCompressionSettings z)
        {
            return new PropertyVectorCompressionSettings { X = x, Y = y, Z = z };
        }
    }

    public struct PropertyQuaternionCompression
    {
        public PropertyFloatCompressionSettings Euler;

        public static PropertyQuaternionCompression Create(PropertyFloatCompressionSettings euler)
        {
            return new PropertyQuaternionCompression { Euler = euler };
        }
    }

    public struct PropertyFloatSettings
    {
        public bool IsAngle;
    }
}
