// Stand-in for Unity's ParticleSystem: settings held on the system (the module structs write through to them), particles simulated lazily from the clock, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemOverlapAction { Ignore = 0, Kill = 1, Callback = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemTriggerEventType { Inside = 0, Outside = 1, Enter = 2, Exit = 3 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public partial class ParticleSystemRenderer : Renderer
    {
    }

    public partial struct ParticleCollisionEvent
    {
    }

    public static partial class ParticlePhysicsExtensions
    {
        public static int GetTriggerParticles(this ParticleSystem ps, ParticleSystemTriggerEventType type, List<ParticleSystem.Particle> particles) { return ps.TriggerParticles(type, particles); }
    }

    /// <summary>
    /// Plays for main.duration (always while looping), emitting rateOverTime a second (and bursts by Emit) up to maxParticles;
    /// each particle lives startLifetime seconds, moving at startSpeed along the system's up. Time runs at simulationSpeed.
    /// Trigger colliders get OnParticleTrigger when particles enter them (checked each frame).
    /// </summary>
    public partial class ParticleSystem : Component
    {
        [Serializable]
        internal sealed class Settings
        {
            public float duration = 5f, simulationSpeed = 1f, startLifetimeMultiplier = 1f, startSpeedMultiplier = 1f, startSizeMultiplier = 1f;
            public bool loop = true, playOnAwake = true;
            public int maxParticles = 1000;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f;
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public bool emissionEnabled = true; public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f;
            /// <summary>
            /// rateOverDistance and the rotation, collision and trail values are only stored, and
            /// nothing here reads them, while Unity applies them in its simulation.
            /// </summary>
            public MinMaxCurve rotZ = 0f;
            public MinMaxCurve dampen = 0f, bounce = 1f; public MinMaxCurve widthOverTrail = 1f;
            public List<Component> colliders = new List<Component>(); public ParticleSystemOverlapAction enter, exit, inside;
            public uint randomSeed; public bool useAutoRandomSeed = true;
        }

        internal Settings m_s = new Settings();
        // Runtime state (not copied by Instantiate).
        [NonSerialized] List<Particle> m_particles = new List<Particle>();
        [NonSerialized] HashSet<uint> m_inside = new HashSet<uint>();
        [NonSerialized] List<Particle> m_enter = new List<Particle>(), m_exit = new List<Particle>();
        [NonSerialized] bool m_playing, m_paused, m_emitting, m_autoPlayed;
        [NonSerialized] float m_lastClock, m_emitDebt, m_time;
        [NonSerialized] uint m_nextId = 1;
        [NonSerialized] System.Random m_rng;

        public ParticleSystem() { FrameWatch<ParticleSystem>.Register(this, ps => { if (ps.gameObject.activeInHierarchy) ps.FrameUpdate(); return true; }); }

        float Clock => Time.time;

        // Runs the simulation from the last update up to now.
        void Advance()
        {
            float now = Clock;
            float dt = Math.Max(0f, now - m_lastClock) * m_s.simulationSpeed;
            m_lastClock = now;
            if (m_paused || dt <= 0f) return;
            if (m_rng == null) m_rng = new System.Random(m_s.useAutoRandomSeed ? Environment.TickCount : (int)m_s.randomSeed);
            for (int i = m_particles.Count - 1; i >= 0; i--)
            {
                var p = m_particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) { m_particles.RemoveAt(i); continue; }
                p.position += p.velocity * dt;
                m_particles[i] = p;
            }
            if (m_playing && m_emitting)
            {
                float before = m_time; m_time += dt;
                float emitEnd = m_s.loop ? m_time : Math.Min(m_time, m_s.duration);
                float span = Math.Max(0f, emitEnd - before);
                if (m_s.emissionEnabled && span > 0f) { m_emitDebt += m_s.rateOverTime.Sample(m_rng) * span; int n = (int)m_emitDebt; m_emitDebt -= n; if (n > 0) EmitNow(n, m_time - emitEnd, m_time - (emitEnd - span)); }
                if (!m_s.loop && m_time >= m_s.duration) m_emitting = false;
            }
            else if (m_playing) m_time += dt;
            if (m_playing && !m_emitting && m_particles.Count == 0) Finish();
        }
        void Finish() { m_playing = false; }
        // Emits count particles born evenly between ageMin and ageMax seconds ago (already aged and moved by then).
        void EmitNow(int count, float ageMin = 0f, float ageMax = 0f)
        {
            if (m_rng == null) m_rng = new System.Random(m_s.useAutoRandomSeed ? Environment.TickCount : (int)m_s.randomSeed);
            // Every particle starts at the system's origin and travels straight along local +Y,
            // with no spread. In Unity the shape module picks each particle's start position and
            // direction, and its default cone opens along local +Z.
            Vector3 up = new Vector3(0, 1, 0);   // local: WorldPos turns the particles with the system
            for (int i = 0; i < count && m_particles.Count < m_s.maxParticles; i++)
            {
                float life = m_s.startLifetime.Sample(m_rng) * m_s.startLifetimeMultiplier;
                float age = ageMax + (ageMin - ageMax) * (i + 0.5f) / count;
                if (age >= life) continue;
                Vector3 v = up * (m_s.startSpeed.Sample(m_rng) * m_s.startSpeedMultiplier);
                m_particles.Add(new Particle
                {
                    position = v * age,
                    velocity = v, startLifetime = life, remainingLifetime = life - age, startSize = m_s.startSize.Sample(m_rng) * m_s.startSizeMultiplier,
                    startColor = m_s.startColor.color, randomSeed = m_nextId++,
                });
            }
        }

        // Playing.
        // A system that plays on awake plays from the moment it is active (not only from its first frame).
        public bool isPlaying { get { if (!m_autoPlayed && m_s.playOnAwake && gameObject.activeInHierarchy) { PlayOne(); } Advance(); return m_playing && !m_paused; } }
        public uint randomSeed { get => m_s.randomSeed; set { m_s.randomSeed = value; m_rng = null; } }
        public bool playOnAwake { get => m_s.playOnAwake; set => m_s.playOnAwake = value; }
        [Obsolete] public bool enableEmission { get => m_s.emissionEnabled; set => m_s.emissionEnabled = value; }

        IEnumerable<ParticleSystem> Children() { return GetComponentsInChildren<ParticleSystem>(); }
        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            if (withChildren) { foreach (var c in Children()) c.PlayOne(); if (!Contains(Children(), this)) PlayOne(); }
            else PlayOne();
        }
        static bool Contains(IEnumerable<ParticleSystem> l, ParticleSystem p) { foreach (var x in l) if (ReferenceEquals(x, p)) return true; return false; }
        void PlayOne()
        {
            m_autoPlayed = true;
            if (m_paused) { m_paused = false; m_lastClock = Clock; return; }
            Advance();
            if (m_playing && m_emitting) return;
            m_playing = true; m_emitting = true; m_time = 0f; m_emitDebt = 0f; m_lastClock = Clock;
        }
        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var p in withChildren ? Children() : new[] { this })
            {
                p.Advance(); p.m_emitting = false; p.m_paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) { p.m_particles.Clear(); p.m_time = 0f; }
                if (p.m_particles.Count == 0 && p.m_playing) p.Finish();
            }
        }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (var p in withChildren ? Children() : new[] { this }) { p.Advance(); if (p.m_playing) p.m_paused = true; } }
        public int GetParticles(Particle[] particles) { return GetParticles(particles, particles.Length, 0); }
        public int GetParticles(Particle[] particles, int size, int offset)
        {
            Advance(); int n = Math.Max(0, Math.Min(Math.Min(size, particles.Length), m_particles.Count - offset));
            for (int i = 0; i < n; i++) particles[i] = m_particles[offset + i];
            return n;
        }

        // Trigger module: which particles entered or left a trigger collider since the last frame.
        internal int TriggerParticles(ParticleSystemTriggerEventType type, List<Particle> list)
        {
            list.Clear();
            if (type == ParticleSystemTriggerEventType.Enter) list.AddRange(m_enter);
            else if (type == ParticleSystemTriggerEventType.Exit) list.AddRange(m_exit);
            else { Advance(); foreach (var p in m_particles) if (m_inside.Contains(p.randomSeed) == (type == ParticleSystemTriggerEventType.Inside)) list.Add(p); }
            return list.Count;
        }
        // Hierarchy scaling takes the parents' scale too (a mirrored parent mirrors the particles).
        Vector3 WorldPos(Particle p) { return m_s.scalingMode == ParticleSystemScalingMode.Hierarchy ? transform.TransformPoint(p.position) : transform.position + transform.rotation * p.position; }
        void FrameUpdate()
        {
            if (!m_autoPlayed && m_s.playOnAwake && gameObject.activeInHierarchy) PlayOne();
            m_autoPlayed |= gameObject.activeInHierarchy;
            m_enter.Clear(); m_exit.Clear();
            if (m_s.colliders.Count == 0) return;
            Advance();
            var now = new HashSet<uint>();
            foreach (var p in m_particles)
            {
                // In Local mode WorldPos applies no scale at all, while Unity's Local mode still
                // applies the system's own transform scale and ignores only the parents' scale.
                Vector3 w = WorldPos(p);
                foreach (var c in m_s.colliders)
                    if (c is Collider2D col && col && col.enabled && col.gameObject.activeInHierarchy && col.OverlapPoint(new Vector2(w.x, w.y))) { now.Add(p.randomSeed); break; }
                if (now.Contains(p.randomSeed) && !m_inside.Contains(p.randomSeed)) m_enter.Add(p);
                if (!now.Contains(p.randomSeed) && m_inside.Contains(p.randomSeed)) m_exit.Add(p);
            }
            m_inside.Clear(); m_inside.UnionWith(now);
            bool send = (m_enter.Count > 0 && m_s.enter == ParticleSystemOverlapAction.Callback) || (m_exit.Count > 0 && m_s.exit == ParticleSystemOverlapAction.Callback)
                || (now.Count > 0 && m_s.inside == ParticleSystemOverlapAction.Callback);
            if (send) EngineLoop.SendMessage(gameObject, "OnParticleTrigger", null);
            // Only enter and inside act on Kill here, so an exit action of Kill removes nothing,
            // while Unity kills particles as they leave the collider.
            if (m_s.enter == ParticleSystemOverlapAction.Kill || m_s.inside == ParticleSystemOverlapAction.Kill) m_particles.RemoveAll(p => now.Contains(p.randomSeed));
        }

        // Modules: views onto the system's settings, so writes through a copy change the system (as in Unity).
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);
        public CollisionModule collision => new CollisionModule(this);
        public TrailModule trails => new TrailModule(this);
        public TriggerModule trigger => new TriggerModule(this);

        public partial struct MainModule
        {
            readonly ParticleSystem m_ps; internal MainModule(ParticleSystem ps) { m_ps = ps; }
            Settings S => m_ps.m_s;
            public float duration { get => S.duration; set => S.duration = value; }
            public bool loop { get => S.loop; set => S.loop = value; }
            public MinMaxCurve startLifetime { get => S.startLifetime; set => S.startLifetime = value; }
            public MinMaxCurve startSpeed { get => S.startSpeed; set => S.startSpeed = value; }
            public ParticleSystemScalingMode scalingMode { get => S.scalingMode; set => S.scalingMode = value; }
            public float startLifetimeMultiplier { get => S.startLifetimeMultiplier; set => S.startLifetimeMultiplier = value; }
            public MinMaxGradient startColor { get => S.startColor; set => S.startColor = value; }
            public float simulationSpeed { get => S.simulationSpeed; set { m_ps.Advance(); S.simulationSpeed = value; } }
            public int maxParticles { get => S.maxParticles; set => S.maxParticles = value; }
        }
        public partial struct EmissionModule
        {
            readonly ParticleSystem m_ps; internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
            Settings S => m_ps.m_s;
            public MinMaxCurve rateOverTime { get => S.rateOverTime; set { m_ps.Advance(); S.rateOverTime = value; } }
            public MinMaxCurve rateOverDistance { get => S.rateOverDistance; set => S.rateOverDistance = value; }
        }
        public partial struct RotationOverLifetimeModule
        {
            readonly ParticleSystem m_ps; internal RotationOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
            Settings S => m_ps.m_s;
            public MinMaxCurve z { get => S.rotZ; set => S.rotZ = value; }
        }
        public partial struct CollisionModule
        {
            readonly ParticleSystem m_ps; internal CollisionModule(ParticleSystem ps) { m_ps = ps; }
            Settings S => m_ps.m_s;
            public MinMaxCurve dampen { get => S.dampen; set => S.dampen = value; }
            public MinMaxCurve bounce { get => S.bounce; set => S.bounce = value; }
        }
        public partial struct TrailModule
        {
            readonly ParticleSystem m_ps; internal TrailModule(ParticleSystem ps) { m_ps = ps; }
            Settings S => m_ps.m_s;
            public MinMaxCurve widthOverTrail { get => S.widthOverTrail; set => S.widthOverTrail = value; }
        }
        public partial struct TriggerModule
        {
            readonly ParticleSystem m_ps; internal TriggerModule(ParticleSystem ps) { m_ps = ps; }
            Settings S => m_ps.m_s;
            public void AddCollider(Component collider) { S.colliders.Add(collider); }
            public ParticleSystemOverlapAction enter { get => S.enter; set => S.enter = value; }
            public void RemoveCollider(int index) { S.colliders.RemoveAt(index); }
        }

        /// <summary>A value that is a constant or random between two constants (curves are not kept here).</summary>
        [Serializable]
        public partial struct MinMaxCurve
        {
            ParticleSystemCurveMode m_Mode; float m_ConstantMin, m_ConstantMax, m_CurveMultiplier;
            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMin = m_ConstantMax = constant; m_CurveMultiplier = 1f; }
            /// <summary>
            /// Curve and TwoCurves modes give the max constant here and ignore time, while Unity
            /// evaluates the curves at that time. TwoConstants mixes the two constants by
            /// lerpFactor, so min 2, max 4 and a factor of 0.25 give 2 + 2 × 0.25 = 2.5.
            /// </summary>
            public float Evaluate(float time, float lerpFactor) { return m_Mode == ParticleSystemCurveMode.TwoConstants ? m_ConstantMin + (m_ConstantMax - m_ConstantMin) * lerpFactor : m_ConstantMax; }
            internal float Sample(System.Random r) { return Evaluate(0f, (float)r.NextDouble()); }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>A color or random between two colors (gradients are not kept here).</summary>
        [Serializable]
        public partial struct MinMaxGradient
        {
            ParticleSystemGradientMode m_Mode; Color m_ColorMin, m_ColorMax;
            public MinMaxGradient(Color color) { m_Mode = ParticleSystemGradientMode.Color; m_ColorMin = m_ColorMax = color; }
            public Color color { get => m_ColorMax; set => m_ColorMax = value; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public partial struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            /// <summary>
            /// Here randomSeed is a running number from EmitNow (1, 2, 3…), and the trigger checks
            /// use it as each particle's identity, while Unity gives each particle a random seed.
            /// </summary>
            public uint randomSeed { get; set; }
        }
    }
}
