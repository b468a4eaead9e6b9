// Stand-in for the engine (UnityEngine quality enums): the rendering quality settings of QualitySettings, kept as set.
namespace UnityEngine
{
    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }
    public enum BlendWeights { OneBone = 1, TwoBones = 2, FourBones = 4 }
    public enum ShadowProjection { CloseFit = 0, StableFit = 1 }
    public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }

    public static partial class QualitySettings
    {
        /// <summary>
        /// Fixed starting values here; Unity's come from the active quality level.
        /// </summary>
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static BlendWeights blendWeights { get; set; } = BlendWeights.FourBones;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
    }
}
