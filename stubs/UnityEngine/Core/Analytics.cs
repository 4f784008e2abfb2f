// Stand-in for UnityEngine.Analytics: the session info the game reads (no analytics service here).
using System;

namespace UnityEngine.Analytics
{
    public static class AnalyticsSessionInfo
    {
        static string s_userId;
        /// <summary>An id for this installation, kept in PlayerPrefs like Unity keeps its own.</summary>
        public static string userId
        {
            get
            {
                if (s_userId != null) return s_userId;
                s_userId = PlayerPrefs.GetString("unity.analytics.userId", "");
                if (s_userId.Length == 0) { s_userId = Guid.NewGuid().ToString("N"); PlayerPrefs.SetString("unity.analytics.userId", s_userId); }
                return s_userId;
            }
        }
    }
}
