// Stand-in helper (no Unity counterpart): per-frame checks for the plain components of this folder that Unity updates itself.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Calls tick at the start of every frame for each live component registered (a prefab asset's is dropped); tick answers false to stop watching it.</summary>
    internal static class FrameWatch<T> where T : Component
    {
        static readonly List<WeakReference<T>> s_all = new List<WeakReference<T>>();
        static Func<T, bool> s_tick;
        public static void Register(T component, Func<T, bool> tick)
        {
            if (s_tick == null) { s_tick = tick; EngineLoop.s_frameStartHooks.Add(Tick); }
            s_all.Add(new WeakReference<T>(component));
        }
        static void Tick()
        {
            for (int i = s_all.Count - 1; i >= 0; i--)
            {
                if (!s_all[i].TryGetTarget(out var c) || c.m_destroyed) { s_all.RemoveAt(i); continue; }
                if (c.gameObject == null) continue;
                if (Engine.IsAssetGO(c.gameObject)) { s_all.RemoveAt(i); continue; }   // a prefab asset's part never enters the scene
                if (!s_tick(c)) s_all.RemoveAt(i);
            }
        }
    }
}
