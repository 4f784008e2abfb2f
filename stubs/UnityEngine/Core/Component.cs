// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour (coroutines, Invoke) and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_started, m_startQueued, m_destroying;

        internal override string GetName() { return m_gameObject != null ? m_gameObject.name : base.GetName(); }
        internal override void SetName(string value) { if (m_gameObject != null) m_gameObject.name = value; else base.SetName(value); }

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
        public bool CompareTag(string tag) { return m_gameObject.CompareTag(tag); }
        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return m_gameObject.GetComponentInParent<T>(includeInactive); }
        public bool TryGetComponent<T>(out T component) { return m_gameObject.TryGetComponent(out component); }
    }

    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set { if (m_enabled == value) return; m_enabled = value; if (!m_destroyed) Engine.RefreshComponent(this); }
        }
        public bool isActiveAndEnabled => !m_destroyed && m_enabled && m_gameObject != null && Engine.LiveAndActive(m_gameObject);
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal int m_routineCount;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_destroyed || m_gameObject == null || !Engine.LiveAndActive(m_gameObject))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName, value == null ? -1 : 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            Coroutine c = StartCoroutine(routine);
            if (c != null) c.m_methodName = methodName;
            return c;
        }
        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, routine); }
        public void StopAllCoroutines() { Coroutines.StopAll(this); }

        public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f && repeatRate != 0f) { Debug.LogError("Invoke repeat rate has to be larger than 0.00001F"); return; }
            Invokes.Add(this, methodName, time, repeatRate == 0f ? -1f : repeatRate);
        }
        public void CancelInvoke() { Invokes.CancelAll(this); }
    }

    public partial class ScriptableObject : Object
    {
        public ScriptableObject() { Engine.Register(this); }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) { Debug.LogError("Instance of " + type + " couldn't be created."); return null; }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.FillSerializedDefaults(so);
            so.name = "";
            Awaken(so);
            return so;
        }
        public static ScriptableObject CreateInstance(string className)
        {
            Type t = FindType(className);
            if (t == null) { Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name."); return null; }
            return CreateInstance(t);
        }
        /// <summary>Awake and OnEnable for a new live instance (assets get no messages).</summary>
        internal static void Awaken(ScriptableObject so)
        {
            // An asset gets no messages in this stub, while Unity calls OnEnable on a
            // ScriptableObject asset when it is loaded.
            if (so.m_isAsset || so.m_awoken) return;
            var m = Engine.MessagesOf(so.GetType());
            so.m_awoken = true;
            Engine.Send(so, m.Awake);
            if (so.m_destroyed) return;
            so.m_enabledState = true;
            Engine.Send(so, m.OnEnable);
        }
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        static Type FindType(string name)
        {
            if (s_types.TryGetValue(name, out Type found)) return found;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && (t.Name == name || t.FullName == name) && typeof(ScriptableObject).IsAssignableFrom(t)) { found = t; break; }
                if (found != null) break;
            }
            s_types[name] = found;
            return found;
        }
    }
}
