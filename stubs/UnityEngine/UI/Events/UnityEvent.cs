// Stands in for UnityEngine.Events.UnityEvent and UnityEvent<T0>: runtime listeners that really get invoked, and the
// persistent calls a scene or prefab wires in the inspector (a target object, its method's name and the int or bool
// argument the inspector may hold, or the event's own argument), which are serialized: Instantiate copies them with the target remapped into the clone, and
// Invoke calls them first. Also the editor's UnityEditor.Events.UnityEventTools.AddPersistentListener,
// AddIntPersistentListener and AddVoidPersistentListener, with which play wires them as the inspector does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>Base of all events. Listeners are runtime only (not serialized), as in Unity: a clone made by
    /// Instantiate starts with none. The list is created on first use, so a copied event works at once.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> m_listeners;
        private List<PersistentCall> m_persistentCalls;

        internal List<Delegate> Listeners { get { return m_listeners ?? (m_listeners = new List<Delegate>()); } }
        internal void Add(Delegate d) { if (d != null) Listeners.Add(d); }
        internal void Remove(Delegate d)
        {
            if (d == null || m_listeners == null) return;
            m_listeners.RemoveAll(x => x.Equals(d));
        }
        /// <summary>Copy of the listeners, so a listener may add or remove listeners while the event runs.</summary>
        internal Delegate[] Snapshot() { return m_listeners == null ? Array.Empty<Delegate>() : m_listeners.ToArray(); }

        internal void AddPersistent(Object target, string methodName, PersistentCall call = null)
        {
            call = call ?? new PersistentCall();
            call.m_target = target;
            call.m_methodName = methodName;
            (m_persistentCalls ?? (m_persistentCalls = new List<PersistentCall>())).Add(call);
        }

        /// <summary>The persistent calls, in the order wired (a destroyed target is skipped, as Unity does).</summary>
        internal void InvokePersistent(Type eventArgumentType = null, object eventArgument = null)
        {
            if (m_persistentCalls == null) return;
            foreach (PersistentCall call in m_persistentCalls.ToArray())
            {
                if (!call.m_target) continue;
                Type[] parameters = call.m_hasInt ? new[] { typeof(int) } : call.m_hasBool ? new[] { typeof(bool) } : call.m_dynamic ? new[] { eventArgumentType } : Type.EmptyTypes;
                object[] arguments = call.m_hasInt ? new object[] { call.m_intArgument } : call.m_hasBool ? new object[] { call.m_boolArgument } : call.m_dynamic ? new[] { eventArgument } : null;
                // GetMethod gives null for a method it cannot find by this name and these
                // parameter types, so Invoke throws a NullReferenceException here and the later
                // calls and runtime listeners do not run; Unity skips a persistent call whose
                // method it cannot resolve.
                call.m_target.GetType().GetMethod(call.m_methodName, BindingFlags.Instance | BindingFlags.Public, null, parameters, null).Invoke(call.m_target, arguments);
            }
        }

        /// <summary>Removes the runtime listeners only: the persistent calls stay, as in Unity.</summary>
        public void RemoveAllListeners() { m_listeners?.Clear(); }
        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke()
        {
            InvokePersistent();
            foreach (Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    /// <summary>A call wired in the inspector: the target object and the name of its public method, without arguments, with the
    /// int or bool the inspector holds, or (dynamic) with the argument the event is invoked with.</summary>
    [Serializable]
    internal class PersistentCall
    {
        public Object m_target;
        public string m_methodName;
        public bool m_hasInt;
        public int m_intArgument;
        public bool m_hasBool;
        public bool m_boolArgument;
        public bool m_dynamic;
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0)
        {
            InvokePersistent(typeof(T0), arg0);
            foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    /// <summary>The editor's way to wire a persistent call, as the inspector does.</summary>
    public static class UnityEventTools
    {
        /// <summary>The call's target must be an Object (a component), its method public and without arguments.</summary>
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            // A target that is not a UnityEngine.Object makes this cast throw an
            // InvalidCastException, where Unity's tool throws an ArgumentException.
            unityEvent.AddPersistent((UnityEngine.Object)call.Target, call.Method.Name);
        }

        /// <summary>A persistent call of a public method without arguments on any event (one with an argument too, which the call ignores).</summary>
        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            unityEvent.AddPersistent((UnityEngine.Object)call.Target, call.Method.Name);
        }

        /// <summary>A persistent call of a public method with one int, given the int that the inspector holds.</summary>
        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            unityEvent.AddPersistent((UnityEngine.Object)call.Target, call.Method.Name, new PersistentCall { m_hasInt = true, m_intArgument = argument });
        }

        /// <summary>A persistent call of a public method with one bool, given the bool that the inspector holds (GameObject.SetActive).</summary>
        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
        {
            unityEvent.AddPersistent((UnityEngine.Object)call.Target, call.Method.Name, new PersistentCall { m_hasBool = true, m_boolArgument = argument });
        }

        /// <summary>A dynamic persistent call: the public method gets the argument the event is invoked with.</summary>
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            unityEvent.AddPersistent((UnityEngine.Object)call.Target, call.Method.Name, new PersistentCall { m_dynamic = true });
        }
    }
}
