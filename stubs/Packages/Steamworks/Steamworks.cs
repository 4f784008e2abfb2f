// Stand-in for Steamworks.NET (namespace Steamworks). Steam is a sign-in/platform service that is not running here: the
// app is not owned (BIsSubscribedApp false), the overlay only logs, and stats and achievements are neither set nor stored.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    /// <summary>
    /// Unlike Steamworks.NET's AppId_t, this stub has no ==, != or uint conversion operators, so
    /// callers compare with Equals or m_AppId.
    /// </summary>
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

    /// <summary>Stats and achievements as Steam answers them while it is not initialized (it never is here): every call
    /// fails (false) and nothing is set, got or stored.</summary>
    public static class SteamUserStats
    {
        public static bool SetAchievement(string pchName) { return false; }
        public static bool ClearAchievement(string pchName) { return false; }
        public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = false; return false; }
        public static bool GetStat(string pchName, out int pData) { pData = 0; return false; }
        public static bool SetStat(string pchName, int nData) { return false; }
        public static bool StoreStats() { return false; }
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
        /// <summary>
        /// Always false here, while Steamworks.NET asks the Steam client, which answers true on a
        /// Steam Deck.
        /// </summary>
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
