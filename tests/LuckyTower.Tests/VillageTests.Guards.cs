// The village's guards: the castle guard keeps the castle's hall shut for a stranger and lets a citizen through.
using LuckyTower.CharacterSystem;
using LuckyTower.Village;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public partial class VillageTests
    {
        /// <summary>Into the castle (entered from the right), holding MoveLeft for the frames: how far in the player got.</summary>
        float WalkIntoTheCastle(Player player, int frames)
        {
            EnterHouse(player, "Castle");
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveLeft);
            EngineLoop.Run(frames);
            input.Release(RewiredConsts.InputActions.MoveLeft);
            return player.transform.position.x;
        }

        [Fact]
        public void TheCastleGuardStopsAStrangerAndLetsACitizenIntoTheHall()
        {
            Player player = EnterVillage();
            VillageGuards guard = GameObject.Find("CastleGuard").GetComponent<VillageGuards>();
            TMPro.TMP_Text line = guard.AudioComponents.TextBox;
            float blocker = GameObject.Find("CastleGuard").transform.position.x - 1f;
            Assert.True(WalkIntoTheCastle(player, 120) > blocker);
            RunUntil(() => line.gameObject.activeSelf, 300, "the castle guard speaks");
            Assert.Equal("Only citizens of the village enter the castle. Halt!", line.text);

            player = EnterVillage(data => data.Citizen = true);
            Assert.True(WalkIntoTheCastle(player, 120) < blocker - 1f);
            AssertNoExceptions();
        }
    }
}
