// The cheat console as play joins it: Return+C (Unity's legacy Input, read by Player.Update) opens UIManager's
// CheatConsoleBehaviour with its input field focused; a typed line, submitted, runs the console's cheat asset.
using System.Linq;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class CheatConsoleTests : SceneTest
    {
        static string[] Rooms()
        {
            // Sorting by x and then y makes the list independent of FindObjectsOfType's order, so
            // two runs compare room names by their place.
            return Object.FindObjectsOfType<Room>().OrderBy(r => r.transform.position.x).ThenBy(r => r.transform.position.y).Select(r => r.name).ToArray();
        }

        [Fact]
        public void TheCheatConsoleRestartsTheRunWithTheSameSeed()
        {
            LoadMasterScene();
            GameManager run = GameManager.Instance;
            int seed = SegmentManager.Instance.UsedSeed;
            string[] rooms = Rooms();
            Type("hold MoveRight 20");   // the move hint is done

            // Return with C opens the console through Player.Update's legacy Input check.
            Type("key Return C");
            CheatConsoleBehaviour console = UIManager.Instance.CheatConsole;
            Assert.True(console.Open && console.gameObject.activeSelf);
            Assert.True(console.InputField.isFocused);
            // The time scale of 0 shows the run is paused while the console is open.
            Assert.Equal(0f, Time.timeScale);
            Assert.False(m_player.Stats.InputAllowed);

            Type("type restart same");
            Type("Submit");
            // A GameManager instance other than the first marks the new run, as the old one is
            // kept in run.
            RunUntil(() => InTower() && GameManager.Instance != run, 300, "the run restarts");
            Assert.Equal(run.RunCounter + 1, GameManager.Instance.RunCounter);
            Assert.Equal(seed, SegmentManager.Instance.UsedSeed);
            // The same room names in the same places show the same tower was built.
            Assert.Equal(rooms, Rooms());
            Assert.Equal(1f, Time.timeScale);
            AssertNoExceptions();
        }

        [Fact]
        public void TheCheatConsoleRestartsTheRunWithAGivenSeed()
        {
            LoadMasterScene();
            GameManager run = GameManager.Instance;
            Type("hold MoveRight 20");

            Type("key Return C");
            // One above the master seed differs from the default, so the check cannot pass without
            // the typed seed.
            Type("type restart " + (Scenes.MasterSeed + 1));
            Type("Submit");
            RunUntil(() => InTower() && GameManager.Instance != run, 300, "the run restarts");
            Assert.Equal(Scenes.MasterSeed + 1, SegmentManager.Instance.UsedSeed);
            Assert.Equal(Scenes.MasterSeed + 1, GameManager.Instance.Seed);   // the seed the generator built the tower from
            AssertNoExceptions();
        }
    }
}
