/*
 * Runs the camera's HDR post-process chain: histogram auto exposure, a five-level bloom, tone
 * mapping with a selectable operator, and a damage tint driven by health. OnRenderImage first
 * derives values from the sky's light. It then copies the frame to half size, feeds that copy to
 * the shared HistogramComputer and builds the bloom chain from it. Finally it tone maps the full
 * frame into the destination. Temporary render textures sit in fields so that every exit path can
 * free them through ReleaseTempBuffers. Health arrives through player HP callbacks, subscribed on
 * each player change, and is eased toward its target every frame before reaching the shader.
 */
using UnityEngine;

namespace ylands
{
    [ExecuteInEditMode]
    [RequireComponent(typeof (Camera))]
    public class ToneMapping : MonoBehaviour
    {
        [Header("Histogram Params")]
        public Texture LensDirt;
        public ComputeShader HistogramCompute;

        /// <summary>
        /// Each paired Vector2 setting is blended in UpdateParameters by the sun factor: y is used
        /// at factor 0 and x at factor 1.
        /// </summary>
        public Vector2 MinAutoExposureBrightness = new Vector2(0.85f, -0.8f);
        public Vector2 MaxAutoExposureBrightness = new Vector2(1.51f, 0.49f);

        [Range(0, 1)] public float MinAutoExposurePercent = 0.7f;
        [Range(0, 1)] public float MaxAutoExposurePercent = 0.95f;

        [Range(0, 5)] public float AutoExposureSpeedDown = 0.5f;
        [Range(0, 5)] public float AutoExposureSpeedUp = 0.5f;

        [Range(-6, 6)] public float MinBrightness = -4.0f;
        [Range(-6, 6)] public float MaxBrightness = 3.5f;

        [Header("Brightpass Params")]
        [Range(0, 5)] public float BrightPassThreshold = 1.52f;
        [Range(0, 5)] public float BrightPassOffset = 2.00f;
        [Range(0, 24)] public float BrightPassWhite = 6.4f;
        public DebugModeEnum DebugMode;
        public bool EnableDamagePulseDebugSlider;
        [Range(0f, 0.999f)] public float DamagePulseDebugSlider;

        [Header("Tonemapping Params")]
        public ToneMapOperator Operator = ToneMapOperator.Uncharted;
        [Range(0, 10)] public float CompinedBloomIntensity = 0.777f;
        public Vector2 ExposureBiasRange = new Vector2(2.0f, 0.86f);
        /// <summary>
        /// Not serialized; UpdateParameters recomputes it every frame from ExposureBiasRange.
        /// </summary>
        float ExposureBias = 1.0f;
        public float MiddleGrey = 0.4f;
        [Range(0, 2)] public float Saturation = 1.217f;
        [Range(0, 5)] public float LensDirtIntensity = 1.398f;

        [Header("Sky Params")]
        public Vector2 AmbientLightScale = new Vector2(1.7f, 0.9f);
        public Vector2 SkyIntensity = new Vector2(3.59f, 1.0f);
        public Vector2 CloudIntensity = new Vector2(3.64f, 1.0f);

        /// <summary>
        /// Each damage curve defaults to a flat zero. Saturation and contrast values get 1 added
        /// before use, so the zero default gives a neutral factor of 1.
        /// </summary>
        [Header("Damage Indication")]
        public AnimationCurve DamagePulseBrightness = new AnimationCurve
        {
            keys = new[]
            {
                new Keyframe(0, 0),
                new Keyframe(1, 0),
            }
        };
        public AnimationCurve DamagePulseSaturation = new AnimationCurve
        {
            keys = new[]
            {
                new Keyframe(0, 0),
                new Keyframe(1, 0),
            }
        };
        public AnimationCurve DamagePulseContrast = new AnimationCurve
        {
            keys = new[]
            {
                new Keyframe(0, 0),
                new Keyframe(1, 0),
            }
        };
        public float DamagePulseDuration = 0.5f;
        [Tooltip("X axis - health, Y axis effect intensity")]
        public AnimationCurve HpIndicatorSaturation = new AnimationCurve
        {
            keys = new[]
            {
                new Keyframe(0, 0),
                new Keyframe(1, 0),
            }
        };
        /// <summary>
        /// -1 means no pulse is running; otherwise this holds pulse progress from 0 up to 1.
        /// </summary>
        float _damagePulseProgress = -1;
        /// <summary>
        /// Health as fractions of max HP; _currentHealth eases toward _targetHealth each frame.
        /// </summary>
        float _currentHealth = 1;
        float _targetHealth = 1;

        /// <summary>
        /// Must not exceed five, the size of the bloom arrays, the texture name list and the
        /// default BlurSizes and BlurCount.
        /// </summary>
        [Header("Bloom")]
        int _bloomSteps = 5;

        public Vector4 BloomIntensity1to4 = new Vector4(0.8f, 0.8f, 0.7f, 0.5f);
        public float BloomIntensity5 = 0.4f;

        /// <summary>
        /// Per bloom level: the starting blur offset and the number of blur iterations. BlurCount
        /// values are truncated to int.
        /// </summary>
        public int[] BlurSizes = {1, 1, 3, 4, 4};
        public float[] BlurCount = {1, 2, 2, 2, 2};


        #region private
        Material _material;
        Material _blurMaterial;
        RenderTexture[] _bloomRT1 = new RenderTexture[5];
        RenderTexture[] _bloomRT2 = new RenderTexture[5];
        RenderTexture _halfRT;
        string[] _bloomTextureNames = {"_Bloom1Tex", "_Bloom2Tex", "_Bloom3Tex", "_Bloom4Tex", "_Bloom5Tex"};
        YlandsSilverLining _sky;
        /// <summary>
        /// Static, so every ToneMapping instance shares one histogram, created by whichever Start
        /// runs first.
        /// </summary>
        static HistogramComputer _histogram;

        public HistogramComputer Histogram
        {
            get { return _histogram; }
        }

        int _brightPassDescId;
        int _toneMapperDescId;
        int _bloomDescId;
        int _skyIntensityId;
        int _cloudIntensityId;
        int _adaptedLumId;
        int _bloomIntensity1to4Id;
        int _bloomIntensity5Id;
        int[] _bloomTextureNamesId;

        #endregion

        /// <summary>
        /// Sets the target fraction. A requested pulse restarts from zero even if one is already
        /// running.
        /// </summary>
        public void UpdateDamageIndicator(float hp, float maxHp, bool damagePulse)
        {
            _targetHealth = hp/maxHp;
            if (damagePulse)
                _damagePulseProgress = 0f;
        }

        void Start()
        {
            // Shader properties
            _brightPassDescId = Shader.PropertyToID("_BrightPassDesc");
            _toneMapperDescId = Shader.PropertyToID("_ToneMapperDesc");
            _bloomDescId = Shader.PropertyToID("_BloomDesc");
            _skyIntensityId = Shader.PropertyToID("_SkyIntensity");
            _cloudIntensityId = Shader.PropertyToID("_CloudIntensity");
            _adaptedLumId = Shader.PropertyToID("_AdaptedLum");
            _bloomIntensity1to4Id = Shader.PropertyToID("_BloomIntensity");
            _bloomIntensity5Id = Shader.PropertyToID("_BloomIntensity5");
            _bloomTextureNamesId = new int[_bloomTextureNames.Length];
            for (int i = 0; i < _bloomTextureNames.Length; i++)
                _bloomTextureNamesId[i] = Shader.PropertyToID(_bloomTextureNames[i]);


            // Create histogram computer
            if (_histogram == null)
                _histogram = new HistogramComputer(HistogramCompute);


            // UpdateParameters reads this every frame, so a YlandsSilverLining must exist when
            // Start runs.
            _sky = FindObjectOfType<YlandsSilverLining>();


            // Create materials
            _material = new Material(Shader.Find("Ylands/Lighting/ToneMapping"));
            _material.SetTexture("_LensDirt", LensDirt);
            _material.hideFlags = HideFlags.HideAndDontSave;

            _blurMaterial = new Material(Shader.Find("Ylands/Lighting/GaussBlur"));
            _blurMaterial.hideFlags = HideFlags.HideAndDontSave;


            LocalCallbacks.OnPlayerChange += OnPlayerChanged;
        }

        void OnPlayerChanged(Player oldPlayer, Player newPlayer)
        {
            if (oldPlayer != null)
                oldPlayer.Callbacks.OnHpChanged -= OnPlayerHpChanged;
            if (newPlayer != null)
            {
                newPlayer.Callbacks.OnHpChanged += OnPlayerHpChanged;
                // Calling the handler at once syncs the indicator to the new player's health.
                OnPlayerHpChanged(newPlayer);
            }
        }

        void OnPlayerHpChanged(Player player)
        {
            float hp = player._properties[0];
            float maxHp = player._properties[1];
            float intensity = hp / maxHp;
            // A pulse fires only on a drop. With a target of 0.8, 60/100 = 0.6 triggers it;
            // healing to 0.9 does not.
            UpdateDamageIndicator(hp, maxHp, intensity < _targetHealth);
        }

        void OnDestroy()
        {
            LocalCallbacks.OnPlayerChange -= OnPlayerChanged;
            if (_histogram != null)
                _histogram.CleanUp();
            if (_material != null)
                Object.DestroyImmediate(_material);
            if (_blurMaterial != null)
                Object.DestroyImmediate(_blurMaterial);
        }

        void UpdateParameters()
        {
            // Maps the sky light's red channel from 0.2..1 onto 0..1. Red 0.6 gives 0.5, so
            // ExposureBias from range (2.0, 0.86) becomes 0.86 + 0.5 * (2.0 - 0.86) = 1.43.
            float sun = Mathf.Clamp01((_sky.SkyLight.r - 0.2f) / 0.8f);
            // This writes into the sky component itself, not only into shader globals.
            _sky.ambientLightScale = Mathf.Lerp(AmbientLightScale.y, AmbientLightScale.x, sun);
            Shader.SetGlobalFloat(_skyIntensityId, Mathf.Lerp(SkyIntensity.y, SkyIntensity.x, sun));
            Shader.SetGlobalFloat(_cloudIntensityId, Mathf.Lerp(CloudIntensity.y, CloudIntensity.x, sun));

            Histogram.MinAutoExposureBrightness = Mathf.Lerp(MinAutoExposureBrightness.y, MinAutoExposureBrightness.x, sun);
            Histogram.MaxAutoExposureBrightness = Mathf.Lerp(MaxAutoExposureBrightness.y, MaxAutoExposureBrightness.x, sun);

            Histogram.MinBrightness = MinBrightness;
            Histogram.MaxBrightness = MaxBrightness;

            Histogram.MinAutoExposurePercent = MinAutoExposurePercent;
            Histogram.MaxAutoExposurePercent = MaxAutoExposurePercent;

            Histogram.AutoExposureSpeedDown = AutoExposureSpeedDown;
            Histogram.AutoExposureSpeedUp = AutoExposureSpeedUp;

            ExposureBias = Mathf.Lerp(ExposureBiasRange.y, ExposureBiasRange.x, sun);
        }

        // Called by camera to apply image effect
        public void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            UpdateParameters();

            _material.SetVector(_brightPassDescId, new Vector4(BrightPassThreshold, BrightPassOffset, BrightPassWhite, 0));
            // The histogram's MaxBrightness goes to the tone mapper along with the exposure bias,
            // saturation and middle grey.
            _material.SetVector(_toneMapperDescId, new Vector4(ExposureBias, Saturation, Histogram.MaxBrightness, MiddleGrey));
            _material.SetVector(_bloomDescId, new Vector4(CompinedBloomIntensity, LensDirtIntensity, 0, 0));

            // Blur source texture
            source.filterMode = FilterMode.Bilinear;
            // The half-size copy feeds both the histogram and the bloom chain; a 1920x1080 frame
            // gives 960x540.
            int width = source.width/2;
            int height = source.height/2;
            _halfRT = RenderTexture.GetTemporary(width, height, 0, source.format);
            _halfRT.filterMode = FilterMode.Bilinear;
            Graphics.Blit(source, _halfRT);

            _histogram.Process(_halfRT);

            // RenderBloom returns false once a debug view has been written to the destination and
            // the buffers freed; tone mapping is then skipped.
            if (RenderBloom(_halfRT, destination))
            {
                if(ToneMap(source, destination))
                {
                    Graphics.Blit(source, destination);
                    ReleaseTempBuffers();
                }
            }
        }

        bool ToneMap(RenderTexture source, RenderTexture destination)
        {

            // The histogram's current adapted luminance drives exposure in the tone map pass.
            _material.SetTexture(_adaptedLumId, Histogram.CurrentAverageLum);

            UpdateDamageIndicator();

            // The Operator value is the pass index; values 2 and 3 stay clear of passes 0, 1 and
            // 4-8, which the bloom code uses.
            Graphics.Blit(source, destination, _material, (int)Operator);
            ReleaseTempBuffers();
            return false;
        }

        void UpdateDamageIndicator()
        {
            // SmoothStep with t = deltaTime * 8 eases toward the target. At 60 fps t is about
            // 0.13, and SmoothStep clamps t to 1 when frames are slow.
            _currentHealth = Mathf.SmoothStep(_currentHealth, _targetHealth, Time.deltaTime * 8);
            float hpEffectIntensity = HpIndicatorSaturation.Evaluate(_currentHealth) + 1;

            float pulseIntensity = 1;
            float pulseBrightness = 0;
            float pulseContrast = 0;
            if (_damagePulseProgress != -1)
            {
                // With a 0.5 s duration at 60 fps, progress grows by about 0.033 per frame, so the
                // pulse ends after roughly 30 frames.
                _damagePulseProgress += Time.deltaTime/DamagePulseDuration;
                if (_damagePulseProgress >= 1)
                {
                    _damagePulseProgress = -1;
                }
                else if(DamagePulseBrightness.length != 0)
                {
                    // Progress 0..1 is scaled by the time of the brightness curve's last key. The
                    // saturation and contrast curves are sampled at the same point.
                    float curveTimeSpan = DamagePulseBrightness[DamagePulseBrightness.length - 1].time;
                    float evaluatePoint = _damagePulseProgress*curveTimeSpan;
                    pulseBrightness = DamagePulseBrightness.Evaluate(evaluatePoint);
                    pulseIntensity = DamagePulseSaturation.Evaluate(evaluatePoint) + 1;
                    pulseContrast = DamagePulseContrast.Evaluate(evaluatePoint);
                }
            }

            // The health tint and the pulse combine as a product of saturation factors.
            float saturation = hpEffectIntensity*pulseIntensity;
            _material.SetVector("_DamageIndicator", new Vector4(pulseBrightness, saturation, pulseContrast + 1, 0));
        }

        bool RenderBloom(RenderTexture source, RenderTexture destination)
        {
            // Holds the previous level's blurred result, which the next level downsamples.
            RenderTexture current = source;
            bool first = true;

            _material.SetVector(_bloomIntensity1to4Id, BloomIntensity1to4);
            _material.SetFloat(_bloomIntensity5Id, BloomIntensity5);

            for (int i = 0; i < _bloomSteps; i++)
            {
                // The first level keeps the input size and each later level halves it: 960x540 is
                // followed by 480x270, 240x135, 120x67 and 60x33.
                if (first)
                {
                    _bloomRT1[i] = RenderTexture.GetTemporary(current.width, current.height, 0, current.format);
                    _bloomRT1[i].filterMode = FilterMode.Bilinear;

                    _bloomRT2[i] = RenderTexture.GetTemporary(current.width, current.height, 0, current.format);
                    _bloomRT2[i].filterMode = FilterMode.Bilinear;
                }
                else
                {
                    int width = current.width/2;
                    int height = current.height/2;

                    _bloomRT1[i] = RenderTexture.GetTemporary(width, height, 0, current.format);
                    _bloomRT1[i].filterMode = FilterMode.Bilinear;

                    _bloomRT2[i] = RenderTexture.GetTemporary(width, height, 0, current.format);
                    _bloomRT2[i].filterMode = FilterMode.Bilinear;
                }

                // Brightpass
                if (first)
                {
                    first = false;
                    // Only the first level runs the bright pass (pass 0); later levels copy the
                    // previous blurred level.
                    Graphics.Blit(current, _bloomRT1[i], _material, 0);

                    if (DebugMode == DebugModeEnum.BrightPass)
                    {
                        Graphics.Blit(_bloomRT1[i], destination);
                        ReleaseTempBuffers();
                        return false;
                    }
                }
                else
                {
                    Graphics.Blit(current, _bloomRT1[i]);
                }


                // Any exception in the blur loop is logged with the level index, and the chain
                // goes on with that level.
                try
                {
                    float size = BlurSizes[i];
                    // Each iteration blurs RT1 into RT2 and back, so the result ends in RT1. The
                    // offset is in texels (1/width, 1/height) and grows by one per iteration:
                    // level 2, with size 3 and count 2, uses 3 then 4.
                    for (int j = 0; j < (int)BlurCount[i]; j++)
                    {
                        _blurMaterial.SetVector("_BlurSize", size * new Vector4((1.0f / (_bloomRT1[i].width)), (1.0f / (_bloomRT1[i].height))));
                        Graphics.Blit(_bloomRT1[i], _bloomRT2[i], _blurMaterial, 2);
                        Graphics.Blit(_bloomRT2[i], _bloomRT1[i], _blurMaterial, 3);
                        size++;
                    }
                }
                catch
                {
                    Debug.LogError("Blur Size error :" + i);
                }

                // Each level's result is bound to its own shader slot, indexed like the level.
                _material.SetTexture(_bloomTextureNamesId[i], _bloomRT1[i]);

                // Return blur results
                if ((int)DebugMode == i + 2)
                {
                    // Blur1..Blur5 have enum values 2..6, so level i matches DebugMode i + 2 and
                    // is drawn with pass 4 + i.
                    Graphics.Blit(_bloomRT1[i], destination, _material, 4 + i);
                    ReleaseTempBuffers();
                    return false;
                }

                current = _bloomRT1[i];
            }

            if (DebugMode == DebugModeEnum.CombinedBlur)
            {
                // This debug view draws pass 1 from the half-size input after all five levels are
                // bound.
                Graphics.Blit(source, destination, _material, 1);
                ReleaseTempBuffers();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each slot is set to null after release, so calling this again in the same frame frees
        /// nothing twice.
        /// </summary>
        void ReleaseTempBuffers()
        {
            if (_halfRT != null)
            {
                RenderTexture.ReleaseTemporary(_halfRT);
                _halfRT = null;
            }

            for (int i = 0; i < _bloomRT1.Length; i++)
            {
                if (_bloomRT1[i] != null)
                {
                    RenderTexture.ReleaseTemporary(_bloomRT1[i]);
                    _bloomRT1[i] = null;
                }

                if (_bloomRT2[i] != null)
                {
                    RenderTexture.ReleaseTemporary(_bloomRT2[i]);
                    _bloomRT2[i] = null;
                }
            }
        }

        #region Enums

        /// <summary>
        /// The values are pass indices of the tone mapping material, given straight to Blit.
        /// </summary>
        public enum ToneMapOperator
        {
            Uncharted = 2,
            Reinhard,
        }

        /// <summary>
        /// Blur1..Blur5 must stay at 2..6 for the i + 2 check in RenderBloom; CombinedBlur is 7.
        /// </summary>
        public enum DebugModeEnum
        {
            Disabled,
            BrightPass,
            Blur1,
            Blur2,
            Blur3,
            Blur4,
            Blur5,
            CombinedBlur,
        }

        #endregion
    }
}
