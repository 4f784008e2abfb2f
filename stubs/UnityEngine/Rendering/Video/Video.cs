// Stand-in for UnityEngine.Video: a VideoPlayer that plays its clip for the clip's length (on the clock) and raises its events; nothing is shown.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }

    /// <summary>A clip: a name and a length (a blank placeholder here).</summary>
    public sealed partial class VideoClip : Object
    {
        public double length { get; set; }
    }

    /// <summary>
    /// Prepare completes on the next frame; Play runs the clip for its length on the scaled clock,
    /// then raises loopPointReached and stops.
    /// </summary>
    public sealed partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        [field: NonSerialized] public event EventHandler loopPointReached;

        VideoClip m_clip;
        public bool playOnAwake { get; set; } = true;
        public VideoRenderMode renderMode { get; set; }
        public Camera targetCamera { get; set; }

        [NonSerialized] bool m_playing, m_paused, m_autoPlayed;
        [NonSerialized] int m_prepareFrame = -1;
        [NonSerialized] double m_pos, m_lastClock;

        public VideoPlayer() { FrameWatch<VideoPlayer>.Register(this, v => { if (v.gameObject.activeInHierarchy && v.enabled) v.FrameUpdate(); return true; }); }

        public VideoClip clip { get => m_clip; set { if (value != m_clip) { m_clip = value; m_prepareFrame = -1; m_playing = false; m_pos = 0; } } }
        double Length => m_clip != null ? m_clip.length : 0.0;
        public bool isPrepared => m_prepareFrame >= 0 && Time.frameCount > m_prepareFrame;
        public bool isPlaying { get { Advance(); return m_playing && !m_paused; } }

        public void Prepare() { if (m_prepareFrame < 0) m_prepareFrame = Time.frameCount; }
        public void Play()
        {
            if (m_clip == null) return;
            m_autoPlayed = true;
            Prepare();
            if (m_paused) { m_paused = false; m_lastClock = Time.time; return; }
            if (m_playing) return;
            m_playing = true; m_pos = 0; m_lastClock = Time.time;
        }
        public void Stop() { m_playing = false; m_paused = false; m_pos = 0; m_prepareFrame = -1; }

        // Moves the position on by the time run since the last look; true when it reached the end (and stopped there).
        bool Advance()
        {
            // Time.time follows Time.timeScale, so a time scale of 0 freezes playback here and 2
            // doubles its speed. Unity's player, by default, keeps its own clock and is not slowed
            // by the time scale.
            double now = Time.time;
            if (!m_playing || m_paused) { m_lastClock = now; return false; }
            m_pos += Math.Max(0.0, now - m_lastClock); m_lastClock = now;
            double len = Length;
            if (m_pos < len) return false;
            m_playing = false; m_pos = len; return true;
        }
        void FrameUpdate()
        {
            if (!m_autoPlayed) { m_autoPlayed = true; if (playOnAwake && m_clip != null) Play(); }
            bool wasPlaying = m_playing && !m_paused;
            if (Advance() && wasPlaying) loopPointReached?.Invoke(this);
        }
    }
}
