using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// The sea surface: the waves at a place and time (the same on every peer for the same wave
	/// time), the wakes that boats push into it, the depth map of the sea floor, and whether the
	/// camera is under the surface. It waits disabled until the depth map is handed over.
	/// </summary>
	public class WaterManager : MonoBehaviour
	{
		public static WaterManager Instance { get; private set; }

		/// <summary>
		/// Height of the calm sea surface.
		/// </summary>
		public float WaterPlaneOffset;

		public float WaveAmplitude = 0.25f;
		public float WaveLength = 12f;
		public float WaveSpeed = 1.5f;

		/// <summary>
		/// Waves lose height in water shallower than this.
		/// </summary>
		public float FullWaveDepth = 4f;

		/// <summary>
		/// A wake fades out over this many seconds.
		/// </summary>
		public float ExternalForceLifetime = 3f;

		public event Action<bool> UnderWaterToggled = delegate { };

		public Texture2D WaterDepthMap { get; private set; }
		public Vector2 WaterDepthMapPosition { get; private set; }
		public Vector2 WaterDepthMapSize { get; private set; }

		struct ExternalForce
		{
			public Vector3 Position;
			public int Radius;
			public float Force;
			public float TStart;
		}

		readonly List<ExternalForce> _forces = new List<ExternalForce>();
		bool _underWater;

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		public void SetWaterDepthMapData(Texture2D depthMap, Vector2 mapPosition, Vector2 mapSize)
		{
			WaterDepthMap = depthMap;
			WaterDepthMapPosition = mapPosition;
			WaterDepthMapSize = mapSize;
			enabled = true;
		}

		/// <summary>
		/// Height of the surface at the position: the calm plane, the waves and the wakes.
		/// </summary>
		public float GetWaveHeight(Vector3 position, float time)
		{
			return WaterPlaneOffset + GetWaveOffset(position, time) + GetExternalOffset(position, time);
		}

		/// <summary>
		/// Offset of the surface from the calm plane over water of the given depth.
		/// </summary>
		public float GetWaveHeight(Vector3 position, float waterDepth, float time)
		{
			float shallow = FullWaveDepth > 0f ? Mathf.Clamp01(waterDepth / FullWaveDepth) : 1f;
			return GetWaveOffset(position, time) * shallow + GetExternalOffset(position, time);
		}

		/// <summary>
		/// Pushes a wake into the surface around the position.
		/// </summary>
		public void AddExternalForce(Vector3 position, int radius, float force)
		{
			_forces.Add(new ExternalForce {
				Position = position,
				Radius = Math.Max(1, radius),
				Force = force,
				TStart = CSingleton<WaterSimulationTime>.Instance.CurrentTime
			});
		}

		float GetWaveOffset(Vector3 position, float time)
		{
			// Two crossing swells.
			float k = 2f * Mathf.PI / WaveLength;
			float a = Mathf.Sin(k * position.x + WaveSpeed * time);
			float b = Mathf.Sin(k * 0.7f * (position.x * 0.6f + position.z * 0.8f) + WaveSpeed * 0.8f * time);
			return WaveAmplitude * (a + b) * 0.5f;
		}

		float GetExternalOffset(Vector3 position, float time)
		{
			float offset = 0f;
			for (int i = 0; i < _forces.Count; i++)
			{
				var f = _forces[i];
				float age = time - f.TStart;
				if (age < 0f || age > ExternalForceLifetime)
					continue;
				float dx = position.x - f.Position.x;
				float dz = position.z - f.Position.z;
				float distance = Mathf.Sqrt(dx * dx + dz * dz);
				if (distance > f.Radius)
					continue;
				// A small swell under the wake that sinks back as it ages; the force is in cm.
				offset += 0.01f * f.Force * (1f - distance / f.Radius) * (1f - age / ExternalForceLifetime);
			}
			return offset;
		}

		void Update()
		{
			float time = CSingleton<WaterSimulationTime>.Instance.CurrentTime;
			_forces.RemoveAll(f => time - f.TStart > ExternalForceLifetime);

			var camera = Camera.main;
			if (camera == null)
				return;
			bool underWater = camera.transform.position.y < GetWaveHeight(camera.transform.position, time);
			if (underWater != _underWater)
			{
				_underWater = underWater;
				if (g.CameraMgr != null)
					g.CameraMgr.IsSubmerged = underWater;
				UnderWaterToggled(underWater);
			}
		}
	}
}
