// Stand-in for the engine (UnityEngine.CharacterController): an upright capsule that Move carries through the scene,
// stopping at the colliders in its way (going on up a walkable slope) and reporting where it touched them.
namespace UnityEngine
{
    public class CharacterController : Collider
    {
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

        // As the engine's: out of what it overlaps; up by an upward motion and, on a grounded walk, by the step offset; then
        // sideways; then down by a downward motion and the step offset again. A step that ends on ground steeper than the
        // slope limit is taken back and the move made without it. Each part stops skinWidth short of a collider in its way.
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            PushOut();
            Vector3 from = transform.position;
            Vector3 side = new Vector3(motion.x, 0f, motion.z);
            bool step = (collisionFlags & CollisionFlags.Below) != 0 && motion.y <= 0f && side != Vector3.zero;
            CollisionFlags flags = Passes(side, motion.y, step ? stepOffset : 0f);
            if (step && (flags & CollisionFlags.Below) != 0 && Vector3.Angle(m_Normal, Vector3.up) > slopeLimit)
            {
                transform.position = from;
                flags = Passes(side, motion.y, 0f);
            }
            collisionFlags = flags;
            velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            return flags;
        }

        Vector3 m_Normal;

        CollisionFlags Passes(Vector3 side, float y, float step)
        {
            CollisionFlags up = MovePart(new Vector3(0f, Mathf.Max(y, 0f) + step, 0f));
            CollisionFlags flags = y > 0f ? up : CollisionFlags.None;
            flags |= MovePart(side, true);
            return flags | MovePart(new Vector3(0f, Mathf.Min(y, 0f) - step, 0f));
        }

        // Out of each collider the capsule overlaps: away from its nearest point, or through it to its front where the
        // capsule's axis is behind a face (a mesh is hit from the front only), or up where the axis touches it.
        void PushOut()
        {
            Vector3 a, b;
            float r;
            Capsule(out a, out b, out r);
            foreach (var c in Physics.Candidates(Physics.AllLayers, QueryTriggerInteraction.Ignore, box => box.Intersects(bounds)))
            {
                if (c == this || Physics.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer))
                    continue;
                Vector3 s = (a + b) * 0.5f, q = s;
                for (int i = 0; i < 4; i++)
                    s = PhysicsMath.ClosestPointOnSegment(a, b, q = c.ClosestPoint(s));
                float dist = (s - q).magnitude;
                if (dist >= r)
                    continue;
                Vector3 n = dist > 1e-4f ? (s - q) / dist : Vector3.up;
                RaycastHit hit;
                float depth = r - dist;
                if (dist > 1e-4f && !c.RaycastShape(new Ray(s, -n), dist + 1e-3f, out hit))
                {
                    n = -n;
                    depth = r + dist;
                }
                Vector3 push = n * (depth + skinWidth);
                transform.position += push;
                a += push;
                b += push;
            }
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
            float travel = blocked ? Mathf.Max(0f, nearest.distance - skinWidth) : distance;
            transform.position += dir * travel;
            if (!blocked)
                return CollisionFlags.None;
            m_Normal = nearest.normal;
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
