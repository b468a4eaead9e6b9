// Stand-in for the Voronoi library's site: a point with its cell polygon (counter-clockwise) and
// the sites whose bisectors bound that cell.
using System.Collections.Generic;
using UnityEngine;

namespace Delaunay
{
    public class Site
    {
        public readonly Vector2 Coord;
        readonly float m_Weight;
        List<Vector2> m_Region;
        List<Site> m_EdgeSites;
        Rect m_RegionBounds;
        SiteGrid m_Grid;

        internal float Weight { get { return m_Weight; } }

        internal Site(Vector2 coord, float weight)
        {
            Coord = coord;
            m_Weight = weight;
        }

        public List<Vector2> Region(Rect clippingBounds)
        {
            if (m_Region == null || m_RegionBounds != clippingBounds)
                Build(null, clippingBounds);
            return m_Region;
        }

        public List<Site> NeighborSites()
        {
            var result = new List<Site>();
            if (m_EdgeSites != null)
                foreach (Site s in m_EdgeSites)
                    if (s != null && !result.Contains(s)) result.Add(s);
            return result;
        }

        // Clips the bounds by the sites around, ring of grid cells by ring of grid cells, until no
        // further site can cut the cell.
        internal void Build(SiteGrid grid, Rect bounds)
        {
            if (grid != null) m_Grid = grid;
            m_RegionBounds = bounds;
            var poly = new List<Vector2> { new Vector2(bounds.xMin, bounds.yMin), new Vector2(bounds.xMax, bounds.yMin), new Vector2(bounds.xMax, bounds.yMax), new Vector2(bounds.xMin, bounds.yMax) };
            var edgeSites = new List<Site> { null, null, null, null };
            if (m_Grid != null)
                for (int ring = 0; ring <= m_Grid.MaxRing && (ring < 2 || (ring - 1) * m_Grid.CellSize < Reach(poly, m_Grid.WeightSpread)); ring++)
                    foreach (Site other in m_Grid.Ring(Coord, ring))
                        if (other != this && other.Coord != Coord)
                            Clip(poly, edgeSites, other);
            m_Region = poly;
            m_EdgeSites = edgeSites;
        }

        // How far another site can be and its bisector still cut the polygon: with R the farthest
        // vertex, a site at distance D cuts nothing once D * D - spread >= 2 * R * D.
        float Reach(List<Vector2> poly, float spread)
        {
            float r = 0f;
            foreach (Vector2 v in poly) r = Mathf.Max(r, (v - Coord).magnitude);
            return r + Mathf.Sqrt(r * r + spread);
        }

        // Keeps the part of the polygon nearer (in power distance) to this site than to other;
        // edge i runs from vertex i to vertex i+1 and remembers the site that made it.
        void Clip(List<Vector2> poly, List<Site> edgeSites, Site other)
        {
            Vector2 d = other.Coord - Coord;
            // Points p with dot(p, d) <= c lie on this site's side of the power bisector.
            float c = (other.Coord.sqrMagnitude - Coord.sqrMagnitude - (other.m_Weight - m_Weight)) * 0.5f;
            int n = poly.Count;
            bool anyOut = false;
            for (int i = 0; i < n && !anyOut; i++) anyOut = Vector2.Dot(poly[i], d) > c;
            if (!anyOut) return;
            var newPoly = new List<Vector2>();
            var newEdges = new List<Site>();
            for (int i = 0; i < n; i++)
            {
                Vector2 a = poly[i], b = poly[(i + 1) % n];
                float da = Vector2.Dot(a, d) - c, db = Vector2.Dot(b, d) - c;
                if (da <= 0f)
                {
                    newPoly.Add(a);
                    newEdges.Add(edgeSites[i]);
                }
                if ((da <= 0f) != (db <= 0f))
                {
                    Vector2 cut = a + (b - a) * (da / (da - db));
                    newPoly.Add(cut);
                    // Leaving the kept side: the next edge runs along the bisector.
                    newEdges.Add(da <= 0f ? other : edgeSites[i]);
                }
            }
            poly.Clear(); poly.AddRange(newPoly);
            edgeSites.Clear(); edgeSites.AddRange(newEdges);
        }
    }
}
