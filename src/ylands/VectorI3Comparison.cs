using System.Collections.Generic;

namespace ylands
{
    /// <summary>
    /// Orders block coordinates by x, then y, then z, so listings of blocks come out in a stable
    /// order.
    /// </summary>
    public class VectorI3Comparison : IComparer<VectorI3>
    {
        public int Compare(VectorI3 a, VectorI3 b)
        {
            int c = a.x.CompareTo(b.x);
            if (c != 0) return c;
            c = a.y.CompareTo(b.y);
            if (c != 0) return c;
            return a.z.CompareTo(b.z);
        }
    }
}
