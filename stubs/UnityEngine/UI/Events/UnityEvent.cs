// Stands in for UnityEngine.Events.UnityEvent and UnityEvent<T0>: runtime listeners that really get invoked.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>Base of all events. Listeners are runtime only (not serialized), as in Unity: a clone made by
    /// Instantiate starts with none. The list is created on first use, so a copied event works at once.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> m_listeners;

        internal List<Delegate> Listeners { get { return m_listeners ?? (m_listeners = new List<Delegate>()); } }
        internal void Add(Delegate d) { if (d != null) Listeners.Add(d); }
        internal void Remove(Delegate d)
        {
            if (d == null || m_listeners == null) return;
            m_listeners.RemoveAll(x => x.Equals(d));
        }
        /// <summary>Copy of the listeners, so a listener may add or remove listeners while the event runs.</summary>
        internal Delegate[] Snapshot() { return m_listeners == null ? Array.Empty<Delegate>() : m_listeners.ToArray(); }

        public void RemoveAllListeners() { m_listeners?.Clear(); }
        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (Delegate d in Snapshot()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }
}
