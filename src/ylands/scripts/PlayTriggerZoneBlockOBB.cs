using System.Runtime.CompilerServices;
using UnityEngine;

namespace ylands.scripts
{
    public class PlayTriggerZoneBlockOBB : IPlayTriggerZoneShape
    {
        private OBB _obb;

        public PlayTriggerZoneBlockOBB(OBB obb)
        {
            _obb = obb;
        }

        public bool TestSphere(Vector3 center, float radius)
        {
            ///http://stackoverflow.com/questions/4578967/cube-sphere-intersection-test

            Vector3 v = center - _obb.pos;

            // First check whether the center lies inside the box; the projection on each axis is
            // compared with that axis's half size (size holds the full size).
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(Vector3.Dot(v, _obb.axis[i])) > _obb.size[i] * 0.5f)
                {
                    inside = false;
                    break;
                }
            }

            if (inside)
                return true;

            Vector3 closest = _obb.pos;

            for (int i = 0; i < 3; i++)
            {
                // Clamping the projection on each axis to [-size/2, size/2] gives the box point
                // nearest the center.
                closest += Mathf.Clamp(Vector3.Dot(v, _obb.axis[i]), -_obb.size[i] * 0.5f, _obb.size[i] * 0.5f) * _obb.axis[i];
            }

            return (center - closest).sqrMagnitude < (radius * radius);
        }

        public bool TestCapsule(Vector3 bottom, Vector3 top, float radius)
        {
            // Only the end spheres are tested, as in the AABB shape.
            return TestSphere(bottom, radius) || TestSphere(top, radius);
        }

        public bool TestAABB(Bounds bounds)
        {
            return OBB.TestIntersection(_obb, new OBB(bounds, Vector3.zero));
        }

        public bool TestOBB(OBB obb)
        {
            return OBB.TestIntersection(_obb, obb);
        }
    }
}
