/*
 * A list of breadcrumb points with a cursor index that state path following walks forward.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    public class YPathToFollow
    {
        public int _currentBreadId = 0;
        public List<Vector3> _breads = null;

        public YPathToFollow()
        {
            _currentBreadId = 0;
            _breads = new List<Vector3>();
        }

        public void ToNextBread()
        {
            _currentBreadId++;
        }

        public Vector3 NextBread
        {
            // Clamps to the last point, so at the end of the path NextBread equals CurrentBread.
            get{ return _breads[Mathf.Min(_currentBreadId + 1, _breads.Count - 1)];}
        }

        public Vector3 CurrentBread
        {
            // Indexes the list without a check, so callers test IsInTheEnd first.
            get { return _breads[_currentBreadId]; }
        }

        public bool IsInTheEnd()
        {
            if (_breads == null)
            {
                return true;
            }
            return _currentBreadId >= _breads.Count;
        }

        /// <summary>
        /// Finds the breadcrumb nearest the position by squared distance and puts the cursor one
        /// past it. If the nearest is index 3, the cursor becomes 4. If the nearest is the last
        /// point, the cursor equals Count and IsInTheEnd becomes true.
        /// </summary>
        public void UpdateToPosition(Vector3 position)
        {
            float bestDistance = float.MaxValue;
            int bestIndex = int.MaxValue;
            for (int i = 0; i < _breads.Count; ++i)
            {
                float sqrDist = Vector3.SqrMagnitude(position - _breads[i]);
                if (sqrDist < bestDistance)
                {
                    bestDistance = sqrDist;
                    bestIndex = i;
                }
            }

            // When the nearest point is index 0, or the list is empty, the cursor is left where it
            // was.
            if (bestIndex > 0)
            {
                _currentBreadId = bestIndex + 1;
            }
        }
    }
}
