// Stand-in for Unity's player loop (EngineLoop, driven by play and the tests) and UnityEngine.Time.
//
// One Step() is one frame of 1/60 s of simulated time (no sleeping: the start program paces it):
//   frame-start hooks; pending Start; fixed steps (FixedUpdate, s_fixedStepHooks, WaitForFixedUpdate coroutines)
//   accumulated from scaled time; Start; Update; coroutines (null, WaitForSeconds, WaitUntil/While, nested, async);
//   Invoke timers; LateUpdate; WaitForEndOfFrame coroutines; due Destroy calls; pending scene loads and async
//   operations; PlayerPrefs flush; Application.Quit (OnApplicationQuit, then QuitRequested).
// Reset() destroys every live object (OnDisable/OnDestroy run), stops coroutines and timers, unloads every scene
// (an empty scene "Untitled" becomes active), clears the scene event activeSceneChanged,
// zeroes Time and QuitRequested. The scene registry is kept; Reset(false) clears it.
// Assets (prefabs, ScriptableObject assets) survive Reset.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The stand-in's own frame runner (Unity's player loop): play and the tests drive it.</summary>
    public static partial class EngineLoop
    {
        /// <summary>Simulated frames per second: unscaledDeltaTime is 1/FramesPerSecond each frame.</summary>
        public const int FramesPerSecond = 60;
        /// <summary>Set by Application.Quit (after OnApplicationQuit ran); the start program stops its loop on it.</summary>
        public static bool QuitRequested { get; set; }
        internal static bool s_inStep, s_quitPending;

        /// <summary>Hooks run once per fixed step after FixedUpdate (the physics stand-in registers its simulation here).</summary>
        internal static readonly List<Action> s_fixedStepHooks = new List<Action>();
        /// <summary>Hooks run at the start of each frame before anything else (input stand-ins clear their per-frame state here).</summary>
        internal static readonly List<Action> s_frameStartHooks = new List<Action>();

        /// <summary>Runs one whole frame: FixedUpdate (and the physics steps), Update, coroutines, LateUpdate, end-of-frame destroys.</summary>
        public static void Step()
        {
            if (s_inStep) throw new InvalidOperationException("EngineLoop.Step called from inside a frame");
            s_inStep = true;
            try
            {
                Time.BeginFrame(1.0 / FramesPerSecond);
                RunHooks(s_frameStartHooks);
                Engine.RunStarts();
                while (Time.NextFixedStep())
                {
                    Engine.RunStarts();
                    Engine.RunLoop(Engine.Loop.Fixed);
                    RunHooks(s_fixedStepHooks);
                    Coroutines.Run(Coroutines.Phase.FixedUpdate);
                    Time.EndFixedStep();
                }
                Engine.RunStarts();
                Engine.RunLoop(Engine.Loop.Update);
                Coroutines.Run(Coroutines.Phase.Update);
                Invokes.Run();
                Engine.RunLoop(Engine.Loop.Late);
                Coroutines.Run(Coroutines.Phase.EndOfFrame);
                Engine.ProcessDestroys();
                SceneManager.ProcessPending();
                PlayerPrefs.Flush();
                if (s_quitPending) DoQuit();
            }
            finally { s_inStep = false; }
        }

        /// <summary>Runs n frames.</summary>
        public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

        /// <summary>Runs frames until the condition holds (true) or maxFrames passed (false).</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Step(); }
            return condition();
        }

        static void RunHooks(List<Action> hooks)
        {
            foreach (Action a in hooks.ToArray())
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Sends a Unity message (e.g. "OnTriggerEnter2D") to every MonoBehaviour on the object, at any access level, with 0 or 1 argument.</summary>
        internal static void SendMessage(GameObject target, string message, object argument) { Engine.SendMessage(target, message, argument, false); }

        internal static void RequestQuit()
        {
            if (s_inStep) s_quitPending = true; else DoQuit();
        }
        static void DoQuit()
        {
            s_quitPending = false;
            if (QuitRequested) return;
            Engine.SendApplicationQuit();
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        /// <summary>Inside the scope every new GameObject and ScriptableObject is an asset (see Object.cs).</summary>
        public static IDisposable BuildingAssets() { Engine.s_assetScope++; return new AssetScope(); }
        sealed class AssetScope : IDisposable
        {
            bool m_done;
            public void Dispose() { if (!m_done) { m_done = true; Engine.s_assetScope--; } }
        }

        /// <summary>Destroys every object and scene: a clean engine for the next test (registries kept).</summary>
        public static void Reset() { Reset(true); }
        /// <summary>As Reset(); keepRegistries false also forgets the registered scenes.</summary>
        public static void Reset(bool keepRegistries)
        {
            Engine.ResetState();
            Coroutines.Clear();
            Invokes.Clear();
            SceneManager.ResetScenes(keepRegistries);
            Time.ResetTime();
            QuitRequested = false;
            s_quitPending = false;
            s_inStep = false;
        }
    }

    public static partial class Time
    {
        internal static double s_time, s_unscaledTime, s_fixedTime, s_deltaTime, s_unscaledDeltaTime;
        internal static int s_frameCount;
        static float s_timeScale = 1f, s_fixedDeltaTime = 0.02f;
        static bool s_inFixed;
        /// <summary>
        /// The cap here is a fixed constant, while Unity exposes it as the settable
        /// Time.maximumDeltaTime.
        /// </summary>
        const double c_maximumDeltaTime = 1.0 / 3.0;

        public static float deltaTime => s_inFixed ? s_fixedDeltaTime : (float)s_deltaTime;
        public static float unscaledDeltaTime => (float)s_unscaledDeltaTime;
        public static float fixedDeltaTime { get { return s_fixedDeltaTime; } set { s_fixedDeltaTime = Math.Max(0.0001f, value); } }
        public static float time => (float)(s_inFixed ? s_fixedTime : s_time);
        public static float unscaledTime => (float)s_unscaledTime;
        public static float fixedTime => (float)s_fixedTime;
        /// <summary>Simulated: the unscaled time since the engine started (or since EngineLoop.Reset).</summary>
        public static float realtimeSinceStartup => (float)s_unscaledTime;
        public static float timeScale
        {
            get { return s_timeScale; }
            // Only negative values are refused here, while Unity also refuses values above 100, as
            // the message says.
            set { if (value < 0) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; } s_timeScale = value; }
        }
        public static int frameCount => s_frameCount;
        public static bool inFixedTimeStep => s_inFixed;

        internal static void BeginFrame(double unscaledDelta)
        {
            s_frameCount++;
            s_unscaledDeltaTime = unscaledDelta;
            s_unscaledTime += unscaledDelta;
            s_deltaTime = Math.Min(unscaledDelta * s_timeScale, c_maximumDeltaTime);
            s_time += s_deltaTime;
        }
        internal static bool NextFixedStep()
        {
            if (s_fixedTime + s_fixedDeltaTime > s_time + 1e-7) return false;
            s_fixedTime += s_fixedDeltaTime;
            s_inFixed = true;
            return true;
        }
        internal static void EndFixedStep() { s_inFixed = false; }
        internal static void ResetTime()
        {
            s_time = s_unscaledTime = s_fixedTime = s_deltaTime = s_unscaledDeltaTime = 0;
            s_frameCount = 0;
            s_timeScale = 1f;
            s_fixedDeltaTime = 0.02f;
            s_inFixed = false;
        }
    }
}
