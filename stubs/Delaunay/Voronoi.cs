// Stand-in for the Voronoi library's Voronoi diagram: each site's cell is the bounds rectangle
// clipped by the (power) bisectors to the other sites; weights shift a bisector as in a power diagram.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delaunay
{
    public class Voronoi
    {
        readonly List<Site> m_Sites = new List<Site>();
        readonly Rect m_Bounds;
        readonly int m_Seed;
        readonly float m_MinY, m_MaxY;

        public event Action<float> OnVoronoiProgress;

        public Voronoi(List<Vector2> points, List<int> weights, Rect plotBounds, int seed, float minY, float maxY)
        {
            for (int i = 0; i < points.Count; i++)
                m_Sites.Add(new Site(points[i], weights != null && i < weights.Count ? weights[i] : 0));
            m_Bounds = plotBounds;
            m_Seed = seed;
            m_MinY = minY;
            m_MaxY = maxY;
        }

        public List<Site> Sites() { return m_Sites; }

        // Builds every cell against the plot bounds, reporting progress by the sites' height in
        // [minY, maxY] as they are done in that order.
        public void StartCreatingVoronoi()
        {
            var order = new List<Site>(m_Sites);
            order.Sort((a, b) => a.Coord.y.CompareTo(b.Coord.y));
            var grid = new SiteGrid(m_Sites);
            foreach (Site site in order)
            {
                site.Build(grid, m_Bounds);
                if (OnVoronoiProgress != null)
                    OnVoronoiProgress(m_MaxY > m_MinY ? Mathf.Clamp01((site.Coord.y - m_MinY) / (m_MaxY - m_MinY)) : 1f);
            }
        }

        // Lloyd relaxation: moves each site towards its cell's centroid by at most maxMove, steps
        // times, without weights, and returns the diagram built on the moved sites.
        public static Voronoi RelaxBounded(Voronoi voronoi, int steps, int seed, float maxMove)
        {
            for (int step = 0; step < steps; step++)
            {
                var points = new List<Vector2>();
                foreach (Site site in voronoi.m_Sites)
                {
                    List<Vector2> region = site.Region(voronoi.m_Bounds);
                    Vector2 target = region.Count > 2 ? Centroid(region) : site.Coord;
                    Vector2 move = target - site.Coord;
                    if (move.magnitude > maxMove) move = move.normalized * maxMove;
                    points.Add(site.Coord + move);
                }
                voronoi = new Voronoi(points, null, voronoi.m_Bounds, seed, voronoi.m_MinY, voronoi.m_MaxY);
                voronoi.StartCreatingVoronoi();
            }
            return voronoi;
        }

        static Vector2 Centroid(List<Vector2> polygon)
        {
            float area = 0f, cx = 0f, cy = 0f;
            for (int i = 0; i < polygon.Count; i++)
            {
                Vector2 a = polygon[i], b = polygon[(i + 1) % polygon.Count];
                float cross = a.x * b.y - b.x * a.y;
                area += cross;
                cx += (a.x + b.x) * cross;
                cy += (a.y + b.y) * cross;
            }
            if (Mathf.Abs(area) < 1e-6f) return polygon[0];
            return new Vector2(cx / (3f * area), cy / (3f * area));
        }
    }
}
