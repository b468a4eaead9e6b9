/*
 * Pools particle effects for explosions and puffs. Create reuses the first pooled instance of the
 * requested type whose main system has stopped, moving, scaling and restarting it. If none is
 * idle, it builds a new instance and adds it to that type's list. Initialize rebuilds the pool at
 * scene startup and drops references to earlier instances.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Base.Assets;

namespace ylands
{
	public class ExplosionParticle
	{

		#region ParticlePool

		private class ParticlePool
		{
			public ParticlePool()
			{
				ExplosionParticleList = new List<ExplosionParticle>();
				PuffParticleList = new List<ExplosionParticle>();
			}

			public IList<ExplosionParticle> ExplosionParticleList { get; private set; }
			public IList<ExplosionParticle> PuffParticleList { get; private set; }
		}

		#endregion

		public enum ParticleType
		{
			Explosion,
			Puff
		}


		/// <summary>
		/// Create requires Initialize to have run first.
		/// </summary>
		private static ParticlePool m_ParticlePool;

		[ExecuteOnYlandSceneStartup]
		public static void Initialize()
		{
			m_ParticlePool = new ParticlePool();
			
		}
		/// <summary>
		/// The constructor sets this just before CreateNewParticleSystemGo reads it, so the path
		/// reaches the loader through static state.
		/// </summary>
		private static string _prefabPath;
		public static ExplosionParticle Create(Vector3 position, ParticleType particleType, float scale = 1.0f)
		{
			IList<ExplosionParticle> particlePool = null;
			switch (particleType)
			{
				case ParticleType.Explosion:

					particlePool = m_ParticlePool.ExplosionParticleList;
					break;
				case ParticleType.Puff:
					particlePool = m_ParticlePool.PuffParticleList;
					break;
			}
			// Linear scan: the list grows only when every instance is busy. For example, three
			// explosions still playing lead to a fourth entry.
			foreach (var effectList in particlePool)
			{
                
				if (effectList._psMain.isPlaying == false)
				{
                    
					effectList._psMain.transform.position = position;
                    CTools.ScaleParticleSystem(effectList._psMain, scale);
					effectList._psMain.Play(true);

					return effectList;
				}
			}

			ExplosionParticle newExplosion = new ExplosionParticle(position, particleType, scale);
			particlePool.Add(newExplosion);

			return newExplosion;
		}

		private ParticleSystem _psMain;
		public ParticleSystem MainParticle { get { return _psMain; } private set { _psMain = value; } }

		private static GameObject _prefab;
		
		private static GameObject _root;

		private ExplosionParticle(Vector3 position, ParticleType particleType, float scale = 1.0f)
		{
            
			// Clearing the cached prefab makes CreateNewParticleSystemGo load again from the path
			// chosen below, since explosions and puffs share this one static field.
			_prefab = null;
			switch (particleType)
			{
				case ParticleType.Explosion:
					_prefabPath = "Prefabs/Particles/Explosion";
					break;
				case ParticleType.Puff:
					_prefabPath = "Prefabs/Particles/Puff_new";
					break;
			}

			var particleGO = CreateNewParticleSystemGo();
			// A failed load has already been logged in CreateNewParticleSystemGo and leaves
			// _psMain unset.
			if (particleGO)
			{
				_psMain = particleGO.GetComponent<ParticleSystem>();
				_psMain.transform.position = position; // has to set before Play - because there's night glow

                CTools.ScaleParticleSystem(_psMain, scale);

				_psMain.Play(true);
			}
		}

		private static GameObject CreateNewParticleSystemGo()
		{
			if (_prefab == null)
			{
				_prefab = AssetManager.Instance.Load<UnityEngine.GameObject>(_prefabPath);
			}
			
			if (_prefab)
			{
				return GameObject.Instantiate(_prefab);
			}

			UnityEngine.Debug.LogErrorFormat("missing particle system prefab");
			return null;
		}

		[Conditional("UNITY_EDITOR")] // this is a editor only feature, so as to not polute the hierarchy
		private static void EditorAssignParent(GameObject go)
		{
			if (_root == null)
			{
				_root = new GameObject("Explosions");
			}

			go.transform.parent = _root.transform;
		}
	}
}
