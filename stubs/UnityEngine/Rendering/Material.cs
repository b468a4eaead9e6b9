// Stand-in for the engine (UnityEngine.Material): a shader with the property values and keywords set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        internal readonly MaterialProperties m_Properties = new MaterialProperties();
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        int m_RenderQueue = -1;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        // Instantiate gives a material with its own values.
        internal override Object CloneAsset() { return new Material(this); }

        public Shader shader { get; set; }
        public int renderQueue { get { return m_RenderQueue; } set { m_RenderQueue = value; } }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Properties.CopyFrom(mat.m_Properties);
            foreach (var k in mat.m_Keywords) m_Keywords.Add(k);
            m_RenderQueue = mat.m_RenderQueue;
        }


        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

        /// <summary>
        /// A value never set reads as zero, clear or null here, unlike Unity, where a new material
        /// starts with its shader's property defaults.
        /// </summary>
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Properties.Set(nameID, value); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_Properties.Get<float>(nameID); }

        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Properties.Set(nameID, value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_Properties.Get<Color>(nameID); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Properties.Set(nameID, value); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_Properties.Get<Vector4>(nameID); }

        public void SetMatrix(string name, Matrix4x4 value) { m_Properties.Set(Shader.PropertyToID(name), value); }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_Properties.Set(nameID, value); }

        public void SetFloatArray(string name, float[] values) { m_Properties.Set(Shader.PropertyToID(name), (float[])values.Clone()); }
        public void SetFloatArray(int nameID, float[] values) { m_Properties.Set(nameID, (float[])values.Clone()); }
        public void SetVectorArray(string name, Vector4[] values) { m_Properties.Set(Shader.PropertyToID(name), (Vector4[])values.Clone()); }
        public void SetVectorArray(int nameID, Vector4[] values) { m_Properties.Set(nameID, (Vector4[])values.Clone()); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Properties.Set(nameID, value); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_Properties.Get<Texture>(nameID); }

        /// <summary>
        /// The offset is kept under its own id, so GetVector of the name plus "_ST" does not see
        /// it, unlike Unity, which keeps scale and offset together there.
        /// </summary>
        public void SetTextureOffset(string name, Vector2 value) { m_Properties.Set(Shader.PropertyToID(name + "_ST_Offset"), value); }
        public Vector2 GetTextureOffset(string name) { return m_Properties.Get<Vector2>(Shader.PropertyToID(name + "_ST_Offset")); }

        // Nothing is drawn: a pass is always ready.
        public bool SetPass(int pass) { return true; }
    }
}
