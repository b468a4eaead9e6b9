/*
 * Shape tested against spheres, capsules, Bounds and OBB values, each test giving a bool.
 */
using UnityEngine;

namespace ylands.scripts
{
    public interface IPlayTriggerZoneShape
    {
        bool TestSphere(Vector3 center, float radius);

        bool TestCapsule(Vector3 bottom, Vector3 top, float radius);

        bool TestAABB(Bounds bounds);

        bool TestOBB(OBB obb);
    }
}
