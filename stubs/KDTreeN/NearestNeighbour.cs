// Stand-in for KDTreeN.NearestNeighbour<T>: the result of a search, the nearest values first,
// walked with MoveNext/Current and reused from search to search.
using System.Collections.Generic;

namespace KDTreeN
{
    public class NearestNeighbour<T>
    {
        readonly List<float> m_Distances = new List<float>();
        readonly List<T> m_Values = new List<T>();
        int m_Count;
        int m_Position = -1;

        public T Current { get { return m_Values[m_Position]; } }

        public bool MoveNext()
        {
            if (m_Position + 1 >= m_Values.Count)
                return false;
            m_Position++;
            return true;
        }

        /// <summary> Lets go of the values of the last search. </summary>
        public void Dispose()
        {
            Begin(0);
        }

        internal float WorstDistance
        {
            get { return m_Values.Count < m_Count ? float.MaxValue : m_Distances[m_Distances.Count - 1]; }
        }

        internal void Begin(int count)
        {
            m_Count = count;
            m_Distances.Clear();
            m_Values.Clear();
            m_Position = -1;
        }

        internal void Offer(float distance, T value)
        {
            if (m_Count <= 0 || (m_Values.Count == m_Count && distance >= WorstDistance))
                return;
            int at = m_Distances.Count;
            while (at > 0 && m_Distances[at - 1] > distance)
                at--;
            m_Distances.Insert(at, distance);
            m_Values.Insert(at, value);
            if (m_Values.Count > m_Count)
            {
                m_Distances.RemoveAt(m_Count);
                m_Values.RemoveAt(m_Count);
            }
        }
    }
}
