using System.Diagnostics;
using Base.Assets;
using UnityEngine;

namespace ylands
{
	public class SegmentParticleRay
	{
		public GameObject ParticleSystemGO { get; private set; }

		// we must use a unique prefab for this particle system because particles are not explicitely killed
		private static string _prefabPath = "Prefabs/Particles/EnergyConnectionParticleRay";


		Color32? _reapplyOnUnpause = null;
		
		private float _baseSpeed;
		private ParticleSystem _psMainRay;
		private ParticleSystemRenderer _psRender;

		public enum Color
		{
			Green,
			Red,
			Orange,
			White,
		}
		
		/// <summary>
		/// pauseColor, when given, makes the ray start paused and tinted with that color.
		/// </summary>
		public static SegmentParticleRay Create(Vector3 from, Vector3 to, Color color, Color32? pauseColor = null)
		{
			return new SegmentParticleRay(from, to, color, pauseColor);
		}
		
		private SegmentParticleRay(Vector3 from, Vector3 to, Color color, Color32? pauseColor = null)
		{
			ParticleSystemGO = CreateNewParticleSystemGo();

			// Instantiate a copy of energy ray particle system to play
			if (ParticleSystemGO)
			{
				_psMainRay = ParticleSystemGO.GetComponent<ParticleSystem>();
				_psRender = ParticleSystemGO.GetComponent<ParticleSystemRenderer>();
				// The prefab's start speed is kept so every Setup starts relaxing from the same
				// value.
				_baseSpeed = _psMainRay.main.startSpeedMultiplier;
				
				Setup(from, to, color, pauseColor);
			}
		}

		public ParticleSystem MainRay
		{
			get { return _psMainRay; }
			private set { _psMainRay = value; }
		}

		public void Destroy()
		{
			if (_psMainRay)
			{
				Object.Destroy(_psMainRay.gameObject);
				_psMainRay = null;
			}

		}

		public bool IsShown
		{
			get { return _psRender.enabled; }
			set { _psRender.enabled = value; }
		}

		public Color32 ParticleColorStart => _psMainRay.main.startColor.color;

		private static bool Color32Equals(Color32 a, Color32 b)
		{
			return a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
		}
		
		/// <summary>
		/// The first pause caches the original start color so UnpauseAndRestoreColor can bring it
		/// back; repeated pauses with the same color do nothing more.
		/// </summary>
		public void PauseWithColor(Color32? color = null)
		{
			if (_psMainRay.isPlaying)
				_psMainRay.Pause(true);
			
			if (color == null)
				return;
			
			if (_reapplyOnUnpause.HasValue)
			{
				if (Color32Equals(color.Value, _reapplyOnUnpause.Value))
					return; // don't reapply color if already happened
			}
			else
			{
				_reapplyOnUnpause = _psMainRay.main.startColor.color; // cache color hook
			}
			// Apply desired color
			ForceParticleColor(color.Value);
		}

		public void UnpauseAndRestoreColor()
		{
			if (_psMainRay && _psMainRay.isPaused)
			{
				if (_reapplyOnUnpause.HasValue)
				{
					ForceParticleColor(_reapplyOnUnpause.Value);
					_reapplyOnUnpause = null;
				}

				// Make a fake simulation step so that we evaluate simulation at lifetime instead of
				// displaying a single frozen ray! (we only simulate a bit for performance)
				_psMainRay.Simulate(_psMainRay.main.startLifetimeMultiplier);
				_psMainRay.Play(true);
				FreezeTimeHelper.OnEnergyBeamAdded(_psMainRay);
			}
		}

		public void ForceParticleColor(Color32 color)
		{
			// Get all particles and set original start color of all particles to make them blend in
			ParticleSystem.Particle[] particles = Allocator.MallocArray<ParticleSystem.Particle>(_psMainRay.particleCount);
			int numAliveParticles = _psMainRay.GetParticles(particles);
			for (int i = 0; i < numAliveParticles; ++i)
				particles[i].startColor = color;
			_psMainRay.SetParticles(particles, numAliveParticles);
			
			Allocator.FreeArray(particles);
		}
		
		public void SetColor(Color color)
		{
			_psRender.sharedMaterial = GetMaterialForColor(color);
		}

		public uint ParticleSystemSeed
		{
			get { return _psMainRay.randomSeed; }
			set { _psMainRay.randomSeed = value; }
		}

		/// <param name="color">If the color is changed to one not in the enum (or removed), the beam will freeze when linking wires.</param>
		public void Setup(Vector3 from, Vector3 to, Color color, Color32? pauseColor = null)
		{
			if (!_psMainRay)
				return;
			
			// To make all particle rays look equal length, overshoot the particle start/end points with a defined (experimental) offset.
			// Particle systems origin is always in the center of the elapsed particle path, so by overshooting the particle length will
			// also be equal (and the center of the particle systems game object be in the center of the overshot rays too). The starting
			// point of the particle is put at a higher z value (hence behind the starting point).
			Transform t = _psMainRay.transform;
			// Both ends are pushed out by 0.1 along the ray, so a 2-unit wire becomes 2.2 units
			// long.
			Vector3 deltaNorm = (to - from).normalized*0.1f;
			from = from - deltaNorm;
			to   = to   + deltaNorm;
			t.position = from - deltaNorm*0.1f;
			t.rotation = Quaternion.LookRotation((to - from).normalized);
				
			// Modify ray particle lifetime and speed to fit the length of the connection.
			float distance = Vector3.Distance(from, to);
			
			float speed = _baseSpeed;
			float lifeTime;
			
			// Shrinks the speed until every particle lives long enough that particles do not
			// overlap on short wires.
			RelaxRayParticleSystemParameters(distance, _psRender.velocityScale, ref speed, out lifeTime);
			
			ParticleSystem.MainModule main = _psMainRay.main;
			main.startSpeedMultiplier = speed;
			// This option is normally set to 1.0 which is an original value.
			main.startLifetimeMultiplier = lifeTime;
			
			// Apply correct material based on energy state
			SetColor(color);
			
			// Simulate particles for a few seconds (enough to make sure that graphics are
			// displayed during the whole length of the wire).
			_psMainRay.Simulate(lifeTime*1.3f);
			_psMainRay.Play(true);
			FreezeTimeHelper.OnEnergyBeamAdded(_psMainRay);

			if (pauseColor.HasValue)
				PauseWithColor(pauseColor.Value);
		}

		// Avoid having any particles intersecting
		public static void RelaxRayParticleSystemParameters(float distance, float rendererVelocityScale, ref float speed, out float lifeTime)
		{
			// Particle length = ((speed * velocity) + length) * lifeTime
			// ... where velocity is (stretched) given as velocity * velocityScale
			// => lifeTime = particleLength / (speed * abs(velocity))
			float velocityScale = Mathf.Abs(rendererVelocityScale);
			while (true)
			{
				// lifeTime = (distance - scale*speed)/speed. With distance 1, scale 0 and speed 20
				// this gives 0.05, below 0.085, so speed drops to 16 and lifeTime becomes 0.0625.
				lifeTime = (distance - velocityScale*speed)/speed;
					
				// Avoid particle speed being larger than this minimum lifetime
				if (lifeTime < 0.085 && speed > 0.01)
				{
					speed = speed*0.8f;
					continue;
				}
				break;
			}
		}
		
		private static GameObject CreateNewParticleSystemGo()
		{
			// The prefab and all four materials are loaded together the first time a ray is
			// created.
			if (!_prefab)
			{
				_prefab = AssetManager.Instance.Load<GameObject>(_prefabPath);
				_green  = AssetManager.Instance.Load<Material>("Materials/EnergyConnectionParticleRay");
				_red    = AssetManager.Instance.Load<Material>("Materials/EnergyConnectionParticleRay_Red");
				_white  = AssetManager.Instance.Load<Material>("Materials/EnergyConnectionParticleRay_White");
				_orange = AssetManager.Instance.Load<Material>("Materials/EnergyConnectionParticleRay_Orange");
			}
			
			// Instantiate a copy of prefab
			if (_prefab)
			{
				var gameObject = UnityEngine.Object.Instantiate(_prefab);
				gameObject.layer = g.Constant.LayerEnergyStream;
				return gameObject;
			}

			UnityEngine.Debug.LogErrorFormat("missing particle system prefab");
			
			return null;
		}

		static Material GetMaterialForColor(Color color)
		{
			switch (color)
			{
				case Color.Green:
					return _green;
				case Color.Red:
					return _red;
				case Color.White:
					return _white;
				// Orange and any value outside the enum both fall back to the orange material.
				default:
					return _orange;
			}
		}

		[Conditional("UNITY_EDITOR")]
		private static void EditorAssignParent(GameObject go)
		{
			if (!_root)
				_root = new GameObject("Connection Particle Rays");

			go.transform.parent = _root.transform;
		}
		public static GameObject RayGameObjectRoot
		{
			get
			{
				if (!_root)
					_root = new GameObject("Connection Particle Rays");

				return _root;
			}
		}

		private static GameObject _prefab;
		private static Material _green, _red, _white, _orange;
		private static GameObject _root;
	}
}
