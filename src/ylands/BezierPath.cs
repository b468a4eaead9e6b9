using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// A chain of cubic Bezier curves through camera views (position and rotation): Interpolate
    /// places the control points so the path passes through every view, GetDrawingPoints1 samples
    /// it at a fixed number of points per curve. Rotations turn evenly between the views.
    /// </summary>
    public class BezierPath
    {
        private const int SEGMENTS_PER_CURVE = 10;

        private readonly List<Tuple<Vector3, Quaternion>> _controlPoints = new List<Tuple<Vector3, Quaternion>>();
        private int _curveCount;

        /// <summary>
        /// Each view gets two tangent points; scale (0 to 1) sets how far they reach towards the
        /// neighbouring views, so 0 gives straight lines.
        /// </summary>
        public void Interpolate(List<Tuple<Vector3, Quaternion>> segmentPoints, float scale)
        {
            _controlPoints.Clear();
            _curveCount = 0;
            if (segmentPoints.Count < 2)
                return;

            int last = segmentPoints.Count - 1;
            for (int i = 0; i <= last; i++)
            {
                Tuple<Vector3, Quaternion> view = segmentPoints[i];
                if (i == 0)
                {
                    Vector3 tangent = segmentPoints[1].first - view.first;
                    _controlPoints.Add(view);
                    _controlPoints.Add(Tuple.Create(view.first + scale * tangent, view.second));
                }
                else if (i == last)
                {
                    Vector3 tangent = view.first - segmentPoints[i - 1].first;
                    _controlPoints.Add(Tuple.Create(view.first - scale * tangent, view.second));
                    _controlPoints.Add(view);
                }
                else
                {
                    Vector3 prev = segmentPoints[i - 1].first;
                    Vector3 next = segmentPoints[i + 1].first;
                    Vector3 tangent = (next - prev).normalized;
                    _controlPoints.Add(Tuple.Create(view.first - scale * tangent * (view.first - prev).magnitude, view.second));
                    _controlPoints.Add(view);
                    _controlPoints.Add(Tuple.Create(view.first + scale * tangent * (next - view.first).magnitude, view.second));
                }
            }
            _curveCount = (_controlPoints.Count - 1) / 3;
        }

        /// <summary>
        /// The path sampled from its first view to its last, both included.
        /// </summary>
        public List<Tuple<Vector3, Quaternion>> GetDrawingPoints1()
        {
            var drawingPoints = new List<Tuple<Vector3, Quaternion>>();
            for (int curveIndex = 0; curveIndex < _curveCount; curveIndex++)
            {
                if (curveIndex == 0)
                    drawingPoints.Add(CalculateBezierPoint(curveIndex, 0f));

                for (int j = 1; j <= SEGMENTS_PER_CURVE; j++)
                    drawingPoints.Add(CalculateBezierPoint(curveIndex, j / (float)SEGMENTS_PER_CURVE));
            }
            return drawingPoints;
        }

        private Tuple<Vector3, Quaternion> CalculateBezierPoint(int curveIndex, float t)
        {
            int nodeIndex = curveIndex * 3;
            Vector3 p0 = _controlPoints[nodeIndex].first;
            Vector3 p1 = _controlPoints[nodeIndex + 1].first;
            Vector3 p2 = _controlPoints[nodeIndex + 2].first;
            Vector3 p3 = _controlPoints[nodeIndex + 3].first;

            float u = 1f - t;
            Vector3 position = u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
            Quaternion rotation = Quaternion.Slerp(_controlPoints[nodeIndex].second, _controlPoints[nodeIndex + 3].second, t);
            return Tuple.Create(position, rotation);
        }
    }
}
