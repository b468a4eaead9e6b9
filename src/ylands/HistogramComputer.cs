/*
 * Turns a half-resolution frame into a 64-bucket luminance histogram and an average-luminance
 * value on the GPU, running three compute kernels in a fixed order on every Process call. The
 * first kernel fills one histogram row per thread group, with groups counted in 32-pixel steps
 * across and down the source. The second merges those rows into one histogram, and the third reads
 * that histogram plus the previous call's average to write a new average. Results live in
 * ping-pong texture pairs that are swapped at the end of Process, so the Last* properties expose
 * the newest data. Textures are created lazily and rebuilt when the tile count or the screen state
 * changes.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// A plain class rather than a component, so whoever holds it must call CleanUp to release the
    /// GPU textures it creates.
    /// </summary>
    public class HistogramComputer
    {
        /// <summary>
        /// Swapped with LastHistogram at the end of each Process, so between calls this is the
        /// older histogram, which the next call overwrites. Read LastHistogram for the newest
        /// result.
        /// </summary>
        public RenderTexture CurrentHistogram { get { return _histogram; } }
        public RenderTexture LastHistogram { get { return _histogram2; } }

        /// <summary>
        /// Same ping-pong scheme as the histograms, using 2×1 RFloat targets. The third kernel
        /// reads LastAverageLum and writes CurrentAverageLum.
        /// </summary>
        public RenderTexture CurrentAverageLum { get { return _averageLumRT; } }
        public RenderTexture LastAverageLum { get { return _averageLumRT2; } }

        /// <summary>
        /// Sent in the _AutoExposure vector. The minimum is floored at 0.0001 when it is sent.
        /// </summary>
        [Range(0, 1)]
        public float MinAutoExposurePercent = 0.6f;
        [Range(0, 1)]
        public float MaxAutoExposurePercent = 0.95f;
        [Range(-4, 4)]
        public float MinAutoExposureBrightness = 0.05f;
        [Range(-4, 4)]
        public float MaxAutoExposureBrightness = 1;
        [Range(0, 5)]
        public float AutoExposureSpeedDown = 1;
        [Range(0, 5)]
        public float AutoExposureSpeedUp = 1;
        /// <summary>
        /// Sent as _HistogramDesc (min, max, span, 1/span), so -4 and 4 give (-4, 4, 8, 0.125).
        /// HistogramVisualizer rebuilds the same vector from these fields.
        /// </summary>
        [Range(-6, 6)]
        public float MinBrightness = -4;
        [Range(-6, 6)]
        public float MaxBrightness = 4;
        public ComputeShader _histogramCompute;
        /// <summary>
        /// Holds 64 buckets across and one row per thread group. When its height no longer equals
        /// countX*countY, every texture is rebuilt.
        /// </summary>
        private RenderTexture _histograms;
        private RenderTexture _histogram;
        private RenderTexture _histogram2;
        private RenderTexture _averageLumRT;
        private RenderTexture _averageLumRT2;

        /// <summary>
        /// Counts Process calls, and forces one refresh when it reaches 10.
        /// </summary>
        int _counter;
        /// <summary>
        /// Screen state from the previous call. The flag stops the first call from comparing
        /// against default values.
        /// </summary>
        private bool _haveLastValue;
        private bool _lastFullscreen;
        private int _lastWidth;
        private int _lastHeight;
        private Texture2D _scratch;

        /// <summary>
        /// No textures are created here; the first Process call allocates all of them.
        /// </summary>
        public HistogramComputer(ComputeShader computeShader)
        {
            _histogramCompute = computeShader;
        }

        /// <summary>
        /// Destroys and nulls every texture, so the next Process rebuilds them all through its null
        /// checks. This loses the stored average luminance.
        /// </summary>
        public void CleanUp()
        {
            UnityEngine.Object.Destroy(_histograms);
            UnityEngine.Object.Destroy(_histogram);
            UnityEngine.Object.Destroy(_histogram2);
            UnityEngine.Object.Destroy(_averageLumRT);
            UnityEngine.Object.Destroy(_averageLumRT2);



            UnityEngine.Object.Destroy(_histograms);
            _histograms = null;
            _histogram = null;
            _histogram2 = null;
            _averageLumRT = null;
            _averageLumRT2 = null;



            _histograms = null;
        }


       

        /// <summary>
        /// Expects a non-null source and one call per frame, because Time.deltaTime is passed to
        /// the shader as the step for that call.
        /// </summary>
        public void Process(RenderTexture halfSource)
        {
            _counter++;

            if (_scratch == null)
            {
                _scratch = new Texture2D(2, 1, TextureFormat.RGBAFloat, false);
            }
            // True only on the tenth call, because the counter keeps increasing after that.
            var forceRefresh = _counter == 10;
            if (_haveLastValue)
            {
                // A fullscreen toggle or a window resize since the last call also forces the
                // textures to be rebuilt.
                forceRefresh |= _lastFullscreen != Screen.fullScreen || _lastWidth != Screen.width || _lastHeight != Screen.height;
            }

            if (_counter < 1000 && _counter % 100 == 0)
            {
                RenderTexture oldRT = RenderTexture.active; RenderTexture.active = _averageLumRT; RenderTexture.active = oldRT;

            }

            // The current state is stored only after the comparison above, so the next call checks
            // against this frame.
            _haveLastValue = true;
            _lastFullscreen = Screen.fullScreen;
            _lastWidth = Screen.width;
            _lastHeight = Screen.height;
            if (forceRefresh)
            {
                // Everything is nulled here, and the creation branches below then allocate fresh
                // textures that match the current source.
                CleanUp();
            }

            RenderTexture source = halfSource;


            // The bucket count must match the 64 bars that HistogramVisualizer builds into its
            // mesh.
            int bucketCount = 64;
            int sameBucketSize = 32;
            int cellSizeDivisions = 32;

            // Round up so partial tiles at the edges still get a group. For a 960×540 source:
            // countX = 30, countY = ceil(16.875) = 17, giving 510 histogram rows.
            int countX = Mathf.CeilToInt(source.width / (float)sameBucketSize);
            int countY = Mathf.CeilToInt(source.height / (float)cellSizeDivisions);

            if (_histograms == null)
            {
                // First-call path: only the tile texture is made here; the four small targets come
                // from the null checks below.
                _histograms = new RenderTexture(bucketCount, countX * countY, 0, RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
                _histograms.enableRandomWrite = true;
                _histograms.name = "ManyHistogramsRT";
                _histograms.Create();
            }
            else if (_histograms.height != countX * countY)
            {
                // The tile count changed, so the tile texture is resized, and both ping-pong pairs
                // are also recreated, which restarts the luminance history.
                UnityEngine.Object.Destroy(_histograms);
                _histograms = new RenderTexture(bucketCount, countX * countY, 0, RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
                _histograms.enableRandomWrite = true;
                _histograms.name = "ManyHistogramsRT";
                _histograms.Create();

                UnityEngine.Object.Destroy(_histogram);
                _histogram = new RenderTexture(bucketCount, 1, 0, RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
                _histogram.enableRandomWrite = true;
                _histogram.name = "HistogramRT1";
                _histogram.Create();

                UnityEngine.Object.Destroy(_histogram2);
                _histogram2 = new RenderTexture(bucketCount, 1, 0, RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
                _histogram2.enableRandomWrite = true;
                _histogram2.name = "HistogramRT2";
                _histogram2.Create();

                UnityEngine.Object.Destroy(_averageLumRT);
                _averageLumRT = new RenderTexture(2, 1, 0, RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
                _averageLumRT.enableRandomWrite = true;
                _averageLumRT.name = "AverageLumRT1";
                _averageLumRT.Create();

                UnityEngine.Object.Destroy(_averageLumRT2);
                _averageLumRT2 = new RenderTexture(2, 1, 0, RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
                _averageLumRT2.enableRandomWrite = true;
                _averageLumRT2.name = "AverageLumRT2";
                _averageLumRT2.Create();
            }

            // These checks cover the first call and the call after CleanUp, when every field is
            // null.
            if (_histogram == null)
            {
                _histogram = new RenderTexture(bucketCount, 1, 0, RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
                _histogram.enableRandomWrite = true;
                _histogram.name = "HistogramRT1";
                _histogram.Create();
            }
            if (_histogram2 == null)
            {
                _histogram2 = new RenderTexture(bucketCount, 1, 0, RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
                _histogram2.enableRandomWrite = true;
                _histogram2.name = "HistogramRT2";
                _histogram2.Create();
            }
            if (_averageLumRT == null)
            {
                _averageLumRT = new RenderTexture(2, 1, 0, RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
                _averageLumRT.enableRandomWrite = true;
                _averageLumRT.name = "AverageLumRT1";
                _averageLumRT.Create();
            }
            if (_averageLumRT2 == null)
            {
                _averageLumRT2 = new RenderTexture(2, 1, 0, RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
                _averageLumRT2.enableRandomWrite = true;
                _averageLumRT2.name = "AverageLumRT2";
                _averageLumRT2.Create();
            }

            var kernelId = _histogramCompute.FindKernel("CSComputeHistograms");
            var kernelId2 = _histogramCompute.FindKernel("CSFlattenHistograms");
            var kernelId3 = _histogramCompute.FindKernel("CSAverageLuminance");

            // SetVector, SetFloat and SetInt apply to the whole compute shader, so all three
            // kernels see these parameters. Only the textures are bound per kernel.
            _histogramCompute.SetTexture(kernelId, "_MainRT", source);
            _histogramCompute.SetTexture(kernelId, "_Histograms", _histograms);
            _histogramCompute.SetVector("_GatherArea", new Vector4(0, 0, source.width, source.height));
            _histogramCompute.SetVector("_HistogramDesc", new Vector4(MinBrightness, MaxBrightness, MaxBrightness - MinBrightness, 1 / (MaxBrightness - MinBrightness)));
            // Packed as (min percent, max percent, speed up, speed down); the speed-up value comes
            // before the speed-down value.
            _histogramCompute.SetVector("_AutoExposure", new Vector4(Mathf.Max(MinAutoExposurePercent, 0.0001f), MaxAutoExposurePercent, AutoExposureSpeedUp, AutoExposureSpeedDown));
            _histogramCompute.SetVector("_AutoExposureRange", new Vector4(MinAutoExposureBrightness, MaxAutoExposureBrightness));
            _histogramCompute.SetFloat("_DeltaTime", Time.deltaTime);
            _histogramCompute.SetInt("_GroupCountX", countX);
            _histogramCompute.SetInt("_GroupCountY", countY);
            _histogramCompute.SetInt("_GroupCount", countX * countY);

            // The group grid matches _histograms' height, so each group has its own row.
            _histogramCompute.Dispatch(kernelId, countX, countY, 1);



            // Must run after the first dispatch, because it reads the rows just written. A single
            // group merges them into CurrentHistogram.
            _histogramCompute.SetTexture(kernelId2, "_Histograms", _histograms);
            _histogramCompute.SetTexture(kernelId2, "_Histogram", CurrentHistogram);
            _histogramCompute.Dispatch(kernelId2, 1, 1, 1);


            // Reads the merged histogram and the previous call's average from LastAverageLum, then
            // writes CurrentAverageLum. This depends on both earlier dispatches.
            _histogramCompute.SetTexture(kernelId3, "_AverageLuminance", CurrentAverageLum);

            _histogramCompute.SetTexture(kernelId3, "_LastAverageLuminance", LastAverageLum);
            _histogramCompute.SetTexture(kernelId3, "_Histogram", CurrentHistogram);
            _histogramCompute.Dispatch(kernelId3, 1, 1, 1);


            // After the swap, LastHistogram and LastAverageLum point at this call's outputs, and
            // the older textures become next call's write targets.
            var t = _histogram;
            _histogram = _histogram2;
            _histogram2 = t;

            t = _averageLumRT;
            _averageLumRT = _averageLumRT2;
            _averageLumRT2 = t;
        }
    }
}
