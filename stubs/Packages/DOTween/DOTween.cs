// Stand-in for DOTween (DG.Tweening): tweens and sequences that really run, advanced once per frame by Time.deltaTime from a hook in EngineLoop.s_frameStartHooks (registered when the first tween is made).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{

    /// <summary>DOTween's ease names (the same order as DOTween's enum for the ones written out).</summary>
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, INTERNAL_Custom = 37 }

    public static class DOTween
    {
        static readonly List<Tween> s_running = new List<Tween>();
        static readonly Action s_hook = Update;
        /// <summary>The ease of new tweeners (DOTween's default).</summary>
        public static Ease defaultEaseType = Ease.OutQuad;

        /// <summary>A new empty sequence; it plays unless paused.</summary>
        public static Sequence Sequence() { Sequence s = new Sequence(); Add(s); return s; }

        internal static void Add(Tween t)
        {
            if (!EngineLoop.s_frameStartHooks.Contains(s_hook)) EngineLoop.s_frameStartHooks.Add(s_hook);
            s_running.Add(t);
        }
        internal static void Remove(Tween t) { s_running.Remove(t); }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in s_running.ToArray())
                if (t.active && t.playing) t.Advance(dt);
        }

        internal static float Evaluate(Ease ease, AnimationCurve curve, float x)
        {
            if (curve != null) return curve.Evaluate(x);
            const float hp = (float)(Math.PI / 2);
            switch (ease)
            {
                case Ease.Linear: return x;
                case Ease.InSine: return 1f - (float)Math.Cos(x * hp);
                case Ease.OutSine: return (float)Math.Sin(x * hp);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * x) - 1f);
                case Ease.InQuad: return x * x;
                case Ease.InOutQuad: return x < 0.5f ? 2f * x * x : 1f - 2f * (1f - x) * (1f - x);
                case Ease.InCubic: return x * x * x;
                case Ease.OutCubic: { float u = 1f - x; return 1f - u * u * u; }
                case Ease.InOutCubic: return x < 0.5f ? 4f * x * x * x : 1f - 4f * (1f - x) * (1f - x) * (1f - x);
                default: return 1f - (1f - x) * (1f - x); // OutQuad
            }
        }
    }

    /// <summary>A tween or a sequence: position runs from 0 through the duration; at the end it completes
    /// and is killed.</summary>
    public abstract class Tween
    {
        internal bool active = true, playing = true, completed, nested;
        internal float position;
        internal Ease ease;
        internal AnimationCurve easeCurve;

        public abstract float Duration();

        /// <summary>Root tweens only: advances by dt while playing.</summary>
        internal void Advance(float dt) { Goto(position + dt); }

        /// <summary>Puts the tween at this time and completes it at the end.</summary>
        internal void Goto(float to)
        {
            if (!active || completed) return;
            float d = Duration();
            position = Math.Min(Math.Max(to, 0f), d);
            float x = d <= 0f ? 1f : position / d;
            if (!Apply(d <= 0f ? 1f : DOTween.Evaluate(ease, easeCurve, x), x)) { Kill(false); return; }
            if (position >= d)
            {
                completed = true;
                if (!nested) Kill(false);
            }
        }

        /// <summary>Sets the target at eased progress e (x = raw progress); false if the target is gone.</summary>
        internal abstract bool Apply(float e, float x);

        internal void Kill(bool complete)
        {
            if (!active) return;
            if (complete && !completed) Goto(Duration());
            active = false; playing = false;
            DOTween.Remove(this);
        }
    }

    /// <summary>Tweens one value of a target from the value it has when the tween starts to the end value.</summary>
    public class Tweener : Tween
    {
        readonly UnityEngine.Object m_target;
        readonly Func<Vector3> m_get;
        readonly Action<Vector3> m_set;
        readonly Vector3 m_end;
        readonly float m_duration;
        Vector3 m_start;
        bool m_started;

        internal Tweener(UnityEngine.Object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            m_target = target; m_get = get; m_set = set; m_end = end; m_duration = Math.Max(0f, duration);
            ease = DOTween.defaultEaseType;
            DOTween.Add(this);
        }
        public override float Duration() { return m_duration; }

        internal override bool Apply(float e, float x)
        {
            if (!m_target) return false;
            if (!m_started) { m_start = m_get(); m_started = true; }
            m_set(new Vector3(m_start.x + (m_end.x - m_start.x) * e, m_start.y + (m_end.y - m_start.y) * e, m_start.z + (m_end.z - m_start.z) * e));
            return true;
        }
    }

    /// <summary>Tweens placed on a timeline (Append, Join, Insert) and played as one.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> m_items = new List<KeyValuePair<float, Tween>>();
        float m_end, m_lastStart;

        internal Sequence() { ease = Ease.Linear; }
        public override float Duration() { return m_end; }

        public Sequence Append(Tween t) { return Insert(m_end, t); }
        public Sequence Join(Tween t) { return Insert(m_lastStart, t); }
        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || t.nested || t == this) return this;
            t.nested = true; t.playing = false;
            DOTween.Remove(t);
            m_items.Add(new KeyValuePair<float, Tween>(atPosition, t));
            m_lastStart = atPosition;
            m_end = Math.Max(m_end, atPosition + t.Duration());
            return this;
        }

        internal override bool Apply(float e, float x)
        {
            float time = e * m_end;
            foreach (KeyValuePair<float, Tween> item in m_items)
                if (time >= item.Key) item.Value.Goto(time - item.Key);
            return true;
        }
    }

    /// <summary>DOTween's chained settings and controls.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease == Ease.Unset ? DOTween.defaultEaseType : ease; t.easeCurve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.ease = Ease.INTERNAL_Custom; t.easeCurve = animCurve; return t; }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { if (t.active && !t.nested) t.playing = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { if (t.active && !t.nested) t.playing = false; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            // The snapping argument is ignored here and values move smoothly; in DOTween, true
            // rounds every value to a whole number.
            return new Tweener(target, () => target.position, v => target.position = v, endValue, duration);
        }
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }
    }
}
