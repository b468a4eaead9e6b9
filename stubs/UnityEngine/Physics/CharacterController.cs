// Stand-in for the engine (UnityEngine.CharacterController): an upright capsule that Move carries through the scene,
// stopping at the colliders in its way (going on up a walkable slope) and reporting where it touched them.
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        const float Skin = 0.01f;

        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        public bool detectCollisions { get; set; } = true;
        public CollisionFlags collisionFlags { get; private set; }
        public Vector3 velocity { get; private set; }

        void Capsule(out Vector3 a, out Vector3 b, out float r)
        {
            PhysicsMath.CapsuleWorld(transform, center, radius, height, 1, out a, out b, out r);
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 a, b;
                float r;
                Capsule(out a, out b, out r);
                return PhysicsMath.CapsuleBounds(a, b, r);
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 a, b;
            float r;
            Capsule(out a, out b, out r);
            return PhysicsMath.CapsuleClosestPoint(a, b, r, position);
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
        {
            Vector3 a, b;
            float r;
            Capsule(out a, out b, out r);
            return PhysicsMath.RayCapsule(ray, a, b, r, maxDistance, out hit);
        }

        // Sideways first, then up or down; each part stops short of the first collider in its way.
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            CollisionFlags flags = CollisionFlags.None;
            flags |= MovePart(new Vector3(motion.x, 0f, motion.z), true);
            flags |= MovePart(new Vector3(0f, motion.y, 0f));
            collisionFlags = flags;
            velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            return flags;
        }

        CollisionFlags MovePart(Vector3 motion, bool slide = false)
        {
            float distance = motion.magnitude;
            if (distance < 1e-6f)
                return CollisionFlags.None;
            Vector3 dir = motion / distance;
            Vector3 a, b;
            float r;
            Capsule(out a, out b, out r);
            int layer = gameObject.layer;
            bool blocked = false;
            RaycastHit nearest = new RaycastHit { distance = distance };
            foreach (var c in Physics.Candidates(Physics.AllLayers, QueryTriggerInteraction.Ignore))
            {
                if (c == this || Physics.GetIgnoreLayerCollision(layer, c.gameObject.layer))
                    continue;
                RaycastHit hit;
                if (!Physics.Sweep(c, a, b, r, dir, distance, out hit))
                    continue;
                if (hit.distance <= 0f)
                {
                    // Already touching: it only stops a move that goes further into it.
                    Vector3 q = c.ClosestPoint((a + b) * 0.5f);
                    Vector3 s = PhysicsMath.ClosestPointOnSegment(a, b, q);
                    Vector3 n = (s - q).normalized;
                    if (Vector3.Dot(n, dir) > -0.01f)
                        continue;
                    hit.point = q;
                    hit.normal = n;
                }
                if (hit.distance <= nearest.distance)
                {
                    hit.collider = c;
                    nearest = hit;
                    blocked = true;
                }
            }
            float travel = blocked ? Mathf.Max(0f, nearest.distance - Skin) : distance;
            transform.position += dir * travel;
            if (!blocked)
                return CollisionFlags.None;
            gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit(this, nearest.collider, nearest.point, nearest.normal, dir, distance), SendMessageOptions.DontRequireReceiver);
            // A walkable slope (up to slopeLimit) carries the rest of a sideways move along its surface.
            if (slide && Vector3.Angle(nearest.normal, Vector3.up) <= slopeLimit)
            {
                Vector3 rest = dir * (distance - travel);
                return MovePart(rest - nearest.normal * Vector3.Dot(rest, nearest.normal)) | CollisionFlags.Below;
            }
            // The up or down part's hit is above or below, as the engine's vertical pass reports it; a sideways one is told
            // by where it touched.
            if (motion.x == 0f && motion.z == 0f)
                return dir.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
            if (nearest.point.y < a.y)
                return CollisionFlags.Below;
            if (nearest.point.y > b.y)
                return CollisionFlags.Above;
            return CollisionFlags.Sides;
        }
    }
}
