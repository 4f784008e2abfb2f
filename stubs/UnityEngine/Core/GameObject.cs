// Stand-in for UnityEngine.GameObject: components, activation, tag/layer/scene, and the Find family.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal GameObject m_root; internal int m_rootAt = -1;   // Engine.RootOf's last answer and the hierarchy version it holds for
        internal bool m_activeSelf = true;
        internal bool m_destroying;
        internal int m_sceneHandle;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool withTransform, Type transformType = null)
        {
            SetName(name);
            m_sceneHandle = SceneManager.HandleForNewObject();
            Engine.Register(this);
            if (withTransform) AttachTransform((Transform)Activator.CreateInstance(transformType ?? typeof(Transform), true));
        }
        internal void AttachTransform(Transform t)
        {
            t.m_gameObject = this;
            m_transform = t;
            m_components.Insert(0, t);
        }
        /// <summary>Stand-in API: a prefab asset GameObject under an asset parent (null: a new asset root).</summary>
        public static GameObject CreatePrefab(string name, Transform parent)
        {
            Engine.s_assetScope++;
            try
            {
                var go = new GameObject(name);
                if (parent != null) go.m_transform.SetParentInternal(parent, false);
                return go;
            }
            finally { Engine.s_assetScope--; }
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is stored as the tag here, including one not defined in the Tag Manager;
        /// Unity throws a UnityException when the tag is not defined.
        /// </summary>
        public string tag { get { return m_tag; } set { m_tag = value ?? "Untagged"; } }
        /// <summary>
        /// Any int is kept as the layer here, while Unity accepts only 0 to 31 and logs an error
        /// for any other value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene => Engine.IsAssetGO(this) ? default(Scene) : new Scene(Engine.RootOf(this).m_sceneHandle);
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => !m_destroyed && Engine.ChainActive(this);
        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            m_activeSelf = value;
            Engine.Refresh(this);
        }
        public bool CompareTag(string tag) { return m_tag == tag; }

        #region Components
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) { Debug.LogError("AddComponent: invalid type " + type); return null; }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_transform is RectTransform)) { m_transform.ReplaceWith((Transform)Activator.CreateInstance(type, true)); return m_transform; }
                Debug.LogError("A GameObject already has a Transform.");
                return null;
            }
            // Only RequireComponent is honoured. DisallowMultipleComponent is not checked, so a
            // second component of such a type is added here, whereas Unity refuses to add it.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            Component c = (Component)Activator.CreateInstance(type, true);
            Cloner.FillSerializedDefaults(c);
            AttachComponent(c);
            Engine.RefreshComponent(c);
            return c;
        }
        internal void AttachComponent(Component c) { c.m_gameObject = this; m_components.Add(c); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { var l = new List<T>(); Collect(this, typeof(T), l); return l.ToArray(); }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        /// <summary>The object it is called on is searched whether active or not (as Unity documents); its children only when active, unless includeInactive.</summary>
        public T GetComponentInChildren<T>(bool includeInactive) { Component own = GetComponent(typeof(T)); return (T)(object)(own != null ? own : FindInChildren(this, typeof(T), includeInactive)); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); CollectChildren(this, typeof(T), includeInactive, l); return l.ToArray(); }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
                Component c = t.m_gameObject.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }

        static void Collect<T>(GameObject go, Type type, List<T> into)
        {
            foreach (Component c in go.m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) into.Add((T)(object)c);
        }
        static Component FindInChildren(GameObject go, Type type, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return null;
            Component c = go.GetComponent(type);
            if (c != null) return c;
            foreach (Transform ch in go.m_transform.m_children)
            {
                c = FindInChildren(ch.m_gameObject, type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }
        static void CollectChildren<T>(GameObject go, Type type, bool includeInactive, List<T> into)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            Collect(go, type, into);
            foreach (Transform ch in go.m_transform.m_children) CollectChildren(ch.m_gameObject, type, includeInactive, into);
        }
        #endregion

        #region Find
        /// <summary>The first active live GameObject with this name; "a/b" finds root a, then its descendant path b.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in Engine.s_gameObjects.ToArray())
            {
                if (!Engine.LiveAndActive(go) || go.name != first) continue;
                if (name.StartsWith("/") && go.m_transform.m_parent != null) continue;
                if (slash < 0) return go;
                Transform t = go.m_transform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        #endregion
    }
}
