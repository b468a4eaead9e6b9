// Stand-in for the engine (UnityEngine.LODGroup / LOD): keeps its levels of detail; the first level is shown.
namespace UnityEngine
{
    public enum LODFadeMode { None = 0, CrossFade = 1, SpeedTree = 2 }

    public struct LOD
    {
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
            fadeTransitionWidth = 0f;
        }

        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;
    }

    public class LODGroup : Component
    {
        LOD[] m_LODs = new LOD[0];

        public bool enabled { get; set; } = true;
        public LODFadeMode fadeMode { get; set; }
        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; } = 1f;
        public int forcedLOD { get; private set; } = -1;

        public LOD[] GetLODs() { return (LOD[])m_LODs.Clone(); }
        public void SetLODs(LOD[] lods) { m_LODs = (LOD[])lods.Clone(); }
        /// <summary>
        /// Only the index is stored and the first level is still the one shown, unlike the engine,
        /// which renders the forced level and goes back to automatic choice for a negative index.
        /// </summary>
        public void ForceLOD(int index) { forcedLOD = index; }

        public void RecalculateBounds()
        {
            bool any = false;
            var b = new Bounds();
            foreach (var lod in m_LODs)
            {
                if (lod.renderers == null)
                    continue;
                foreach (var r in lod.renderers)
                {
                    if (r == null)
                        continue;
                    if (!any) { b = r.bounds; any = true; }
                    else b.Encapsulate(r.bounds);
                }
            }
            localReferencePoint = transform.InverseTransformPoint(b.center);
            size = Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z));
        }
    }
}
