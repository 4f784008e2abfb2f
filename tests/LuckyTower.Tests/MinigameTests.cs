// The tower's minigames, as RoomGenerator places them from play's configuration: the gambler's room (a unique room of
// Dungeon 2, Prefabs.Gambler) behind a hub's door. The player climbs there, wagers on the gambler's step, talks to him
// and plays his cups, pointing (with the three options) at the cup the tooth went under, until he has won; or he takes a
// prize unasked and fights the angry gambler to his end. In a room of Dungeon 2 he strikes the strongman's pad
// (Prefabs.Strongman) for its prize.
using System.Collections.Generic;
using System.Linq;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Each test boots to the main menu and loads MasterScene itself, so m_player is the player
    /// LoadMasterScene landed. EnterRoomWith then searches the tower for a room holding the
    /// minigame's component. It may climb several hubs, or restart the run with later seeds, before
    /// it finds one.
    /// </summary>
    public class MinigameTests : SceneTest
    {
        [Fact]
        public void TheGamblerPlaysTheCupsForTheWagerAndTheWinnerTakesThePrizeOffHisTable()
        {
            BootToMainMenu();
            LoadMasterScene();
            // EnterRoomWith returns the first room reached whose hierarchy holds a
            // GamblerDialogue. The assertion then checks that this room is the gambler's unique
            // room type rather than some other room that holds the dialogue.
            Room room = EnterRoomWith<GamblerDialogue>();
            Assert.Equal(UniqueRoomTypes.Gambler, room.UniqueRoomType);
            GamblerBehavior gambler = room.GetComponentInChildren<GamblerBehavior>();
            GamblerWeightedStep step = room.GetComponentInChildren<GamblerWeightedStep>();
            // Rewired's player 0 can keep a button down across several typed commands, which Type
            // alone cannot do because it releases what it held after each command. Here Down must
            // stay down while PickUp is typed.
            var input = Rewired.ReInput.players.GetPlayer(0);

            // The stick by the door laid on his step: he puts the easy prize on the table.
            PickupItem stick = room.GetComponentsInChildren<PickupItem>().First(i => i.ItemName == "Stick");
            // The player is put 0.1 above the stick, so the grounded wait only passes once physics
            // has settled him on the floor beside it. PickUp is typed only after that.
            m_player.transform.position = stick.transform.position + Vector3.up * 0.1f;
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands at the stick");
            Type("PickUp");
            RunUntil(() => m_player.Stats.WeaponItem == stick, 60, "the player takes the stick");
            m_player.transform.position = step.transform.position + Vector3.up * 0.1f;
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands on the step");
            EngineLoop.Run(30);
            // The stick is dropped by typing PickUp while Down is held. The wait below accepts
            // WeaponItem turning null as proof that the stick left his hands.
            input.Hold(RewiredConsts.InputActions.Down);
            Type("PickUp");
            input.Release(RewiredConsts.InputActions.Down);
            RunUntil(() => m_player.Stats.WeaponItem == null, 60, "the player lays the stick on the step");
            // PodiumReady is polled for up to 300 frames. Only after that is the first of
            // PrizeInstances read as the prize the wager put on the table.
            RunUntil(() => gambler.PodiumReady(), 300, "the wager brings the easy prize on the table");
            PickupItem prize = gambler.PrizeInstances[0];

            // Up to him: he greets the player, then offers to talk; talked to, he explains and shuffles the cups.
            input.Hold(RewiredConsts.InputActions.MoveRight);
            // MoveRight stays held until the talk prompt shows, so the walk ends wherever the
            // prompt appears, not at a fixed x. 1200 frames bound the walk.
            RunUntil(() => m_player.Components.InteractionWindow.State == TalkState.TalkPrompt, 1200, "he offers to talk");
            input.Release(RewiredConsts.InputActions.MoveRight);
            EngineLoop.Run(30);
            // SecondOption held for 3 frames answers the prompt, which starts the talk and the
            // cups.
            Type("hold SecondOption 3");
            InteractionWindow window = m_player.Components.InteractionWindow;
            // At most three rounds are played. The loop stops as soon as PlayerWon is set, whether
            // that happened in the previous round or during the next shuffle.
            for (int round = 0; round < 3 && !gambler.PlayerWon; round++)
            {
                // The wait passes on either the win or the open cup menu. The CupGambler state
                // together with OpenMenu means the choice can be taken; an option typed before
                // that point would go unanswered.
                RunUntil(() => gambler.PlayerWon || window.State == TalkState.CupGambler && m_player.Stats.CommandPattern.OpenMenu, 1800, "he shuffles and asks which cup holds the tooth");
                if (gambler.PlayerWon) break;
                EngineLoop.Run(30);
                // ToothPosition picks from the three option names, so it must be 0, 1 or 2. For
                // example, a tooth at 2 types "hold ThirdOption 3".
                Type("hold " + new[] { "FirstOption", "SecondOption", "ThirdOption" }[gambler.ToothPosition] + " 3");
                // OpenMenu turning false marks the answer as taken, before the next round waits
                // for the menu again.
                RunUntil(() => !m_player.Stats.CommandPattern.OpenMenu, 60, "the player points at the cup the tooth went under");
            }
            // This wait also covers a win that lands only after the loop's last answer.
            RunUntil(() => gambler.PlayerWon, 600, "the player wins the cups");
            // Kit.Get reads the manager's m_achievements member by its name. The cast fails if
            // that member is not a List<AbstractAchievement>.
            var achievements = (List<AbstractAchievement>)Kit.Get(AchievementManager.Instance, "m_achievements");
            Assert.True(achievements.First(a => a.AchievementName == "It's all skill").Achieved);   // TrackCupWin

            // The prize on the table is his to take: the gambler stays calm.
            m_player.transform.position = new Vector3(prize.transform.position.x - 0.3f, step.transform.position.y + 0.1f, 0f);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands at the table");
            Type("PickUp");
            RunUntil(() => m_player.Stats.WeaponItem == prize, 120, "the player takes the prize");
            // 120 frames give the gambler time to react. The assertion that no
            // CharacterSystem.Gambler exists is what shows he stayed calm.
            EngineLoop.Run(120);
            Assert.Empty(Object.FindObjectsOfType<CharacterSystem.Gambler>());   // he did not turn on the player
            AssertNoExceptions();
        }

        /// <summary>The player takes the easy prize off its podium, the gambler in view: angry, he becomes a fighter.</summary>
        CharacterSystem.Gambler AngerTheGambler(out Room room)
        {
            BootToMainMenu();
            LoadMasterScene();
            room = EnterRoomWith<GamblerDialogue>();
            GamblerBehavior gambler = room.GetComponentInChildren<GamblerBehavior>();
            // The helper waits until all three prizes exist before taking the first one.
            RunUntil(() => gambler.PrizeInstances.Count == 3, 60, "his prizes stand on their podiums");
            PickupItem prize = gambler.PrizeInstances[0];
            // The height comes from the room's first level element, which the shared helpers treat
            // as the entrance floor, not from the step as in the cups test.
            m_player.transform.position = new Vector3(prize.transform.position.x - 0.3f, room.LevelElements[0].transform.position.y + 0.1f, 0f);
            // Renderer.isVisible is true while some camera draws the talking figure. The wait
            // holds the theft back until the gambler is on screen and the player is grounded.
            Renderer figure = room.GetComponentInChildren<GamblerDialogue>().AudioComponents.TalkingToRenderer;
            RunUntil(() => m_player.Utilities.IsGrounded() && figure.isVisible, 300, "the player stands at the podium, the gambler in view");
            Type("PickUp");
            RunUntil(() => m_player.Stats.WeaponItem == prize, 120, "the player takes the prize");
            // Exactly one fighter must appear within 900 frames, and that one is returned.
            RunUntil(() => Object.FindObjectsOfType<CharacterSystem.Gambler>().Length == 1, 900, "the gambler, angry, becomes a fighter");
            return Object.FindObjectOfType<CharacterSystem.Gambler>();
        }

        [Fact]
        public void APrizeTakenOffHisPodiumMakesTheGamblerAngryAndHeFightsThePlayer()
        {
            CharacterSystem.Gambler enemy = AngerTheGambler(out Room room);
            // The fighter must use GamblerAction, and the room must no longer hold a
            // GamblerDialogue: the talking gambler has been replaced by the fighter.
            Assert.IsType<CharacterSystem.GamblerAction>(enemy.Actions);
            Assert.Null(room.GetComponentInChildren<GamblerDialogue>());
            // Health is sampled once. Any drop below that value within 900 frames counts as his
            // attack.
            int health = m_player.Stats.Health;
            RunUntil(() => m_player.Stats.Health < health, 900, "he attacks the player");
            AssertNoExceptions();
        }

        [Fact]
        public void TheAngryGamblerFoughtToHisEndFallsUnderThePlayersBlows()
        {
            CharacterSystem.Gambler enemy = AngerTheGambler(out Room room);
            Type("Throw");   // the prize thrown at him, the player fights with his fists
            // At most 40 blows. Each blow first turns the player toward the enemy's current x with
            // a 3-frame move, so a fighter that walks past him is still faced, then attacks and
            // waits 10 frames.
            for (int blow = 0; blow < 40 && !enemy.Stats.Dead; blow++)
            {
                Type(enemy.transform.position.x > m_player.transform.position.x ? "hold MoveRight 3" : "hold MoveLeft 3");
                Type("Attack");
                Type("wait 10");
            }
            // This fails if 40 blows were not enough to kill him.
            Assert.True(enemy.Stats.Dead);
            AssertNoExceptions();
        }

        [Fact]
        public void TheStrongmansPadStruckWithTheFistPaysTheLightPrize()
        {
            BootToMainMenu();
            LoadMasterScene();
            Room room = EnterRoomWith<StrongmanGame>();
            // The pad is the first Damagable found under the StrongmanGame; its transform gives
            // the x to stand before.
            Transform pad = room.GetComponentInChildren<StrongmanGame>().GetComponentInChildren<Damagable>().transform;
            // StandBefore puts him 0.7 before the pad, on the entrance side. The move action it
            // returns is not used here.
            StandBefore(room, pad.position.x, 0.7f);
            EngineLoop.Run(60);   // the pad's summoning invincibility
            Type("Attack");
            // The light prize is recognised by any PickupItem named "Cup" appearing in the room
            // within 120 frames.
            RunUntil(() => room.GetComponentsInChildren<PickupItem>().Any(i => i.ItemName == "Cup"), 120, "the blow pays the light prize");
            Assert.Null(room.GetComponentInChildren<StrongmanGame>());   // one blow only
            AssertNoExceptions();
        }
    }
}
