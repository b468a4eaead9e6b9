// Stand-in for the SilverLining sky library's SilverLiningMatrix3: a 3x3 matrix that a colour
// vector is multiplied by.
using UnityEngine;

public class SilverLiningMatrix3
{
    public readonly double[,] elem = new double[3, 3];

    public static SilverLiningMatrix3 Identity()
    {
        SilverLiningMatrix3 m = new SilverLiningMatrix3();
        m.elem[0, 0] = m.elem[1, 1] = m.elem[2, 2] = 1.0;
        return m;
    }

    public static Vector3 operator *(Vector3 v, SilverLiningMatrix3 m)
    {
        return new Vector3(
            (float)(v.x * m.elem[0, 0] + v.y * m.elem[1, 0] + v.z * m.elem[2, 0]),
            (float)(v.x * m.elem[0, 1] + v.y * m.elem[1, 1] + v.z * m.elem[2, 1]),
            (float)(v.x * m.elem[0, 2] + v.y * m.elem[1, 2] + v.z * m.elem[2, 2]));
    }
}
