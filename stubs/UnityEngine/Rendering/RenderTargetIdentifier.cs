// Stand-in for the engine (UnityEngine.Rendering.RenderTargetIdentifier): names a render target by built-in kind, id or texture.
namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        public RenderTargetIdentifier(BuiltinRenderTextureType type) { this.type = type; nameID = 0; texture = null; }
        public RenderTargetIdentifier(int nameID) { type = BuiltinRenderTextureType.None; this.nameID = nameID; texture = null; }
        public RenderTargetIdentifier(Texture texture) { type = BuiltinRenderTextureType.None; nameID = 0; this.texture = texture; }

        public BuiltinRenderTextureType type { get; }
        public int nameID { get; }
        public Texture texture { get; }

        /// <summary>
        /// Only the built-in kind converts implicitly here; Unity also converts an int id or a
        /// Texture.
        /// </summary>
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }
    }
}
