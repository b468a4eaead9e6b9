// Stand-in for the engine (UnityEngine.Rigidbody): keeps its body values (made kinematic, it stops); forces change its
// velocity, and each physics step (Simulate) moves the body by it: gravity, drag, then velocity and spin into position and
// rotation. Contacts are not simulated, only a plain landing: a body moving down stops on the first solid collider below it.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        Vector3 m_CenterOfMass;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        bool m_IsKinematic;
        public bool isKinematic { get { return m_IsKinematic; } set { if (value && !m_IsKinematic) Sleep(); m_IsKinematic = value; } }
        public bool freezeRotation { get; set; }
        public bool detectCollisions { get; set; } = true;
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxDepenetrationVelocity { get; set; } = 1e32f;
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 centerOfMass { get { return m_CenterOfMass; } set { m_CenterOfMass = value; } }
        public void ResetCenterOfMass() { m_CenterOfMass = Vector3.zero; }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }


        // The velocity change a force makes over one physics step.
        Vector3 Change(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return force * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration: return force * Time.fixedDeltaTime;
                case ForceMode.Impulse: return force / mass;
                default: return force;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic)
                velocity += Change(force, mode);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
                return;
            velocity += Change(force, mode);
            Vector3 arm = position - transform.TransformPoint(m_CenterOfMass);
            angularVelocity += Change(Vector3.Cross(arm, force), mode);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic)
                angularVelocity += Change(transform.TransformDirection(torque), mode);
        }

        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddRelativeTorque(new Vector3(x, y, z), mode);
        }

        public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }

        // Whether the body's solid colliders, moved down by drop, reach a solid collider below their centre that their
        // layer collides with; if so the body is set down on it and stops.
        bool Lands(float drop)
        {
            Collider[] own = System.Array.FindAll(GetComponentsInChildren<Collider>(), c => c.enabled && !c.isTrigger);
            if (own.Length == 0)
                return false;
            Bounds box = own[0].bounds;
            foreach (Collider c in own)
                box.Encapsulate(c.bounds);
            var ray = new Ray(box.center, Vector3.down);
            float reach = box.extents.y + drop, below = float.MaxValue, tIn, tOut;
            foreach (Collider c in Physics.Candidates(Physics.AllLayers, QueryTriggerInteraction.Ignore, b => PhysicsMath.RayBounds(ray, b, out tIn, out tOut) && tIn <= reach))
            {
                RaycastHit hit;
                if (c.attachedRigidbody != this && !Physics.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer) && c.RaycastShape(ray, reach, out hit))
                    below = Mathf.Min(below, hit.distance);
            }
            if (below == float.MaxValue)
                return false;
            transform.position += Vector3.down * Mathf.Max(0f, below - box.extents.y);
            Sleep();
            return true;
        }

        // One physics step of every active body that is not kinematic.
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (body.isKinematic)
                    continue;
                if (body.useGravity)
                    body.velocity += Physics.gravity * dt;
                body.velocity *= 1f / (1f + body.drag * dt);
                if (body.velocity.y < 0f && body.detectCollisions && body.Lands(-body.velocity.y * dt))
                    continue;
                body.transform.position += body.velocity * dt;
                if (body.freezeRotation)
                    continue;
                Vector3 spin = body.angularVelocity * (1f / (1f + body.angularDrag * dt));
                body.angularVelocity = spin.magnitude > body.maxAngularVelocity ? spin.normalized * body.maxAngularVelocity : spin;
                if (body.angularVelocity != Vector3.zero)
                    body.transform.rotation = Quaternion.AngleAxis(body.angularVelocity.magnitude * dt * Mathf.Rad2Deg, body.angularVelocity.normalized) * body.transform.rotation;
            }
        }
    }
}
