using Steamworks;
using Xunit;

namespace LuckyTower.Tests
{
    public class AchievementTests : SceneTest
    {
        // Play's splash creates the PlatformManager and the AchievementManager. Steam does not run here, so the platform
        // stays PlatformType.None: the tracker keeps its progress in AchievementData and nothing reaches Steam.
        // Nothing in the game's code calls TrackRiddleWin (no riddle is won in play), so the test makes that call.
        [Fact]
        public void ARiddleWinIsKeptInAchievementDataAndNotConfirmedToSteamWithoutSteam()
        {
            BootToMainMenu();

            AchievementManager.Instance.TrackRiddleWin("cup riddle");

            Assert.Contains("cup riddle", AchievementData.Load().SolvedRiddleNames);
            Assert.False(SteamUserStats.GetStat("Riddles", out int _));
            SteamUserStats.GetAchievement("Riddle master", out bool achieved);
            Assert.False(achieved);
        }
    }
}
