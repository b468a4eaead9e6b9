// Stand-in for the engine (UnityEngine.Renderer): keeps its materials and switches; draws nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                    m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); }
        }

        // Reading material(s) gives this renderer its own copies of the shared materials, as the engine does.
        readonly System.Collections.Generic.HashSet<Material> m_Owned = new System.Collections.Generic.HashSet<Material>();

        Material Own(Material shared)
        {
            if (shared == null || m_Owned.Contains(shared))
                return shared;
            var copy = new Material(shared);
            m_Owned.Add(copy);
            return copy;
        }

        public Material material
        {
            get
            {
                if (m_Materials.Length == 0)
                    return null;
                m_Materials[0] = Own(m_Materials[0]);
                return m_Materials[0];
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                    m_Materials[i] = Own(m_Materials[i]);
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        /// <summary>
        /// Each renderer kind here takes its bounds from a MeshFilter, so a SkinnedMeshRenderer or
        /// LineRenderer without one gets a zero-size box at its position, unlike Unity, which uses
        /// their own mesh or points.
        /// </summary>
        public virtual Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                    return new Bounds(transform.position, Vector3.zero);
                Bounds local = filter.sharedMesh.bounds;
                return PhysicsMath.WorldBounds(transform, local.center, local.size);
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block = properties; }
    }
}
