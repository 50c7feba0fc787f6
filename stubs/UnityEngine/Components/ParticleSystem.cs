// Stand-in for Unity's ParticleSystem: plays, emits particles that live out their lifetime and die; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }

            public Vector3 velocity { get; set; }

            public float remainingLifetime { get; set; }

            public float startLifetime { get; set; }

            public float startSize { get; set; }

            public Color32 startColor { get; set; }

            public float rotation { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        /// <summary>A view of the system's main settings (a struct, as in Unity: writes go to the system).</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float duration { get => system.m_Duration; set => system.m_Duration = value; }

            public bool loop { get => system.m_Loop; set => system.m_Loop = value; }

            public bool playOnAwake { get => system.m_PlayOnAwake; set => system.m_PlayOnAwake = value; }

            /// <summary>
            /// Only the constant is kept, because MinMaxCurve here has no curve or
            /// random-between-two-constants mode as Unity's has. The same holds for startSpeed and
            /// startSize, and startColor keeps a single color rather than a gradient.
            /// </summary>
            public MinMaxCurve startLifetime { get => system.m_StartLifetime; set => system.m_StartLifetime = value.constant; }

            public MinMaxCurve startSpeed { get => system.m_StartSpeed; set => system.m_StartSpeed = value.constant; }

            public MinMaxCurve startSize { get => system.m_StartSize; set => system.m_StartSize = value.constant; }

            public MinMaxGradient startColor { get => system.m_StartColor; set => system.m_StartColor = value.color; }

            public int maxParticles { get => system.m_MaxParticles; set => system.m_MaxParticles = value; }

            public float simulationSpeed { get => system.m_SimulationSpeed; set => system.m_SimulationSpeed = value; }
        }

        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Loop = true;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_StartLifetime = 5f;
        [SerializeField] private float m_StartSpeed = 5f;
        [SerializeField] private float m_StartSize = 1f;
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private int m_MaxParticles = 1000;
        [SerializeField] private float m_SimulationSpeed = 1f;
        /// <summary>
        /// The emission rate comes only from this serialized field, with no emission module to
        /// change it at run time, unlike Unity's emission.rateOverTime.
        /// </summary>
        [SerializeField] private float m_RateOverTime = 10f;

        [NonSerialized] private List<Particle> particles;
        [NonSerialized] private bool playing;
        [NonSerialized] private bool paused;
        [NonSerialized] private float emitDebt;

        public MainModule main => new MainModule(this);

        /// <summary>Seconds into the current cycle of the system's duration.</summary>
        public float time { get; set; }

        public bool isPlaying => playing && !paused;

        public bool isPaused => paused;

        public bool isStopped => !playing && !paused;

        public bool isEmitting => isPlaying;

        public int particleCount => Particles.Count;

        public bool IsAlive(bool withChildren = true) => Family(withChildren).Any(s => s.playing || s.Particles.Count > 0);

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Family(withChildren))
            {
                if (!system.playing)
                {
                    system.time = 0f;
                    system.emitDebt = 0f;
                }
                system.playing = true;
                system.paused = false;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem system in Family(withChildren))
            {
                system.playing = false;
                system.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    system.Particles.Clear();
                }
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem system in Family(withChildren))
            {
                system.paused = true;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem system in Family(withChildren))
            {
                system.Particles.Clear();
            }
        }

        public void Emit(int count)
        {
            // Each particle starts at the transform's position and moves along transform.forward
            // at the start speed, with no shape module and no randomness, whereas Unity emits
            // through its shape module.
            for (int i = 0; i < count && Particles.Count < m_MaxParticles; i++)
            {
                Particles.Add(new Particle
                {
                    position = transform.position,
                    velocity = transform.forward * m_StartSpeed,
                    remainingLifetime = m_StartLifetime,
                    startLifetime = m_StartLifetime,
                    startSize = m_StartSize,
                    startColor = m_StartColor
                });
            }
        }

        /// <summary>Runs the system forward by t seconds and leaves it paused, as Unity does.</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (ParticleSystem system in Family(withChildren))
            {
                if (restart)
                {
                    system.Particles.Clear();
                    system.time = 0f;
                    system.playing = true;
                }
                system.Advance(t);
                system.paused = true;
            }
        }

        public int GetParticles(Particle[] buffer)
        {
            int count = Math.Min(buffer.Length, Particles.Count);
            Particles.CopyTo(0, buffer, 0, count);
            return count;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            Particles.Clear();
            Particles.AddRange(buffer.Take(Math.Min(size, buffer.Length)).Where(p => p.remainingLifetime > 0f));
        }

        private List<Particle> Particles => particles ?? (particles = new List<Particle>());

        private IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake)
            {
                Play(false);
            }
        }

        private void Update()
        {
            if (!paused)
            {
                Advance(Time.deltaTime * m_SimulationSpeed);
            }
        }

        private void Advance(float dt)
        {
            for (int i = Particles.Count - 1; i >= 0; i--)
            {
                Particle p = Particles[i];
                p.remainingLifetime -= dt;
                p.position += p.velocity * dt;
                if (p.remainingLifetime <= 0f)
                {
                    Particles.RemoveAt(i);
                }
                else
                {
                    Particles[i] = p;
                }
            }
            if (!playing)
            {
                return;
            }
            float emitTime = dt;
            time += dt;
            if (time >= m_Duration)
            {
                if (m_Loop && m_Duration > 0f)
                {
                    time %= m_Duration;
                }
                else
                {
                    emitTime -= time - m_Duration;
                    time = m_Duration;
                    playing = false;
                }
            }
            emitDebt += Math.Max(0f, emitTime) * m_RateOverTime;
            int count = (int)emitDebt;
            emitDebt -= count;
            Emit(count);
        }
    }
}
