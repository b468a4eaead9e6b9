// Stand-in for the engine (UnityEngine.WheelCollider): keeps its wheel values; it drives nothing and queries pass it by.
namespace UnityEngine
{
    public class WheelCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (radius * 2f * MaxScale));

        public override Vector3 ClosestPoint(Vector3 position) { return transform.TransformPoint(center); }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            return false;
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.TransformPoint(center);
            quat = transform.rotation;
        }
    }
}
