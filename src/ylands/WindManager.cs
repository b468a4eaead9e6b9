using UnityEngine;

namespace ylands
{
	/// <summary>
	/// The wind over the sea: the object's forward is where the wind comes from, WindForce how
	/// strong it is (0 to MaxWindForce). Both drift slowly with the world's real time, which the
	/// master sends to the clients, so every peer feels the same wind.
	/// </summary>
	public class WindManager : CSingleton<WindManager>
	{
		public float MinWindForce = 0.2f;
		public float MaxWindForce = 2f;

		/// <summary>
		/// How fast force and heading drift, in noise units per second.
		/// </summary>
		public float ChangeSpeed = 0.002f;

		public float WindForce { get; private set; }

		/// <summary>
		/// Where the wind blows to, on the ground plane.
		/// </summary>
		public Vector2 Direction
		{
			get { return new Vector2(-transform.forward.x, -transform.forward.z).normalized; }
		}

		void Awake()
		{
			SingletonInit(this);
		}

		void OnDestroy()
		{
			SingletonDestroy();
		}

		void Update()
		{
			float t = (g.GameState != null && g.World != null ? g.World.RealTimeSeconds : Time.time) * ChangeSpeed;
			WindForce = Mathf.Lerp(MinWindForce, MaxWindForce, Mathf.PerlinNoise(t, 0.5f));
			transform.rotation = Quaternion.Euler(0f, 360f * Mathf.PerlinNoise(0.5f, t), 0f);
		}
	}
}
