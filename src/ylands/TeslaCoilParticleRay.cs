/*
 * Draws a tesla coil's particle ray between two points and keeps a pool of ray objects. Create
 * returns the first pooled ray whose particle system has stopped, resetting its speed multiplier
 * from the prefab, or builds a new one from a prefab that is loaded once and cached. Setup places
 * and aims the system, scales speed and lifetime to the span, advances the simulation and starts
 * playback. Initialize runs on scene startup and replaces the pool, so rays from an earlier scene
 * are no longer reused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace ylands
{
    public class TeslaCoilParticleRay
    {
        private class ParticleRayPool
        {
            public ParticleRayPool()
            {
                ParticleRayList = new List<TeslaCoilParticleRay>();
            }

            public IList<TeslaCoilParticleRay> ParticleRayList { get; private set; }
        }


        private static ParticleRayPool m_ParticleRayPool;
        private static string _prefabPath;
        private float _baseSpeed;
        private ParticleSystem _psMainRay;
        private ParticleSystemRenderer _psRender;


        [ExecuteOnYlandSceneStartup]
        public static void Initialize()
        {
            m_ParticleRayPool = new ParticleRayPool();
        }

        /// <summary>
        /// Sets the shared prefab path before loading; if the prefab is missing, the ray keeps null
        /// particle components and Setup does nothing.
        /// </summary>
        private TeslaCoilParticleRay(Vector3 from, Vector3 to)
        {
            _prefabPath = "Prefabs/Particles/Tesla_Coil_Attack";

            GameObject prefab = CreateNewParticleSystemGo();
            if (prefab)
            {
                _psMainRay = prefab.GetComponent<ParticleSystem>();
                _psRender = prefab.GetComponent<ParticleSystemRenderer>();
                _baseSpeed = _psMainRay.main.startSpeedMultiplier;

                Setup(from, to);
            }
        }

        public static TeslaCoilParticleRay Create(Vector3 from, Vector3 to)
        {
            foreach (var p in m_ParticleRayPool.ParticleRayList)
            {
                // A ray is reused only once its system has stopped playing.
                if (p._psMainRay.isPlaying == false)
                {
                    // apply the settings of prefab
                    var main = p._psMainRay.main;
                    // The base speed is restored from the prefab because Setup may have lowered
                    // this system's multiplier for its last span.
                    main.startSpeedMultiplier = _prefabPS.main.startSpeedMultiplier;
                    p._baseSpeed = main.startSpeedMultiplier;

                    p.Setup(from, to);
                    return p;
                }
            }

            TeslaCoilParticleRay ray = new TeslaCoilParticleRay(from, to);
            m_ParticleRayPool.ParticleRayList.Add(ray);
            return ray;
        }

        public ParticleSystem MainRay
        {
            get { return _psMainRay; }
            private set
            {
                _psMainRay = value;
            }
        }

        public bool IsShown
        {
            get { return _psRender.enabled; }
            set { _psRender.enabled = value; }
        }

        public uint ParticleSystemSeed
        {
            set { _psMainRay.randomSeed = value; }
            get { return _psMainRay.randomSeed; }
        }

        private static GameObject _prefab;
        private static ParticleSystem _prefabPS;
        private static GameObject _root;

        public void Setup(Vector3 from, Vector3 to)
        {
            // Rays built without a prefab have no particle system and are left as they are.
            if (!_psMainRay) return;
            var t = _psMainRay.transform;

            // Each end is pushed out by 0.1 units along the ray and the origin a further 0.01
            // back, so a span of 2 becomes 2.2 for the distance below.
            Vector3 direction = (to - from).normalized * 0.10f; // hide
            from = from - direction;
            to = to + direction;

            t.position = from - direction * 0.1f;
            t.rotation = Quaternion.LookRotation((to - from).normalized);

            float fDistance = Vector3.Distance(from, to);

            float speed = _baseSpeed;
            RelaxRayParticleSystemParameters(fDistance, _psRender.velocityScale, ref speed,
                out var lifeTime);   // this might alter the speed to make sure the effect looks good

            var main = _psMainRay.main;
            main.startSpeedMultiplier = speed;
            main.startLifetimeMultiplier = lifeTime;

            // The system is advanced by 1.3 lifetimes before Play, so it starts from that state.
            _psMainRay.Simulate(lifeTime * 1.30f);
            _psMainRay.Play(true);
        }

        /// <summary>
        /// Picks a lifetime that lets particles travel the span minus the stretch the renderer adds
        /// (velocity scale × speed). While that lifetime is under 0.085 and speed is above 0.01,
        /// speed drops by 20% and the check repeats. Example: distance 1, scale 0.5 and speed 2
        /// give 1 − 1 = 0, so lifetime 0; speed 1.6 gives 0.2 / 1.6 = 0.125, which is accepted.
        /// </summary>
        public static void RelaxRayParticleSystemParameters(float distance, float rendererVelocityScale, ref float speed,
            out float lifeTime)
        {
            float velocitySkew = Mathf.Abs(rendererVelocityScale);

            do
            {
                float remainingDistance = distance - velocitySkew * speed;
                lifeTime = remainingDistance / speed;
                if (lifeTime < 0.085 && speed > 0.01)
                {
                    speed *= 0.8f;
                }
                else
                {
                    break;
                }
            } while (true);
        }

        private static GameObject CreateNewParticleSystemGo()
        {
            // The prefab and its ParticleSystem are loaded once into statics; Create reads the
            // cached system's speed when reusing rays.
            if (!_prefab) _prefab = Base.Assets.AssetManager.Instance.Load<UnityEngine.GameObject>(_prefabPath);
            if (_prefab)
            {
                var newParticle = UnityEngine.Object.Instantiate(_prefab);
                if (!_prefabPS) _prefabPS = _prefab.GetComponent<ParticleSystem>();
                return newParticle;
            }
            else
            {
                Debug.LogErrorFormat("missing particle system prefab");
            }

            return null;
        }

        /// <summary>
        /// Calls are compiled only in editor builds, where rays are grouped under one lazily
        /// created root object.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        static void EditorAssignParent(GameObject go)
        {
            if (!_root)
            {
                _root = new GameObject("Tesla Coil Rays");
            }

            go.transform.parent = _root.transform;
        }
    }
}
