/*
 * Answers the zone shape's overlap tests for a sphere by comparing squared distances with squared
 * radii, so no square root is taken.
 */
using UnityEngine;

namespace ylands.scripts
{
    /**
     * Trigger zone shape for a sphere
     */
    public class PlayTriggerZoneSphere : IPlayTriggerZoneShape
    {
        private Vector3 _center;
        private float _radius;

        public PlayTriggerZoneSphere(Vector3 center, float radius)
        {
            _center = center;
            _radius = radius;
        }

        public bool TestSphere(Vector3 center, float radius)
        {
            // Two spheres overlap when their centers are closer than the sum of the radii: radii 1
            // and 2 at distance 2.5 give 6.25 < 9, a hit.
            float effectiveRadius = radius + _radius;
            return (this._center - center).sqrMagnitude < effectiveRadius * effectiveRadius;
        }

        public bool TestCapsule(Vector3 bottom, Vector3 top, float radius)
        {
            float effectiveRadius = radius + this._radius;
            float minRadius = effectiveRadius * effectiveRadius;
            if ((_center - bottom).sqrMagnitude < minRadius) return true;
            if ((_center - top).sqrMagnitude < minRadius) return true;
            // Past the end spheres, the capsule is treated as upright: a zone center between the
            // two end heights is tested by its horizontal distance to the bottom point.
            if (this._center.y < bottom.y || this._center.y > top.y) return false;
            return VectorUtil.FlatDistanceSqr(_center, bottom) < minRadius;
        }

        public bool TestAABB(Bounds bounds)
        {
            return bounds.SqrDistance(_center) < _radius * _radius;
        }

        public bool TestOBB(OBB obb)
        {
            ///http://stackoverflow.com/questions/4578967/cube-sphere-intersection-test

            Vector3 v = _center - obb.pos;

            Vector3 closest = obb.pos;

            for (int i = 0; i < 3; i++)
            {
                // Clamping the projection on each box axis to half that axis's size gives the box
                // point nearest the zone center.
                closest += Mathf.Clamp(Vector3.Dot(v, obb.axis[i]), -obb.size[i] * 0.5f, obb.size[i] * 0.5f) * obb.axis[i];
            }

            return (_center - closest).sqrMagnitude < _radius * _radius;
        }
    }
}
