// Stand-in for Unity's AudioSource and AudioClip: a source "plays" for its clip's length; no sound is made.
using System;

namespace UnityEngine
{
    /// <summary>A sound asset; a blank one (no file) lasts 0 seconds.</summary>
    public class AudioClip : Object
    {
        [SerializeField] private float m_Length;
        [SerializeField] private int m_Frequency = 44100;
        [SerializeField] private int m_Channels = 1;

        public AudioClip()
        {
        }

        public float length => m_Length;

        public int frequency => m_Frequency;

        public int channels => m_Channels;

        public int samples => (int)(m_Length * m_Frequency);
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private bool m_PlayOnAwake = true;

        [NonSerialized] private bool playing;
        [NonSerialized] private bool paused;
        [NonSerialized] private float oneShotRemaining;

        public float volume = 1f;
        public float pitch = 1f;
        public bool mute;
        public bool loop;
        public float spatialBlend;
        public int priority = 128;

        /// <summary>Seconds into the clip.</summary>
        public float time { get; set; }

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        /// <summary>True while the clip (or a one-shot) has time left; always, for a looping clip, until stopped.</summary>
        public bool isPlaying => !paused && (playing || oneShotRemaining > 0f);

        public void Play()
        {
            playing = m_Clip != null;
            paused = false;
            time = 0f;
        }

        /// <summary>
        /// The delay is ignored here and playback starts at once; in Unity this overload waits that
        /// many samples at 44.1 kHz before playing.
        /// </summary>
        public void Play(ulong delay)
        {
            Play();
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null)
            {
                // volumeScale is ignored here, whereas Unity scales the one-shot's loudness by it.
                oneShotRemaining = Math.Max(oneShotRemaining, clip.length / Math.Max(0.01f, Math.Abs(pitch)));
            }
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            oneShotRemaining = 0f;
            time = 0f;
        }

        public void Pause()
        {
            paused = true;
        }

        public void UnPause()
        {
            paused = false;
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake && m_Clip != null)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private void Update()
        {
            if (paused)
            {
                return;
            }
            float dt = Time.deltaTime * Math.Abs(pitch);
            oneShotRemaining = Math.Max(0f, oneShotRemaining - Time.deltaTime);
            if (!playing)
            {
                return;
            }
            time += dt;
            float length = m_Clip != null ? m_Clip.length : 0f;
            if (time >= length)
            {
                if (loop)
                {
                    time = length > 0f ? time % length : 0f;
                }
                else
                {
                    playing = false;
                    time = 0f;
                }
            }
        }
    }
}
