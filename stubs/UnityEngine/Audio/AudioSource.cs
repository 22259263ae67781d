// Stand-in for UnityEngine.AudioClip and AudioSource: a clip has a length, a source plays through it in real
// time (at its pitch) until stopped or, unless looping, until the clip ends. No sound.
using System;
using UnityEngine.Headless;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float m_Length;

        AudioClip() { }

        public float length => m_Length;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels <= 0 || frequency <= 0)
                throw new ArgumentException("Length, channels and frequency must be positive.");
            return new AudioClip { name = name, m_Length = (float)lengthSamples / frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        float m_Time;
        [NonSerialized] bool m_IsPlaying;
        [NonSerialized] bool m_Awoken;

        public bool isPlaying => m_IsPlaying;

        public float time
        {
            get => m_Time;
            set => m_Time = clip == null ? 0f : Mathf.Clamp(value, 0f, clip.length);
        }

        public void Play()
        {
            if (clip == null) return;
            m_IsPlaying = true;
        }

        public void Stop()
        {
            m_IsPlaying = false;
            m_Time = 0f;
        }

        void Advance(float deltaTime)
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                // Play on awake starts at the first AfterUpdate step that finds the source
                // enabled, later than Unity, which starts it when the component is enabled.
                if (playOnAwake && !m_IsPlaying) Play();
            }
            if (!m_IsPlaying) return;
            if (clip == null || clip.length <= 0f) { Stop(); return; }
            // A negative pitch moves time forward here at its absolute rate, while Unity plays the
            // clip backwards.
            m_Time += deltaTime * Mathf.Abs(pitch);
            if (m_Time < clip.length) return;
            if (loop) m_Time %= clip.length;
            else Stop();
        }

#pragma warning disable CA2255 // the stand-in's parts join the player loop when the assembly loads
        [System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init()
        {
            // Audio runs on the real clock: a paused game (time scale 0) does not stop it.
            Player.AfterUpdate += () =>
            {
                foreach (AudioSource source in Lifecycle.Live<AudioSource>())
                    if (source != null && source.enabled) source.Advance(Time.unscaledDeltaTime);
            };
        }
    }
}
