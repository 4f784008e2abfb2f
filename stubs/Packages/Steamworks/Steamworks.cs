// Stand-in for Steamworks.NET (namespace Steamworks). Steam is a sign-in/platform service that is not running here: the
// app is not owned (BIsSubscribedApp false), the overlay only logs, and stats and achievements are kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public struct AppId_t : IEquatable<AppId_t>
    {
        public static readonly AppId_t Invalid = new AppId_t(0u);
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public bool Equals(AppId_t other) { return m_AppId == other.m_AppId; }
        public override bool Equals(object other) { return other is AppId_t a && Equals(a); }
        public override int GetHashCode() { return m_AppId.GetHashCode(); }
        public override string ToString() { return m_AppId.ToString(); }
    }

    public enum EOverlayToStoreFlag { k_EOverlayToStoreFlag_None = 0, k_EOverlayToStoreFlag_AddToCart = 1, k_EOverlayToStoreFlag_AddToCartAndShow = 2 }

    /// <summary>Stats and achievements, kept in memory for this run.</summary>
    public static class SteamUserStats
    {
        static readonly Dictionary<string, int> s_intStats = new Dictionary<string, int>();
        static readonly HashSet<string> s_achieved = new HashSet<string>();

        public static bool SetAchievement(string pchName) { if (string.IsNullOrEmpty(pchName)) return false; s_achieved.Add(pchName); return true; }
        public static bool ClearAchievement(string pchName) { if (string.IsNullOrEmpty(pchName)) return false; s_achieved.Remove(pchName); return true; }
        public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = pchName != null && s_achieved.Contains(pchName); return !string.IsNullOrEmpty(pchName); }
        /// <summary>False (and 0) for a stat that was never set: the stat definitions live on Steam's servers.</summary>
        public static bool GetStat(string pchName, out int pData) { pData = 0; return pchName != null && s_intStats.TryGetValue(pchName, out pData); }
        public static bool SetStat(string pchName, int nData) { if (string.IsNullOrEmpty(pchName)) return false; s_intStats[pchName] = nData; return true; }
        /// <summary>Nothing to upload to: the values stay in memory.</summary>
        public static bool StoreStats() { return true; }
        /// <summary>False (0, 0): the progress limits live on Steam's servers.</summary>
        public static bool GetAchievementProgressLimits(string pchName, out int pnMinProgress, out int pnMaxProgress)
        {
            pnMinProgress = 0; pnMaxProgress = 0;
            return false;
        }
    }

    public static class SteamApps
    {
        /// <summary>False: without Steam there is no licence to ask about.</summary>
        public static bool BIsSubscribedApp(AppId_t appID) { return false; }
    }

    public static class SteamUtils
    {
        /// <summary>The invalid app id (0): no Steam client tells the app who it is.</summary>
        public static AppId_t GetAppID() { return AppId_t.Invalid; }
        public static bool IsSteamRunningOnSteamDeck() { return false; }
    }

    public static class SteamFriends
    {
        /// <summary>There is no Steam overlay here: the request is logged.</summary>
        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
        {
            Debug.Log("[Steam stand-in] overlay to store page of app " + nAppID + " (" + eFlag + ") requested; Steam is not running.");
        }
    }
}
