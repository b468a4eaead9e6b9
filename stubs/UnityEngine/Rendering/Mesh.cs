// Stand-in for the engine (UnityEngine.Mesh): keeps vertices, sub-mesh indices and vertex data; normals and bounds are computed for real.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        internal Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        internal Vector2[] m_UV = new Vector2[0];
        Color[] m_Colors = new Color[0];
        internal readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        readonly List<MeshTopology> m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };

        // Instantiate gives a mesh with its own data.
        internal override Object CloneAsset()
        {
            var copy = new Mesh { name = name, bounds = bounds };
            copy.m_Vertices = m_Vertices;
            copy.m_Normals = m_Normals;
            copy.m_Tangents = m_Tangents;
            copy.m_UV = m_UV;
            copy.m_Colors = m_Colors;
            copy.m_SubMeshes.Clear();
            copy.m_SubMeshes.AddRange(m_SubMeshes);
            copy.m_Topologies.Clear();
            copy.m_Topologies.AddRange(m_Topologies);
            return copy;
        }

        public Bounds bounds { get; set; }
        public int vertexCount => m_Vertices.Length;

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }
        public Vector4[] tangents { get { return (Vector4[])m_Tangents.Clone(); } set { m_Tangents = (Vector4[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])value.Clone(); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = (Color[])value.Clone(); } }

        public Color32[] colors32
        {
            get
            {
                var result = new Color32[m_Colors.Length];
                for (int i = 0; i < result.Length; i++)
                    result[i] = m_Colors[i];
                return result;
            }
            set
            {
                m_Colors = new Color[value.Length];
                for (int i = 0; i < value.Length; i++)
                    m_Colors[i] = value[i];
            }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count > value && m_SubMeshes.Count > 1)
                {
                    m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                    m_Topologies.RemoveAt(m_Topologies.Count - 1);
                }
                while (m_SubMeshes.Count < value)
                {
                    m_SubMeshes.Add(new int[0]);
                    m_Topologies.Add(MeshTopology.Triangles);
                }
            }
        }

        // All sub-meshes' triangles in one list, as the engine answers.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < m_SubMeshes.Count; i++)
                    if (m_Topologies[i] == MeshTopology.Triangles)
                        all.AddRange(m_SubMeshes[i]);
                return all.ToArray();
            }
            set
            {
                subMeshCount = 1;
                SetTriangles(value, 0);
            }
        }

        public void Clear() { Clear(true); }

        /// <summary>
        /// The keepVertexLayout argument is ignored here; the engine uses it to decide whether to
        /// keep the vertex attribute format.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_UV = new Vector2[0];
            m_Colors = new Color[0];
            for (int i = 0; i < m_SubMeshes.Count; i++)
                m_SubMeshes[i] = new int[0];
            bounds = new Bounds();
        }

        public void SetVertices(List<Vector3> inVertices) { m_Vertices = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { m_Normals = inNormals.ToArray(); }
        public void SetColors(List<Color> inColors) { m_Colors = inColors.ToArray(); }

        // Only the first channel is kept: no other is read.
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel == 0)
                m_UV = uvs.ToArray();
        }

        public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }
        public void SetTriangles(List<int> triangles, int submesh) { SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh); }

        /// <summary>
        /// The engine reports an error when submesh is at or past subMeshCount, or when an index
        /// points past the vertices. This stub instead grows the sub-mesh list to fit and checks no
        /// index.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh >= subMeshCount)
                subMeshCount = submesh + 1;
            m_SubMeshes[submesh] = (int[])indices.Clone();
            m_Topologies[submesh] = topology;
            RecalculateBounds();
        }

        public int[] GetTriangles(int submesh) { return (int[])m_SubMeshes[submesh].Clone(); }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each vertex gets the normalised sum of the face normals of the triangles it belongs to.
        public void RecalculateNormals()
        {
            var sums = new Vector3[m_Vertices.Length];
            var tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]).normalized;
                sums[a] += n;
                sums[b] += n;
                sums[c] += n;
            }
            for (int i = 0; i < sums.Length; i++)
                sums[i] = sums[i].normalized;
            m_Normals = sums;
        }

        // Merges the meshes into this one sub-mesh, their vertices moved by their matrices.
        public void CombineMeshes(CombineInstance[] combine)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var cols = new List<Color>();
            var tris = new List<int>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null)
                    continue;
                int offset = verts.Count;
                foreach (var v in ci.mesh.m_Vertices)
                    verts.Add(ci.transform.MultiplyPoint3x4(v));
                foreach (var n in ci.mesh.m_Normals)
                    norms.Add(ci.transform.MultiplyVector(n).normalized);
                uvs.AddRange(ci.mesh.m_UV);
                cols.AddRange(ci.mesh.m_Colors);
                foreach (var i in ci.mesh.GetTriangles(ci.subMeshIndex))
                    tris.Add(i + offset);
            }
            Clear();
            subMeshCount = 1;
            m_Vertices = verts.ToArray();
            m_Normals = norms.Count == verts.Count ? norms.ToArray() : new Vector3[0];
            m_UV = uvs.Count == verts.Count ? uvs.ToArray() : new Vector2[0];
            m_Colors = cols.Count == verts.Count ? cols.ToArray() : new Color[0];
            SetTriangles(tris.ToArray(), 0);
        }

    }
}
