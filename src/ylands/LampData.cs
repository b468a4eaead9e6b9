using System.Diagnostics;
using Base.Assets;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Simple helper class that implements light control using materials.
	/// </summary>
	public struct LampData
	{
		public int EnergyThreshold;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		bool _isLightOn;
		public bool IsLightOn => _isLightOn;

		public bool IsInitialized => !ReferenceEquals(null, _lightOnShared);

		
		
		private int _lightRendererIndex;
		private Material _lightOnShared;
		private Material _lightOffShared;
		/// <summary>
		/// The references are stored here and only turned into materials when the game object
		/// attaches.
		/// </summary>
		private MaterialReference _lightOffMatRef;		// Cache because we load material later when it is needed
		private MaterialReference _lightOnMatRef;
		
		const string kDefaultLightOn = "Materials/FlatShadedEntityEmissive";
		const string kDefaultLightOff = "Materials/FlatShadedEntity";
		
		private static Material _loadedDefaultLightOn;
		private static Material _loadedDefaultLightOff;

		/// <summary>
		/// Will only set those properties for display in editor and not initialize anything else (like materials).
		/// </summary>
		public void SetupInstance(MaterialReference lightOffShared, MaterialReference lightOnShared, int energyThreshold)
		{
			EnergyThreshold = energyThreshold;
			_lightOffMatRef = lightOffShared;
			_lightOnMatRef = lightOnShared;
		}
		
		private static Material LoadSharedMaterial(MaterialReference mr, ref Material defaultFallback, string defaultFallbackName)
		{
			// Fall back to the default material if the reference has none
			Material mat = mr.Material;
			if (!ReferenceEquals(mat, null))
				return mat;
			// Default materials are loaded once and cached statically for all lamps.
			if (defaultFallback == null)
				defaultFallback = AssetManager.Instance.Load<Material>(defaultFallbackName);
			return defaultFallback;
		}

		private void LoadSharedMaterials()
		{
			if (ReferenceEquals(null, _lightOnShared))
			{
				_lightOnShared = LoadSharedMaterial(_lightOnMatRef, ref _loadedDefaultLightOn, kDefaultLightOn);
				_lightOffShared = LoadSharedMaterial(_lightOffMatRef, ref _loadedDefaultLightOff, kDefaultLightOff);
			}
		}

		public void OnGoAttached(CEntityScript entity)
		{
			LoadSharedMaterials();
			
			// Forces the renderer search again for the newly attached game object.
			_lightRendererIndex = -1;

			SynchronizeGameObjectState(entity, IsLightOn, forceUpdate: true);
		}

		public void UpdateEnergyUsedNeeded(bool lightOn, ref float EnergyUsed, ref float EnergyNeeded)
		{
			// Only sets the stored state; the visuals change through SynchronizeGameObjectState.
			_isLightOn = lightOn;
			if (IsLightOn)
			{
				EnergyUsed = EnergyThreshold;
				EnergyNeeded = 0;
			}
			else
			{
				EnergyNeeded = EnergyThreshold;
				EnergyUsed = 0;
			}
		}

		/// <summary>
		/// Synchronizes client game object state with simulation state. Only makes changes if the light
		/// is not in the desired state yet.
		/// </summary>
		/// <param name="forceUpdate">Whether or not to force apply state update, i.e used when level load (initial state)</param>
		public void SynchronizeGameObjectState(CEntityScript go, bool lightOn, bool forceUpdate = false)
		{
			// Skip if the light is in the desired state already!
			if (lightOn == IsLightOn && !forceUpdate)
				return;

			if (go)
			{
				// Without a game object the lamp stays off even if lightOn was requested.
				_isLightOn = lightOn && go; // ONLY set light on if there's a game object!

				// Also toggle a point light child object if any
				CLightIntensityModifier ognl = go.GetComponentInChildren<CLightIntensityModifier>();
				if (ognl != null)
				{
					ognl.Active = IsLightOn;
				}

				// Do simple index-linear search only one time when lamp is instantiated!
				if (_lightRendererIndex < 0)
				{
					// Find out what renderer index we should use (because we know it should be at a certain index)
					Renderer[] ieRend = go.Renderers;
					for (int i = 0; i < ieRend.Length; ++i)
					{
						// The first renderer whose name contains "_Light" receives the on and off
						// materials; if none exists no material is swapped.
						if (ieRend[i].name.Contains("_Light"))
						{
							_lightRendererIndex = i;
							break;
						}
					}
				}

				if (_lightRendererIndex >= 0)
				{
					Material updateTo = IsLightOn ? _lightOnShared : _lightOffShared;
					go.ReplaceDefaultMaterial(_lightRendererIndex, updateTo);
				}
			}
		}
	}
}
