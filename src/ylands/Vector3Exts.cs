using UnityEngine;

namespace ylands
{
    /// <summary>
    /// A vector is valid when every component is a finite number (a broken save can hold NaN or
    /// infinity).
    /// </summary>
    public static class Vector3Exts
    {
        public static bool IsValid(this Vector3 v)
        {
            return IsFinite(v.x) && IsFinite(v.y) && IsFinite(v.z);
        }

        static bool IsFinite(float f)
        {
            return !float.IsNaN(f) && !float.IsInfinity(f);
        }
    }
}
