/*
 * Renders volumetric and analytic fog for the camera that is currently rendering, through a
 * MonoBehaviour reached as a singleton. Lights register in a static list through AddLight and
 * RemoveLight. A CullingGroup reads their spheres from _lightBVs, and the nearest visible point
 * and spot lights, up to 16 of each, are packed into float arrays for a compute shader. Unless the
 * mode is AnalyticOnly, each RenderVolumetricFog call writes per-froxel scattering into one 3D
 * texture and accumulates it along depth into a second. It then sets global shader values and
 * blits the screen through the material that applies fog. Presets can copy fog parameters into the
 * inspector fields at once, or fade them over time in a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GFX.VolumetricFog
{
	public class VolumetricFogManager : MonoBehaviour
	{
		/// <summary>
		/// Selects the shader keyword set in UpdateFogMode. AnalyticOnly also skips every compute
		/// dispatch and sets the light culling sphere count to zero.
		/// </summary>
		public enum FogModeType
		{
			AnalyticOnly,
			VolumetricOnly,
			AnalyticAndVolumetric
		}

		public enum PresetType
		{
			ClearSky,
			LightFog,
			MediumFog,
			MediumGroundFog,
			HeavyFog,
			HeavyGroundFog
		}

		/// <summary>
		/// Holds one named set of fog values. SetPreset and FadeToPreset copy them onto the
		/// matching public fields, and MaxDistance goes to AnalyticFogFarClipPlane.
		/// </summary>
		[Serializable]
		public struct FogPreset
		{
			public PresetType Type;

			[Range(0f, 0.05f)]
			public float ScatteringCoefficient;

			[Range(0f, 0.05f)]
			public float AbsorbtionCoefficient;

			[Range(0f, 0.999f)]
			public float Anisotropy;

			[Range(0f, 5f)]
			public float DensityAtGroundLevel;

			[Range(0f, 1f)]
			public float HeightFogFalloff;

			[Range(0f, 10f)]
			public float LocalLightsMultiplier;

			[Range(0f, 2f)]
			public float DirLightMultiplier;

			[Range(0f, 2f)]
			public float AmbientLightMultiplier;

			public float MaxDistance;
		}

		/// <summary>
		/// Sorts lights nearest first. Comparing squared distances gives the same order as true
		/// distances without a square root.
		/// </summary>
		public class VolumetricLightComparer : IComparer<VolumetricFogLight>
		{
			public int Compare(VolumetricFogLight a, VolumetricFogLight b)
			{
				return a.DistanceToCameraSq.CompareTo(b.DistanceToCameraSq);
			}
		}

		/// <summary>
		/// Limits the fog volume depth to the smaller of the camera's far plane and FarClipPlane.
		/// With a camera far plane of 1000 and FarClipPlane 100, the result is 100. It reads
		/// Camera.current, so it only has a value while a camera is rendering.
		/// </summary>
		public float ActualFarClipPlane
		{
			get
			{
				return Mathf.Min(Camera.current.farClipPlane, FarClipPlane);
			}
		}

		/// <summary>
		/// Set in Awake, so the most recently awoken manager is the one returned.
		/// </summary>
		public static VolumetricFogManager Instance
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// Ignores null lights, lights whose LightIndex is not -1 (already registered) and any
		/// light past MaxLightCount. An added light stores its slot in the list, and RemoveLight
		/// relies on that slot.
		/// </summary>
		public static void AddLight(VolumetricFogLight light)
		{
			if (!(light == null) && light.LightIndex == -1 && _lights.Count < MaxLightCount)
			{
				_lights.Add(light);
				light.UpdateIndex(_lights.Count - 1);
			}
		}

		/// <summary>
		/// Removes in constant time by moving the last light into the freed slot and giving it that
		/// index. When the removed light is itself the last one, it first gets its own index back,
		/// and the later UpdateIndex(-1) then marks it unregistered. That is why -1 is set after
		/// the swap.
		/// </summary>
		public static void RemoveLight(VolumetricFogLight light)
		{
			if (!(light == null) && light.LightIndex != -1)
			{
				int lightIndex = light.LightIndex;
				_lights[lightIndex] = _lights[_lights.Count - 1];
				_lights[lightIndex].UpdateIndex(lightIndex);
				light.UpdateIndex(-1);
				_lights.RemoveAt(_lights.Count - 1);
			}
		}

		/// <summary>
		/// Applies the ClearSky preset right away. If Presets has no ClearSky entry, the inspector
		/// values stay as they are.
		/// </summary>
		private void Awake()
		{
			_instance = this;
			SetPreset(PresetType.ClearSky);
		}

		/// <summary>
		/// Resources are built in Start rather than Awake, so the sky object can be found.
		/// UpdateFogMode sets the keywords before the first frame.
		/// </summary>
		private void Start()
		{
			_sky = UnityEngine.Object.FindObjectOfType<YlandsSilverLining>();
			InitResources();
			UpdateFogMode();
		}

		/// <summary>
		/// Picks the light that drives directional scattering. If the sun is disabled, the moon is
		/// chosen even when the moon is disabled too. If only the moon is disabled, the sun is
		/// chosen. When both are enabled, the intensities are weighed by the sky's scales. For
		/// example, a sun at 1.0 × 0.2 = 0.2 against a moon at 0.5 × 1.0 = 0.5 selects the moon.
		/// _sky is only read in that last case.
		/// </summary>
		private void UpdateMainLight()
		{
			_mainLight = SunLight;
			if (!SunLight.enabled)
			{
				_mainLight = MoonLight;
			}
			else if (!MoonLight.enabled)
			{
				_mainLight = SunLight;
			}
			else if (SunLight.intensity * _sky.sunLightScale < MoonLight.intensity * _sky.moonLightScale)
			{
				_mainLight = MoonLight;
			}
			else
			{
				_mainLight = SunLight;
			}
		}

		private void OnDestroy()
		{
			if (_scatteringTexture != null)
			{
				_scatteringTexture.Release();
			}
			if (_volumetricFogTexture != null)
			{
				_volumetricFogTexture.Release();
			}
			// Destroy cannot be used outside play mode, so the editor path uses DestroyImmediate.
			if (_applyFogMaterial != null)
			{
				if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(_applyFogMaterial);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(_applyFogMaterial);
				}
			}
		}

		private void InitResources()
		{
			// A missing shader is only logged and setup continues, so later calls will fail on the
			// null shader or material.
			if (_scatteringShader == null)
			{
				Debug.LogError("VolumetricFog compute shader is missing");
			}
			_applyFogShader = Shader.Find("Hidden/Ylands/ApplyVolumetricFog");
			if (_applyFogShader == null)
			{
				Debug.LogError("Apply fog shader is missing");
			}
			// Compute kernel lookup is skipped when IsDedicatedServer is set, leaving both kernel
			// ids at 0.
			if (!ylands.g.IsDedicatedServer)
			{
				_scatteringKernelId = this._scatteringShader.FindKernel("CSScatter");
				_accumulateKernelId = this._scatteringShader.FindKernel("CSAccumulateScattering");
			}
			_applyFogMaterial = new Material(_applyFogShader);
			CreateTextures();
		}

		/// <summary>
		/// Builds two 3D textures with half-float RGBA texels and random write enabled, so compute
		/// kernels can write to them. Each axis is VoxelResolution × 8 threads; the defaults give
		/// 160 × 88 × 120. Only null textures are created, so UpdateRenderingResolution must clear
		/// the fields first.
		/// </summary>
		private void CreateTextures()
		{
			if (_scatteringTexture == null)
			{
				_scatteringTexture = new RenderTexture(VoxelResolutionX * _numThreads.x, VoxelResolutionY * _numThreads.y, 0, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Default);
				_scatteringTexture.volumeDepth = VoxelResolutionZ * _numThreads.z;
				_scatteringTexture.dimension = UnityEngine.Rendering.TextureDimension.Tex3D;
				_scatteringTexture.enableRandomWrite = true;
				_scatteringTexture.filterMode = FilterMode.Trilinear;
				_scatteringTexture.Create();
			}
			if (_volumetricFogTexture == null)
			{
				_volumetricFogTexture = new RenderTexture(VoxelResolutionX * _numThreads.x, VoxelResolutionY * _numThreads.y, 0, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Default);
				_volumetricFogTexture.volumeDepth = VoxelResolutionZ * _numThreads.z;
				_volumetricFogTexture.dimension = UnityEngine.Rendering.TextureDimension.Tex3D;
				_volumetricFogTexture.enableRandomWrite = true;
				_volumetricFogTexture.filterMode = FilterMode.Trilinear;
				_volumetricFogTexture.Create();
			}
		}

		/// <summary>
		/// Rebuilds both textures when an inspector resolution no longer matches either texture.
		/// This has to run before UpdateShaderData binds the textures to the kernels.
		/// </summary>
		private void UpdateRenderingResolution()
		{
			if (VoxelResolutionX * _numThreads.x != _scatteringTexture.width || VoxelResolutionY * _numThreads.y != _scatteringTexture.height || VoxelResolutionZ * _numThreads.z != _scatteringTexture.volumeDepth || VoxelResolutionX * _numThreads.x != _volumetricFogTexture.width || VoxelResolutionY * _numThreads.y != _volumetricFogTexture.height || VoxelResolutionZ * _numThreads.z != _volumetricFogTexture.volumeDepth)
			{
				_scatteringTexture.Release();
				_scatteringTexture = null;
				_volumetricFogTexture.Release();
				_volumetricFogTexture = null;
				CreateTextures();
			}
		}

		/// <summary>
		/// In AnalyticOnly mode no light spheres are culled, so no visibility work is done for
		/// lights that would not be used.
		/// </summary>
		public void UpdateCullingGroup(CullingGroup lightCullingGroup)
		{
			if (FogMode == FogModeType.AnalyticOnly)
			{
				lightCullingGroup.SetBoundingSphereCount(0);
			}
			else
			{
				lightCullingGroup.SetBoundingSphereCount(_lights.Count);
			}
		}

		/// <summary>
		/// Copies each registered light's position and scaled range into the shared sphere array at
		/// most once per frame. _frameIndex guards against a second call in the same frame. The
		/// culling group reads this array in place, so no new SetBoundingSpheres call is needed.
		/// </summary>
		public void UpdateLightBoundingVolumes()
		{
			if (FogMode != FogModeType.AnalyticOnly && _frameIndex != Time.frameCount)
			{
				for (int i = 0; i < _lights.Count; i++)
				{
					_lightBVs[i].position = _lights[i].transform.position;
					_lightBVs[i].radius = _lights[i].Light.range * _lights[i].RangeMultiplier;
				}
				_frameIndex = Time.frameCount;
			}
		}

		/// <summary>
		/// Binds the static sphere array and sets two distance bands: within the fog depth, and up
		/// to ten times that. UpdateLightData only queries band 0. For example, a fog depth of 100
		/// gives bands [100, 1000].
		/// </summary>
		public void InitCullingGroup(CullingGroup lightCullingGroup)
		{
			lightCullingGroup.SetBoundingSpheres(_lightBVs);
			lightCullingGroup.SetBoundingSphereCount(_lights.Count);
			float actualFarClipPlane = ActualFarClipPlane;
			lightCullingGroup.SetBoundingDistances(new float[2]
			{
				actualFarClipPlane,
				actualFarClipPlane * 10f
			});
		}

		private void Editor_CheckResources()
		{
		}

		/// <summary>
		/// Launches VoxelResolution groups per axis. Together with textures sized VoxelResolution ×
		/// _numThreads, each group is expected to cover 8 texels per axis.
		/// </summary>
		private void ComputeInscattering()
		{
			_scatteringShader.Dispatch(_scatteringKernelId, VoxelResolutionX, VoxelResolutionY, VoxelResolutionZ);
		}

		/// <summary>
		/// Dispatches a single group layer along Z. The depth slice count reaches the kernel
		/// separately as _DepthSliceCount.
		/// </summary>
		private void AccumulateInscattering()
		{
			_scatteringShader.Dispatch(_accumulateKernelId, VoxelResolutionX, VoxelResolutionY, 1);
		}

		/// <summary>
		/// _frustumRayVectors was filled by UpdateGlobalFogParameters, which must run first in the
		/// same frame.
		/// </summary>
		private void ApplyVolumetricFog(RenderTexture source, RenderTexture destination)
		{
			_applyFogMaterial.SetVectorArray("_FrustumRays", _frustumRayVectors);
			Graphics.Blit(source, destination, _applyFogMaterial, 0);
		}

		private void UpdateGlobalFogParameters()
		{
			// Keywords are only switched when FogMode changes between frames, so toggling the
			// field at runtime takes effect on the next render.
			if (_currentFogMode != FogMode)
			{
				_currentFogMode = FogMode;
				UpdateFogMode();
			}
			Vector3 position = Camera.current.transform.position;
			// Turns the four viewport corners at the camera's full far plane into world-space rays
			// from the camera. Here the full far plane is used, unlike UpdateShaderData, which
			// uses the clipped fog depth.
			for (int i = 0; i < 4; i++)
			{
				_frustumCorners[i].z = Camera.current.farClipPlane;
				Vector3 ray = Camera.current.ViewportToWorldPoint(_frustumCorners[i]) - position;
				_frustumRayVectors[i] = ray;
			}
			float actualFarClipPlane = ActualFarClipPlane;
			float z = Mathf.Min(AnalyticFogFarClipPlane, Camera.current.farClipPlane);
			Shader.SetGlobalTexture("_VolumetricFogTexture", _volumetricFogTexture);
			// Packs the depth ratios. With a camera far plane of 1000, FarClipPlane 100 and
			// analytic distance 1000, the vector is (10, 100, 1000, 0.1).
			Shader.SetGlobalVector("_VFFarPlane", new Vector4(Camera.current.farClipPlane / actualFarClipPlane, actualFarClipPlane, z, actualFarClipPlane / Camera.current.farClipPlane));
			// Gives the fog density at the camera's height, with the height above ground clamped
			// at zero. Density 1, falloff 0.1 and a camera 10 units up give 1 × e^-1 ≈ 0.37.
			float heightFogDensity = DensityAtGroundLevel * Mathf.Exp((0f - HeightFogFalloff) * Mathf.Max(0f, Camera.current.transform.position.y - GroundLevel));
			Shader.SetGlobalVector("_VFHeightFog", new Vector4(GroundLevel, DensityAtGroundLevel, HeightFogFalloff, heightFogDensity));
			Shader.SetGlobalVector("_VFCoefficients", new Vector4(ScatteringCoefficient, AbsorbtionCoefficient));
			Shader.SetGlobalFloat("_VFWaterPlane", _waterLevel);
			float fogAnisotropy = FogAnisotropy;
			// For an anisotropy of 0.2, the vector becomes (0.96, 1.04, 0.4, 0.2).
			float fogAnisotropySquared = fogAnisotropy * fogAnisotropy;
			float anisotropyDoubled = fogAnisotropy * 2f;
			Shader.SetGlobalVector("_VFAnisotropy", new Vector4(1f - fogAnisotropySquared, 1f + fogAnisotropySquared, anisotropyDoubled, FogAnisotropy));
			Color color = RenderSettings.ambientLight * RenderSettings.ambientIntensity * AmbientLightMultiplier;
			// Tints the ambient light by the fog colour, pulled toward its brightest channel. The
			// average is computed and then replaced by the maximum. With fog colour (0.2, 0.4,
			// 0.8) and saturation 0.4, the channels become (0.56, 0.64, 0.8). Saturation 0 gives
			// grey at the max level, and 1 keeps the colour as is.
			if (UseFogColor)
			{
				Color fogColor = RenderSettings.fogColor;
				float maxComponent = (fogColor.r + fogColor.g + fogColor.b) / 3f;
				maxComponent = Mathf.Max(fogColor.r, Mathf.Max(fogColor.g, fogColor.b));
				fogColor.r = Mathf.Lerp(maxComponent, fogColor.r, FogColorSaturation);
				fogColor.g = Mathf.Lerp(maxComponent, fogColor.g, FogColorSaturation);
				fogColor.b = Mathf.Lerp(maxComponent, fogColor.b, FogColorSaturation);
				color *= fogColor;
			}
			if (_mainLight == null)
			{
				Shader.SetGlobalVector("_VFDirLightColor", color);
			}
			else
			{
				// Scales the light by how high it points down. A light aimed straight down gives
				// dot = 1, a light at the horizon or below gives 0. The result adds ambient
				// colour, and w is cleared. When _mainLight is null, only ambient is sent and
				// _VFDirLightDir keeps its last value.
				Vector4 value = color + _mainLight.color * _mainLight.intensity * DirLightMultiplier * Mathf.Clamp01(Vector3.Dot(Vector3.up, -_mainLight.transform.forward));
				value.w = 0f;
				Shader.SetGlobalVector("_VFDirLightColor", value);
				Shader.SetGlobalVector("_VFDirLightDir", _mainLight.transform.forward);
			}
			Shader.SetGlobalVector("_VFBarrierCircle", new Vector4(BarrierPosition.x, BarrierPosition.z, BarrierRadius, BarrierRadius * BarrierRadius));
			Vector2 cameraXZ = new Vector2(position.x, position.z);
			Vector2 barrierXZ = new Vector2(BarrierPosition.x, BarrierPosition.z);
			// Barrier distance is measured in the XZ plane only, so camera height does not affect
			// it.
			float magnitude = (cameraXZ - barrierXZ).magnitude;
			float distanceInsideBarrier = BarrierRadius - magnitude;
			bool outsideBarrier = distanceInsideBarrier < 0f;
			float barrierFade;
			// Outside the circle the fade is 1. Inside, it falls with depth into the circle. With
			// radius 100 and fade distance 50, a camera 80 from the centre is 20 inside, giving 20
			// / 50 = 0.4 and a fade of 0.6. Anything 50 or more inside gives 0.
			if (outsideBarrier)
			{
				barrierFade = 1f;
			}
			else
			{
				distanceInsideBarrier /= BarrierFogFadeDistance;
				barrierFade = 1f - Mathf.Clamp01(distanceInsideBarrier);
			}
			// Global keywords are checked before being set, to avoid redundant changes every
			// frame. Entering the outside state also clears FOG_BARRIER_IN. Inside, FOG_BARRIER_IN
			// stays on only while the fade is above zero.
			if (outsideBarrier)
			{
				if (!Shader.IsKeywordEnabled("FOG_BARRIER_OUT"))
				{
					Shader.EnableKeyword("FOG_BARRIER_OUT");
					Shader.DisableKeyword("FOG_BARRIER_IN");
				}
			}
			else
			{
				if (Shader.IsKeywordEnabled("FOG_BARRIER_OUT"))
				{
					Shader.DisableKeyword("FOG_BARRIER_OUT");
				}
				if (barrierFade == 0f)
				{
					if (Shader.IsKeywordEnabled("FOG_BARRIER_IN"))
					{
						Shader.DisableKeyword("FOG_BARRIER_IN");
					}
				}
				else if (!Shader.IsKeywordEnabled("FOG_BARRIER_IN"))
				{
					Shader.EnableKeyword("FOG_BARRIER_IN");
				}
			}
			// The fade is doubled and clamped, so the shader gets 1 until the fade drops below
			// 0.5. A fade of 0.6 gives 1, and a fade of 0.25 gives 0.5.
			Shader.SetGlobalVector("_VFBarrierFog", new Vector4(BarrierFogDensity, Mathf.Clamp01(barrierFade * 2f), BarrierRadius * 1.8f, BarrierFogHeightFalloff));
		}

		/// <summary>
		/// The two keywords encode three modes; AnalyticOnly is the state with both disabled.
		/// </summary>
		private void UpdateFogMode()
		{
			if (FogMode == FogModeType.AnalyticAndVolumetric)
			{
				Shader.EnableKeyword("ANALYTIC_VOLUMETRIC_FOG");
				Shader.DisableKeyword("VOLUMETRIC_FOG_ONLY");
			}
			else if (FogMode == FogModeType.AnalyticOnly)
			{
				Shader.DisableKeyword("ANALYTIC_VOLUMETRIC_FOG");
				Shader.DisableKeyword("VOLUMETRIC_FOG_ONLY");
			}
			else if (FogMode == FogModeType.VolumetricOnly)
			{
				Shader.DisableKeyword("ANALYTIC_VOLUMETRIC_FOG");
				Shader.EnableKeyword("VOLUMETRIC_FOG_ONLY");
			}
		}

		private void UpdateShaderData(CullingGroup lightCullingGroup)
		{
			// Chooses the scattering kernel by index, 1 with noise and 0 without, in place of the
			// id found by name in InitResources.
			_scatteringKernelId = (EnableNoise ? 1 : 0);
			float actualFarClipPlane = ActualFarClipPlane;
			Vector3 position = Camera.current.transform.position;
			// Rays use a stride of 4 floats so each corner lines up with a float4 element of the
			// compute shader array. The fourth float stays 0.
			for (int i = 0; i < 4; i++)
			{
				_frustumCorners[i].z = actualFarClipPlane;
				Vector3 ray = Camera.current.ViewportToWorldPoint(_frustumCorners[i]) - position;
				_frustumRays[i * 4] = ray.x;
				_frustumRays[i * 4 + 1] = ray.y;
				_frustumRays[i * 4 + 2] = ray.z;
			}
			_scatteringShader.SetFloats("_FrustumRays", _frustumRays);
			_scatteringShader.SetVector("_CameraPos", Camera.current.transform.position);
			// Splits the fog depth evenly over the depth slices. A fog depth of 100 over 120
			// slices gives steps of about 0.83.
			_scatteringShader.SetFloat("_DepthStepSize", actualFarClipPlane / (float)(VoxelResolutionZ * _numThreads.z));
			_scatteringShader.SetFloat("_FarPlane", actualFarClipPlane);
			_scatteringShader.SetInt("_DepthSliceCount", VoxelResolutionZ * _numThreads.z);
			_scatteringShader.SetVector("_FogCoefficients", new Vector4(ScatteringCoefficient, AbsorbtionCoefficient));
			_scatteringShader.SetTexture(_scatteringKernelId, "_ScatteringTextureRW", _scatteringTexture);
			_scatteringShader.SetTexture(_accumulateKernelId, "_ScatteringTextureR", _scatteringTexture);
			_scatteringShader.SetTexture(_accumulateKernelId, "_FogTexture", _volumetricFogTexture);
			// X and Y use size minus one, Z uses the plain depth, and W is its square. For 160 ×
			// 88 × 120 that is (1/159, 1/87, 1/120, 1/14400).
			_scatteringShader.SetVector("_ScatteringTexelSize", new Vector4(1f / (float)(_scatteringTexture.width - 1), 1f / (float)(_scatteringTexture.height - 1), 1f / (float)_scatteringTexture.volumeDepth, Mathf.Pow(1f / (float)_scatteringTexture.volumeDepth, 2f)));
			// Unlike the global value, the height difference here is not clamped. A camera 10
			// units below GroundLevel with falloff 0.1 gets e^1 ≈ 2.72 times the ground density.
			float heightFogDensity = DensityAtGroundLevel * Mathf.Exp((0f - HeightFogFalloff) * (Camera.current.transform.position.y - GroundLevel));
			_scatteringShader.SetVector("_HeightFog", new Vector4(GroundLevel, DensityAtGroundLevel, HeightFogFalloff, heightFogDensity));
			_scatteringShader.SetFloat("_Time", Time.time);
			_scatteringShader.SetVector("_Wind", WindDir * WindSpeed);
			_scatteringShader.SetVector("_FogNoise", new Vector4(NoiseAmount, NoiseBias, NoiseScale, NoiseMultiplier));
			float fogAnisotropy = FogAnisotropy;
			float fogAnisotropySquared = fogAnisotropy * fogAnisotropy;
			float anisotropyDoubled = fogAnisotropy * 2f;
			_scatteringShader.SetVector("_AnisotropyFactor", new Vector4(1f - fogAnisotropySquared, 1f + fogAnisotropySquared, anisotropyDoubled, FogAnisotropy));
			Color color = RenderSettings.ambientLight * RenderSettings.ambientIntensity * AmbientLightMultiplier;
			if (UseFogColor)
			{
				Color fogColor = RenderSettings.fogColor;
				float maxComponent = (fogColor.r + fogColor.g + fogColor.b) / 3f;
				maxComponent = Mathf.Max(fogColor.r, Mathf.Max(fogColor.g, fogColor.b));
				fogColor.r = Mathf.Lerp(maxComponent, fogColor.r, FogColorSaturation);
				fogColor.g = Mathf.Lerp(maxComponent, fogColor.g, FogColorSaturation);
				fogColor.b = Mathf.Lerp(maxComponent, fogColor.b, FogColorSaturation);
				color *= fogColor;
			}
			_scatteringShader.SetVector("_AmbientLightColor", color);
			// Here the ambient colour is sent on its own and the directional colour excludes it,
			// whereas the global version adds them together.
			if (_mainLight == null)
			{
				_scatteringShader.SetVector("_DirLightColor", Vector4.zero);
			}
			else
			{
				_scatteringShader.SetVector("_DirLightColor", _mainLight.color * _mainLight.intensity * DirLightMultiplier * Mathf.Clamp01(Vector3.Dot(Vector3.up, -_mainLight.transform.forward)));
				_scatteringShader.SetVector("_DirLightDir", _mainLight.transform.forward);
			}
			UpdateLightData(lightCullingGroup);
		}

		/// <summary>
		/// Collects lights that are visible and in distance band 0, sorts them nearest first, then
		/// packs at most 16 point and 16 spot lights. If more are visible, the farthest ones are
		/// dropped. Inactive or disabled lights are skipped without using a slot.
		/// </summary>
		private void UpdateLightData(CullingGroup lightCullingGroup)
		{
			Vector3 position = Camera.current.transform.position;
			int visibleCount = lightCullingGroup.QueryIndices(true, 0, _cullingGroupIndices, 0);
			for (int i = 0; i < visibleCount; i++)
			{
				// Culling indices refer to slots in _lights, which match the sphere order written
				// by UpdateLightBoundingVolumes.
				_lightsToRender[i] = _lights[_cullingGroupIndices[i]];
				_lightsToRender[i].UpdateDistanceToCamera(position);
			}
			Array.Sort(_lightsToRender, 0, visibleCount, _volumetricLightComparer);
			float actualFarClipPlane = ActualFarClipPlane;
			int pointLightCount = 0;
			int spotLightCount = 0;
			for (int j = 0; j < visibleCount; j++)
			{
				VolumetricFogLight volumetricFogLight = _lightsToRender[j];
				float distance = Vector3.Magnitude(volumetricFogLight.Light.transform.position - Camera.current.transform.position);
				// Fades lights over the last 5% of the fog depth. With a depth of 100, a light at
				// 97.5 gives (0.975 − 0.95) / 0.05 = 0.5, so the fade is 0.5. Any light nearer
				// than 95 keeps full strength.
				float distanceFade = distance / ActualFarClipPlane;
				distanceFade -= 0.95f;
				distanceFade = 1f - Mathf.Clamp01(distanceFade / 0.05f);
				// Each point light takes 8 floats: colour RGBA, position XYZ, and inverse squared
				// range. A range of 10 stores 0.01. Sixteen lights fill the 128-float array.
				if (volumetricFogLight.Light.type == LightType.Point && volumetricFogLight.gameObject.activeInHierarchy && volumetricFogLight.Light.enabled && pointLightCount < 16)
				{
					Color color = volumetricFogLight.Light.color * volumetricFogLight.Light.intensity * volumetricFogLight.IntensityMultiplier * distanceFade * LocalLightsMultiplier;
					_pointLightData[8 * pointLightCount] = color.r;
					_pointLightData[8 * pointLightCount + 1] = color.g;
					_pointLightData[8 * pointLightCount + 2] = color.b;
					_pointLightData[8 * pointLightCount + 3] = color.a;
					Vector3 lightPosition = volumetricFogLight.Light.transform.position;
					_pointLightData[8 * pointLightCount + 4] = lightPosition.x;
					_pointLightData[8 * pointLightCount + 5] = lightPosition.y;
					_pointLightData[8 * pointLightCount + 6] = lightPosition.z;
					float range = volumetricFogLight.Light.range * volumetricFogLight.RangeMultiplier;
					_pointLightData[8 * pointLightCount + 7] = 1f / (range * range);
					pointLightCount++;
				}
				else
				{
					// Each spot light takes 12 floats. The fourth is the cosine of the half cone
					// angle in place of colour alpha. The last is the cosine of a tenth of that
					// half angle. A 60° spot stores cos 30° ≈ 0.866 and cos 3° ≈ 0.9986.
					if (volumetricFogLight.Light.type != LightType.Spot || !volumetricFogLight.gameObject.activeInHierarchy || !volumetricFogLight.Light.enabled || spotLightCount >= 16)
					{
						continue;
					}
					Color color = volumetricFogLight.Light.color * volumetricFogLight.Light.intensity * volumetricFogLight.IntensityMultiplier * distanceFade * LocalLightsMultiplier;
					_spotLightData[12 * spotLightCount] = color.r;
					_spotLightData[12 * spotLightCount + 1] = color.g;
					_spotLightData[12 * spotLightCount + 2] = color.b;
					_spotLightData[12 * spotLightCount + 3] = Mathf.Cos(volumetricFogLight.Light.spotAngle * 0.5f * ((float)Math.PI / 180f));
					Vector3 lightPosition = volumetricFogLight.Light.transform.position;
					_spotLightData[12 * spotLightCount + 4] = lightPosition.x;
					_spotLightData[12 * spotLightCount + 5] = lightPosition.y;
					_spotLightData[12 * spotLightCount + 6] = lightPosition.z;
					float range = volumetricFogLight.Light.range * volumetricFogLight.RangeMultiplier;
					_spotLightData[12 * spotLightCount + 7] = 1f / (range * range);
					Vector3 forward = volumetricFogLight.Light.transform.forward;
					_spotLightData[12 * spotLightCount + 8] = forward.x;
					_spotLightData[12 * spotLightCount + 9] = forward.y;
					_spotLightData[12 * spotLightCount + 10] = forward.z;
					_spotLightData[12 * spotLightCount + 11] = Mathf.Cos(volumetricFogLight.Light.spotAngle * 0.1f * 0.5f * ((float)Math.PI / 180f));
					spotLightCount++;
				}
			}
			// Arrays are only uploaded when non-empty. Slots past the count keep older data, which
			// the count tells the shader to ignore.
			_scatteringShader.SetInt("_PointLightCount", pointLightCount);
			if (pointLightCount != 0)
			{
				_scatteringShader.SetFloats("_PointLights", _pointLightData);
			}
			_scatteringShader.SetInt("_SpotLightCount", spotLightCount);
			if (spotLightCount != 0)
			{
				_scatteringShader.SetFloats("_SpotLights", _spotLightData);
			}
		}

		/// <summary>
		/// Runs the steps in order: pick the main light, then for volumetric modes resize textures,
		/// upload data, scatter and accumulate. The global parameters are set and the fog is
		/// blitted in every mode. Accumulation reads the scattering texture written by the step
		/// before it.
		/// </summary>
		public void RenderVolumetricFog(RenderTexture source, RenderTexture destination, CullingGroup lightCullingGroup)
		{
			UpdateMainLight();
			if (FogMode != FogModeType.AnalyticOnly)
			{
				UpdateRenderingResolution();
				UpdateShaderData(lightCullingGroup);
				ComputeInscattering();
				AccumulateInscattering();
			}
			UpdateGlobalFogParameters();
			ApplyVolumetricFog(source, destination);
		}

		/// <summary>
		/// Under water, the plane sent to shaders is the given level plus 2. Otherwise it goes back
		/// to the field's initial value.
		/// </summary>
		internal void ToggleUnderWater(bool underWater, float WaterLevel)
		{
			if (underWater)
			{
				_waterLevel = WaterLevel + 2f;
			}
			else
			{
				_waterLevel = -5000f;
			}
		}

		/// <summary>
		/// Snapshots the current field values as the start and eases toward the named preset. A
		/// transition time of 2 gives a step of 0.5 per second. While a transition runs, progress
		/// is only reset, so a single coroutine picks up the new start and target. An unknown
		/// preset does nothing.
		/// </summary>
		public void FadeToPreset(PresetType preset, float transitionTime)
		{
			int presetIndex = FindPreset(preset);
			if (presetIndex != -1)
			{
				_targetPreset = Presets[presetIndex];
				_startPreset.AbsorbtionCoefficient = AbsorbtionCoefficient;
				_startPreset.AmbientLightMultiplier = AmbientLightMultiplier;
				_startPreset.Anisotropy = FogAnisotropy;
				_startPreset.DensityAtGroundLevel = DensityAtGroundLevel;
				_startPreset.DirLightMultiplier = DirLightMultiplier;
				_startPreset.HeightFogFalloff = HeightFogFalloff;
				_startPreset.LocalLightsMultiplier = LocalLightsMultiplier;
				_startPreset.MaxDistance = AnalyticFogFarClipPlane;
				_startPreset.ScatteringCoefficient = ScatteringCoefficient;
				_transitionStep = 1f / transitionTime;
				if (_transitionProgress == -1f)
				{
					_transitionProgress = 0f;
					StartCoroutine(UpdatePresetTransition());
				}
				else
				{
					_transitionProgress = 0f;
				}
			}
		}

		/// <summary>
		/// Copies a preset onto the fields at once. It does not stop a running fade, which keeps
		/// overwriting these fields.
		/// </summary>
		private void SetPreset(PresetType preset)
		{
			int presetIndex = FindPreset(preset);
			if (presetIndex != -1)
			{
				AbsorbtionCoefficient = Presets[presetIndex].AbsorbtionCoefficient;
				AmbientLightMultiplier = Presets[presetIndex].AmbientLightMultiplier;
				FogAnisotropy = Presets[presetIndex].Anisotropy;
				DensityAtGroundLevel = Presets[presetIndex].DensityAtGroundLevel;
				DirLightMultiplier = Presets[presetIndex].DirLightMultiplier;
				HeightFogFalloff = Presets[presetIndex].HeightFogFalloff;
				LocalLightsMultiplier = Presets[presetIndex].LocalLightsMultiplier;
				ScatteringCoefficient = Presets[presetIndex].ScatteringCoefficient;
				AnalyticFogFarClipPlane = Presets[presetIndex].MaxDistance;
			}
		}

		/// <summary>
		/// Progress grows by step × deltaTime before each evaluation. The last pass may push it
		/// past 1, and SmoothStep clamps that to the exact target values. A transition time of 0
		/// gives an infinite step, so the target is reached in one pass. Resetting to -1 marks that
		/// no fade is running.
		/// </summary>
		private IEnumerator UpdatePresetTransition()
		{
			while (_transitionProgress <= 1f)
			{
				_transitionProgress += _transitionStep * Time.deltaTime;
				AbsorbtionCoefficient = Mathf.SmoothStep(_startPreset.AbsorbtionCoefficient, _targetPreset.AbsorbtionCoefficient, _transitionProgress);
				AmbientLightMultiplier = Mathf.SmoothStep(_startPreset.AmbientLightMultiplier, _targetPreset.AmbientLightMultiplier, _transitionProgress);
				FogAnisotropy = Mathf.SmoothStep(_startPreset.Anisotropy, _targetPreset.Anisotropy, _transitionProgress);
				DensityAtGroundLevel = Mathf.SmoothStep(_startPreset.DensityAtGroundLevel, _targetPreset.DensityAtGroundLevel, _transitionProgress);
				DirLightMultiplier = Mathf.SmoothStep(_startPreset.DirLightMultiplier, _targetPreset.DirLightMultiplier, _transitionProgress);
				HeightFogFalloff = Mathf.SmoothStep(_startPreset.HeightFogFalloff, _targetPreset.HeightFogFalloff, _transitionProgress);
				LocalLightsMultiplier = Mathf.SmoothStep(_startPreset.LocalLightsMultiplier, _targetPreset.LocalLightsMultiplier, _transitionProgress);
				ScatteringCoefficient = Mathf.SmoothStep(_startPreset.ScatteringCoefficient, _targetPreset.ScatteringCoefficient, _transitionProgress);
				AnalyticFogFarClipPlane = Mathf.SmoothStep(_startPreset.MaxDistance, _targetPreset.MaxDistance, _transitionProgress);
				yield return new WaitForEndOfFrame();
			}
			_transitionProgress = -1f;
		}

		/// <summary>
		/// Returns the first entry with a matching type, or -1 when Presets is null or has no
		/// match.
		/// </summary>
		private int FindPreset(PresetType preset)
		{
			if (Presets == null)
			{
				return -1;
			}
			for (int i = 0; i < Presets.Length; i++)
			{
				if (Presets[i].Type == preset)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Static, so registration is shared by every manager and outlives any single instance.
		/// </summary>
		private static List<VolumetricFogLight> _lights = new List<VolumetricFogLight>();

		/// <summary>
		/// Holds 16 point lights × 8 floats, laid out as in UpdateLightData.
		/// </summary>
		private static float[] _pointLightData = new float[128];

		/// <summary>
		/// Holds 16 spot lights × 12 floats.
		/// </summary>
		private static float[] _spotLightData = new float[192];

		/// <summary>
		/// These buffers are sized by MaxLightCount. AddLight registers no more than 1000 lights.
		/// </summary>
		private static VolumetricFogLight[] _lightsToRender = new VolumetricFogLight[1000];

		/// <summary>
		/// Passed by reference to the culling group in InitCullingGroup and updated in place.
		/// </summary>
		private static BoundingSphere[] _lightBVs = new BoundingSphere[1000];

		/// <summary>
		/// Filled by QueryIndices with slots into _lights for the visible lights.
		/// </summary>
		private static int[] _cullingGroupIndices = new int[1000];

		/// <summary>
		/// Viewport corners in XY. UpdateGlobalFogParameters and UpdateShaderData overwrite each Z
		/// with a depth before converting to world space.
		/// </summary>
		private static readonly Vector3[] _frustumCorners = new Vector3[4]
		{
			new Vector3(0f, 0f, 0f),
			new Vector3(1f, 0f, 0f),
			new Vector3(0f, 1f, 0f),
			new Vector3(1f, 1f, 0f)
		};

		private static float[] _frustumRays = new float[16];

		/// <summary>
		/// Holds world-space corner rays at the camera's full far plane, for the apply-fog
		/// material.
		/// </summary>
		private static Vector4[] _frustumRayVectors = new Vector4[4];

		[Header("Mode")]
		public FogModeType FogMode = FogModeType.AnalyticAndVolumetric;

		[Header("Presets")]
		public FogPreset[] Presets;

		[Header("Fog density")]
		[Range(0f, 0.05f)]
		public float ScatteringCoefficient = 0.01f;

		[Range(0f, 0.05f)]
		public float AbsorbtionCoefficient = 0.001f;

		[Range(0f, 0.999f)]
		public float FogAnisotropy = 0.2f;

		[Header("Exponential Height Fog Density")]
		public float GroundLevel;

		[Range(0f, 5f)]
		public float DensityAtGroundLevel = 1f;

		[Range(0f, 1f)]
		public float HeightFogFalloff;

		public Vector3 WindDir = new Vector3(1f, 0f, 1f);

		[Range(0f, 5f)]
		public float WindSpeed = 0.1f;

		[Header("Non-uniform density")]
		public bool EnableNoise;

		[Range(0f, 5f)]
		public float NoiseScale = 2f;

		[Range(-1f, 1f)]
		public float NoiseBias = 0.2f;

		[Range(0f, 10f)]
		public float NoiseMultiplier = 1f;

		[Range(0f, 2f)]
		public float NoiseAmount = 1f;

		[Header("Light")]
		[Range(0f, 10f)]
		public float LocalLightsMultiplier = 1f;

		[Range(0f, 2f)]
		public float DirLightMultiplier = 1f;

		[Range(0f, 2f)]
		public float AmbientLightMultiplier = 1f;

		public Light SunLight;

		public Light MoonLight;

		public bool UseFogColor = true;

		[Range(0f, 1f)]
		public float FogColorSaturation = 0.4f;

		private Light _mainLight;

		private YlandsSilverLining _sky;

		[Header("Fog Barrier")]
		public Vector3 BarrierPosition;

		public float BarrierRadius = 100f;

		public float BarrierFogDensity = 0.1f;

		public float BarrierFogFadeDistance = 50f;

		[Range(1E-06f, 0.01f)]
		public float BarrierFogHeightFalloff = 0.0007f;

		private float _waterLevel = -5000f;

		[Header("Size")]
		public float FarClipPlane = 100f;

		public float AnalyticFogFarClipPlane = 1000f;

		public ComputeShader _scatteringShader;

		private Shader _applyFogShader;

		/// <summary>
		/// Counts of compute thread groups per axis. Texture size is each count times 8.
		/// </summary>
		[Header("Froxel Resolution")]
		[Range(5f, 30f)]
		public int VoxelResolutionX = 20;

		[Range(5f, 30f)]
		public int VoxelResolutionY = 11;

		[Range(5f, 30f)]
		public int VoxelResolutionZ = 15;

		private VectorI3 _numThreads = new VectorI3(8, 8, 8);

		/// <summary>
		/// The frame number of the last bounding volume update. It starts at -1 so the first call
		/// always runs.
		/// </summary>
		private int _frameIndex = -1;

		private VolumetricLightComparer _volumetricLightComparer = new VolumetricLightComparer();

		/// <summary>
		/// The mode whose keywords were last applied by UpdateGlobalFogParameters.
		/// </summary>
		private FogModeType _currentFogMode;

		private RenderTexture _scatteringTexture;

		private RenderTexture _volumetricFogTexture;

		private int _scatteringKernelId;

		private int _accumulateKernelId;

		private Material _applyFogMaterial;

		private const int MaxPointLights = 16;

		private const int MaxSpotLights = 16;

		public const int MaxLightCount = 1000;

		private static VolumetricFogManager _instance;

		private FogPreset _targetPreset;

		private FogPreset _startPreset;

		/// <summary>
		/// -1 means no preset fade is running. Otherwise it holds fade progress from 0 upward.
		/// </summary>
		private float _transitionProgress = -1f;

		private float _transitionStep;
	}
}
