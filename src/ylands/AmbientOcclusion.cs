/*
 * Screen-space ambient occlusion for the attached camera, with a choice of two techniques: a local
 * SAO shader path and HBAOPlus rendering. A static, process-wide mode plus a change event lets one
 * call switch every instance. Each instance turns itself on or off from that mode and from
 * underwater state, then draws the effect from OnRenderImage based on CurrentMode. Start must run
 * before rendering, because it caches the camera and creates the SAO material.
 */
using System;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ylands
{
	[RequireComponent(typeof(Camera))]
	public class AmbientOcclusion : MonoBehaviour
	{
		public enum Mode
		{
			SAO = 0,
			HBAOPlus = 1,
		}

		public Mode CurrentMode;

		#region common options

		//Global AO setting
		public static Mode? GlobalAoMode { get; private set; }
		/// <summary>
		/// The event starts with an empty handler, so it can be invoked without a null check.
		/// </summary>
		public static event Action OnGlobalAoModeChanged = () => { };
		/// <summary>
		/// Listeners are notified only when the value really changes. Passing null makes every
		/// listening instance disable itself.
		/// </summary>
		public static void SetGlobalAoMode(Mode? mode)
		{
			if (mode != GlobalAoMode)
			{
				GlobalAoMode = mode;
				OnGlobalAoModeChanged();
			}
		}

		public bool RenderOnlyOcclusion; // only show the AO buffer, for debug purpose only
		#endregion

		/// <summary>
		/// Reports HBAOPlus as supported and SAO as not, whatever the hardware.
		/// </summary>
		public static bool IsModeSupported(Mode mode)
		{
			if (mode == Mode.SAO) return false;
			return mode == Mode.HBAOPlus;
		}

		#region SAO options
		[Range(0f, 3f)]
		public float SaoIntensity = 0.5f;
		[Range(.1f, 3f)]
		public float SaoRadius = 0.2f;
		[Range(0f, 5f)]
		public float SaoFadeWithDistance = 1.0f;
		[Range(0f, .1f)]
		public float SaoBias;

		[Range(0f, 3f)]
		public int SaoBlurIterations = 1;
		[Range(0f, 5f)]
		public float SaoBlurFilterDistance = 1.25f;
		[Range(0f, 1f)]
		public float SaoBlurSharpness = 0.5f;
		public bool SaoDownsample;

		private Shader _saoShader;
		private Material _saoMaterial;
		#endregion

		#region HBAO options

		/// <summary>Radius of influence in meters. All AO effects vanish at this radius.</summary>
		[Range(0f, 4f)]
		public float HbaoRadius = 1f;

		/// <summary>Bias to avoid AO in smooth corners, 0.06 - 0.2 are good values</summary>
		[Range(0f, .5f)]
		public float HbaoBias = 0.089f;

		/// <summary>Exponent of the final color, if greater than 1 or less than 1 provides light or dark haloing around objects respectively</summary>
		[Range(.5f, 5f)]
		public float HbaoPowerExponent = 1.1f;

		/// <summary>final color will be blurred using a 2 pass Gaussian filter, smoothen results</summary>
		[Range(.5f, 2f)]
		public float HbaoBlurSharpness = 1f;

		/// <summary>Offers sharper result around objects</summary>
		public bool HbaoEnableBlur = true;

		/// <summary>Enable low radius for fine details or high for broad features</summary>
		public BlurRadiusMode HbaoBlurRadius = BlurRadiusMode.BlurRadius8;

		public enum BlurRadiusMode
		{
			BlurRadius2 = 0,
			BlurRadius4 = 1,
			BlurRadius8 = 2,
		}

		#endregion

		public void Awake()
		{
			// Appends the project's Plugins folder to this process's PATH so native libraries
			// placed there can be found when loaded. It is added only when absent, so repeated
			// Awake calls do not keep growing PATH, and nothing changes if PATH is unset.
			string path = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);
			string dataPath = Application.dataPath + Path.DirectorySeparatorChar + "Plugins";
			if (path != null && !path.Contains(dataPath))
				Environment.SetEnvironmentVariable("PATH", path + Path.PathSeparator + dataPath, EnvironmentVariableTarget.Process);

			// Start may turn the component straight back off through OnModeChanged when no global
			// mode is set.
			enabled = true;
		}

		private Camera _camera;
		public void Start()
		{
			AmbientOcclusion.OnGlobalAoModeChanged += OnModeChanged;
			OnModeChanged(); // Global ao mode could have already been set by another object
			// WaterManager.Instance must already exist when Start runs.
			WaterManager.Instance.UnderWaterToggled += OnUnderWaterToggled;
			_camera = GetComponent<Camera>();
			InitializeSao();
			HBAOPlus.Initialize();
		}

		public void OnDestroy()
		{
			// Both subscriptions are removed so the static event and the water manager stop
			// calling a destroyed component.
			AmbientOcclusion.OnGlobalAoModeChanged -= OnModeChanged;
			WaterManager.Instance.UnderWaterToggled -= OnUnderWaterToggled;
			DestroySao();
			HBAOPlus.Destroy();
		}

		private void OnUnderWaterToggled(bool underWater)
		{
			// With AO globally off, underwater changes are ignored so surfacing cannot switch the
			// effect back on. Otherwise the effect is off underwater and on above water.
			if (GlobalAoMode == null) return;
			enabled = !underWater;
		}

		void OnModeChanged()
		{
			// A null mode only disables the component; CurrentMode keeps its last value.
			if (GlobalAoMode == null)
			{
				enabled = false;
			}
			else if (GlobalAoMode == Mode.SAO)
			{
				enabled = true;
				CurrentMode = Mode.SAO;
			}
			else if (GlobalAoMode == Mode.HBAOPlus)
			{
				enabled = true;
				CurrentMode = Mode.HBAOPlus;
			}
		}

		void InitializeSao()
		{
			_saoShader = Shader.Find("Hidden/ylands/SAO");
			_saoMaterial = new Material(_saoShader);
			// DontSave keeps the material out of saved scenes and out of automatic unloading, so
			// DestroySao has to destroy it explicitly.
			_saoMaterial.hideFlags = HideFlags.DontSave;
		}

		void DestroySao()
		{
			if (_saoMaterial)
				DestroyImmediate(_saoMaterial);
		}

		/// <summary>
		/// ImageEffectOpaque runs this effect after opaque geometry and before transparent objects,
		/// so transparent surfaces are not darkened by AO.
		/// </summary>
		[UnityEngine.ImageEffectOpaque]
		public void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (CurrentMode == Mode.SAO)
				RenderSao(source, destination);
			else if (CurrentMode == Mode.HBAOPlus)
				HBAOPlus.Render(source, destination, _camera, this);
		}

		private void RenderSao(RenderTexture source, RenderTexture destination)
		{
			Matrix4x4 P = _camera.projectionMatrix;
			Matrix4x4 invP = P.inverse;
			// Factors the shader uses to turn a pixel position plus depth into a view-space
			// position. Matrix4x4 single-index access is column-major, so P[0]=m00, P[5]=m11,
			// P[2]=m20 and P[6]=m21. With P[0]=1 on a 1920-wide screen, x = -2/1920 ≈ -0.00104.
			Vector4 projInfo = new Vector4(
				-2.0f / (Screen.width * P[0]),
				-2.0f / (Screen.height * P[5]),
				((1.0f - P[2]) / P[0]),
				((1.0f + P[6]) / P[5])
			);

			_saoMaterial.SetVector("_ProjInfo", projInfo); // used for unprojecting view space from z buffer
			_saoMaterial.SetMatrix("_ProjectionInv", invP); // used for unprojecting world space from z buffer

			// Packs the radius and its square; a radius of 0.2 gives (0.2, 0.04).
			_saoMaterial.SetVector("_Radius", new Vector4(SaoRadius, SaoRadius * SaoRadius));

			_saoMaterial.SetFloat("_Intensity", SaoIntensity);
			_saoMaterial.SetFloat("_BlurFilterDistance", SaoBlurFilterDistance);
			_saoMaterial.SetFloat("_Bias", SaoBias);
			_saoMaterial.SetFloat("_Sharpness", SaoBlurSharpness);
			_saoMaterial.SetFloat("_FadeWithDistance", SaoFadeWithDistance);

			int width = source.width;
			int height = source.height;
			// The downsample flag becomes a shift count. With it on, 1920x1080 >> 1 gives a
			// 960x540 AO target for pass 0.
			int calcDownsample = (SaoDownsample ? 1 : 0);

			RenderTexture interpolatedDepth = RenderTexture.GetTemporary(width >> calcDownsample, height >> calcDownsample);
			Graphics.Blit(source, interpolatedDepth, _saoMaterial, 0);

			RenderTexture aoTex;
			// Pass 4 scales the reduced AO back up to full size. After that, the low-resolution
			// texture is released and replaced.
			if (calcDownsample > 0)
			{
				aoTex = RenderTexture.GetTemporary(width, height);
				Graphics.Blit(interpolatedDepth, aoTex, _saoMaterial, 4);
				RenderTexture.ReleaseTemporary(interpolatedDepth);
				interpolatedDepth = aoTex;
			}

			// Each iteration applies a separable blur, horizontal then vertical, with pass 1. It
			// ping-pongs between temporaries and releases each input as soon as it has been read.
			// Zero iterations leave the AO unblurred.
			for (int iter = 0; iter < SaoBlurIterations; iter++)
			{
				_saoMaterial.SetVector("_Axis", new Vector2(1f, 0f));
				aoTex = RenderTexture.GetTemporary(width, height);
				Graphics.Blit(interpolatedDepth, aoTex, _saoMaterial, 1);
				RenderTexture.ReleaseTemporary(interpolatedDepth);
				// Vertical blur
				_saoMaterial.SetVector("_Axis", new Vector2(0f, 1f));
				interpolatedDepth = RenderTexture.GetTemporary(width, height);
				Graphics.Blit(aoTex, interpolatedDepth, _saoMaterial, 1);
				RenderTexture.ReleaseTemporary(aoTex);
			}

			// Pass 5 outputs only the occlusion buffer for debugging. Pass 2 combines the AO
			// texture with the source image.
			var mode = RenderOnlyOcclusion ? 5 : 2;
			_saoMaterial.SetTexture("_AOTex", interpolatedDepth);
			Graphics.Blit(source, destination, _saoMaterial, mode);

			// The last temporary holds the final AO and is released only after the composite blit
			// that reads it.
			RenderTexture.ReleaseTemporary(interpolatedDepth);
		}
	}
}
