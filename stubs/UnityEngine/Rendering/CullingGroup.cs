// Stand-in for the engine (UnityEngine.CullingGroup): tests its bounding spheres against the target camera's view.
namespace UnityEngine
{
    public class CullingGroup : System.IDisposable
    {
        BoundingSphere[] m_Spheres = new BoundingSphere[0];
        int m_Count;
        float[] m_Distances = new float[0];
        Transform m_ReferencePoint;

        public Camera targetCamera { get; set; }

        public void SetBoundingSpheres(BoundingSphere[] array) { m_Spheres = array; }
        public void SetBoundingSphereCount(int count) { m_Count = count; }
        public void SetBoundingDistances(float[] distances) { m_Distances = distances; }
        public void SetDistanceReferencePoint(Transform transform) { m_ReferencePoint = transform; }

        /// <summary>
        /// Computed on each call from the camera's current pose, where Unity reports the camera's
        /// last culling pass, refreshed only as it renders.
        /// </summary>
        public bool IsVisible(int index)
        {
            if (targetCamera == null)
                return false;
            BoundingSphere s = m_Spheres[index];
            Vector3 v = targetCamera.WorldToViewportPoint(s.position);
            if (v.z + s.radius < targetCamera.nearClipPlane || v.z - s.radius > targetCamera.farClipPlane)
                return false;
            // The sphere's radius as a share of the view's size at its distance, widening the 0..1 window.
            Vector3 edge = targetCamera.WorldToViewportPoint(s.position + targetCamera.transform.up * s.radius);
            float margin = Mathf.Abs(edge.y - v.y) + (v.z <= 0f ? 1f : 0f);
            return v.x >= -margin && v.x <= 1f + margin && v.y >= -margin && v.y <= 1f + margin;
        }

        public int QueryIndices(bool visible, int[] result, int firstIndex) { return QueryIndices(visible, -1, result, firstIndex); }

        // Indices whose visibility matches, at the given distance band (-1 for any), written from firstIndex.
        public int QueryIndices(bool visible, int distanceIndex, int[] result, int firstIndex)
        {
            int found = 0;
            for (int i = firstIndex; i < m_Count && found < result.Length; i++)
            {
                if (IsVisible(i) != visible)
                    continue;
                if (distanceIndex >= 0 && GetDistance(i) != distanceIndex)
                    continue;
                result[found++] = i;
            }
            return found;
        }

        public int GetDistance(int index)
        {
            if (m_ReferencePoint == null)
                return 0;
            float d = Vector3.Distance(m_ReferencePoint.position, m_Spheres[index].position) - m_Spheres[index].radius;
            for (int band = 0; band < m_Distances.Length; band++)
                if (d <= m_Distances[band])
                    return band;
            return m_Distances.Length;
        }

        public void Dispose() { }
    }
}
