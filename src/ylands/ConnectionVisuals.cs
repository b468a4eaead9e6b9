/*
 * Draws the visible link between two energy ports. The particle-ray class clones a shared prefab
 * per link and stretches it between two points by aiming its transform and tuning particle speed
 * and lifetime. Its color comes from one of four cached materials. A ray can be paused with a
 * temporary particle color, and the original color is remembered so unpausing restores it. The
 * line-renderer class is a simpler two-point line with its own material instance, and both classes
 * need Destroy to release what they created.
 */
using UnityEngine;

namespace ylands
{
    class ConnectionVisual_LineRenderer
    {
        LineRenderer _lr;

        /// <summary>
        /// Builds a new GameObject holding a two-point line and a fresh material instance; Destroy
        /// releases both.
        /// </summary>
        public static ConnectionVisual_LineRenderer Create(Vector3 from, Vector3 to, bool alive)
        {
            var vis = new ConnectionVisual_LineRenderer();
            vis._lr = new GameObject().AddComponent<LineRenderer>();
            vis._lr.material = new Material(Shader.Find("Particles/Additive (Soft)"));
            vis._lr.startWidth = 0.1f;
            vis._lr.endWidth = 0.1f;

            vis._lr.SetPosition(0, from);
            vis._lr.SetPosition(1, to);

            return vis;
        }

        public void SetAlive(bool isAlive)
        {
            // Alive links are drawn green and others gray, at both ends of the line.
            var col = isAlive ? Color.green : Color.gray;
            _lr.startColor = col;
            _lr.endColor = col;
        }

        public void Destroy()
        {
            Object.Destroy(_lr.sharedMaterial);
            Object.Destroy(_lr.gameObject);
            _lr = null;
        }
    }

    public class ConnectionVisual_ParticleRay
    {
        public enum Color
        {
            Green,
            Red,
            Orange,
            White
        };

        #region Attributes

        /// <summary>
        /// Holds the color particles had before the first PauseWithColor, so repeated pauses with
        /// other colors still restore that first color.
        /// </summary>
        Color32? _reapplyOnUnpause; ///< If set, the ForceParticleColor will be re-applied when the particle system is unpaused
        float _baseSpeed;
        ParticleSystem _psMainRay;
        ParticleSystemRenderer _psRender;

        /// <summary>
        /// Shared by every ray and loaded by CreateNewParticleSystemGo on first use.
        /// </summary>
        static UnityEngine.GameObject _prefab;
        static UnityEngine.Material _green;
        static UnityEngine.Material _red;
        static UnityEngine.Material _white;
        static UnityEngine.Material _orange;

        static GameObject _root;

        #endregion Attributes

        #region Ctor

        /// <summary>
        /// If the prefab cannot be loaded, the particle fields stay null and Setup and Destroy do
        /// nothing.
        /// </summary>
        ConnectionVisual_ParticleRay(Vector3 from, Vector3 to, Color color, Color32? pauseColor = null)
        {
            var go = CreateNewParticleSystemGo();
            if (go)
            {
                _psMainRay = go.GetComponent<ParticleSystem>();
                _psRender = go.GetComponent<ParticleSystemRenderer>();
                _baseSpeed = _psMainRay.main.startSpeedMultiplier;
                Setup(from, to, color, pauseColor);
            }
        }

        #endregion Ctor

        #region Static

        public static ConnectionVisual_ParticleRay Create(Vector3 from, Vector3 to, Color color, Color32? pauseColor = null)
        {
            return new ConnectionVisual_ParticleRay(from, to, color, pauseColor);
        }

        #endregion Static

        #region Public Methods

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
            get
            {
                return _psRender.enabled;
            }
            set
            {
                _psRender.enabled = value;
            }
        }

        public Color32 ParticleColorStart
        {
            get
            {
                return (Color32)_psMainRay.main.startColor.color;
            }
        }

        private static bool Color32Equals(Color32 a, Color32 b)
        {
            return a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
        }

        /// <summary>
        /// Pausing includes child systems. With no color the ray simply freezes. A color equal to
        /// the one already forced returns early, so the stored original is not overwritten.
        /// </summary>
        public void PauseWithColor(Color32? color = null)
        {
            if (_psMainRay.isPlaying)
            {
                _psMainRay.Pause(true);
            }

            if (color == null)
            {
                return;
            }

            if (_reapplyOnUnpause != null && (Color32Equals((Color32)color, (Color32)_reapplyOnUnpause)))
            {
                // already paused with this color
                return;
            }

            if (_reapplyOnUnpause == null)
            {
                // Remember the original start color only on the first colored pause.
                _reapplyOnUnpause = (Color32)_psMainRay.main.startColor.color;
            }

            ForceParticleColor((Color32)color);
        }

        /// <summary>
        /// Does nothing unless the system is paused. It restores the remembered color on live
        /// particles, then advances by one lifetime multiplier before playing again.
        /// </summary>
        public void UnpauseAndRestoreColor()
        {
            if (_psMainRay.isPaused)
            {
                if (_reapplyOnUnpause != null)
                {
                    ForceParticleColor((Color32)_reapplyOnUnpause);
                    _reapplyOnUnpause = null;
                }

                _psMainRay.Simulate(_psMainRay.main.startLifetimeMultiplier);
                _psMainRay.Play(true);
            }
        }
        
        /// <summary>
        /// Rewrites the start color of every live particle. It works through a temporary array from
        /// Allocator, sized to the current particle count and returned after use.
        /// </summary>
        public void ForceParticleColor(Color32 color)
        {
            var ps = Allocator.MallocArray<ParticleSystem.Particle>(_psMainRay.particleCount);
            var n = _psMainRay.GetParticles(ps);
            for (int i = 0; i < n; i++)
            {
                ps[i].startColor = color;
            }
            _psMainRay.SetParticles(ps, n);
            Allocator.FreeArray(ps);
        }

        public void SetColor(Color color)
        {
            _psRender.sharedMaterial = GetMaterialForColor(color);
        }

        public uint ParticleSystemSeed
        {
            set
            {
                _psMainRay.randomSeed = value;
            }
            get
            {
                return _psMainRay.randomSeed;
            }
        }

        /// <summary>
        /// Example: from (0,0,0) to (0,0,2) gives dir (0,0,1) and padded ends (0,0,-0.1) and
        /// (0,0,2.1). The transform lands at (0,0,-0.11) and dist is 2.2, which then drives
        /// particle speed and lifetime.
        /// </summary>
        public void Setup(Vector3 from, Vector3 to, Color color, Color32? pauseColor = null)
        {
            if (!_psMainRay)
            {
                return;
            }

            var tr = _psMainRay.transform;

            var dir = (to - from).normalized;
            var padding = dir * 0.1f;
            from = from - padding;
            to = to + padding;

            tr.position = from - padding * 0.1f;
            tr.rotation = Quaternion.LookRotation((to - from).normalized);

            float dist = Vector3.Distance(from, to);
            float speed = _baseSpeed;
            float lifeTime;
            RelaxRayParticleSystemParameters(dist, _psRender.velocityScale, ref speed, out lifeTime);
            
			{
				// Unity's particle module structs forward writes to the particle system, so
				// assigning through this local copy takes effect.
				var mod = _psMainRay.main;
                mod.startSpeedMultiplier = speed;
			}
			{
				var mod = _psMainRay.main;
                mod.startLifetimeMultiplier = lifeTime;
			}

            SetColor(color);

            // Advances 1.3 lifetimes before playing, so particles already span the ray when it
            // first shows.
            _psMainRay.Simulate(lifeTime * 1.3f);
            _psMainRay.Play(true);

            if (pauseColor != null)
            {
                PauseWithColor((Color32)pauseColor);
            }
        }

        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Lowers speed by 20% per step while lifetime is under 0.085 and speed is above 0.01.
        /// Example: distance 1, velocity scale 0.5 and speed 2 give lifetime 0. Speed 1.6 then
        /// gives (1 - 0.8) / 1.6 = 0.125, which ends the loop.
        /// </summary>
        public static void RelaxRayParticleSystemParameters(float distance, float rendererVelocityScale, ref float speed, out float lifeTime)
        {
            float rvsAbs  = Mathf.Abs(rendererVelocityScale);
            do
            {
                float d = distance - rvsAbs * speed;
                lifeTime = d / speed;
                if (lifeTime < 0.085 && speed > 0.01)
                {
                    speed = speed * 0.8f;
                }
                else
                {
                    break;
                }
            }
            while (true);
        }
        
        static GameObject CreateNewParticleSystemGo()
        {
            // While the prefab is missing, each call tries loading it and the four materials
            // again.
            if (!_prefab)
            {
                _prefab = Base.Assets.AssetManager.Instance.Load<UnityEngine.GameObject>("Prefabs/Particles/EnergyConnectionParticleRay");
                _green = Base.Assets.AssetManager.Instance.Load<UnityEngine.Material>("Materials/EnergyConnectionParticleRay");
                _red = Base.Assets.AssetManager.Instance.Load<UnityEngine.Material>("Materials/EnergyConnectionParticleRay_Red");
                _white = Base.Assets.AssetManager.Instance.Load<UnityEngine.Material>("Materials/EnergyConnectionParticleRay_White");
                _orange = Base.Assets.AssetManager.Instance.Load<UnityEngine.Material>("Materials/EnergyConnectionParticleRay_Orange");
            }

            if (_prefab)
            {
                var go = GameObject.Instantiate(_prefab);
                return go;
            }

            Debug.LogErrorFormat("missing particle system prefab");
            return null;
        }

        /// <summary>
        /// Orange and any unlisted value map to the orange material.
        /// </summary>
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
                default:
                    return _orange;
            }
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        static void EditorAssignParent(GameObject go)
        {
            if (!_root)
            {
                _root = new GameObject("Connection Particle Rays");
            }

            go.transform.parent = _root.transform;
        }

        #endregion Private Methods
    }
}
