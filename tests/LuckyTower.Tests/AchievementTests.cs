using Steamworks;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class AchievementTests : GameTest
    {
        // Steam does not run here, so PlatformManager keeps PlatformType.None (it sets Steam only when
        // SteamManager.Initialized): the tracker keeps its progress in AchievementData and nothing reaches Steam.
        [Fact]
        public void ARiddleWinIsKeptInAchievementDataAndNotConfirmedToSteamWithoutSteam()
        {
            new GameObject("PlatformManager").AddComponent<PlatformManager>();
            new GameObject("AchievementManager").AddComponent<AchievementManager>();

            AchievementManager.Instance.TrackRiddleWin("cup riddle");

            Assert.Contains("cup riddle", AchievementData.Load().SolvedRiddleNames);
            Assert.False(SteamUserStats.GetStat("Riddles", out int _));
            SteamUserStats.GetAchievement("Riddle master", out bool achieved);
            Assert.False(achieved);
        }
    }
}
