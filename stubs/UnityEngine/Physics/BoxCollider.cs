// Stand-in for the engine (UnityEngine.BoxCollider): a box in its transform's space for physics queries.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => PhysicsMath.WorldBounds(transform, center, size);

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position) - center;
            Vector3 e = size * 0.5f;
            var clamped = new Vector3(Mathf.Clamp(local.x, -e.x, e.x), Mathf.Clamp(local.y, -e.y, e.y), Mathf.Clamp(local.z, -e.z, e.z));
            return clamped == local ? position : transform.TransformPoint(clamped + center);
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            // In the box's space the direction keeps its length per world unit, so distances stay world distances.
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            float t;
            int axis;
            if (!PhysicsMath.RayBox(o, d, size * 0.5f, out t, out axis) || t > maxDistance)
                return false;
            Vector3 local = o + d * t;
            Vector3 n = Vector3.zero;
            n[axis] = local[axis] < 0f ? -1f : 1f;
            Vector3 s = transform.lossyScale;
            n[axis] /= s[axis];
            hit.distance = t;
            hit.point = ray.GetPoint(t);
            hit.normal = (transform.rotation * n).normalized;
            return true;
        }
    }
}
