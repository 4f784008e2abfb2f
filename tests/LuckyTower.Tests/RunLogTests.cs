// The run log as play joins it: AchievementManager's LoggingDummyAchievementTracker follows the run (TrackNewRun,
// TrackEnterRoom, TrackDeath) and, when the run ends (the player's death → GameManager.ShowDeathUI → TrackRunFail),
// appends the run's LoggingData to FilePaths.LoggingData as JSON.
using System.Collections.Generic;
using System.IO;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class RunLogTests : SceneTest
    {
        /// <summary>The log file's shape (FileReadWrite's wrapper of the appended runs).</summary>
        [System.Serializable]
        class RunLog
        {
            /// <summary>
            /// JsonUtility maps public fields by name, so the field must be called items to match
            /// the wrapper's JSON key.
            /// </summary>
            public List<LoggingData> items = new List<LoggingData>();
        }

        static List<LoggingData> ReadLog()
        {
            // A log file that does not exist reads as an empty list, so the first run ever logged
            // gives a count of 1.
            return File.Exists(FilePaths.LoggingData) ? JsonUtility.FromJson<RunLog>(File.ReadAllText(FilePaths.LoggingData)).items : new List<LoggingData>();
        }

        [Fact]
        public void ARunEndedByTheHerosDeathLeavesItsLog()
        {
            LoadMasterScene();
            // The count is taken before the death, so the assertion compares with runs logged
            // earlier instead of assuming an empty log.
            int runsLogged = ReadLog().Count;
            WalkIntoTheGap(out Room room);
            // Kit.Get reads UIManager's m_GameOverScreen member by its name.
            GameObject gameOver = (GameObject)Kit.Get(UIManager.Instance, "m_GameOverScreen");
            RunUntil(() => gameOver.activeSelf, 300, "the game over screen");

            List<LoggingData> log = ReadLog();
            Assert.Equal(runsLogged + 1, log.Count);
            // The new run is expected as the log's last entry.
            LoggingData run = log[log.Count - 1];
            Assert.False(run.Escaped);
            Assert.Equal(GameManager.Instance.Seed, run.Seed);
            Assert.Equal(GameManager.Instance.RunCounter, run.RunCounter);
            Assert.True(run.RunDuration > 0f);
            // Exactly one death must be logged, and its room name must match the gap's room.
            Assert.Single(run.DeathsList);
            Assert.Equal(room.name, run.DeathsList[0].DeathRoomName);
            AssertNoExceptions();
        }
    }
}
