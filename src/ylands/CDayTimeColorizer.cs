/*
 * Singleton that drives time-of-day visuals from CGameTimeManager. UpdateSunColor blends the
 * current and next day period's water colors into a private clone of the water material every
 * frame. UpdateSunShadows applies each period's shadow-strength and intensity curves to the
 * directional light, scaling intensity by the player's cave detector. Other methods fade fog and
 * the stored global color over time, set light, fog and sky tint directly, and publish a luma
 * value to shaders. The light and material are looked up in OIAwake, so that must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Dynamicaly change global colors and lights.
	/// </summary>
	public class CDayTimeColorizer : CSingleton<CDayTimeColorizer>, IOrderlyInitialized
	{
		private Color m_ColorCurrGlobal = Color.white;
		private float m_CurrentLightIntensity;
		private Light m_DynamicLight;
		private Material m_WaterMaterial;
		private TerrainObjectCaveDetector m_CaveDetector;
		public Color m_newWaterColorBase;
		public Color m_WaterColorSpecular;
		public Color m_WaterColorReflection;

		private bool m_ColorizerActive = true;

		//---------------------------------------------------------------------	
		void IOrderlyInitialized.OIAwake()
		{
			// The light lookup and material clone happen only when this instance becomes the
			// singleton.
			if (base.SingletonInit(this, true, true))
			{
				GameObject sunLight = GameObject.Find("Directional light");
				if (!sunLight)
				{
					// Without the light, m_DynamicLight stays null; SetColor checks for that case.
					CDebug.LogError("No object Directional light found");
				}
				else
				{
					m_DynamicLight = sunLight.GetComponent<Light>();
				}
				// create a local copy of the water material so that we can change its parameters
				// without affecting the original
				m_WaterMaterial = UnityEngine.Object.Instantiate(Base.Assets.AssetManager.Instance.Load("Duplicite Materials/Ylands_Water") as Material);
			}
		}

		void IOrderlyInitialized.OIDestroy()
		{
			base.SingletonDestroy();
		}

		//---------------------------------------------------------------------	
		private IEnumerator MainLoop()
		{
			// Waits one frame before starting the colour loop.
			yield return null;
			StartCoroutine(UpdateSunColor());
		}

		//---------------------------------------------------------------------	
		public static float GetLuma(Color color)
		{
			// Rec. 709 luma weights: white gives 1.0, and pure green gives 0.7152.
			return color.r*0.2126f + 
				color.g * 0.7152f + 
				color.b * 0.0722f;
		}

		public void SetGlobalLightColorFudge(Color color)
		{
			var luma = GetLuma(color);
			// The shader receives a quarter of the luma, so white gives 0.25.
			Shader.SetGlobalFloat("_GlobalLuma", luma/4f);
		}

		//---------------------------------------------------------------------	

		private IEnumerator UpdateSunColor()
		{
			while (true)
			{
				yield return null;
				// The loop ends once the game starts cleaning up.
				if (g.IsCleaningUp) yield break;
				float timeTillNextPeriod = CSingleton<CGameTimeManager>.Instance.timeTillNextPeriod;
				float transTowNextPeriodVal = 0f;
				// Blending toward the next period starts in the last 3600 units before it. With
				// 900 left, the weight is 1 - 900/3600 = 0.75 toward the next period. At 3600 or
				// more, only the current period's colours are used.
				if (timeTillNextPeriod < 3600f)
				{
					transTowNextPeriodVal = 1f - timeTillNextPeriod / 3600f;
				}
				CGameTimeManager.CDayPeriod currDayPeriod = CSingleton<CGameTimeManager>.Instance.currentDayPeriod;
				CGameTimeManager.CDayPeriod nextDayPeriod = CSingleton<CGameTimeManager>.Instance.nextDayPeriod;

				m_newWaterColorBase = Color.Lerp(currDayPeriod.m_WaterColorBase, nextDayPeriod.m_WaterColorBase, transTowNextPeriodVal);
				m_WaterColorSpecular = Color.Lerp(currDayPeriod.m_WaterColorSpecular, nextDayPeriod.m_WaterColorSpecular, transTowNextPeriodVal);
				m_WaterColorReflection = Color.Lerp(currDayPeriod.m_WaterColorReflection, nextDayPeriod.m_WaterColorReflection, transTowNextPeriodVal);

				m_WaterMaterial.SetColor("_BaseColor", m_newWaterColorBase);
				m_WaterMaterial.SetColor("_ReflectionColor", m_WaterColorReflection);
				m_WaterMaterial.SetColor("_SpecularColor", m_WaterColorSpecular);

			}
		}

		//---------------------------------------------------------------------	

		private IEnumerator UpdateSunShadows()
		{
			var lightTr = m_DynamicLight.transform;
			while (true)
			{
				// update every update after updating colors from CDayPeriod
				yield return null;

				if (g.IsCleaningUp) yield break;

				CGameTimeManager.CDayPeriod currDayPeriod = CSingleton<CGameTimeManager>.Instance.currentDayPeriod;
				float progress = CSingleton<CGameTimeManager>.Instance.progressTowardsNextPeriod;

				// A curve is applied only when it has at least two keys. Otherwise the light keeps
				// its previous shadow strength or intensity.
				if (currDayPeriod.m_ShadowStrengthCurve.length > 1)
				{
					m_DynamicLight.shadowStrength = currDayPeriod.m_ShadowStrengthCurve.Evaluate(progress);
				}

				if (currDayPeriod.m_LightIntensityCurve.length > 1)
				{
					float intensity = currDayPeriod.m_LightIntensityCurve.Evaluate(progress);
					m_DynamicLight.intensity = AdjustLightInCave(intensity);
				}

				m_WaterMaterial.SetVector("_WorldLightDir", lightTr.forward);
			}
		}

		private float AdjustLightInCave(float currIntensity)
		{
			// With no player, the intensity passes through unchanged.
			if (g.Player == null) return currIntensity;

			if (m_CaveDetector == null)
			{
				// The detector is fetched lazily, once. On that frame the intensity is returned
				// unscaled, and from the next frame on it is multiplied by the detector's factor.
				m_CaveDetector = g.Player.Script.GetComponent<TerrainObjectCaveDetector>();
				return currIntensity;
			}

			return currIntensity * m_CaveDetector.LightIntesity;
		}

		//---------------------------------------------------------------------	

		public void InitColorTransition(Color globalColor, Color fogColor, float transTime)
		{
			StartCoroutine(ColorTransition(globalColor, fogColor, transTime));
		}

		/// <summary>
		/// Starts from the current global colour and fog, not from previous targets. For example,
		/// with transTime 2 at t = 0.5, k = 0.25. If transTime is zero or less, the loop is skipped
		/// and the targets are applied at once.
		/// </summary>
		private IEnumerator ColorTransition(Color globalColor, Color fogColor, float transTime)
		{
			Color startGlobal = m_ColorCurrGlobal;
			Color startFog = RenderSettings.fogColor;
			for (float t = 0f; t < transTime; t += Time.deltaTime)
			{
				float k = t / transTime;
				m_ColorCurrGlobal = Color.Lerp(startGlobal, globalColor, k);
				RenderSettings.fogColor = Color.Lerp(startFog, fogColor, k);
				yield return null;
			}
			// Snaps to the exact targets, since the last loop step stops short of k = 1.
			m_ColorCurrGlobal = globalColor;
			RenderSettings.fogColor = fogColor;
		}

		//---------------------------------------------------------------------	

		public void SetColor(Color color, Color fogColor, Color skyColor)
		{
			if (m_DynamicLight) m_DynamicLight.color = color;
			// RenderSettings.skybox must be assigned, and its shader must accept a _Tint colour.
			RenderSettings.skybox.SetColor("_Tint", skyColor);
			RenderSettings.fogColor = fogColor;
		}

		public Color currentColorGlobal { get { return m_ColorCurrGlobal; } }
		public float currentLightIntensity { get { return m_CurrentLightIntensity; } }
		public bool isActive { get { return m_ColorizerActive; } set { if (m_ColorizerActive != value) { m_ColorizerActive = value; }}}
	}
}
