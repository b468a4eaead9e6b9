/*
 * Holds one set of graphics quality choices and pushes it to the engine and to the game's own
 * rendering systems. Presets and loaded configs are built through property setters that derive
 * dependent values such as LOD bias, shadow distance, cascade count and absolute far plane.
 * SetCurrent applies a new config as a delta against the static Current one, so only changed
 * settings are pushed, then makes it Current and saves it to console variables. At startup, if
 * g.WithUi is set, the saved config is loaded and applied without being saved back. The saved form
 * is either a preset index or, for index -1, the individual values.
 */
using System;
using UnityEngine;

namespace ylands {
    public sealed class GfxQualityConfig
    {
        /// <summary>
        /// _COUNT comes after the real levels; the setter below treats it, and any other unmatched
        /// value, like Low.
        /// </summary>
        public enum LevelOfDetail
        {
            Low,
            Medium,
            High,
            Ultra,
            _COUNT
        }

        public enum ShadowQuality
        {
            Low,
            Medium,
            High,
            Ultra,
            _COUNT
        }

        /// <summary>
        /// Private levels set only by presets; each one maps to a per-pixel light count in
        /// LightingQualityLevel.
        /// </summary>
        enum LightingQuality
        {
            Low,
            Medium,
            High
        }

        LevelOfDetail _modelQuality = 0;
        ShadowQuality _shadowQuality = 0;
        /// <summary>
        /// Null means ambient occlusion is off; the setter falls back to a lesser mode when a mode
        /// is unsupported.
        /// </summary>
        AmbientOcclusion.Mode? _ambientOcclusionMode = null;
        /// <summary>
        /// The far plane is kept both as a 0..1 fraction and as a distance between
        /// kMinFarplaneDistance and kMaxFarplaneDistance; each of the two setters updates both.
        /// </summary>
        float _relativeFarPlaneDistance = 0;
        float _absoluteFarPlaneDistance = 0;
        public bool WaterReflections = false;
        public bool DynamicFoliage = false;
        public bool DynamicSky = false;
        /// <summary>
        /// Set only by the constructor and carried along by MemberwiseClone; every preset passes
        /// false, so presets apply a vSyncCount of 0.
        /// </summary>
        readonly bool VSyncEnabled;

        // no settings for these Unity. can be changed
        // without side effects or rendering artifacts.
        LightingQuality _lightingQuality = 0;
        /// <summary>
        /// Written through MaximumQueuedFrames, which clamps it to 0..3.
        /// </summary>
        int _maximumQueuedFrames = 1;
        /// <summary>
        /// These readonly values are equal in every instance, so ApplyDeltaUnity pushes them only
        /// when there is no previous config to compare against.
        /// </summary>
        readonly AnisotropicFiltering _anisotropicFiltering = AnisotropicFiltering.Enable;
        readonly BlendWeights _blendWeights = BlendWeights.FourBones;
        int _perpixelLightCount = 0;
        int _maximumLodLevel = 0;
        float _lodBias = 0;
        ShadowResolution _shadowResolution = ShadowResolution.Low;
        int _shadowCascadeCount = 0;
        float _shadowDistance = 0;
        readonly float _shadowNearPlaneOffset = 2;
        readonly float _shadowCascade2Split = 1f / 3f;
        /// <summary>
        /// Cascade split fractions of the shadow distance, used when the cascade count is 2 or 4.
        /// </summary>
        readonly Vector3 _shadowCascade4Split = new Vector3(1f / 15f, 1f / 5f, 0.466666f);
        readonly ShadowProjection _shadowProjection = ShadowProjection.StableFit;

        // undocumented settings
        readonly int _asyncUploadBufferSize = 2; // in MBs
        readonly int _asyncUploadBufferTimeSlice = 4; // in milliseconds
        readonly bool _billBoardFaceCameraPosition = false;
        readonly int _particleRaycastBudget = 2; // maximum 2, even if we override it with 3
        readonly bool _realTimeReflectionProbes = false;
        readonly int _antiAliasing = 1;

        /// <summary>
        /// Assigns through the property setters rather than the fields so the derived values (LOD
        /// bias, shadow settings, per-pixel lights, absolute far plane, AO fallback) are filled in.
        /// A null AO argument leaves the field at its initial null.
        /// </summary>
        GfxQualityConfig(LightingQuality lighting, LevelOfDetail lod, ShadowQuality shadow, AmbientOcclusion.Mode? ambientOcclusion,
                        float relativeFarPlaneDistance, int maxQueuedFrames, bool vsync,
                        bool waterReflections, bool dynamicFoliage, bool dynamicSky)
        {
            LightingQualityLevel = lighting;
            LevelOfDetailLevel = lod;
            ShadowQualityLevel = shadow;
            if (ambientOcclusion != null)
                AmbientOcclusionMode = ambientOcclusion.Value;
            RelativeFarPlaneDistance = relativeFarPlaneDistance;
            VSyncEnabled = vsync;

            MaximumQueuedFrames = maxQueuedFrames;
            WaterReflections = waterReflections;
            DynamicFoliage = dynamicFoliage;
            DynamicSky = dynamicSky;
        }

        private GfxQualityConfig()
        {
        }

        /// <summary>
        /// Null until the first SetCurrent; while it is null, a new config is applied in full.
        /// </summary>
        public static GfxQualityConfig Current { get; private set; }

        /// <summary>
        /// Always saves the config to the console variables after applying it.
        /// </summary>
        public static void SetCurrent(GfxQualityConfig config)
        {
            SetCurrent(config, saveToGameConfig: true);
        }

        /// <summary>
        /// Builds a new instance on each call, so callers may change the result freely. Example:
        /// High passes a relative far plane of 0.75, giving 100 + 300 × 0.75 = 325, and asks for
        /// HBAO+, which may end up as SAO or null.
        /// </summary>
        public static GfxQualityConfig GetPreset(GfxQualityPresetLevel level)
        {
            GfxQualityConfig preset = null;
            switch (level)
            {
                case GfxQualityPresetLevel.Ultra:
                    preset = new GfxQualityConfig
                    (
                            LightingQuality.High, LevelOfDetail.Ultra, ShadowQuality.Ultra,
                            AmbientOcclusion.Mode.HBAOPlus, 1.0f, 1, false,
                            true, true, true
                    );
                    break;
                case GfxQualityPresetLevel.High:
                    preset = new GfxQualityConfig
                    (
                            LightingQuality.High, LevelOfDetail.High, ShadowQuality.High,
                            AmbientOcclusion.Mode.HBAOPlus, 0.75f, 1, false,
                            true, true, true
                    );
                    break;
                case GfxQualityPresetLevel.Medium:
                    preset = new GfxQualityConfig
                    (
                            LightingQuality.Medium, LevelOfDetail.Medium, ShadowQuality.Medium,
                            AmbientOcclusion.Mode.SAO, 0.5f, 1, false,
                            false, true, true
                    );
                    break;
                // Any level not matched above gets the Low values; the assert flags unexpected
                // levels, yet PresetLevel below still records the level as given.
                default:
                    Debug.AssertFormat(level == GfxQualityPresetLevel.Low, "invalid preset={0}", level);
                    preset = new GfxQualityConfig
                    (
                            LightingQuality.Low, LevelOfDetail.Low, ShadowQuality.Low,
                    /*ao*/  null, 0.25f, 1, false,
                            false, false, false
                    );
                    break;
            }
            // Set after construction because the constructor takes no preset parameter; while it
            // is set, StoreToGameConfig saves only this index.
            preset.PresetLevel = level;
            return preset;
        }

        [OrderedRuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void RuntimeInitialize()
        {
            // When g.WithUi is false, nothing is loaded or applied here.
            if (g.WithUi) {
                var config = LoadFromGameConfig();
                // The values were just read from the console variables, so writing them back is
                // skipped.
                SetCurrent(config, saveToGameConfig: false);
            }
        }

        /// <summary>
        /// Order matters: both delta passes compare against the old Current, so Current is replaced
        /// only after them. The instance itself becomes Current, so later changes to it reach the
        /// engine only through another SetCurrent.
        /// </summary>
        private static void SetCurrent(GfxQualityConfig config, bool saveToGameConfig)
        {
            config.ApplyDelta(Current);
            config.ApplyDeltaUnity(Current);
            Current = config;
            if (saveToGameConfig) {
                config.StoreToGameConfig();
            }
        }

        /// <summary>
        /// Each level sets the LOD bias (Ultra 1.2, High 1, Medium 0.6, anything else 0.2) and
        /// leaves the maximum LOD level at 0; only fields change here, and QualitySettings is
        /// updated when the config is applied.
        /// </summary>
        public LevelOfDetail LevelOfDetailLevel {
            get {
                return _modelQuality;
            }
            set {
                _modelQuality = value;
                switch (value)
                {
                    case LevelOfDetail.Ultra:
                        _lodBias = 1.2f;
                        _maximumLodLevel = 0;
                        break;
                    case LevelOfDetail.High:
                        _lodBias = 1f;
                        _maximumLodLevel = 0;
                        break;
                    case LevelOfDetail.Medium:
                        _lodBias = 0.6f;
                        _maximumLodLevel = 0;
                        break;
                    default:
                        _lodBias = 0.2f;
                        _maximumLodLevel = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Example: High gives shadows out to 105 units at High resolution in 4 cascades; Ultra
        /// uses kMaxShadowDistance at VeryHigh; Low and any unmatched value give 25 units in 1
        /// cascade.
        /// </summary>
        public ShadowQuality ShadowQualityLevel {
            get {
                return _shadowQuality;
            }
            set {
                _shadowQuality = value;
                switch (value)
                {
                    case ShadowQuality.Ultra:
                        _shadowDistance = kMaxShadowDistance;
                        _shadowResolution = ShadowResolution.VeryHigh;
                        _shadowCascadeCount = 4;
                        break;
                    case ShadowQuality.High:
                        _shadowDistance = 105;
                        _shadowResolution = ShadowResolution.High;
                        _shadowCascadeCount = 4;
                        break;
                    case ShadowQuality.Medium:
                        _shadowDistance = 60;
                        _shadowResolution = ShadowResolution.High;
                        _shadowCascadeCount = 2;
                        break;
                    default:
                        _shadowDistance = 25;
                        _shadowResolution = ShadowResolution.High;
                        _shadowCascadeCount = 1;
                        break;
                }
            }
        }

        /// <summary>
        /// Falls back in two steps: unsupported HBAO+ becomes SAO, then unsupported SAO becomes
        /// null. With neither mode supported, setting HBAO+ stores null, so the getter can return a
        /// different value than the one set.
        /// </summary>
        public AmbientOcclusion.Mode? AmbientOcclusionMode {
            get {
                return _ambientOcclusionMode;
            }
            set {
                if (value != null)
                {
                    if (value.Value == AmbientOcclusion.Mode.HBAOPlus && !AmbientOcclusion.IsModeSupported(AmbientOcclusion.Mode.HBAOPlus))
                        value = AmbientOcclusion.Mode.SAO;
                    if (value.Value == AmbientOcclusion.Mode.SAO && !AmbientOcclusion.IsModeSupported(AmbientOcclusion.Mode.SAO))
                        value = null;
                }
                _ambientOcclusionMode = value;
            }
        }

        public const float kMaxShadowDistance = 150;
        public const float kMaxFarplaneDistance = 400;
        public const float kMinFarplaneDistance = 100;

        /// <summary>
        /// Clamps to 0..1 before deriving the distance. Example: 0.5 gives 100 + 300 × 0.5 = 250;
        /// 1.5 clamps to 1 and gives 400.
        /// </summary>
        public float RelativeFarPlaneDistance {
            get {
                return _relativeFarPlaneDistance;
            }
            set {
                _relativeFarPlaneDistance = Mathf.Clamp01(value);
                _absoluteFarPlaneDistance = kMinFarplaneDistance + (kMaxFarplaneDistance - kMinFarplaneDistance) * RelativeFarPlaneDistance;
            }
        }

        /// <summary>
        /// Clamps to 100..400 before deriving the fraction. Example: 175 gives (175 − 100) / 300 =
        /// 0.25; 500 clamps to 400 and gives fraction 1.
        /// </summary>
        public float FarPlaneDistance {
            get {
                return _absoluteFarPlaneDistance;
            }
            set {
                _absoluteFarPlaneDistance = Mathf.Clamp(value, kMinFarplaneDistance, kMaxFarplaneDistance);
                _relativeFarPlaneDistance = (_absoluteFarPlaneDistance - kMinFarplaneDistance) / (kMaxFarplaneDistance - kMinFarplaneDistance);
            }
        }

        /// <summary>
        /// Compares the chosen settings and the per-pixel light count rather than most derived
        /// values, with the far plane compared through its fraction. other must not be null.
        /// </summary>
        public bool EqualsIgnorePresetLevel(GfxQualityConfig other)
        {
            return WaterReflections == other.WaterReflections &&
                    DynamicFoliage == other.DynamicFoliage &&
                    DynamicSky == other.DynamicSky &&
                    LevelOfDetailLevel == other.LevelOfDetailLevel &&
                    ShadowQualityLevel == other.ShadowQualityLevel &&
                    AmbientOcclusionMode == other.AmbientOcclusionMode &&
                    RelativeFarPlaneDistance == other.RelativeFarPlaneDistance &&
                    VSyncEnabled == other.VSyncEnabled &&
                    MaximumQueuedFrames == other.MaximumQueuedFrames &&
                    _perpixelLightCount == other._perpixelLightCount;
        }

        public GfxQualityPresetLevel? PresetLevel { get; private set; }

        /// <summary>
        /// MemberwiseClone gives an independent copy because every field is a value type; the copy
        /// keeps PresetLevel.
        /// </summary>
        public GfxQualityConfig GetCopy()
        {
            GfxQualityConfig cfg = (GfxQualityConfig)MemberwiseClone();
            return cfg;
        }

        /// <summary>
        /// The copy counts as custom, so StoreToGameConfig saves its individual values instead of a
        /// preset index.
        /// </summary>
        public GfxQualityConfig GetCopyAndClearPreset()
        {
            GfxQualityConfig cfg = GetCopy();
            cfg.PresetLevel = null;
            return cfg;
        }

        /// <summary>
        /// Same effect as GetCopyAndClearPreset, but changes the given instance in place.
        /// </summary>
        public static void ClearPreset(GfxQualityConfig cfg)
        {
            cfg.PresetLevel = null;
        }

        /// <summary>
        /// Example: 5 is stored as 3, and -1 as 0.
        /// </summary>
        int MaximumQueuedFrames {
            get {
                return _maximumQueuedFrames;
            }
            set {
                _maximumQueuedFrames = Mathf.Clamp(value, 0, 3);
            }
        }

        /// <summary>
        /// Every lighting level maps to 2 per-pixel lights.
        /// </summary>
        LightingQuality LightingQualityLevel {
            get {
                return _lightingQuality;
            }
            set {
                _lightingQuality = value;
                switch (value)
                {
                    case LightingQuality.High:
                        _perpixelLightCount = 2;
                        break;
                    case LightingQuality.Medium:
                        _perpixelLightCount = 2;
                        break;
                    default:
                        _perpixelLightCount = 2;
                        break;
                }
            }
        }

        /// <summary>
        /// Pushes the settings handled by the game's own systems; with prev null, as on the first
        /// apply, every branch runs.
        /// </summary>
        void ApplyDelta(GfxQualityConfig prev)
        {
            if (prev == null || prev.WaterReflections != WaterReflections)
            {
                if (WaterReflections)
                    Shader.EnableKeyword("SSRR");
                else
                    Shader.DisableKeyword("SSRR");

                // Only PlanarReflection objects that are loaded and active at this moment receive
                // the new flag.
                var reflections = UnityEngine.Object.FindObjectsOfType<PlanarReflection>();
                foreach (var refl in reflections)
                {
                    refl.EnableReflection = WaterReflections;
                }
            }

            if (prev == null || prev.DynamicFoliage != DynamicFoliage)
            {
                VegetationAnimationController.ToggleDynamicVegetation(DynamicFoliage);
            }

            if (prev == null || prev.DynamicSky != DynamicSky)
            {
                CSileverLiningSky.EnableDynamicSky(DynamicSky);
            }

            if (prev == null || prev.AmbientOcclusionMode != AmbientOcclusionMode)
            {
                AmbientOcclusion.SetGlobalAoMode(AmbientOcclusionMode);
            }
        }

        /// <summary>
        /// Derived from ShadowQualityLevel and read-only from outside.
        /// </summary>
        public float ShadowDistance => _shadowDistance;

        /// <summary>
        /// Pushes engine QualitySettings one at a time, each only when prev is null or holds a
        /// different value.
        /// </summary>
        void ApplyDeltaUnity(GfxQualityConfig prev)
        {
            if (prev == null || prev._anisotropicFiltering != _anisotropicFiltering)
                QualitySettings.anisotropicFiltering = _anisotropicFiltering;
            if (prev == null || prev._antiAliasing != _antiAliasing)
                QualitySettings.antiAliasing = _antiAliasing;
            if (prev == null || prev._asyncUploadBufferSize != _asyncUploadBufferSize)
                QualitySettings.asyncUploadBufferSize = _asyncUploadBufferSize;
            if (prev == null || prev._asyncUploadBufferTimeSlice != _asyncUploadBufferTimeSlice)
                QualitySettings.asyncUploadTimeSlice = _asyncUploadBufferTimeSlice;
            if (prev == null || prev._billBoardFaceCameraPosition != _billBoardFaceCameraPosition)
                QualitySettings.billboardsFaceCameraPosition = _billBoardFaceCameraPosition;
            if (prev == null || prev._blendWeights != _blendWeights)
                QualitySettings.blendWeights = _blendWeights;
            if (prev == null || prev._lodBias != _lodBias)
                QualitySettings.lodBias = _lodBias;
            if (prev == null || prev._maximumLodLevel != _maximumLodLevel)
                QualitySettings.maximumLODLevel = _maximumLodLevel;
            if (prev == null || prev._maximumQueuedFrames != _maximumQueuedFrames)
                QualitySettings.maxQueuedFrames = _maximumQueuedFrames;
            if (prev == null || prev._particleRaycastBudget != _particleRaycastBudget)
                QualitySettings.particleRaycastBudget = _particleRaycastBudget;
            if (prev == null || prev._realTimeReflectionProbes != _realTimeReflectionProbes)
                QualitySettings.realtimeReflectionProbes = _realTimeReflectionProbes;
            if (prev == null || prev._shadowCascade2Split != _shadowCascade2Split)
                QualitySettings.shadowCascade2Split = _shadowCascade2Split;
            if (prev == null || prev._shadowCascade4Split != _shadowCascade4Split)
                QualitySettings.shadowCascade4Split = _shadowCascade4Split;
            if (prev == null || prev._shadowCascadeCount != _shadowCascadeCount)
                QualitySettings.shadowCascades = _shadowCascadeCount;
            if (prev == null || prev._shadowNearPlaneOffset != _shadowNearPlaneOffset)
                QualitySettings.shadowNearPlaneOffset = _shadowNearPlaneOffset;
            if (prev == null || prev._shadowProjection != _shadowProjection)
                QualitySettings.shadowProjection = _shadowProjection;
            if (prev == null || prev._shadowResolution != _shadowResolution)
                QualitySettings.shadowResolution = _shadowResolution;
            if (prev == null || prev._shadowDistance != _shadowDistance)
                QualitySettings.shadowDistance = _shadowDistance;
            if (prev == null || prev.VSyncEnabled != VSyncEnabled)
                QualitySettings.vSyncCount = VSyncEnabled ? 1 : 0;
        }

        /// <summary>
        /// A null preset is stored as -1 to mark a custom config, and only then are the individual
        /// values written; when a preset is stored, the earlier custom values stay in the console
        /// variables unchanged.
        /// </summary>
        void StoreToGameConfig()
        {
            int preset = (int)(PresetLevel ?? (GfxQualityPresetLevel)(-1));
            CvarActivePreset.Value = preset;
            if (preset < 0)
            {
                CvarDynamicVegetation.Value = DynamicFoliage;
                CvarDynamicSky.Value = DynamicSky;
                CvarWaterReflections.Value = WaterReflections;
                CvarShadowQuality.Value = (int)ShadowQualityLevel;
                CvarDetailLevel.Value = (int)LevelOfDetailLevel;
                CvarFarPlaneDistance.Value = FarPlaneDistance;
                // AO is stored shifted by one so that 0 can mean off: null gives 0, and the mode
                // whose underlying value is 0 gives 1. LoadFromGameConfig subtracts the one again.
                CvarAoType.Value = AmbientOcclusionMode != null ? 1 + ((int)AmbientOcclusionMode.Value) : 0;
            }
        }

        static GfxQualityConfig LoadFromGameConfig()
        {
            int preset = CvarActivePreset.Value;
            // A stored preset index rebuilds that preset outright, ignoring any saved custom
            // values.
            if (preset >= 0)
            {
                return GetPreset((GfxQualityPresetLevel)preset);
            }

            // Custom values are laid over the High preset, so settings that are not saved, such as
            // vsync, queued frames and lighting, come from High.
            const GfxQualityPresetLevel defaultPreset = GfxQualityPresetLevel.High;
            var config = GetPreset(defaultPreset);

            config.DynamicSky = CvarDynamicSky.Value;
            config.WaterReflections = CvarWaterReflections.Value;
            config.DynamicFoliage = CvarDynamicVegetation.Value;
            // Stored integers are cast without range checks; values out of range land in the
            // setters' default branches.
            config.LevelOfDetailLevel = (LevelOfDetail)CvarDetailLevel.Value;
            config.ShadowQualityLevel = (GfxQualityConfig.ShadowQuality)CvarShadowQuality.Value;
            config.AmbientOcclusionMode = CvarAoType.Value == 0 ? (AmbientOcclusion.Mode?)null : (AmbientOcclusion.Mode?)(CvarAoType.Value - 1);
            // Goes through FarPlaneDistance so the value is clamped and the fraction derived; the
            // default of 100 gives fraction 0.
            config.FarPlaneDistance = CvarFarPlaneDistance.Value;
            // Cleared because GetPreset marked the base config as High.
            config.PresetLevel = null;
            return config;
        }


        /// <summary>
        /// Each nested class registers one console variable key and its default through Setup in a
        /// static constructor, which runs before the class is first used.
        /// </summary>
        private class CvarActivePreset : CvarBase<int, CvarActivePreset>
        {
            static CvarActivePreset()
            {
                // With no saved value, High is the active preset.
                Setup("graphics.preset", (int)GfxQualityPresetLevel.High);

            }
        }

        private class CvarDynamicVegetation : CvarBase<bool, CvarDynamicVegetation>
        {
            static CvarDynamicVegetation()
            {
                Setup("graphics.enviroDynamic", false);
            }
        }

        private class CvarDynamicSky : CvarBase<bool, CvarDynamicSky>
        {
            static CvarDynamicSky()
            {
                Setup("graphics.cloudsVisible", false);
            }
        }

        private class CvarWaterReflections : CvarBase<bool, CvarWaterReflections>
        {
            static CvarWaterReflections()
            {
                Setup("graphics.waterReflectionEnabled", false);
            }
        }

        private class CvarAoType : CvarBase<int, CvarAoType>
        {
            static CvarAoType()
            {
                Setup("graphics.AOType", 0);
            }
        }

        private class CvarFarPlaneDistance : CvarBase<float, CvarFarPlaneDistance>
        {
            static CvarFarPlaneDistance()
            {
                // The default far clip is the minimum, 100, which is fraction 0.
                Setup("graphics.farclip", kMinFarplaneDistance);
            }
        }

        private class CvarDetailLevel : CvarBase<int, CvarDetailLevel>
        {
            static CvarDetailLevel()
            {
                Setup("graphics.levelOfDetail", (int)LevelOfDetail.Low, validOnlyInEditor: false);
            }
        }

        private class CvarShadowQuality : CvarBase<int, CvarShadowQuality>
        {
            static CvarShadowQuality()
            {
                Setup("graphics.shadowQuality", (int)ShadowQuality.Low, validOnlyInEditor: false);
            }
        }
    }

}
