/*
 * Draws the twelve edges of an axis-aligned box as Gizmos lines, in the current Gizmos color and
 * matrix. The corner names do not match the axes. The first four points lie on the min-y face and
 * the last four on the max-y face. The corners are joined around each face, then between the
 * faces.
 */
using UnityEngine;

namespace ylands
{
    public static class GizmosUtil
    {

        public static void DrawWireCube(Bounds bounds)
        {
            // Within each face, corners run through x/z pairs (min,min), (min,max), (max,max),
            // (max,min), so each corner shares an edge with the next.
            Vector3 v3FrontTopLeft = new Vector3(bounds.min.x, bounds.min.y, bounds.min.z);
            Vector3 v3FrontTopRight = new Vector3(bounds.min.x, bounds.min.y, bounds.max.z);
            Vector3 v3FrontBottomLeft = new Vector3(bounds.max.x, bounds.min.y, bounds.max.z);
            Vector3 v3FrontBottomRight = new Vector3(bounds.max.x, bounds.min.y, bounds.min.z);
            Vector3 v3BackTopLeft = new Vector3(bounds.min.x, bounds.max.y, bounds.min.z);
            Vector3 v3BackTopRight = new Vector3(bounds.min.x, bounds.max.y, bounds.max.z);
            Vector3 v3BackBottomLeft = new Vector3(bounds.max.x, bounds.max.y, bounds.max.z);
            Vector3 v3BackBottomRight = new Vector3(bounds.max.x, bounds.max.y, bounds.min.z);
            Gizmos.DrawLine(v3FrontTopLeft, v3FrontTopRight);
            Gizmos.DrawLine(v3FrontTopRight, v3FrontBottomLeft);
            Gizmos.DrawLine(v3FrontBottomLeft, v3FrontBottomRight);
            // This line closes the first face's rectangle back to its first corner.
            Gizmos.DrawLine(v3FrontBottomRight, v3FrontTopLeft);
            Gizmos.DrawLine(v3BackTopLeft, v3BackTopRight);
            Gizmos.DrawLine(v3BackTopRight, v3BackBottomLeft);
            Gizmos.DrawLine(v3BackBottomLeft, v3BackBottomRight);
            Gizmos.DrawLine(v3BackBottomRight, v3BackTopLeft);
            // These four vertical edges join matching corners. For min (0,0,0) and max (1,2,3),
            // the first runs from (0,0,0) to (0,2,0).
            Gizmos.DrawLine(v3FrontTopLeft, v3BackTopLeft);
            Gizmos.DrawLine(v3FrontTopRight, v3BackTopRight);
            Gizmos.DrawLine(v3FrontBottomLeft, v3BackBottomLeft);
            Gizmos.DrawLine(v3FrontBottomRight, v3BackBottomRight);
        }
    }
}
