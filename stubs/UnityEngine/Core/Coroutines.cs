// Stand-in for Unity's coroutine scheduler, yield instructions and MonoBehaviour.Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal Coroutines.Wait m_wait;
        internal double m_until;
        internal int m_frame;
        internal object m_waitingFor;
        internal Coroutine() { }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>A yield instruction that waits while keepWaiting is true; the scheduler treats it as a nested IEnumerator.</summary>
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public sealed partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                // Unity's WaitForSecondsRealtime measures against Time.realtimeSinceStartup. This
                // stub measures against Time.s_unscaledTime instead, with a tolerance of 1e-6
                // seconds. As in Unity, it rearms itself once the wait ends, so the same instance
                // can be yielded again.
                if (m_until < 0) m_until = Time.s_unscaledTime + waitTime;
                bool wait = Time.s_unscaledTime < m_until - 1e-6;
                if (!wait) m_until = -1;
                return wait;
            }
        }
        public override void Reset() { m_until = -1; }
    }
    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }

    internal static class Coroutines
    {
        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, Routine, Async, Custom }
        internal enum Phase { Update, EndOfFrame, FixedUpdate }
        static readonly List<Coroutine> s_all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_owner = owner, m_routine = routine };
            c.m_stack.Push(routine);
            s_all.Add(c);
            owner.m_routineCount++;
            Advance(c);
            return c;
        }

        /// <summary>Runs the coroutine until its next yield that waits.</summary>
        static void Advance(Coroutine c)
        {
            c.m_wait = Wait.None;
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, c.m_owner); Finish(c); return; }
                if (c.m_done) return;
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { Finish(c); ResumeWaiters(c); return; }
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case null: SetWait(c, Wait.NextFrame); return;
                    case WaitForSeconds w: SetWait(c, Wait.Seconds); c.m_until = Time.s_time + w.m_seconds; return;
                    case WaitForEndOfFrame _: SetWait(c, Wait.EndOfFrame); return;
                    case WaitForFixedUpdate _: SetWait(c, Wait.FixedUpdate); return;
                    case Coroutine other:
                        if (other.m_done) continue;
                        SetWait(c, Wait.Routine); c.m_waitingFor = other; return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        SetWait(c, Wait.Async); c.m_waitingFor = op; return;
                    // Unity asks a yielded CustomYieldInstruction in its coroutine pass after Update, not at the yield.
                    case CustomYieldInstruction custom: c.m_stack.Push(custom); SetWait(c, Wait.Custom); return;
                    case IEnumerator nested: c.m_stack.Push(nested); continue;
                    default: SetWait(c, Wait.NextFrame); return;
                }
            }
        }
        static void SetWait(Coroutine c, Wait w) { c.m_wait = w; c.m_frame = Time.s_frameCount; c.m_waitingFor = null; }

        static bool Ready(Coroutine c, Phase phase)
        {
            switch (c.m_wait)
            {
                case Wait.NextFrame: return phase == Phase.Update && Time.s_frameCount > c.m_frame;
                case Wait.Seconds: return phase == Phase.Update && Time.s_frameCount > c.m_frame && Time.s_time >= c.m_until - 1e-5;
                case Wait.EndOfFrame: return phase == Phase.EndOfFrame;
                case Wait.FixedUpdate: return phase == Phase.FixedUpdate;
                case Wait.Routine: return phase == Phase.Update && ((Coroutine)c.m_waitingFor).m_done;
                case Wait.Async: return phase == Phase.Update && ((AsyncOperation)c.m_waitingFor).isDone;
                case Wait.Custom: return phase == Phase.Update;
                default: return false;
            }
        }

        internal static void Run(Phase phase)
        {
            if (s_all.Count == 0) return;
            foreach (Coroutine c in s_all.ToArray())
            {
                if (c.m_done) continue;
                if (!Object.IsAlive(c.m_owner)) { Finish(c); continue; }
                if (Ready(c, phase)) Advance(c);
            }
            // An instruction yielded during this pass is asked in it too (Unity asks them after Update, before LateUpdate).
            List<Coroutine> asked;
            while (phase == Phase.Update && (asked = s_all.FindAll(c => !c.m_done && c.m_wait == Wait.Custom)).Count > 0)
                foreach (Coroutine c in asked) if (Object.IsAlive(c.m_owner)) Advance(c); else Finish(c);
            s_all.RemoveAll(c => c.m_done);
        }

        /// <summary>A coroutine that yielded this one continues as soon as it completes, as in Unity.</summary>
        static void ResumeWaiters(Coroutine done)
        {
            foreach (Coroutine w in s_all.ToArray())
                if (!w.m_done && w.m_wait == Wait.Routine && w.m_waitingFor == done && Object.IsAlive(w.m_owner)) Advance(w);
        }

        static void Finish(Coroutine c)
        {
            if (c.m_done) return;
            c.m_done = true;
            c.m_stack.Clear();
            c.m_owner.m_routineCount--;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.m_owner == owner) Finish(routine);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            if (owner.m_routineCount <= 0) return;
            foreach (Coroutine c in s_all.ToArray()) if (c.m_owner == owner) Finish(c);
        }
        internal static void Clear() { foreach (Coroutine c in s_all.ToArray()) Finish(c); s_all.Clear(); }
    }

    internal static class Invokes
    {
        sealed class Entry { public MonoBehaviour owner; public string name; public double due; public float rate; public bool cancelled; }
        static readonly List<Entry> s_entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string name, float time, float rate)
        {
            s_entries.Add(new Entry { owner = owner, name = name, due = Time.s_time + Math.Max(0f, time), rate = rate });
        }
        internal static void Cancel(MonoBehaviour owner, string name)
        {
            foreach (Entry e in s_entries) if (e.owner == owner && e.name == name) e.cancelled = true;
            s_entries.RemoveAll(e => e.cancelled);
        }
        internal static void CancelAll(MonoBehaviour owner)
        {
            if (s_entries.Count == 0) return;
            foreach (Entry e in s_entries) if (e.owner == owner) e.cancelled = true;
            s_entries.RemoveAll(e => e.cancelled);
        }
        internal static void Run()
        {
            if (s_entries.Count == 0) return;
            var due = new List<Entry>();
            foreach (Entry e in s_entries) if (e.due <= Time.s_time + 1e-5) due.Add(e);
            due.Sort((a, b) => a.due.CompareTo(b.due));
            foreach (Entry e in due)
            {
                for (int n = 0; n < 100 && !e.cancelled && e.due <= Time.s_time + 1e-5; n++)
                {
                    if (!Object.IsAlive(e.owner)) { e.cancelled = true; break; }
                    if (e.rate > 0) e.due += e.rate; else e.cancelled = true;
                    var m = Engine.FindMethod(e.owner.GetType(), e.name, 0);
                    if (m == null) { Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called."); e.cancelled = true; break; }
                    Engine.Send(e.owner, m);
                }
            }
            s_entries.RemoveAll(e => e.cancelled);
        }
        internal static void Clear() { s_entries.Clear(); }
    }
}
