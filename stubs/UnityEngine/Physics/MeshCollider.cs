// Stand-in for the engine (UnityEngine.MeshCollider): its mesh's triangles, in its transform's space, for physics queries.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public bool convex { get; set; }

        public override Bounds bounds => m_Mesh != null ? PhysicsMath.WorldBounds(transform, m_Mesh.bounds.center, m_Mesh.bounds.size) : new Bounds(transform.position, Vector3.zero);

        public override Vector3 ClosestPoint(Vector3 position)
        {
            if (m_Mesh == null)
                return transform.position;
            Vector3[] v = m_Mesh.m_Vertices;
            int[] tris = m_Mesh.triangles;
            Vector3 best = transform.position;
            float bestSqr = float.MaxValue;
            Vector3 local = transform.InverseTransformPoint(position);
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 q = PhysicsMath.ClosestPointOnTriangle(local, v[tris[i]], v[tris[i + 1]], v[tris[i + 2]]);
                float sqr = (transform.TransformPoint(q) - position).sqrMagnitude;
                if (sqr < bestSqr)
                {
                    bestSqr = sqr;
                    best = transform.TransformPoint(q);
                }
            }
            return best;
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            if (m_Mesh == null)
                return false;
            // The mesh's box first: most rays pass by.
            float boxIn, boxOut;
            if (!PhysicsMath.RayBounds(ray, bounds, out boxIn, out boxOut) || boxIn > maxDistance)
                return false;
            Vector3[] v = m_Mesh.m_Vertices;
            int[] tris = m_Mesh.triangles;
            Vector2[] uv = m_Mesh.m_UV;
            bool found = false;
            float best = maxDistance;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = transform.TransformPoint(v[tris[i]]), b = transform.TransformPoint(v[tris[i + 1]]), c = transform.TransformPoint(v[tris[i + 2]]);
                float t, bu, bv;
                // Only front faces are hit, as the engine does.
                Vector3 normal = Vector3.Cross(b - a, c - a);
                if (Vector3.Dot(normal, ray.direction) >= 0f)
                    continue;
                if (!PhysicsMath.RayTriangle(ray, a, b, c, out t, out bu, out bv) || t > best)
                    continue;
                found = true;
                best = t;
                hit.distance = t;
                hit.point = ray.GetPoint(t);
                hit.normal = normal.normalized;
                hit.triangleIndex = i / 3;
                hit.barycentricCoordinate = new Vector3(1f - bu - bv, bu, bv);
                if (uv.Length == v.Length)
                    hit.textureCoord = uv[tris[i]] * (1f - bu - bv) + uv[tris[i + 1]] * bu + uv[tris[i + 2]] * bv;
            }
            return found;
        }
    }
}
