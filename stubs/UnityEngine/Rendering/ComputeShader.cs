// Stand-in for the engine (UnityEngine.ComputeShader): keeps the values set on it; dispatches run nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ComputeShader : Object
    {
        readonly List<string> m_Kernels = new List<string>();
        readonly MaterialProperties m_Properties = new MaterialProperties();

        public int FindKernel(string name)
        {
            // Any name is accepted and indexed in first-lookup order; Unity fails on a kernel the
            // shader lacks.
            int index = m_Kernels.IndexOf(name);
            if (index < 0)
            {
                m_Kernels.Add(name);
                index = m_Kernels.Count - 1;
            }
            return index;
        }

        public void SetFloat(string name, float val) { m_Properties.Set(Shader.PropertyToID(name), val); }
        public void SetFloat(int nameID, float val) { m_Properties.Set(nameID, val); }
        public void SetInt(string name, int val) { m_Properties.Set(Shader.PropertyToID(name), val); }
        public void SetInt(int nameID, int val) { m_Properties.Set(nameID, val); }
        public void SetVector(string name, Vector4 val) { m_Properties.Set(Shader.PropertyToID(name), val); }
        public void SetVector(int nameID, Vector4 val) { m_Properties.Set(nameID, val); }
        public void SetFloats(string name, params float[] values) { m_Properties.Set(Shader.PropertyToID(name), (float[])values.Clone()); }
        public void SetFloats(int nameID, params float[] values) { m_Properties.Set(nameID, (float[])values.Clone()); }
        /// <summary>
        /// The kernel index is ignored, so one texture serves all kernels, unlike Unity's
        /// per-kernel binding.
        /// </summary>
        public void SetTexture(int kernelIndex, string name, Texture texture) { m_Properties.Set(Shader.PropertyToID(name), texture); }
        public void SetTexture(int kernelIndex, int nameID, Texture texture) { m_Properties.Set(nameID, texture); }

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }
}
