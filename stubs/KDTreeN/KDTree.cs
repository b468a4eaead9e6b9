// Stand-in for KDTreeN.KDTree<T>: points of a fixed dimension with their values; the nearest ones
// to a point are found through a k-d tree that is rebuilt on the first search after points were added.
using System.Collections.Generic;

namespace KDTreeN
{
    public class KDTree<T>
    {
        class Node
        {
            public int Index;
            public int Axis;
            public Node Left, Right;
        }

        readonly int m_Dimensions;
        readonly List<float[]> m_Points = new List<float[]>();
        readonly List<T> m_Values = new List<T>();
        Node m_Root;
        bool m_Dirty;

        public KDTree(int dimensions)
        {
            m_Dimensions = dimensions;
        }

        public void AddPoint(float[] point, T value)
        {
            m_Points.Add((float[])point.Clone());
            m_Values.Add(value);
            m_Dirty = true;
        }

        public void NearestNeighbors(float[] point, int count, NearestNeighbour<T> result)
        {
            if (m_Dirty)
            {
                var indices = new List<int>(m_Points.Count);
                for (int i = 0; i < m_Points.Count; i++)
                    indices.Add(i);
                m_Root = Build(indices, 0, indices.Count, 0);
                m_Dirty = false;
            }
            result.Begin(count);
            Search(m_Root, point, result);
        }

        Node Build(List<int> indices, int from, int to, int depth)
        {
            if (from >= to)
                return null;
            int axis = depth % m_Dimensions;
            indices.Sort(from, to - from, Comparer<int>.Create((a, b) => m_Points[a][axis].CompareTo(m_Points[b][axis])));
            int mid = (from + to) / 2;
            return new Node
            {
                Index = indices[mid],
                Axis = axis,
                Left = Build(indices, from, mid, depth + 1),
                Right = Build(indices, mid + 1, to, depth + 1),
            };
        }

        void Search(Node node, float[] point, NearestNeighbour<T> result)
        {
            if (node == null)
                return;
            float[] p = m_Points[node.Index];
            float distance = 0;
            for (int i = 0; i < m_Dimensions; i++)
                distance += (p[i] - point[i]) * (p[i] - point[i]);
            result.Offer(distance, m_Values[node.Index]);

            float delta = point[node.Axis] - p[node.Axis];
            Node near = delta < 0 ? node.Left : node.Right;
            Node far = delta < 0 ? node.Right : node.Left;
            Search(near, point, result);
            if (delta * delta < result.WorstDistance)
                Search(far, point, result);
        }
    }
}
