// Stand-in for the engine: the geometry the physics queries and renderers use (ray against sphere, box, capsule, triangle;
// closest points; world boxes).
namespace UnityEngine
{
    internal static class PhysicsMath
    {
        // First t where the ray enters the sphere; a ray starting inside does not hit it, as the engine does.
        public static bool RaySphere(Ray ray, Vector3 c, float r, out float t)
        {
            Vector3 m = ray.origin - c;
            float b = Vector3.Dot(m, ray.direction);
            float cc = m.sqrMagnitude - r * r;
            t = 0f;
            if (cc <= 0f)
                return false;
            if (b > 0f)
                return false;
            float disc = b * b - cc;
            if (disc < 0f)
                return false;
            t = -b - Mathf.Sqrt(disc);
            return true;
        }

        // Slab test of a ray against the box -e..e; axis is the face the ray enters by. A ray starting inside does not hit it.
        public static bool RayBox(Vector3 o, Vector3 d, Vector3 e, out float t, out int axis)
        {
            float tMin = 0f, tMax = float.MaxValue;
            t = 0f;
            axis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -e[i] || o[i] > e[i])
                        return false;
                    continue;
                }
                float inv = 1f / d[i];
                float t1 = (-e[i] - o[i]) * inv, t2 = (e[i] - o[i]) * inv;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tMin) { tMin = t1; axis = i; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax)
                    return false;
            }
            t = tMin;
            return tMin > 0f;
        }

        // World bounds of a box in the transform's space.
        public static Bounds WorldBounds(Transform t, Vector3 localCenter, Vector3 localSize)
        {
            var b = new Bounds(t.TransformPoint(localCenter), Vector3.zero);
            Vector3 e = localSize * 0.5f;
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(localCenter + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }

        // Where the ray is inside the box b (the part from tMin to tMax of it), if anywhere.
        public static bool RayBounds(Ray ray, Bounds b, out float tMin, out float tMax)
        {
            tMin = 0f;
            tMax = float.MaxValue;
            Vector3 o = ray.origin - b.center, d = ray.direction, e = b.extents;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -e[i] || o[i] > e[i])
                        return false;
                    continue;
                }
                float inv = 1f / d[i];
                float t1 = (-e[i] - o[i]) * inv, t2 = (e[i] - o[i]) * inv;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                    return false;
            }
            return true;
        }

        // Möller–Trumbore: distance along the ray and the barycentric weights of b and c.
        public static bool RayTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float t, out float u, out float v)
        {
            t = u = v = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-12f)
                return false;
            float inv = 1f / det;
            Vector3 s = ray.origin - a;
            u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f)
                return false;
            Vector3 q = Vector3.Cross(s, e1);
            v = Vector3.Dot(ray.direction, q) * inv;
            if (v < 0f || u + v > 1f)
                return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }

        public static Vector3 ClosestPointOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            if (len < 1e-12f)
                return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        // Whether triangle abc meets the box of half size h centred on the origin: no separating axis among the box's three,
        // the triangle's normal and the nine crosses of box axes and triangle edges.
        public static bool BoxTriangle(Vector3 h, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3[] edges = { b - a, c - b, a - c }, box = { Vector3.right, Vector3.up, Vector3.forward };
            var axes = new System.Collections.Generic.List<Vector3>(box) { Vector3.Cross(edges[0], edges[1]) };
            foreach (Vector3 u in box)
                foreach (Vector3 e in edges)
                    axes.Add(Vector3.Cross(u, e));
            foreach (Vector3 n in axes)
            {
                float pa = Vector3.Dot(n, a), pb = Vector3.Dot(n, b), pc = Vector3.Dot(n, c);
                float r = h.x * Mathf.Abs(n.x) + h.y * Mathf.Abs(n.y) + h.z * Mathf.Abs(n.z);
                if (Mathf.Min(pa, Mathf.Min(pb, pc)) > r || Mathf.Max(pa, Mathf.Max(pb, pc)) < -r)
                    return false;
            }
            return true;
        }

        // Ericson's closest point on triangle abc to p.
        public static Vector3 ClosestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        // The nearest points c1 on segment p1q1 and c2 on segment p2q2 (Ericson).
        public static void SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r);
            if (a < 1e-12f || e < 1e-12f)
            {
                c1 = a < 1e-12f ? p1 : ClosestPointOnSegment(p1, q1, p2);
                c2 = ClosestPointOnSegment(p2, q2, c1);
                return;
            }
            float c = Vector3.Dot(d1, r), b = Vector3.Dot(d1, d2), denom = a * e - b * b;
            float s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
            float t = (b * s + f) / e;
            if (t < 0f || t > 1f)
            {
                t = Mathf.Clamp01(t);
                s = Mathf.Clamp01((b * t - c) / a);
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // The nearest points s on segment pq and t on triangle abc: where the segment passes through the triangle, else the
        // nearest of the segment's ends to the triangle and of the segment to the triangle's edges.
        public static void SegmentTriangle(Vector3 p, Vector3 q, Vector3 a, Vector3 b, Vector3 c, out Vector3 s, out Vector3 t)
        {
            float len = (q - p).magnitude, at, u, v;
            if (len > 1e-6f && RayTriangle(new Ray(p, q - p), a, b, c, out at, out u, out v) && at <= len)
            {
                s = t = p + (q - p) * (at / len);
                return;
            }
            s = q;
            t = ClosestPointOnTriangle(q, a, b, c);
            Vector3[] corners = { a, b, c };
            for (int i = 0; i < 4; i++)
            {
                Vector3 s1 = p, t1;
                if (i == 3)
                    t1 = ClosestPointOnTriangle(p, a, b, c);
                else
                    SegmentSegment(p, q, corners[i], corners[(i + 1) % 3], out s1, out t1);
                if ((s1 - t1).sqrMagnitude < (s - t).sqrMagnitude)
                {
                    s = s1;
                    t = t1;
                }
            }
        }

        // The end points and radius of a capsule in world space.
        public static void CapsuleWorld(Transform t, Vector3 center, float radius, float height, int direction, out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = t.lossyScale;
            float axisScale = Mathf.Abs(s[direction]);
            r = radius * Mathf.Max(Mathf.Abs(s[(direction + 1) % 3]), Mathf.Abs(s[(direction + 2) % 3]));
            float half = Mathf.Max(0f, height * axisScale * 0.5f - r);
            Vector3 axis = Vector3.zero;
            axis[direction] = 1f;
            Vector3 c = t.TransformPoint(center);
            Vector3 w = t.rotation * axis * half;
            a = c - w;
            b = c + w;
        }

        public static Bounds CapsuleBounds(Vector3 a, Vector3 b, float r)
        {
            var box = new Bounds(a, Vector3.one * (2f * r));
            box.Encapsulate(new Bounds(b, Vector3.one * (2f * r)));
            return box;
        }

        public static Vector3 CapsuleClosestPoint(Vector3 a, Vector3 b, float r, Vector3 p)
        {
            Vector3 q = ClosestPointOnSegment(a, b, p);
            Vector3 d = p - q;
            return d.sqrMagnitude <= r * r ? p : q + d.normalized * r;
        }

        // The capsule is the union of its two end spheres and the cylinder between them.
        public static bool RayCapsule(Ray ray, Vector3 a, Vector3 b, float r, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            if ((ClosestPointOnSegment(a, b, ray.origin) - ray.origin).sqrMagnitude <= r * r)
                return false;
            float best = float.MaxValue;
            float t;
            if (RaySphere(ray, a, r, out t) && t < best) best = t;
            if (RaySphere(ray, b, r, out t) && t < best) best = t;
            Vector3 axis = b - a;
            float len = axis.magnitude;
            if (len > 1e-6f)
            {
                Vector3 n = axis / len;
                Vector3 m = ray.origin - a;
                Vector3 dPerp = ray.direction - n * Vector3.Dot(ray.direction, n);
                Vector3 mPerp = m - n * Vector3.Dot(m, n);
                float qa = dPerp.sqrMagnitude, qb = 2f * Vector3.Dot(mPerp, dPerp), qc = mPerp.sqrMagnitude - r * r;
                if (qa > 1e-12f)
                {
                    float disc = qb * qb - 4f * qa * qc;
                    if (disc >= 0f)
                    {
                        t = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
                        float along = Vector3.Dot(m + ray.direction * t, n);
                        if (t >= 0f && along >= 0f && along <= len && t < best) best = t;
                    }
                }
            }
            if (best == float.MaxValue || best > maxDistance)
                return false;
            hit.distance = best;
            hit.point = ray.GetPoint(best);
            Vector3 normal = hit.point - ClosestPointOnSegment(a, b, hit.point);
            hit.normal = normal.sqrMagnitude > 1e-12f ? normal.normalized : -ray.direction;
            return true;
        }
    }
}
