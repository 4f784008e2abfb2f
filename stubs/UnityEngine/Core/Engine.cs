// Stand-in for Unity's native object registry and message dispatch: activation (Awake/OnEnable/OnDisable), Start,
// the per-frame loops, destruction and finding objects. Internal; EngineLoop drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        internal static readonly List<ScriptableObject> s_scriptables = new List<ScriptableObject>();
        static readonly List<Component> s_startQueue = new List<Component>();
        static readonly List<Component> s_updaters = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
        static int s_suspend;
        static readonly List<GameObject> s_pendingActivation = new List<GameObject>();
        internal static int s_assetScope;

        #region Messages
        internal sealed class Messages
        {
            public MethodInfo Awake, Start, Update, FixedUpdate, LateUpdate, OnEnable, OnDisable, OnDestroy, OnApplicationQuit;
            public bool Loops => Update != null || FixedUpdate != null || LateUpdate != null;
        }
        static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();
        static readonly Dictionary<string, MethodInfo> s_methodCache = new Dictionary<string, MethodInfo>();
        const BindingFlags c_any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Messages MessagesOf(Type t)
        {
            if (s_messages.TryGetValue(t, out Messages m)) return m;
            m = new Messages
            {
                Awake = FindMethod(t, "Awake", 0), Start = FindMethod(t, "Start", 0), Update = FindMethod(t, "Update", 0),
                FixedUpdate = FindMethod(t, "FixedUpdate", 0), LateUpdate = FindMethod(t, "LateUpdate", 0),
                OnEnable = FindMethod(t, "OnEnable", 0), OnDisable = FindMethod(t, "OnDisable", 0),
                OnDestroy = FindMethod(t, "OnDestroy", 0), OnApplicationQuit = FindMethod(t, "OnApplicationQuit", 0),
            };
            s_messages[t] = m;
            return m;
        }

        /// <summary>A message method by name at any access level, most derived first; paramCount -1 means 0 or 1 parameter.</summary>
        internal static MethodInfo FindMethod(Type t, string name, int paramCount)
        {
            string key = t.AssemblyQualifiedName + "|" + name + "|" + paramCount;
            if (s_methodCache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type k = t; k != null && k != typeof(Object) && k != typeof(object); k = k.BaseType)
            {
                foreach (MethodInfo mi in k.GetMethods(c_any))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    int n = mi.GetParameters().Length;
                    if (paramCount >= 0 ? n == paramCount : n <= 1) { found = mi; break; }
                }
                if (found != null) break;
            }
            s_methodCache[key] = found;
            return found;
        }

        /// <summary>Calls a message; an exception is logged (as Unity does) and does not propagate.</summary>
        internal static object Send(object target, MethodInfo m, params object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(target, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
            catch (Exception e) { Debug.LogException(e, target as Object); }
            return null;
        }

        /// <summary>Sends a message with 0 or 1 argument to every live component of the object (disabled ones too, as Unity does).</summary>
        internal static void SendMessage(GameObject go, string message, object argument, bool requireListener)
        {
            if (!Object.IsAlive(go)) return;
            bool any = false;
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_destroyed) continue;
                MethodInfo one = FindMethod(c.GetType(), message, 1), none = FindMethod(c.GetType(), message, 0);
                if (one != null && (argument == null || one.GetParameters()[0].ParameterType.IsInstanceOfType(argument))) { Send(c, one, argument); any = true; }
                else if (none != null) { Send(c, none); any = true; }
            }
            if (!any && requireListener) Debug.LogError("SendMessage " + message + " has no receiver!");
        }

        /// <summary>An animation event: every live component's method of that name gets the event's parameter of the type it takes (or none).</summary>
        internal static void SendAnimationEvent(GameObject go, AnimationEvent e)
        {
            if (!Object.IsAlive(go)) return;
            // An event name that no component handles is passed over without any log here, while
            // Unity reports an animation event with no receiver as an error.
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_destroyed) continue;
                MethodInfo one = FindMethod(c.GetType(), e.functionName, 1), none = FindMethod(c.GetType(), e.functionName, 0);
                if (one != null) Send(c, one, e.ParameterFor(one.GetParameters()[0].ParameterType));
                else if (none != null) Send(c, none);
            }
        }
        #endregion

        #region Liveness
        /// <summary>Bumped by every change of a transform's parent: the roots that RootOf remembers are looked up again.</summary>
        internal static int s_hierarchyVersion;
        /// <summary>Bumped by whatever may make an object live or not (activation, enabling, destroying, cloning, a collider or body made).</summary>
        internal static int s_liveVersion;
        internal static GameObject RootOf(GameObject go)
        {
            if (go.m_rootAt == s_hierarchyVersion && go.m_root != null) return go.m_root;
            Transform t = go.m_transform; while (t.m_parent != null) t = t.m_parent;
            go.m_rootAt = s_hierarchyVersion;
            return go.m_root = t.m_gameObject;
        }
        internal static bool IsAssetGO(GameObject go) { return RootOf(go).m_isAsset; }
        internal static bool IsAssetObject(Object o)
        {
            if (o is GameObject go) return IsAssetGO(go);
            if (o is Component c) return c.m_gameObject != null && IsAssetGO(c.m_gameObject);
            return o.m_isAsset;
        }
        /// <summary>The activeSelf chain up to the root.</summary>
        internal static bool ChainActive(GameObject go)
        {
            for (Transform t = go.m_transform; t != null; t = t.m_parent) if (!t.m_gameObject.m_activeSelf) return false;
            return true;
        }
        internal static bool LiveAndActive(GameObject go) { return !go.m_destroyed && ChainActive(go) && !IsAssetGO(go); }
        static bool EnabledFlag(Component c) { return !(c is Behaviour b) || b.m_enabled; }
        #endregion

        #region Activation
        /// <summary>While suspended (a scene or a clone being built), activation waits; Resume runs it in creation order.</summary>
        internal static void Suspend() { s_suspend++; }
        internal static void Resume()
        {
            if (--s_suspend > 0) return;
            while (s_pendingActivation.Count > 0)
            {
                GameObject[] pending = s_pendingActivation.ToArray();
                s_pendingActivation.Clear();
                foreach (GameObject go in pending) Refresh(go);
            }
        }

        /// <summary>Brings the messages of the object and its children up to date with its active/enabled state.</summary>
        internal static void Refresh(GameObject go)
        {
            s_liveVersion++;
            if (go == null || go.m_destroyed) return;
            if (s_suspend > 0) { if (!s_pendingActivation.Contains(go)) s_pendingActivation.Add(go); return; }
            bool assetRoot = IsAssetGO(go);
            if (assetRoot) return;
            foreach (Component c in go.m_components.ToArray()) RefreshComponent(c);
            foreach (Transform child in go.m_transform.m_children.ToArray()) if (child.m_parent == go.m_transform) Refresh(child.m_gameObject);
        }

        internal static void RefreshComponent(Component c)
        {
            s_liveVersion++;
            if (c.m_destroyed || c.m_gameObject == null) return;
            if (s_suspend > 0) { Refresh(c.m_gameObject); return; }
            GameObject go = c.m_gameObject;
            bool active = LiveAndActive(go);
            Messages m = MessagesOf(c.GetType());
            if (active && !c.m_awoken)
            {
                c.m_awoken = true;
                if (m.Loops) s_updaters.Add(c);
                Send(c, m.Awake);
                if (c.m_destroyed) return;
                active = LiveAndActive(go);
            }
            bool want = active && EnabledFlag(c);
            if (want && !c.m_enabledState)
            {
                c.m_enabledState = true;
                if (!c.m_started && !c.m_startQueued) { c.m_startQueued = true; s_startQueue.Add(c); }
                Send(c, m.OnEnable);
            }
            else if (!want && c.m_enabledState)
            {
                c.m_enabledState = false;
                Send(c, m.OnDisable);
            }
            if (!active && c is MonoBehaviour mb) Coroutines.StopAll(mb);
        }

        internal static void RunStarts()
        {
            while (s_startQueue.Count > 0)
            {
                Component[] list = s_startQueue.ToArray();
                s_startQueue.Clear();
                foreach (Component c in list)
                {
                    c.m_startQueued = false;
                    if (c.m_destroyed || !c.m_enabledState || c.m_started || DestroyedThisFrame(c)) continue;
                    c.m_started = true;
                    object r = Send(c, MessagesOf(c.GetType()).Start);
                    if (r is IEnumerator e && c is MonoBehaviour mb && !mb.m_destroyed) mb.StartCoroutine(e);
                }
            }
        }

        internal enum Loop { Fixed, Update, Late }
        internal static void RunLoop(Loop which)
        {
            foreach (Component c in s_updaters.ToArray())
            {
                if (c.m_destroyed || !c.m_enabledState || !c.m_started) continue;
                Messages m = MessagesOf(c.GetType());
                Send(c, which == Loop.Fixed ? m.FixedUpdate : which == Loop.Update ? m.Update : m.LateUpdate);
            }
        }

        internal static void SendApplicationQuit()
        {
            foreach (GameObject go in s_gameObjects.ToArray())
                if (LiveAndActive(go))
                    foreach (Component c in go.m_components.ToArray())
                        if (!c.m_destroyed) Send(c, MessagesOf(c.GetType()).OnApplicationQuit);
            foreach (ScriptableObject so in s_scriptables.ToArray())
                if (!so.m_destroyed && !so.m_isAsset) Send(so, MessagesOf(so.GetType()).OnApplicationQuit);
        }
        #endregion

        #region Registration
        internal static void Register(GameObject go)
        {
            if (s_assetScope > 0) go.m_isAsset = true;
            s_gameObjects.Add(go);
        }
        internal static void Register(ScriptableObject so)
        {
            if (s_assetScope > 0) so.m_isAsset = true;
            s_scriptables.Add(so);
        }
        /// <summary>Live objects of a type for FindObjectOfType(s): components on live GameObjects, GameObjects, ScriptableObjects.</summary>
        internal static IEnumerable<Object> LiveObjects(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
                foreach (ScriptableObject so in s_scriptables.ToArray())
                    if (!so.m_destroyed && !so.m_isAsset && type.IsInstanceOfType(so)) yield return so;
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (go.m_destroyed || IsAssetGO(go)) continue;
                if (!includeInactive && !ChainActive(go)) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
        #endregion

        #region Destroy
        // While a scene unloads (DestroyAll) its objects go together: the contacts among them send no exit as they go, as before
        // (the next step finds both sides gone).
        static bool s_unloading;

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        /// <summary>Destroyed (without delay) before its Start: as in Unity, its Start is never called.</summary>
        static bool DestroyedThisFrame(Component c)
        {
            float now = Time.time;
            foreach (var p in s_pendingDestroy)
                if (p.Value <= now + 1e-6f && (ReferenceEquals(p.Key, c) || ReferenceEquals(p.Key, c.m_gameObject))) return true;
            return false;
        }

        /// <summary>End of frame: destroys what is due, then drops dead entries from the registries.</summary>
        internal static void ProcessDestroys()
        {
            if (s_pendingDestroy.Count > 0)
            {
                float now = Time.time;
                var due = new List<Object>();
                s_pendingDestroy.RemoveAll(p => { if (p.Value <= now + 1e-6f || !Object.IsAlive(p.Key)) { due.Add(p.Key); return true; } return false; });
                foreach (Object o in due) if (Object.IsAlive(o)) DestroyNow(o);
            }
            Compact();
        }

        internal static void Compact()
        {
            s_gameObjects.RemoveAll(g => g.m_destroyed || IsAssetGO(g));   // a prefab asset is never found in a scene
            s_scriptables.RemoveAll(s => s.m_destroyed);
            s_updaters.RemoveAll(c => c.m_destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            s_liveVersion++;
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    {
                        Messages m = MessagesOf(so.GetType());
                        if (so.m_enabledState) { so.m_enabledState = false; Send(so, m.OnDisable); }
                        if (so.m_awoken) Send(so, m.OnDestroy);
                        so.m_destroyed = true;
                        break;
                    }
                default: obj.m_destroyed = true; break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroying) return;
            c.m_destroying = true;
            if (c is Collider2D collider && !s_unloading) PhysicsWorld2D.ExitOfDestroyed(o => ReferenceEquals(o, collider));
            Messages m = MessagesOf(c.GetType());
            if (c.m_enabledState) { c.m_enabledState = false; Send(c, m.OnDisable); }
            if (c.m_awoken) Send(c, m.OnDestroy);
            Finish(c);
            c.m_gameObject?.m_components.Remove(c);
        }

        static void Finish(Component c)
        {
            if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invokes.CancelAll(mb); }
            c.m_destroyed = true;
        }

        static void Subtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform ch in go.m_transform.m_children.ToArray()) Subtree(ch.m_gameObject, into);
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_destroying) return;
            var all = new List<GameObject>();
            Subtree(go, all);
            foreach (GameObject g in all) g.m_destroying = true;
            var objects = new HashSet<GameObject>(all);
            if (!s_unloading) PhysicsWorld2D.ExitOfDestroyed(c => objects.Contains(c.m_gameObject));
            foreach (GameObject g in all)
                foreach (Component c in g.m_components.ToArray())
                    if (c.m_enabledState && !c.m_destroyed) { c.m_enabledState = false; Send(c, MessagesOf(c.GetType()).OnDisable); }
            foreach (GameObject g in all)
                foreach (Component c in g.m_components.ToArray())
                {
                    if (c.m_destroyed || c.m_destroying) continue;
                    c.m_destroying = true;
                    if (c.m_awoken) Send(c, MessagesOf(c.GetType()).OnDestroy);
                }
            // children created during OnDestroy are destroyed with their parent too
            var late = new List<GameObject>();
            Subtree(go, late);
            foreach (GameObject g in late) if (!all.Contains(g)) { all.Add(g); foreach (Component c in g.m_components.ToArray()) c.m_destroying = true; }
            Transform parent = go.m_transform.m_parent;
            if (parent != null) { parent.m_children.Remove(go.m_transform); go.m_transform.m_parent = null; s_hierarchyVersion++; }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_components.ToArray()) Finish(c);
                g.m_destroyed = true;
            }
        }
        #endregion

        /// <summary>Destroys every live object without delay (scene unload and EngineLoop.Reset).</summary>
        internal static void DestroyAll(Func<GameObject, bool> which)
        {
            s_unloading = true;
            try
            {
                foreach (GameObject go in s_gameObjects.ToArray())
                    if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_isAsset && which(go)) DestroyNow(go);
            }
            finally { s_unloading = false; }
            Compact();
        }

        internal static void ResetState()
        {
            // OnDestroy may create objects (a singleton's getter making a new one when its object went first): they go too.
            for (int round = 0; round < 8 && s_gameObjects.Exists(g => !g.m_destroyed && !g.m_isAsset && g.m_transform.m_parent == null); round++)
                DestroyAll(g => true);
            foreach (ScriptableObject so in s_scriptables.ToArray()) if (!so.m_isAsset) DestroyNow(so);
            s_gameObjects.RemoveAll(g => g.m_destroyed || !IsAssetGO(g));
            s_scriptables.RemoveAll(s => s.m_destroyed || !s.m_isAsset);
            s_startQueue.Clear();
            s_updaters.Clear();
            s_pendingDestroy.Clear();
            s_pendingActivation.Clear();
            s_suspend = 0;
            s_assetScope = 0;
        }
    }
}
