// Stand-in for the engine (UnityEngine.MeshCollider): its mesh's triangles, in its transform's space, for physics queries.
// The triangles are taken into world space once, with the box around each, and kept while the transform, its parents
// and the mesh's data stay as they were (most mesh colliders are terrain that never moves).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        Mesh m_Mesh;
        [NonSerialized] WorldShape m_World;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        /// <summary>
        /// Only stored, since no query here reads it. Raycasts, overlaps and closest points always
        /// use the triangles, where the engine uses the mesh's convex hull for a convex collider.
        /// </summary>
        public bool convex { get; set; }

        public override Bounds bounds => m_Mesh != null ? World.Bounds : new Bounds(transform.position, Vector3.zero);

        // The mesh in world space, made again when the transform chain or the mesh's data have changed.
        class WorldShape
        {
            public Mesh Mesh;
            public Vector3[] LocalVertices;
            public int[][] SubMeshes;
            public Bounds MeshBounds;
            public readonly List<Transform> Chain = new List<Transform>();
            public readonly List<Vector3> Positions = new List<Vector3>();
            public readonly List<Quaternion> Rotations = new List<Quaternion>();
            public readonly List<Vector3> Scales = new List<Vector3>();

            public Bounds Bounds;
            public Vector3[] Vertices;
            public int[] Triangles;
            public Vector3[] Min, Max;

            public bool Fits(Mesh mesh, Transform t)
            {
                if (mesh != Mesh || mesh.m_Vertices != LocalVertices || mesh.m_SubMeshes.Count != SubMeshes.Length || !Same(mesh.bounds, MeshBounds))
                    return false;
                for (int i = 0; i < SubMeshes.Length; i++)
                    if (mesh.m_SubMeshes[i] != SubMeshes[i])
                        return false;
                int n = 0;
                for (; t != null; t = t.m_Parent, n++)
                    if (n == Chain.Count || Chain[n] != t || !Same(t.localPosition, Positions[n]) || !Same(t.localRotation, Rotations[n]) || !Same(t.localScale, Scales[n]))
                        return false;
                return n == Chain.Count;
            }

            public static WorldShape Make(Mesh mesh, Transform transform)
            {
                var w = new WorldShape { Mesh = mesh, LocalVertices = mesh.m_Vertices, SubMeshes = mesh.m_SubMeshes.ToArray(), MeshBounds = mesh.bounds };
                for (Transform t = transform; t != null; t = t.m_Parent)
                {
                    w.Chain.Add(t);
                    w.Positions.Add(t.localPosition);
                    w.Rotations.Add(t.localRotation);
                    w.Scales.Add(t.localScale);
                }
                w.Bounds = PhysicsMath.WorldBounds(transform, mesh.bounds.center, mesh.bounds.size);
                Matrix4x4 m = transform.localToWorldMatrix;
                w.Vertices = new Vector3[w.LocalVertices.Length];
                for (int i = 0; i < w.Vertices.Length; i++)
                    w.Vertices[i] = m.MultiplyPoint3x4(w.LocalVertices[i]);
                w.Triangles = mesh.triangles;
                int count = w.Triangles.Length / 3;
                w.Min = new Vector3[count];
                w.Max = new Vector3[count];
                for (int i = 0; i < count; i++)
                {
                    Vector3 a = w.Vertices[w.Triangles[i * 3]], b = w.Vertices[w.Triangles[i * 3 + 1]], c = w.Vertices[w.Triangles[i * 3 + 2]];
                    w.Min[i] = Vector3.Min(a, Vector3.Min(b, c));
                    w.Max[i] = Vector3.Max(a, Vector3.Max(b, c));
                }
                return w;
            }

            static bool Same(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
            static bool Same(Quaternion a, Quaternion b) { return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w; }
            static bool Same(Bounds a, Bounds b) { return Same(a.center, b.center) && Same(a.extents, b.extents); }

            // The squared distance from p to the box of triangle i.
            public float BoxSqrDistance(int i, Vector3 p)
            {
                Vector3 q = Vector3.Max(Min[i], Vector3.Min(Max[i], p));
                return (q - p).sqrMagnitude;
            }

            public Vector3 ClosestPoint(int i, Vector3 p)
            {
                return PhysicsMath.ClosestPointOnTriangle(p, Vertices[Triangles[i * 3]], Vertices[Triangles[i * 3 + 1]], Vertices[Triangles[i * 3 + 2]]);
            }
        }

        WorldShape World
        {
            get
            {
                if (m_World == null || !m_World.Fits(m_Mesh, transform))
                    m_World = WorldShape.Make(m_Mesh, transform);
                return m_World;
            }
        }

        /// <summary>
        /// Gives the nearest point on the triangles whether or not convex is set, and moves a point
        /// inside a closed mesh onto its surface. The engine gives ClosestPoint only for convex
        /// mesh colliders and returns a point inside them unchanged.
        /// </summary>
        public override Vector3 ClosestPoint(Vector3 position)
        {
            if (m_Mesh == null)
                return transform.position;
            WorldShape w = World;
            Vector3 best = transform.position;
            float bestSqr = float.MaxValue;
            for (int i = 0; i < w.Min.Length; i++)
            {
                // A triangle whose box is further than the nearest point found so far holds no nearer point.
                if (w.BoxSqrDistance(i, position) >= bestSqr)
                    continue;
                Vector3 q = w.ClosestPoint(i, position);
                float sqr = (q - position).sqrMagnitude;
                if (sqr < bestSqr)
                {
                    bestSqr = sqr;
                    best = q;
                }
            }
            return best;
        }

        // Any triangle within the radius will do.
        internal override bool OverlapsSphere(Vector3 center, float radius)
        {
            if (m_Mesh == null)
                return (transform.position - center).sqrMagnitude <= radius * radius;
            // Only the surface is tested, so a sphere wholly inside a closed mesh does not overlap
            // it here, even with convex set.
            float r2 = radius * radius;
            if (bounds.SqrDistance(center) > r2)
                return false;
            WorldShape w = World;
            for (int i = 0; i < w.Min.Length; i++)
                if (w.BoxSqrDistance(i, center) <= r2 && (w.ClosestPoint(i, center) - center).sqrMagnitude <= r2)
                    return true;
            return false;
        }

        // The nearest points of segment ab and of the triangles within reach of it; false when none is.
        internal bool NearestToSegment(Vector3 a, Vector3 b, float reach, out Vector3 onSegment, out Vector3 onMesh)
        {
            onSegment = onMesh = Vector3.zero;
            if (m_Mesh == null)
                return false;
            WorldShape w = World;
            Vector3 lo = Vector3.Min(a, b) - Vector3.one * reach, hi = Vector3.Max(a, b) + Vector3.one * reach;
            float best = reach * reach;
            bool found = false;
            for (int i = 0; i < w.Min.Length; i++)
            {
                if (w.Min[i].x > hi.x || w.Min[i].y > hi.y || w.Min[i].z > hi.z || w.Max[i].x < lo.x || w.Max[i].y < lo.y || w.Max[i].z < lo.z)
                    continue;
                Vector3 s, q;
                PhysicsMath.SegmentTriangle(a, b, w.Vertices[w.Triangles[i * 3]], w.Vertices[w.Triangles[i * 3 + 1]], w.Vertices[w.Triangles[i * 3 + 2]], out s, out q);
                float sqr = (s - q).sqrMagnitude;
                if (sqr <= best)
                {
                    best = sqr;
                    onSegment = s;
                    onMesh = q;
                    found = true;
                }
            }
            return found;
        }

        // Any triangle that meets the box, tested in the box's space.
        internal bool OverlapsBox(BoxCollider box)
        {
            if (m_Mesh == null)
                return Physics.Touches(this, box.ClosestPoint, box.bounds.center);
            WorldShape w = World;
            Bounds near = box.bounds;
            for (int i = 0; i < w.Min.Length; i++)
            {
                if (!near.Intersects(new Bounds((w.Min[i] + w.Max[i]) * 0.5f, w.Max[i] - w.Min[i])))
                    continue;
                Func<int, Vector3> local = k => box.transform.InverseTransformPoint(w.Vertices[w.Triangles[i * 3 + k]]) - box.center;
                if (PhysicsMath.BoxTriangle(box.size * 0.5f, local(0), local(1), local(2)))
                    return true;
            }
            return false;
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
            WorldShape w = World;
            Vector3[] v = w.Vertices;
            int[] tris = w.Triangles;
            Vector2[] uv = m_Mesh.m_UV;
            bool found = false;
            float best = maxDistance;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = v[tris[i]], b = v[tris[i + 1]], c = v[tris[i + 2]];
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
