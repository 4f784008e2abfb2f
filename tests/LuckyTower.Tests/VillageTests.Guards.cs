// The village's guards: the castle guard keeps the castle's hall shut for a stranger and lets a citizen through; the
// village guard keeps a monster coming out of the cave from going further into the village.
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
            // EnterHouse puts the player in the castle, which is entered from the right, so
            // holding MoveLeft walks him deeper in and a smaller x means he got further.
            EnterHouse(player, "Castle");
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveLeft);
            EngineLoop.Run(frames);
            // The release matters because the same player input is reused by the later steps of
            // the test; a key left held would keep walking the next player.
            input.Release(RewiredConsts.InputActions.MoveLeft);
            return player.transform.position.x;
        }

        [Fact]
        public void TheCastleGuardStopsAStrangerAndLetsACitizenIntoTheHall()
        {
            Player player = EnterVillage();
            VillageGuards guard = GameObject.Find("CastleGuard").GetComponent<VillageGuards>();
            TMPro.TMP_Text line = guard.AudioComponents.TextBox;
            // The line the stranger must not cross is one unit left of the guard. With the guard
            // at x = 10 the blocker is 9: the stranger must end above 9, and the citizen below 8.
            float blocker = GameObject.Find("CastleGuard").transform.position.x - 1f;
            Assert.True(WalkIntoTheCastle(player, 120) > blocker);
            // The stranger is stopped before the guard speaks, so the test waits up to 300 frames
            // for the guard's text box.
            RunUntil(() => line.gameObject.activeSelf, 300, "the castle guard speaks");
            Assert.Equal("Only citizens of the village enter the castle. Halt!", line.text);

            // EnterVillage loads a fresh village with Citizen set and returns a new player, so the
            // walk starts again from the castle door.
            player = EnterVillage(data => data.Citizen = true);
            Assert.True(WalkIntoTheCastle(player, 120) < blocker - 1f);
            AssertNoExceptions();
        }

        [Fact]
        public void TheVillageGuardKeepsAMonsterComingOutOfTheCaveOutOfTheVillage()
        {
            // With SpawnMonster set, the player is the monster and starts in the cave room, as the
            // two asserts below check.
            Player monster = EnterVillage(data => { data.SpawnMonster = true; data.HouseLevel = 1; });
            Assert.Equal(LocaDatabase.Characters.Monster, monster.CharacterName);
            Assert.Same(VillageManager.Instance.SpawnCaveRoom, GameManager.Instance.CurrentRoom);
            Type("Up");   // out of the cave onto the street
            // Walking only starts once the door transition is over and input is allowed; until
            // then the held MoveLeft would not move him.
            RunUntil(() => GameManager.Instance.CurrentRoom == VillageManager.Instance.Overworld && !GameManager.Instance.InEnterDoor && monster.Stats.InputAllowed, 400, "out of the cave");

            VillageGuards guard = GameObject.Find("VillageGuard").GetComponent<VillageGuards>();
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveLeft);
            RunUntil(() => guard.AudioComponents.TextBox.gameObject.activeSelf, 300, "the village guard speaks to the monster");
            // He keeps pushing left for 120 more frames after the guard speaks, so the position
            // check shows he was held back and not only that the guard started talking.
            EngineLoop.Run(120);
            input.Release(RewiredConsts.InputActions.MoveLeft);
            Assert.Equal("A monster! Not one step further into the village!", guard.AudioComponents.TextBox.text);
            // He passes if he is no more than half a unit left of the guard.
            Assert.True(monster.transform.position.x > guard.transform.position.x - 0.5f);   // stopped at his wall
            AssertNoExceptions();
        }
    }
}
