// Stand-in for the engine (UnityEngine.Rendering.CommandBuffer): counts the commands put in it; nothing is executed.
namespace UnityEngine.Rendering
{
    public class CommandBuffer : System.IDisposable
    {
        public string name { get; set; } = string.Empty;
        /// <summary>
        /// Counts commands, one per call, where Unity reports the buffer's size in bytes.
        /// </summary>
        public int sizeInBytes { get; private set; }

        void Add() { sizeInBytes++; }

        public void Clear() { sizeInBytes = 0; }

        public void SetRenderTarget(RenderTargetIdentifier[] colors, RenderTargetIdentifier depth) { Add(); }
        public void SetRenderTarget(RenderTargetIdentifier rt) { Add(); }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { Add(); }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties) { Add(); }
        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties) { Add(); }

        public void Dispose() { }
        public void Release() { }
    }
}
