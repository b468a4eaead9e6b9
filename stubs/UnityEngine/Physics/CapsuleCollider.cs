// Stand-in for the engine (UnityEngine.CapsuleCollider): a capsule along one local axis for physics queries.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        public override Bounds bounds
        {
            get
            {
                Vector3 a, b;
                float r;
                PhysicsMath.CapsuleWorld(transform, center, radius, height, direction, out a, out b, out r);
                return PhysicsMath.CapsuleBounds(a, b, r);
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 a, b;
            float r;
            PhysicsMath.CapsuleWorld(transform, center, radius, height, direction, out a, out b, out r);
            return PhysicsMath.CapsuleClosestPoint(a, b, r, position);
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
        {
            Vector3 a, b;
            float r;
            PhysicsMath.CapsuleWorld(transform, center, radius, height, direction, out a, out b, out r);
            return PhysicsMath.RayCapsule(ray, a, b, r, maxDistance, out hit);
        }
    }
}
