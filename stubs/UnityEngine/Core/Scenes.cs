// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager) and UnityEngine.AsyncOperation.
//
// Scenes come from a registry that the start program fills: SceneManager.RegisterScene(name, build), where build
// creates the scene's objects; buildIndex is the registration order (0, 1, ...). Objects created while build runs
// belong to that scene and get Awake/OnEnable after build returns (then Start on the next frame).
// LoadScene takes effect at the end of the current frame (or of the next frame when called between frames);
// LoadSceneAsync at the end of a later frame (progress 0 -> 0.9 -> done; allowSceneActivation false holds it at
// 0.9 and holds the operations queued after it). Single mode destroys every object outside DontDestroyOnLoad;
// the new scene is active before its objects wake. Before any load an empty scene "Untitled" (buildIndex -1) is active.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public partial class AsyncOperation : YieldInstruction
    {
        bool m_isDone;
        float m_progress;
        Action<AsyncOperation> m_completed;
        public bool isDone => m_isDone;
        public bool allowSceneActivation { get; set; } = true;
        internal void SetProgress(float p) { m_progress = p; }
        internal void Complete()
        {
            if (m_isDone) return;
            m_progress = 1f;
            m_isDone = true;
            Action<AsyncOperation> c = m_completed;
            m_completed = null;
            if (c != null) { try { c(this); } catch (Exception e) { Debug.LogException(e); } }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public partial struct Scene : IEquatable<Scene>
    {
        readonly int m_handle;
        internal Scene(int handle) { m_handle = handle; }
        internal SceneManager.SceneData Data => SceneManager.DataOf(m_handle);
        public int handle => m_handle;
        public string name => Data?.name;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.isLoaded ?? false;
        public bool Equals(Scene other) { return m_handle == other.m_handle; }
        public override bool Equals(object obj) { return obj is Scene s && Equals(s); }
        public override int GetHashCode() { return m_handle; }
        public override string ToString() { return name ?? "(invalid scene)"; }
    }

    public static partial class SceneManager
    {
        internal sealed class SceneData { public int handle; public string name; public int buildIndex; public bool isLoaded; }
        sealed class Registered { public string name; public Action build; public int buildIndex; }
        sealed class PendingOp { public bool load; public string name; public LoadSceneMode mode; public AsyncOperation op; public int createdFrame; public bool sync; }

        static readonly List<Registered> s_registry = new List<Registered>();
        static readonly Dictionary<int, SceneData> s_scenes = new Dictionary<int, SceneData>();
        static readonly List<SceneData> s_loaded = new List<SceneData>();
        static readonly List<PendingOp> s_pending = new List<PendingOp>();
        static int s_nextHandle = 1, s_activeHandle;
        static SceneData s_building;
        internal const int DontDestroyOnLoadHandle = -1;

        static SceneManager() { ResetScenes(true); }

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        #region Registry (stand-in API)
        /// <summary>Stand-in registry: play fills it with a method per scene name that creates the scene's objects.</summary>
        public static void RegisterScene(string sceneName, Action build)
        {
            Registered r = s_registry.Find(x => x.name == sceneName);
            if (r != null) { r.build = build; return; }
            s_registry.Add(new Registered { name = sceneName, build = build, buildIndex = s_registry.Count });
        }
        #endregion

        internal static SceneData DataOf(int handle) { return s_scenes.TryGetValue(handle, out SceneData d) ? d : null; }
        internal static int HandleForNewObject()
        {
            if (Engine.s_assetScope > 0) return 0;
            return s_building != null ? s_building.handle : s_activeHandle;
        }
        public static Scene GetActiveScene() { return new Scene(s_activeHandle); }
        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData d in s_loaded) if (d.name == name) return new Scene(d.handle);
            return default(Scene);
        }
        static void SetActive(int handle)
        {
            if (handle == s_activeHandle) return;
            Scene old = new Scene(s_activeHandle);
            s_activeHandle = handle;
            Raise(() => activeSceneChanged?.Invoke(old, new Scene(handle)));
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (!Object.IsAlive(go) || scene.Data == null || !scene.isLoaded) { Debug.LogError("MoveGameObjectToScene: invalid GameObject or scene"); return; }
            if (go.m_transform.m_parent != null) { Debug.LogError("Gameobject is not a root in a scene"); return; }
            go.m_sceneHandle = scene.handle;
        }

        #region Loading
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName)) return;
            s_pending.Add(new PendingOp { load = true, name = sceneName, mode = mode, sync = true, createdFrame = Time.s_frameCount });
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName)) return null;
            var op = new AsyncOperation();
            s_pending.Add(new PendingOp { load = true, name = sceneName, mode = mode, op = op, createdFrame = Time.s_frameCount });
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData d = scene.Data;
            // An invalid scene is only logged here and null is returned, whereas Unity throws an
            // ArgumentException with this message.
            if (d == null || d.handle == DontDestroyOnLoadHandle) { Debug.LogError("Scene to unload is invalid"); return null; }
            if (s_loaded.Count <= 1) { Debug.LogError("Unloading the last loaded scene " + d.name + " is not supported"); return null; }
            var op = new AsyncOperation();
            s_pending.Add(new PendingOp { load = false, name = d.name, op = op, createdFrame = Time.s_frameCount });
            return op;
        }
        static bool Known(string name)
        {
            if (s_registry.Exists(r => r.name == name)) return true;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        /// <summary>End of frame: runs due scene loads and unloads, in order; an async one not yet allowed to activate holds the rest.</summary>
        internal static void ProcessPending()
        {
            int guard = 0;
            while (s_pending.Count > 0 && guard++ < 64)
            {
                PendingOp p = s_pending[0];
                if (!p.sync)
                {
                    if (Time.s_frameCount <= p.createdFrame) { p.op.SetProgress(0.9f); return; }
                    p.op.SetProgress(0.9f);
                    if (p.load && !p.op.allowSceneActivation) return;
                }
                s_pending.RemoveAt(0);
                if (p.load) DoLoad(p.name, p.mode); else DoUnload(p.name);
                p.op?.Complete();
            }
        }

        static void DoLoad(string name, LoadSceneMode mode)
        {
            Registered reg = s_registry.Find(r => r.name == name);
            if (reg == null) return;
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData d in s_loaded.ToArray()) Unload(d);
            }
            var data = new SceneData { handle = s_nextHandle++, name = name, buildIndex = reg.buildIndex };
            s_scenes[data.handle] = data;
            s_loaded.Add(data);
            if (mode == LoadSceneMode.Single) s_activeHandle = data.handle;
            Engine.Suspend();
            SceneData outer = s_building;
            s_building = data;
            try { reg.build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                s_building = outer;
                data.isLoaded = true;
                Engine.Resume();
            }
            Scene scene = new Scene(data.handle);
            if (mode == LoadSceneMode.Single) Raise(() => activeSceneChanged?.Invoke(default(Scene), scene));
        }

        static void DoUnload(string name)
        {
            SceneData d = s_loaded.Find(x => x.name == name);
            if (d == null) return;
            Unload(d);
            if (s_activeHandle == d.handle && s_loaded.Count > 0) SetActive(s_loaded[0].handle);
        }

        static void Unload(SceneData d)
        {
            d.isLoaded = false;   // as in Unity: while its objects are destroyed, their scene no longer counts as loaded
            Engine.DestroyAll(go => go.m_sceneHandle == d.handle);
            s_loaded.Remove(d);
            s_scenes.Remove(d.handle);
        }

        static void Raise(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>EngineLoop.Reset: unloads everything; an empty "Untitled" scene becomes active.</summary>
        internal static void ResetScenes(bool keepRegistry)
        {
            if (!keepRegistry) s_registry.Clear();
            s_pending.Clear();
            s_scenes.Clear();
            s_loaded.Clear();
            s_building = null;
            activeSceneChanged = null;
            s_scenes[DontDestroyOnLoadHandle] = new SceneData { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad", buildIndex = -1, isLoaded = true };
            var untitled = new SceneData { handle = s_nextHandle++, name = "Untitled", buildIndex = -1, isLoaded = true };
            s_scenes[untitled.handle] = untitled;
            s_loaded.Add(untitled);
            s_activeHandle = untitled.handle;
        }
        #endregion
    }
}
