// Stand-in for the Voronoi library's site lookup: the sites bucketed in square cells of about two
// sites each, so that a cell is built from the sites nearest to it first.
using System.Collections.Generic;
using UnityEngine;

namespace Delaunay
{
    sealed class SiteGrid
    {
        readonly Vector2 m_Origin;
        readonly int m_Columns, m_Rows;
        readonly List<Site>[] m_Cells;

        public readonly float CellSize;
        // The largest weight difference between two sites (it moves a bisector).
        public readonly float WeightSpread;

        public int MaxRing { get { return Mathf.Max(m_Columns, m_Rows); } }

        public SiteGrid(List<Site> sites)
        {
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            float minWeight = float.MaxValue, maxWeight = float.MinValue;
            foreach (Site site in sites)
            {
                min = Vector2.Min(min, site.Coord);
                max = Vector2.Max(max, site.Coord);
                minWeight = Mathf.Min(minWeight, site.Weight);
                maxWeight = Mathf.Max(maxWeight, site.Weight);
            }
            m_Origin = min;
            WeightSpread = sites.Count > 0 ? maxWeight - minWeight : 0f;
            Vector2 size = sites.Count > 0 ? max - min : Vector2.zero;
            CellSize = Mathf.Max(Mathf.Sqrt(2f * size.x * size.y / Mathf.Max(1, sites.Count)), Mathf.Max(size.x, size.y) / 1024f, 1e-3f);
            m_Columns = Mathf.FloorToInt(size.x / CellSize) + 1;
            m_Rows = Mathf.FloorToInt(size.y / CellSize) + 1;
            m_Cells = new List<Site>[m_Columns * m_Rows];
            foreach (Site site in sites)
            {
                int index = Column(site.Coord) + Row(site.Coord) * m_Columns;
                (m_Cells[index] ?? (m_Cells[index] = new List<Site>())).Add(site);
            }
        }

        int Column(Vector2 p) { return Mathf.Clamp(Mathf.FloorToInt((p.x - m_Origin.x) / CellSize), 0, m_Columns - 1); }
        int Row(Vector2 p) { return Mathf.Clamp(Mathf.FloorToInt((p.y - m_Origin.y) / CellSize), 0, m_Rows - 1); }

        // The sites in the cells ring cells away (in rows or columns) from the cell of point.
        public IEnumerable<Site> Ring(Vector2 point, int ring)
        {
            int column = Column(point), row = Row(point);
            for (int y = row - ring; y <= row + ring; y++)
            {
                if (y < 0 || y >= m_Rows) continue;
                bool edgeRow = y == row - ring || y == row + ring;
                for (int x = column - ring; x <= column + ring; x += edgeRow || ring == 0 ? 1 : 2 * ring)
                {
                    if (x < 0 || x >= m_Columns) continue;
                    List<Site> cell = m_Cells[x + y * m_Columns];
                    if (cell != null)
                        foreach (Site site in cell)
                            yield return site;
                }
            }
        }
    }
}
