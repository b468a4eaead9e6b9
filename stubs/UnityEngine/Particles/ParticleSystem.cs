// Stand-in for the engine (UnityEngine.ParticleSystem): play state, module settings and the particles set on it are
// kept; nothing is emitted or simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }

            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
        }

        // The modules are views onto their system, as the engine's are: setting through a copy changes the system.
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            /// <summary>
            /// Read-only here and held at five seconds, while Unity's duration can also be set
            /// while the system is stopped.
            /// </summary>
            public float duration => m_System.m_Duration;
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
            public float startSizeMultiplier { get { return m_System.m_StartSize; } set { m_System.m_StartSize = value; } }
            public float startSpeedMultiplier { get { return m_System.m_StartSpeed; } set { m_System.m_StartSpeed = value; } }
            public float startLifetimeMultiplier { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
            public ParticleSystemStopAction stopAction { get { return m_System.m_StopAction; } set { m_System.m_StopAction = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
            public float rateOverTimeMultiplier { get { return m_System.m_RateOverTime.constantMax; } set { m_System.m_RateOverTime.constantMax = value; } }
        }

        bool m_Loop = true;
        float m_Duration = 5f;
        MinMaxGradient m_StartColor = Color.white;
        float m_StartSize = 1f;
        float m_StartSpeed = 5f;
        float m_StartLifetime = 5f;
        bool m_EmissionEnabled = true;
        ParticleSystemStopAction m_StopAction;
        MinMaxCurve m_RateOverTime = 10f;
        Particle[] m_Particles = new Particle[0];
        bool m_Playing;
        bool m_Paused;
        float m_Time;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying => m_Playing && !m_Paused;
        public bool isPaused => m_Paused;
        public int particleCount => m_Particles.Length;
        public uint randomSeed { get; set; }
        public float time { get { return m_Time; } set { m_Time = value; } }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (var s in Systems(withChildren)) { s.m_Playing = true; s.m_Paused = false; } }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            foreach (var s in Systems(withChildren))
            {
                s.m_Playing = false; s.m_Paused = false; s.m_Time = 0f;
                // Unity runs the stop action only once the system has stopped and its last
                // particle has died, but here Destroy is called at once, whatever particles are
                // set.
                if (s.m_StopAction == ParticleSystemStopAction.Destroy)
                    Destroy(s.gameObject);
            }
        }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (var s in Systems(withChildren)) s.m_Paused = true; }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (var s in Systems(withChildren)) s.m_Particles = new Particle[0]; }

        // Moves the system's clock on by t and leaves it paused, as the engine does; no particles are made.
        public void Simulate(float t)
        {
            // Unity's Simulate(t) restarts the system by default, so its time becomes t, but here
            // t is added to whatever time the system already had.
            foreach (var s in Systems(true))
            {
                s.m_Time += t;
                s.m_Paused = true;
            }
        }

        public bool IsAlive() { return IsAlive(true); }

        public bool IsAlive(bool withChildren)
        {
            foreach (var s in Systems(withChildren))
                if (s.m_Playing || s.m_Particles.Length > 0)
                    return true;
            return false;
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_Particles.Length);
            Array.Copy(m_Particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles = new Particle[Math.Min(size, particles.Length)];
            Array.Copy(particles, m_Particles, m_Particles.Length);
        }
    }

    /// <summary>
    /// Unity also has Disable and Callback stop actions, but only these two exist here.
    /// </summary>
    public enum ParticleSystemStopAction { None, Destroy }
}
