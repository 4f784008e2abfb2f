// Stand-in for UnityEngine.Object: identity, Unity's null semantics, Instantiate/Destroy/Find.
//
// Assets (prefabs and ScriptableObject assets that live in no scene) are made by the start program and tests with
//   GameObject.CreatePrefab("Name")                   -> an asset root GameObject (children: CreatePrefab("Child", parent))
//   using (EngineLoop.BuildingAssets()) { ... }       -> every GameObject / ScriptableObject made inside is an asset
// An asset gets no messages (Awake, OnEnable, Update, ...), Find*/FindObjectOfType* do not see it, its
// activeInHierarchy follows its own activeSelf chain, Destroy refuses it (as Unity does), and Instantiate clones it
// into the active scene (or into the scene being built) as a live object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        internal int m_instanceId;
        internal bool m_destroyed;
        internal bool m_isAsset;
        internal bool m_awoken, m_enabledState; // lifecycle: Awake called, OnEnable called (and no OnDisable since)
        string m_name;
        static int s_nextInstanceId;

        /// <summary>
        /// Every object here gets the next positive ID, counting up from 1. Unity gives objects
        /// created at runtime negative instance IDs, so the sign of an ID here differs from
        /// Unity's.
        /// </summary>
        public Object() { m_instanceId = ++s_nextInstanceId; m_name = ""; }

        internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return m_name; }
        internal virtual void SetName(string value) { m_name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public virtual int GetInstanceID() { return m_instanceId; }
        public override string ToString() { return IsAlive(this) ? (name ?? "") + " (" + GetType().FullName + ")" : "null"; }
        public override int GetHashCode() { return m_instanceId; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !IsAlive(this); }
        public static implicit operator bool(Object exists) { return IsAlive(exists); }
        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            if (!xAlive && !yAlive) return true;
            return ReferenceEquals(x, y) && xAlive;
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }

        #region Instantiate
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Instantiate(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, true, position, rotation); }
        #endregion

        #region Destroy
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            if (Engine.IsAssetObject(obj)) { Debug.LogError("Destroying assets is not permitted to avoid data loss: " + obj.name); return; }
            Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj)) return;
            if (!allowDestroyingAssets && Engine.IsAssetObject(obj)) { Debug.LogError("Destroying assets is not permitted to avoid data loss: " + obj.name); return; }
            Engine.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsAlive(go) || go.m_isAsset) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_sceneHandle = UnityEngine.SceneManagement.SceneManager.DontDestroyOnLoadHandle;
        }
        #endregion

        #region Find
        public static T FindObjectOfType<T>() where T : Object { return FindObjectOfType<T>(false); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            foreach (Object o in Engine.LiveObjects(typeof(T), includeInactive)) return (T)o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (Object o in Engine.LiveObjects(typeof(T), includeInactive)) list.Add((T)o);
            return list.ToArray();
        }
        public static T FindAnyObjectByType<T>() where T : Object { return FindObjectOfType<T>(false); }
        #endregion
    }

    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
