// Stand-in for the engine (UnityEngine.RenderTexture): a render target that keeps its description; nothing is rendered into it.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
            // The readWrite argument is dropped and not kept on the texture, unlike Unity, which
            // stores it as the texture's colour-space setting.
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool enableRandomWrite { get; set; }
        public int volumeDepth { get; set; }
        public int antiAliasing { get; set; } = 1;

        public bool Create() { return true; }
        public void Release() { }

        // There is no graphics device: the texture has no native handle.
        public System.IntPtr GetNativeTexturePtr() { return System.IntPtr.Zero; }

        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }

        /// <summary>
        /// Each call builds a new texture, unlike Unity, which keeps a pool and may hand back one
        /// given to ReleaseTemporary earlier.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            var rt = new RenderTexture(width, height, depthBuffer, format);
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null)
                temp.Release();
        }
    }
}
