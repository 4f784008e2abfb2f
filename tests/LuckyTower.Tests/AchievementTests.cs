/*
 * Drives one riddle from the asking to the answer through the game's own input and dialogue, then
 * checks where the win is recorded. The test boots to the main menu and then loads the master
 * scene before it looks for the room, since the managers it reads exist only after that. Each step
 * sets a position, holds Rewired input or types a command, and waits with RunUntil on a game state
 * under a step limit and a reason text. The win is read back through AchievementData.Load, while
 * SteamUserStats reports neither the stat nor the achievement.
 */
using System.Linq;
using LuckyTower.RoomGeneration;
using Steamworks;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class AchievementTests : SceneTest
    {
        // Play's splash creates the PlatformManager and the AchievementManager. Steam does not run here, so the platform
        // stays PlatformType.None: the tracker keeps its progress in AchievementData and nothing reaches Steam.
        // The riddle master waits in a unique room of Dungeon 2 or 3, behind a hub's door: talked to, he asks
        // his riddle; the cup lying in his room, thrown into his drop area, answers it right and wins it.
        [Fact]
        public void ARiddleWonFromTheRiddleMasterIsKeptInAchievementDataAndNotConfirmedToSteamWithoutSteam()
        {
            BootToMainMenu();
            LoadMasterScene();
            Room room = EnterRoomWith<RiddleMaster>();
            RiddleMaster riddleMaster = room.GetComponentInChildren<RiddleMaster>();
            DialogueManager dialogue = m_player.Components.DialogueManager;

            // Up to him: he offers to talk; talk, and he asks his riddle.
            m_player.transform.position = riddleMaster.transform.position + new Vector3(-3f, 0.1f, 0f);
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            RunUntil(() => m_player.Components.InteractionWindow.State == TalkState.TalkPrompt, 300, "he offers to talk");
            input.Release(RewiredConsts.InputActions.MoveRight);
            // The 30-step pause lets the prompt settle before the second option is held for 3.
            EngineLoop.Run(30);
            Type("hold SecondOption 3");
            RunUntil(() => riddleMaster.AudioComponents.TextBox.text.StartsWith("A mouth, but I never speak."), 120, "he asks his riddle");
            // Waiting until no dialogue is running keeps the throw apart from the asking, so it
            // lands as an answer.
            RunUntil(() => dialogue.CurrentDialogue == DialogueManager.DialogueTypes.None, 900, "he has asked his riddle");

            // The cup taken and thrown at his feet.
            PickupItem cup = room.GetComponentsInChildren<PickupItem>().First(i => i.ItemName == "Cup");
            m_player.transform.position = cup.transform.position + Vector3.up * 0.1f;
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands at the cup");
            Type("PickUp");
            RunUntil(() => m_player.Stats.WeaponItem == cup, 60, "the player takes the cup");
            m_player.transform.position = riddleMaster.transform.position + new Vector3(-6f, 0.1f, 0f);
            EngineLoop.Run(30);
            Type("Throw");
            // Each poll loads the stored data afresh, so the condition holds only once the solved
            // riddle, keyed "cup", has been written.
            RunUntil(() => AchievementData.Load().SolvedRiddleNames.Contains("cup"), 300, "the right answer wins the riddle");

            // GetStat returns false when the stat can't be read, which is the expected result
            // while Steam is not running.
            Assert.False(SteamUserStats.GetStat("Riddles", out int _));
            // achieved is left false, as the assertion below expects.
            SteamUserStats.GetAchievement("Riddle master", out bool achieved);
            Assert.False(achieved);
            AssertNoExceptions();
        }
    }
}
