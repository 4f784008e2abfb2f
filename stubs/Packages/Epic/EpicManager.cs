// Stand-in for the game's EpicManager, its wrapper of Epic Online Services. Epic is a sign-in service that cannot be reached
// here: login always answers false; achievements and stats are kept in memory for this run.
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace LuckyTower
{
    public class EpicManager : MonoBehaviour
    {
        readonly HashSet<string> m_achievements = new HashSet<string>();
        readonly Dictionary<string, int> m_stats = new Dictionary<string, int>();

        public static EpicManager Instance { get; private set; }

        private void Awake()
        {
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>False: the Epic services are not to be had here.</summary>
        public Task<bool> InitializeAndLogin()
        {
            Debug.Log("[Epic stand-in] login failed: Epic Online Services are not available.");
            return Task.FromResult(false);
        }

        public void AwardAchievement(string achievementName)
        {
            if (!string.IsNullOrEmpty(achievementName) && m_achievements.Add(achievementName))
                Debug.Log("[Epic stand-in] achievement " + achievementName + " awarded (kept in memory).");
        }

        public Task<int> GetStat(string statName) { return Task.FromResult(statName != null && m_stats.TryGetValue(statName, out int v) ? v : 0); }

        public void SetStat(string statName, int value) { if (!string.IsNullOrEmpty(statName)) m_stats[statName] = value; }
    }
}
