// Stand-in for the engine (UnityEngine.MaterialPropertyBlock): per-renderer property values.
namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly MaterialProperties m_Properties = new MaterialProperties();

        int m_Count;


        public void Clear() { m_Properties.Clear(); m_Count = 0; }

        void Set(int id, object value) { m_Properties.Set(id, value); m_Count++; }

        public void SetFloat(string name, float value) { Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { Set(nameID, value); }
        public void SetColor(string name, Color value) { Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { Set(nameID, value); }
        public void SetVector(string name, Vector4 value) { Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { Set(nameID, value); }
        public void SetFloatArray(string name, float[] values) { Set(Shader.PropertyToID(name), (float[])values.Clone()); }
        public void SetFloatArray(int nameID, float[] values) { Set(nameID, (float[])values.Clone()); }
        public void SetTexture(string name, Texture value) { Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { Set(nameID, value); }

        public float GetFloat(int nameID) { return m_Properties.Get<float>(nameID); }
        /// <summary>
        /// A value set under another type, such as a colour from SetColor, reads back as zero here,
        /// unlike the engine, which keeps colours as vectors that GetVector returns.
        /// </summary>
        public Vector4 GetVector(int nameID) { return m_Properties.Get<Vector4>(nameID); }
    }
}
