// Stand-in for the engine (UnityEngine.Physics): queries tested for real against the enabled colliders of the loaded
// scenes, honouring layer masks and triggers; there is no simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        static readonly bool[,] s_IgnoredLayers = new bool[32, 32];

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        public static void IgnoreLayerCollision(int layer1, int layer2) { IgnoreLayerCollision(layer1, layer2, true); }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            s_IgnoredLayers[layer1, layer2] = ignore;
            s_IgnoredLayers[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return s_IgnoredLayers[layer1, layer2]; }

        // Every collider made, in the order made; destroyed ones leave it when a query comes across them.
        static readonly List<Collider> s_Colliders = new List<Collider>();

        internal static void Register(Collider c)
        {
            lock (s_Colliders)
                s_Colliders.Add(c);
        }

        // The colliders a query may see (a wheel is no solid shape).
        internal static List<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers)
        {
            return Candidates(layerMask, triggers, null);
        }

        // The same, less those whose box near rules out (it is asked before the collider's place in the hierarchy).
        internal static List<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers, Func<Bounds, bool> near)
        {
            bool hitTriggers = triggers == QueryTriggerInteraction.Collide || (triggers == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var result = new List<Collider>();
            lock (s_Colliders)
            {
                bool destroyed = false;
                foreach (var c in s_Colliders)
                {
                    GameObject go = c.m_GameObject;
                    if (c.m_Destroyed || (go != null && go.m_Destroyed))
                    {
                        destroyed = true;
                        continue;
                    }
                    if (go == null || go.m_IsAsset || !c.enabled || c is WheelCollider || (layerMask & (1 << go.layer)) == 0 || (!hitTriggers && c.isTrigger))
                        continue;
                    if ((near == null || near(c.bounds)) && go.activeInHierarchy)
                        result.Add(c);
                }
                if (destroyed)
                    s_Colliders.RemoveAll(c => c.m_Destroyed || (c.m_GameObject != null && c.m_GameObject.m_Destroyed));
            }
            return result;
        }

        static List<RaycastHit> RaycastHits(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask, triggers, b => { float tIn, tOut; return PhysicsMath.RayBounds(ray, b, out tIn, out tOut) && tIn <= maxDistance; }))
            {
                RaycastHit hit;
                if (c.RaycastShape(ray, maxDistance, out hit))
                {
                    hit.collider = c;
                    hits.Add(hit);
                }
            }
            return hits;
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            if (hits.Count == 0)
                return false;
            hitInfo = hits[0];
            foreach (var h in hits)
                if (h.distance < hitInfo.distance)
                    hitInfo = h;
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Nearest(RaycastHits(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask, queryTriggerInteraction);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Linecast(start, end, out hit, layerMask, queryTriggerInteraction);
        }

        static List<RaycastHit> SphereCastHits(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            Vector3 dir = ray.direction;
            var hits = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask, triggers))
            {
                RaycastHit hit;
                if (Sweep(c, ray.origin, ray.origin, radius, dir, maxDistance, out hit))
                {
                    hit.collider = c;
                    hits.Add(hit);
                }
            }
            return hits;
        }

        // A sphere cast does not report colliders that the sphere overlaps where it starts, as the engine does.
        static bool NearestMoving(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hits.RemoveAll(h => h.distance <= 0f);
            return Nearest(hits, out hitInfo);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return NearestMoving(SphereCastHits(new Ray(origin, direction), radius, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return NearestMoving(SphereCastHits(ray, radius, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCastHits(new Ray(origin, direction), radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(SphereCastHits(ray, radius, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCastNonAlloc(new Ray(origin, direction), radius, results, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Candidates(layerMask, queryTriggerInteraction, b => b.SqrDistance(position) <= radius * radius).FindAll(c => c.OverlapsSphere(position, radius)).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(new List<Collider>(OverlapSphere(position, radius, layerMask, queryTriggerInteraction)), results);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Candidates(layerMask, queryTriggerInteraction, b => b.SqrDistance(position) <= radius * radius).Exists(c => c.OverlapsSphere(position, radius));
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Quaternion inverse = Quaternion.Inverse(orientation);
            Func<Vector3, Vector3> boxClosest = p =>
            {
                Vector3 l = inverse * (p - center);
                l = new Vector3(Mathf.Clamp(l.x, -halfExtents.x, halfExtents.x), Mathf.Clamp(l.y, -halfExtents.y, halfExtents.y), Mathf.Clamp(l.z, -halfExtents.z, halfExtents.z));
                return center + orientation * l;
            };
            return Candidates(layerMask, queryTriggerInteraction).FindAll(c => Touches(c, boxClosest, center)).ToArray();
        }

        static int Fill<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++)
                results[i] = found[i];
            return n;
        }

        // Whether two colliders touch. A box and a mesh are tested triangle by triangle: alternating projections stop at a
        // nearest pair of the mesh's surface near the box's centre and miss a shallow overlap at the box's edge.
        internal static bool Touches(Collider a, Collider b)
        {
            MeshCollider mesh = a as MeshCollider ?? b as MeshCollider;
            BoxCollider box = a as BoxCollider ?? b as BoxCollider;
            return mesh != null && box != null ? mesh.OverlapsBox(box) : Touches(a, b.ClosestPoint, b.bounds.center);
        }

        // Whether a collider and a convex shape (given by its closest-point function) touch: alternating
        // projections between the two meet where they overlap.
        internal static bool Touches(Collider c, Func<Vector3, Vector3> shapeClosest, Vector3 start)
        {
            Vector3 onShape = shapeClosest(start);
            // If neither test passes within 16 rounds, it reports no contact. Touching is
            // therefore decided by iteration within the two tolerances below, unlike the engine's
            // overlap tests.
            for (int i = 0; i < 16; i++)
            {
                Vector3 onCollider = c.ClosestPoint(onShape);
                Vector3 back = shapeClosest(onCollider);
                if ((back - onCollider).sqrMagnitude < 1e-8f)
                    return true;
                if ((back - onShape).sqrMagnitude < 1e-10f)
                    return false;
                onShape = back;
            }
            return false;
        }

        // Whether a capsule from a to b of radius r touches the collider. A mesh is tested triangle by triangle: alternating
        // projections stop at a nearest pair on one part of its surface and miss an overlap at another (a ledge's edge).
        internal static bool CapsuleTouches(Collider c, Vector3 a, Vector3 b, float r)
        {
            Vector3 s, q;
            MeshCollider mesh = c as MeshCollider;
            if (mesh != null && mesh.sharedMesh != null)
                return mesh.NearestToSegment(a, b, r, out s, out q);
            return Touches(c, p => PhysicsMath.CapsuleClosestPoint(a, b, r, p), (a + b) * 0.5f);
        }

        // Moves a capsule (a sphere when a == b) along dir and finds the first distance at which it touches the
        // collider: stepping through the part of the path that passes the collider's box, then halving the last step.
        internal static bool Sweep(Collider c, Vector3 a, Vector3 b, float r, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Vector3 mid = (a + b) * 0.5f;
            float reach = r + (b - a).magnitude * 0.5f;
            Bounds box = c.bounds;
            box.Expand(reach * 2f);
            float tIn, tOut;
            if (!PhysicsMath.RayBounds(new Ray(mid, dir), box, out tIn, out tOut) || tIn > maxDistance)
                return false;
            float tEnd = Mathf.Min(tOut, maxDistance);
            if (CapsuleTouches(c, a, b, r))
            {
                hit.distance = 0f;
                hit.point = Vector3.zero;
                hit.normal = -dir;
                return true;
            }
            // The contact distance comes from fixed steps followed by 16 halvings. It is known
            // only to within the last step divided by 65536, rather than worked out in closed form
            // as the engine's sweeps are.
            float step = Mathf.Max(r * 0.5f, (tEnd - tIn) / 1000f, 0.001f);
            float prev = tIn, t = tIn;
            while (true)
            {
                Vector3 o = dir * t;
                if (CapsuleTouches(c, a + o, b + o, r))
                    break;
                if (t >= tEnd)
                    return false;
                prev = t;
                t = Mathf.Min(t + step, tEnd);
            }
            for (int i = 0; i < 16; i++)
            {
                float m = (prev + t) * 0.5f;
                Vector3 o = dir * m;
                if (CapsuleTouches(c, a + o, b + o, r)) t = m; else prev = m;
            }
            Vector3 off = dir * t;
            Vector3 center, point;
            MeshCollider mesh = c as MeshCollider;
            if (mesh == null || !mesh.NearestToSegment(a + off, b + off, r, out center, out point))
            {
                center = PhysicsMath.ClosestPointOnSegment(a + off, b + off, c.ClosestPoint(mid + off));
                point = c.ClosestPoint(center);
            }
            hit.distance = t;
            hit.point = point;
            Vector3 n = center - point;
            hit.normal = n.sqrMagnitude > 1e-12f ? n.normalized : -dir;
            return true;
        }
    }
}
