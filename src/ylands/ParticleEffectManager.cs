/*
 * Plays particle effects in two ways: one-shot copies made per call and destroyed by Update once
 * no particle system in them is alive, and pooled copies made up front by CreatePool and reused by
 * SpawnPooled. Active pooled copies sit in _spawned in spawn order, and Update deactivates each
 * one and queues it back to its pool once its return time has passed. A pool's id is its index in
 * _pools, and this class never removes pools.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Plays particle effects: one-shot copies of an effect prefab that are destroyed once all
    /// their particles have died, and pools of ready copies for effects spawned by the hundred
    /// (terrain edits), each returned to its pool after the pool's lifetime.
    /// </summary>
    public class ParticleEffectManager : CSingleton<ParticleEffectManager>
    {
        public sealed class PooledEffect
        {
            public GameObject GO;
            public Transform Transform;
            internal Pool Pool;
            internal float TReturn;
            ParticleSystem[] _systems;
            CParticleScaler _scaler;

            internal PooledEffect(GameObject go, Pool pool)
            {
                GO = go;
                Transform = go.transform;
                Pool = pool;
                // The copy is already inactive here, so the true argument is needed to find its
                // particle systems.
                _systems = go.GetComponentsInChildren<ParticleSystem>(true);
                _scaler = go.AddMissingComponent<CParticleScaler>();
            }

            public void SetParticleScale(float scale)
            {
                _scaler.UpdateScale(scale);
            }

            internal void Play()
            {
                for (int i = 0; i < _systems.Length; i++)
                {
                    // Clearing first means a reused copy starts without the particles left over
                    // from its previous run.
                    _systems[i].Clear();
                    _systems[i].Play();
                }
            }
        }

        internal sealed class Pool
        {
            public float Lifetime;
            public readonly Queue<PooledEffect> Free = new Queue<PooledEffect>();
        }

        readonly List<Pool> _pools = new List<Pool>();
        /// <summary>
        /// Holds the active pooled copies of every pool, oldest spawn first, because SpawnPooled
        /// relies on that order when it reuses a copy.
        /// </summary>
        readonly List<PooledEffect> _spawned = new List<PooledEffect>();
        readonly List<GameObject> _oneShots = new List<GameObject>();

        void Awake()
        {
            SingletonInit(this);
        }

        void OnDestroy()
        {
            SingletonDestroy();
        }

        /// <summary>
        /// Makes size inactive copies of the prefab; each spawned copy goes back after lifetime
        /// seconds. Returns the pool's id.
        /// </summary>
        public int CreatePool(PrefabReference prefab, int size, float lifetime)
        {
            var pool = new Pool { Lifetime = lifetime };
            for (int i = 0; i < size; i++)
            {
                GameObject go = Instantiate(prefab.Prefab, transform);
                go.SetActive(false);
                pool.Free.Enqueue(new PooledEffect(go, pool));
            }
            _pools.Add(pool);
            // The first pool created gets id 0, the second gets id 1, and so on.
            return _pools.Count - 1;
        }

        /// <summary>
        /// With every copy in use, the oldest one of the pool is played again.
        /// </summary>
        public PooledEffect SpawnPooled(int poolId)
        {
            Pool pool = _pools[poolId];
            PooledEffect effect;
            if (pool.Free.Count > 0)
            {
                effect = pool.Free.Dequeue();
                _spawned.Add(effect);
            }
            else
            {
                // With an empty queue, every copy of this pool is in _spawned, so the first match
                // is the oldest; moving it to the end marks it as the newest.
                int oldest = _spawned.FindIndex(e => e.Pool == pool);
                effect = _spawned[oldest];
                _spawned.RemoveAt(oldest);
                _spawned.Add(effect);
            }

            // For example, with Lifetime 2 and a spawn at time 10, Update returns the copy on its
            // first run at or after 12; a reused copy gets a new return time.
            effect.TReturn = Time.time + pool.Lifetime;
            effect.GO.SetActive(true);
            effect.Play();
            return effect;
        }

        public void Play(PrefabReference prefab, Vector3 position, Transform parent, float scale)
        {
            GameObject go = Instantiate(prefab.Prefab, position, prefab.Prefab.transform.rotation);
            if (parent != null)
                go.transform.SetParent(parent, true);
            go.AddMissingComponent<CParticleScaler>().UpdateScale(scale);
            _oneShots.Add(go);
        }

        void Update()
        {
            float now = Time.time;
            // The loop runs backwards so that RemoveAt does not shift an unvisited element into
            // the current index.
            for (int i = _spawned.Count - 1; i >= 0; i--)
            {
                PooledEffect effect = _spawned[i];
                if (now < effect.TReturn)
                    continue;
                effect.GO.SetActive(false);
                _spawned.RemoveAt(i);
                effect.Pool.Free.Enqueue(effect);
            }

            for (int i = _oneShots.Count - 1; i >= 0; i--)
            {
                GameObject go = _oneShots[i];
                // A one-shot already destroyed elsewhere compares equal to null, and it is only
                // dropped from the list.
                if (go != null && IsAlive(go))
                    continue;
                if (go != null)
                    Destroy(go);
                _oneShots.RemoveAt(i);
            }
        }

        static bool IsAlive(GameObject go)
        {
            foreach (ParticleSystem system in go.GetComponentsInChildren<ParticleSystem>())
            {
                // Passing true also counts child systems, so the effect stays alive while any part
                // of it still has particles.
                if (system.IsAlive(true))
                    return true;
            }
            return false;
        }
    }
}
