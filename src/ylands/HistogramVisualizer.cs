/*
 * Draws an overlay of the auto-exposure histogram taken from the HistogramComputer on the parent's
 * ToneMapping component. Start builds one mesh with five submeshes. The first submesh holds 64 bar
 * quads, and the other four share one unit quad. The unit quad is drawn for a border, an
 * auto-exposure range band and two brightness markers, each with its own material. Update pushes
 * the screen size, the layout and the computer's newest textures and ranges into those materials
 * every frame. The mesh itself holds only normalized coordinates and bucket indices.
 */
using System;
using System.Text;
using UnityEngine;

namespace ylands
{
    public class HistogramVisualizer : MonoBehaviour
    {
        private Mesh _mesh;
        private MeshFilter _meshFilter;
        public MeshRenderer _meshRenderer;

        /// <summary>
        /// Overwritten every Update with the screen size and its reciprocals.
        /// </summary>
        public Vector4 RTSize;
        public float MaxBucketSize = 0.3f;
        public float Transparency = 1;
        /// <summary>
        /// Update's range-band math treats x as the horizontal start and z as the width.
        /// </summary>
        public Vector4 OffsetScale = new Vector4(0.01f, 0.15f, 0.4f, 0.8f);
        /// <summary>
        /// The colors are written as 0–255 channel values and scaled to the 0–1 range.
        /// </summary>
        public Color BorderColor = new Color(61, 58, 43, 83) / 255.0f;
        public Color AutoExposureRangeColor = new Color(84, 150, 69, 60) / 255.0f;
        public Color CurrentBrightnessColor = new Color(214, 199, 13, 183) / 255.0f;
        public Color LastBrightnessColor = new Color(75, 191, 255, 192) / 255.0f;
        public Color TextColor = new Color(50, 6, 6, 255) / 255.0f;
        private Material _borderMaterial;
        private Material _rangeMaterial;
        private Material _currentBrightnessMaterial;
        private Material _lastBrightnessMaterial;
        public GUIStyle CustomGuiStyle = new GUIStyle();
        public StringBuilder _stringBuilder = new StringBuilder();
        public Material _histogramMaterial;

        private HistogramComputer _histogramComputer;
        // Use this for initialization
        void Start()
        {
            // Requires the parent to carry a ToneMapping component with a non-null Histogram.
            // Otherwise every Update call dereferences null.
            _histogramComputer = transform.parent.GetComponent<ToneMapping>().Histogram;
            _meshFilter = GetComponent<MeshFilter>();
            _meshRenderer = GetComponent<MeshRenderer>();
            if (_meshFilter == null)
            {
                _meshFilter = gameObject.AddComponent<MeshFilter>();
            }
            if (_meshRenderer == null)
            {
                _meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }
            _mesh = new Mesh();
            _mesh.name = "Histogram";
            // One submesh per entry of sharedMaterials below, kept in the same order: bars,
            // border, range, current marker, last marker.
            _mesh.subMeshCount = 5;
            _meshFilter.mesh = _mesh;

            _histogramMaterial = new Material(Shader.Find("Hidden/Ylands/HistogramVisualization"));
            // Border and range use the same shader but separate materials, so each can hold its
            // own color and offset.
            _borderMaterial = new Material(Shader.Find("Hidden/Ylands/HistogramVisualization(Border/Range)"));
            _rangeMaterial = new Material(Shader.Find("Hidden/Ylands/HistogramVisualization(Border/Range)"));
            _currentBrightnessMaterial = new Material(Shader.Find("Hidden/Ylands/HistogramVisualization(CurrentBrightness)"));
            _lastBrightnessMaterial = new Material(Shader.Find("Hidden/Ylands/HistogramVisualization(LastBrightness)"));
            _meshRenderer.sharedMaterials = new Material[] { _histogramMaterial, _borderMaterial, _rangeMaterial, _currentBrightnessMaterial, _lastBrightnessMaterial };

            // Must equal bucketCount in HistogramComputer. The shape values only set the
            // bar-to-gap ratio, because all coordinates are normalized afterwards.
            int buckets = 64;
            float height = 300;
            float barSize = 10;
            float gapSize = 1;

            Vector3[] verts = new Vector3[buckets * 4 + 4];
            int index = 0;
            float xpos = 0;
            var y0 = 0;
            var y1 = height;
            float x = 0;

            float maxY = y1;

            // Bar i spans x = 11i to 11i+10, so the last bar ends at 703. Bar 1 becomes 11/703 ≈
            // 0.0156 to 21/703 ≈ 0.0299 after normalization.
            for (int i = 0; i < buckets; ++i)
            {
                var x0 = xpos;
                var x1 = xpos + barSize;
                xpos = x1 + gapSize;

                verts[index++] = new Vector3(x0, y0, 0);
                verts[index++] = new Vector3(x0, y1, 0);
                verts[index++] = new Vector3(x1, y0, 0);
                verts[index++] = new Vector3(x1, y1, 0);
                x = x1;
            }
            // Scales the bars into 0..1: x holds the last right edge (703), and maxY is 300, so y
            // becomes 0 or 1.
            for (int i = 0; i < buckets * 4; ++i)
            {
                verts[i].x = verts[i].x / x;
                verts[i].y = verts[i].y / maxY;
            }

            // A unit quad appended after the bars, already in 0..1. Submeshes 1–4 draw it.
            verts[buckets * 4 + 0] = new Vector3(0, 0, 0);
            verts[buckets * 4 + 1] = new Vector3(0, 1, 0);
            verts[buckets * 4 + 2] = new Vector3(1, 0, 0);
            verts[buckets * 4 + 3] = new Vector3(1, 1, 0);

            _mesh.vertices = verts;

            // uv.x is the bucket index on both edges of a bar, and uv.y is 0 at the bottom and 1
            // at the top. The quad's four UVs stay (0,0).
            Vector2[] uvs = new Vector2[buckets * 4 + 4];
            int uv = 0;
            for (int i = 0; i < buckets; ++i)
            {
                uvs[uv++] = new Vector2(i, 0);
                uvs[uv++] = new Vector2(i, 1);
                uvs[uv++] = new Vector2(i, 0);
                uvs[uv++] = new Vector2(i, 1);
            }

            _mesh.uv = uvs;

            int[] linesIndices = new int[buckets * 6];
            index = 0;
            var index2 = 0;
            // Two triangles per bar, (0,1,2) and (2,1,3), using the four vertices written per
            // bucket above.
            for (int i = 0; i < buckets; ++i)
            {
                linesIndices[index2++] = index + 0;
                linesIndices[index2++] = index + 1;
                linesIndices[index2++] = index + 2;

                linesIndices[index2++] = index + 2;
                linesIndices[index2++] = index + 1;
                linesIndices[index2++] = index + 3;

                index += 4;
            }
            _mesh.SetTriangles(linesIndices, 0);
            int[] tris = new int[] { buckets * 4, buckets * 4 + 1, buckets * 4 + 2, buckets * 4 + 2, buckets * 4 + 1, buckets * 4 + 3 };
            _mesh.SetTriangles(tris, 1);
            _mesh.SetTriangles(tris, 2);
            _mesh.SetTriangles(tris, 3);
            _mesh.SetTriangles(tris, 4);

            // Oversized bounds keep culling against the mesh's small normalized extent from hiding
            // it.
            _mesh.bounds = new Bounds(Vector3.zero, new Vector3(100000, 100000, 100000));
        }

        void Update()
        {
            RTSize = new Vector4(Screen.width, Screen.height, 1f / Screen.width, 1f / Screen.height);
            // The same (min, max, span, 1/span) vector the computer sends as _HistogramDesc.
            var desc = new Vector4(_histogramComputer.MinBrightness, _histogramComputer.MaxBrightness, _histogramComputer.MaxBrightness - _histogramComputer.MinBrightness, 1 / (_histogramComputer.MaxBrightness - _histogramComputer.MinBrightness));
            _histogramMaterial.SetVector("_RTSize", RTSize);
            _histogramMaterial.SetVector("_OffsetScale", OffsetScale);
            _histogramMaterial.SetFloat("_MaxBucketSize", MaxBucketSize);
            _histogramMaterial.SetFloat("_Transparency", Transparency);
            // After Process's swap, LastHistogram is the most recently computed histogram.
            _histogramMaterial.SetTexture("_Histogram", _histogramComputer.LastHistogram);

            // The border is the panel grown by 0.005 on the left and bottom, and by 0.01 in width
            // and 0.03 in height.
            _borderMaterial.SetVector("_OffsetScale", OffsetScale + new Vector4(-0.005f, -0.005f, 0.01f, 0.03f));
            _borderMaterial.SetFloat("_MaxBucketSize", MaxBucketSize);
            _borderMaterial.SetFloat("_Transparency", Transparency);
            _borderMaterial.SetColor("_Color", BorderColor);

            Vector4 offsetScale = OffsetScale;
            // Maps the auto-exposure limits into the panel. With min/max brightness -4/4, limits
            // 0.05/1 and the default layout: x = 0.01 + (4.05/8)·0.4 = 0.2125, and z =
            // 0.4·(0.95/8) = 0.0475.
            offsetScale.x += ((_histogramComputer.MinAutoExposureBrightness - _histogramComputer.MinBrightness) / (_histogramComputer.MaxBrightness - _histogramComputer.MinBrightness)) * offsetScale.z;
            offsetScale.z *= (_histogramComputer.MaxAutoExposureBrightness - _histogramComputer.MinAutoExposureBrightness) / (_histogramComputer.MaxBrightness - _histogramComputer.MinBrightness);
            _rangeMaterial.SetVector("_OffsetScale", offsetScale);
            _rangeMaterial.SetFloat("_MaxBucketSize", MaxBucketSize);
            _rangeMaterial.SetFloat("_Transparency", Transparency);
            _rangeMaterial.SetColor("_Color", AutoExposureRangeColor);
            _currentBrightnessMaterial.SetVector("_HistogramDesc", desc);
            // Resets the layout, because the range band changed the local copy.
            offsetScale = OffsetScale;
            _currentBrightnessMaterial.SetVector("_OffsetScale", offsetScale);
            _currentBrightnessMaterial.SetFloat("_MaxBucketSize", MaxBucketSize);
            _currentBrightnessMaterial.SetFloat("_Transparency", Transparency);
            _currentBrightnessMaterial.SetColor("_Color", CurrentBrightnessColor);
            // Both marker materials read the same LastAverageLum texture and differ only in shader
            // and color.
            _currentBrightnessMaterial.SetTexture("_AverageLum", _histogramComputer.LastAverageLum);
            offsetScale = OffsetScale;
            _lastBrightnessMaterial.SetVector("_HistogramDesc", desc);
            _lastBrightnessMaterial.SetVector("_OffsetScale", offsetScale);
            _lastBrightnessMaterial.SetFloat("_MaxBucketSize", MaxBucketSize);
            _lastBrightnessMaterial.SetFloat("_Transparency", Transparency);
            _lastBrightnessMaterial.SetColor("_Color", LastBrightnessColor);
            _lastBrightnessMaterial.SetTexture("_AverageLum", _histogramComputer.LastAverageLum);
        }
    }
}
