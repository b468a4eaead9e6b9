// Stand-in for the engine (UnityEngine.SphereCollider): a sphere for physics queries.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        Vector3 WorldCenter => transform.TransformPoint(center);
        float WorldRadius => radius * MaxScale;

        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (WorldRadius * 2f));

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = WorldCenter, d = position - c;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float t;
            if (!PhysicsMath.RaySphere(ray, WorldCenter, WorldRadius, out t) || t > maxDistance)
                return false;
            hit.distance = t;
            hit.point = ray.GetPoint(t);
            hit.normal = (hit.point - WorldCenter).normalized;
            return true;
        }
    }
}
