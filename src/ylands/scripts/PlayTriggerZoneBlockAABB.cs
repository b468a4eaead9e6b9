/*
 * Answers the zone shape's overlap tests against one axis-aligned box, with spheres, capsules,
 * boxes or oriented boxes as the other shape.
 */
using UnityEngine;

namespace ylands.scripts
{
    public class PlayTriggerZoneBlockAABB : IPlayTriggerZoneShape
    {
        private Bounds _bounds;

        public PlayTriggerZoneBlockAABB(Bounds bounds)
        {
            _bounds = bounds;
        }

        public bool TestSphere(Vector3 center, float radius)
        {
            // SqrDistance is zero for a center inside the box, so any positive radius counts
            // there.
            return _bounds.SqrDistance(center) < radius * radius;
        }

        public bool TestCapsule(Vector3 bottom, Vector3 top, float radius)
        {
            // The capsule counts only through its two end spheres.
            return TestSphere(bottom, radius) || TestSphere(top, radius);
        }

        public bool TestAABB(Bounds bounds)
        {
            return _bounds.Intersects(bounds);
        }

        public bool TestOBB(OBB obb)
        {
            return OBB.TestIntersection(obb, new OBB(_bounds,Vector3.zero));
        }
    }
}
