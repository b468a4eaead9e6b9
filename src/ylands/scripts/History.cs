/*
 * Keeps a linear undo and redo list of history points, with a cursor on the last applied point.
 * Undo reverts the point under the cursor and then steps back. Redo steps forward and then
 * reapplies that point. Adding a point drops any redo tail before appending, and the list is
 * capped at 200 points by discarding the oldest. HistoryAtomic is the base for single reversible
 * operations.
 */
using System.Collections.Generic;
using ylands.scripts.history;

namespace ylands.scripts
{
    public class GenesysHistory
    {
        const int MaxHistorySteps = 200;

        /// <summary>
        /// Index of the most recently applied point. A value of -1 means there is nothing left to
        /// undo, which is also the starting value.
        /// </summary>
        int m_currentHistoryPoint;
        List<HistoryPoint> m_historyPoints;

        public GenesysHistory()
        {
            m_historyPoints = new List<HistoryPoint>();
            m_currentHistoryPoint = -1;
        }

        public List<HistoryPoint> GetHistoryPoints()
        {
            return m_historyPoints;
        }

        public bool CanUndo()
        {
            return m_currentHistoryPoint >= 0;
        }

        public bool CanRedo()
        {
            return m_currentHistoryPoint < (m_historyPoints.Count - 1);
        }

        public void Undo()
        {
            if (!this.CanUndo())
                return;

            m_historyPoints[m_currentHistoryPoint--].Undo();
        }

        public void Redo()
        {
            if (!this.CanRedo())
                return;

            m_historyPoints[++m_currentHistoryPoint].Redo();
        }

        internal void AddHistoryPoint(HistoryPoint historyPoint)
        {
            // cut out all redo points
            if (m_currentHistoryPoint < m_historyPoints.Count - 1)
                m_historyPoints.RemoveRange(m_currentHistoryPoint + 1, m_historyPoints.Count - m_currentHistoryPoint - 1);

            m_historyPoints.Add(historyPoint);

            // Example: with 200 points and the cursor at 199, adding a point makes the count 201.
            // Index 0 is then removed, and the cursor stays at 199, which now names the new point.
            if (m_historyPoints.Count > MaxHistorySteps)
            {
                m_historyPoints.RemoveAt(0);
            }
            else
            {
                m_currentHistoryPoint++;
            }
        }
    }

    public abstract class HistoryAtomic
    {
        public abstract void Undo();

        public abstract void Redo();
    }
}
