// Stand-in for the engine (UnityEngine.Collider): a shape that physics queries test against; there is no simulation.
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        // Each collider made joins the ones the queries look through (Physics.Candidates).
        protected Collider() { Physics.Register(this); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // The world-space point of the shape nearest to position (position itself when inside).
        public abstract Vector3 ClosestPoint(Vector3 position);

        // The first hit of the ray within maxDistance, the ray's direction being of unit length.
        internal abstract bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit);

        // The world-space box around the shape.
        public abstract Bounds bounds { get; }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            if (RaycastShape(ray, maxDistance, out hitInfo))
            {
                hitInfo.collider = this;
                return true;
            }
            return false;
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Max(b.min, Vector3.Min(b.max, position));
        }

        // The collider's box first, as the engine's broad phase does: most colliders are far away.
        internal virtual bool OverlapsSphere(Vector3 center, float radius)
        {
            return bounds.SqrDistance(center) <= radius * radius && (ClosestPoint(center) - center).sqrMagnitude <= radius * radius;
        }

        // The largest of the transform's scale factors, for shapes that only take a uniform scale.
        internal float MaxScale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }
}
