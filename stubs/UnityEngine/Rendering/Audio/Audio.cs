// Stand-in for Unity's audio (AudioSource, AudioClip, UnityEngine.Audio mixers): nothing is heard; play state follows the clock.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    /// <summary>A clip: samples at a frequency (a blank placeholder where the game's art is missing).</summary>
    public sealed partial class AudioClip : Object
    {
        int m_samples, m_channels = 1, m_frequency = 44100;
        AudioDataLoadState m_state = AudioDataLoadState.Loaded;
        public AudioClip() { }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_samples = Math.Max(0, lengthSamples), m_channels = Math.Max(1, channels), m_frequency = Math.Max(1, frequency) };
        }
        public float length => m_frequency > 0 ? (float)m_samples / m_frequency : 0f;
        public int frequency => m_frequency;
    }

    /// <summary>
    /// Holds what the game sets. isPlaying is true from Play until the clip's length has passed (at its pitch,
    /// on the unscaled clock, not while paused), always while looping.
    /// </summary>
    public partial class AudioSource : Behaviour
    {
        AudioClip m_clip;
        float m_pitch = 1f;
        // Runtime state (not copied by Instantiate).
        [NonSerialized] bool m_playing, m_paused, m_autoPlayed;
        [NonSerialized] float m_startClock, m_startPos, m_pausedPos;

        // A source with playOnAwake starts once its object is first live and active (Unity does it on enable).
        public AudioSource() { FrameWatch<AudioSource>.Register(this, WatchAwake); }
        static bool WatchAwake(AudioSource a)
        {
            if (a.m_autoPlayed) return false;
            if (!a.gameObject.activeInHierarchy || !a.enabled) return true;
            a.m_autoPlayed = true;
            if (a.playOnAwake && !a.m_playing) a.Play();
            return false;
        }

        static float Clock => Time.unscaledTime;
        float ClipLength => m_clip != null ? m_clip.length : 0f;
        float Elapsed => m_paused ? m_pausedPos : m_startPos + Math.Max(0f, Clock - m_startClock) * Math.Abs(m_pitch);

        public AudioClip clip { get => m_clip; set { m_clip = value; if (!m_playing) m_startPos = 0; } }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get => m_pitch; set { if (m_playing && !m_paused) { m_startPos = Elapsed; m_startClock = Clock; } m_pitch = value; } }
        public bool playOnAwake { get; set; } = true;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!m_playing || m_paused) return false;
                if (loop) return true;
                if (Elapsed < ClipLength) return true;
                m_playing = false; return false;
            }
        }
        /// <summary>Playback position in seconds (wraps when looping).</summary>
        public float time
        {
            get { float e = m_playing || m_paused ? Elapsed : m_startPos; float len = ClipLength; return len <= 0 ? 0f : loop ? e % len : Math.Min(e, len); }
            set { m_startPos = Math.Max(0f, value); m_startClock = Clock; if (m_paused) m_pausedPos = m_startPos; }
        }

        public void Play() { Play(0f); }
        // Any explicit Play counts as the start, so play-on-awake does not restart it later.
        public void Play(ulong delay) { Play(m_clip != null ? (float)delay / m_clip.frequency : 0f); }
        void Play(float delaySeconds)
        {
            m_autoPlayed = true;
            if (m_clip == null) { m_playing = false; return; }
            m_playing = true; m_paused = false; m_startPos = 0f;
            m_startClock = Clock + delaySeconds;
        }
        public void Stop() { m_playing = false; m_paused = false; m_startPos = 0f; }
        public void Pause() { if (m_playing && !m_paused) { m_pausedPos = Elapsed; m_paused = true; } }
        public void UnPause() { if (m_paused) { m_paused = false; m_startPos = m_pausedPos; m_startClock = Clock; } }
        /// <summary>One-shots do not change isPlaying or the clip (as in Unity); the source keeps which clips it played.</summary>
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { m_oneShots.Add(clip); }
        [NonSerialized] readonly List<AudioClip> m_oneShots = new List<AudioClip>();
        /// <summary>Stand-in: the clips played as one-shots, oldest first (what a listener would have heard).</summary>
        public IReadOnlyList<AudioClip> OneShots => m_oneShots;
    }
}

namespace UnityEngine.Audio
{

    /// <summary>A mixer: its exposed parameters are a real store; groups and snapshots are named objects.</summary>
    public partial class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_values = new Dictionary<string, float>();
        internal readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();
        internal readonly List<AudioMixerSnapshot> m_snapshots = new List<AudioMixerSnapshot>();
        public bool SetFloat(string name, float value) { m_values[name] = value; return true; }
        /// <summary>False (and 0) for a parameter never set.</summary>
        public bool GetFloat(string name, out float value) { return m_values.TryGetValue(name, out value); }
        /// <summary>Stand-in: adds a group under Master (or at top level for "Master").</summary>
        public AudioMixerGroup AddGroup(string name)
        {
            var g = new AudioMixerGroup { name = name, audioMixer = this, path = name == "Master" ? name : "Master/" + name };
            m_groups.Add(g); return g;
        }
    }
    public partial class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        internal string path = "";
    }
    public partial class AudioMixerSnapshot : Object
    {
    }
}
