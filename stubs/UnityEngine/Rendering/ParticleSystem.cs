// Stand-in for UnityEngine.ParticleSystem and ParticleSystemRenderer: no particles are drawn, but the system keeps
// its play state and counts its particles for real: emission at rateOverTime for `duration` (or on, when looping),
// Emit, each particle living its startLifetime; Play on activation with playOnAwake, Stop lets the particles die out.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            ParticleSystemCurveMode m_Mode;
            float m_ConstantMin;
            float m_ConstantMax;

            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMin = 0f; m_ConstantMax = constant; }

            public MinMaxCurve(float min, float max) { m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; }

            /// <summary>
            /// Curve and TwoCurves hold no curves here and sample as constantMax, where Unity
            /// evaluates the curves.
            /// </summary>
            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }

            // A value for one particle or step: the constant, or a random pick between the two constants.
            internal float Sample(System.Random random) =>
                m_Mode == ParticleSystemCurveMode.TwoConstants ? m_ConstantMin + (m_ConstantMax - m_ConstantMin) * (float)random.NextDouble() : m_ConstantMax;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            Color m_Color;

            public MinMaxGradient(Color color) { m_Color = color; }

            public Color color { get => m_Color; set => m_Color = value; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // Module views write through to their system, as the engine's do.
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
            public bool playOnAwake { get => m_System.m_PlayOnAwake; set => m_System.m_PlayOnAwake = value; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => m_System.m_RateOverTime; set => m_System.m_RateOverTime = value; }
        }

        enum State { Stopped, Playing, Paused }

        float m_Duration = 5f;
        bool m_Loop = true;
        bool m_PlayOnAwake = true;
        MinMaxCurve m_StartLifetime = 5f;
        MinMaxGradient m_StartColor = Color.white;
        /// <summary>
        /// A fixed cap. Unity's default maxParticles is also 1000, but there it can be changed
        /// through the main module.
        /// </summary>
        const int MaxParticles = 1000;
        bool m_EmissionEnabled = true;
        MinMaxCurve m_RateOverTime = 10f;

        [NonSerialized] State m_State;
        [NonSerialized] bool m_Emitting;
        [NonSerialized] bool m_WasLive;
        [NonSerialized] float m_Time;
        [NonSerialized] float m_EmitDebt;
        [NonSerialized] List<float> m_LifeLeft = new List<float>();

        /// <summary>
        /// A single generator seeded with 1 serves every system and is reseeded only when the
        /// player resets, so runs repeat exactly. Unity by default gives each system a fresh random
        /// seed every time it plays.
        /// </summary>
        static System.Random s_Random = new System.Random(1);

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Player.AfterLateUpdate += UpdateAll;
            Player.Resetting += () => s_Random = new System.Random(1);
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying { get { Sync(); return m_State == State.Playing; } }
        public bool isPaused { get { Sync(); return m_State == State.Paused; } }
        public bool isStopped { get { Sync(); return m_State == State.Stopped; } }
        public bool isEmitting { get { Sync(); return m_State == State.Playing && m_Emitting; } }
        public int particleCount { get { Sync(); return m_LifeLeft.Count; } }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.Sync();
                if (ps.m_State == State.Playing && ps.m_Emitting) continue;
                if (ps.m_State != State.Paused) ps.m_Time = 0f;
                ps.m_State = State.Playing;
                ps.m_Emitting = true;
            }
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.Sync();
                if (ps.m_State == State.Playing) ps.m_State = State.Paused;
            }
        }

        // Stops emitting; the system counts as playing until its last particle has died.
        public void Stop() => Stop(true);

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.Sync();
                ps.m_Emitting = false;
                ps.m_EmitDebt = 0f;
                if (ps.m_State == State.Paused || ps.m_LifeLeft.Count == 0) ps.m_State = State.Stopped;
            }
        }

        public void Clear() => Clear(true);

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.m_LifeLeft.Clear();
                if (ps.m_State == State.Playing && !ps.m_Emitting) ps.m_State = State.Stopped;
            }
        }

        // Emits at once; a stopped system plays until those particles have died.
        public void Emit(int count)
        {
            Sync();
            Spawn(count);
            if (m_State == State.Stopped && m_LifeLeft.Count > 0) { m_State = State.Playing; m_Emitting = false; }
        }

        // Fast-forwards by t seconds and leaves the system paused.
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            // fixedTimeStep is ignored and the whole of t is advanced in one step, where Unity,
            // with it true, steps the system by the fixed delta time.
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.Sync();
                if (restart)
                {
                    ps.m_LifeLeft.Clear();
                    ps.m_Time = 0f;
                    ps.m_EmitDebt = 0f;
                    ps.m_Emitting = true;
                }
                else if (ps.m_State == State.Stopped)
                    ps.m_Emitting = true;
                ps.Advance(t);
                ps.m_State = State.Paused;
            }
        }

        public void Simulate(float t) => Simulate(t, true, true, true);

        List<ParticleSystem> Family(bool withChildren)
        {
            List<ParticleSystem> list = new List<ParticleSystem> { this };
            if (withChildren)
                foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>(true))
                    if (ps != this) list.Add(ps);
            return list;
        }

        // Playing on activation (playOnAwake), stopped and cleared on deactivation.
        void Sync()
        {
            if (m_Live == m_WasLive) return;
            m_WasLive = m_Live;
            if (m_Live && m_PlayOnAwake)
            {
                m_State = State.Stopped;
                Play(false);
            }
            else if (!m_Live)
            {
                m_LifeLeft.Clear();
                m_State = State.Stopped;
                m_Emitting = false;
            }
        }

        void Spawn(int count)
        {
            for (int i = 0; i < count && m_LifeLeft.Count < MaxParticles; i++)
                m_LifeLeft.Add(m_StartLifetime.Sample(s_Random));
        }

        void Advance(float dt)
        {
            for (int i = m_LifeLeft.Count - 1; i >= 0; i--)
            {
                m_LifeLeft[i] -= dt;
                if (m_LifeLeft[i] <= 0f) m_LifeLeft.RemoveAt(i);
            }
            if (m_Emitting)
            {
                float span = dt;
                if (!m_Loop) span = Mathf.Max(0f, Mathf.Min(dt, m_Duration - m_Time));
                if (m_EmissionEnabled)
                {
                    m_EmitDebt += m_RateOverTime.Sample(s_Random) * span;
                    int n = (int)m_EmitDebt;
                    m_EmitDebt -= n;
                    Spawn(n);
                }
                m_Time += dt;
                if (m_Loop) m_Time %= Mathf.Max(m_Duration, 1e-4f);
                else if (m_Time >= m_Duration) m_Emitting = false;
            }
        }

        static void UpdateAll()
        {
            foreach (ParticleSystem ps in Lifecycle.Live<ParticleSystem>())
            {
                if (ps == null) continue;
                ps.Sync();
                if (ps.m_State != State.Playing) continue;
                ps.Advance(Time.deltaTime);
                if (!ps.m_Emitting && ps.m_LifeLeft.Count == 0) ps.m_State = State.Stopped;
            }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        // Smallest particle on screen, as a fraction of the view's size.
        public float minParticleSize { get; set; }
    }
}
