// Companions of the further dungeons as play's tower holds them (CompanionSettings, Prefabs.Companions): the companion
// that the generator cages in a companion room of Dungeon 2 talks to the player through its CompanionDialogueTrigger,
// joins him once he has freed it and answered, and uses its ability when he asks for it.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class CompanionTests : SceneTest
    {
        public CompanionTests()
        {
            LoadMasterScene("the player lands");
            CombatManager.ClearEnemies();
            CombatManager.RemoveAllCompanions();
        }

        /// <summary>The player holds the option (FirstOption, SecondOption, ThirdOption) once the window asks it.</summary>
        void Answer(string option, TalkState state, string what)
        {
            InteractionWindow window = m_player.Components.InteractionWindow;
            RunUntil(() => window.IsOpen && window.IsVisible && window.State == state && !m_player.Components.DialogueManager.InDialogue, 900, what);
            Type("hold " + option + " 3");
        }

        /// <summary>Holds MoveRight or MoveLeft until the player stands within 0.3 of x.</summary>
        void WalkTo(float x)
        {
            var input = Rewired.ReInput.players.GetPlayer(0);
            int action = x > m_player.transform.position.x ? RewiredConsts.InputActions.MoveRight : RewiredConsts.InputActions.MoveLeft;
            input.Hold(action);
            RunUntil(() => Mathf.Abs(m_player.transform.position.x - x) < 0.3f, 600, "the player walks to " + x);
            input.Release(action);
            EngineLoop.Run(10);
        }

        /// <summary>The line the companion says next.</summary>
        void Says(Character companion, string text)
        {
            TMPro.TMP_Text line = companion.Components.AudioComponents.TextBox;
            RunUntil(() => line.gameObject.activeInHierarchy && line.text == text, 900, "the companion says: " + text);
        }

        /// <summary>
        /// Alva, caged in a companion room of Dungeon 2: she calls the player as he comes to her cage, he promises to free
        /// her (FirstOption), frees her with the cage's lever and takes her along (ThirdOption); asked for her ability
        /// (SecondOption twice) she offers her potions, and ordered (FirstOption: the anti potion, FirstOption: the order)
        /// she hands one out.
        /// </summary>
        [Fact]
        public void AlvaJoinsThePlayerAndHandsOutAPotion()
        {
            ClimbIntoTheNextSegment();
            NPC alva = Object.FindObjectsOfType<NPC>(true).First(n => n.CharacterName == LocaDatabase.Characters.Alva);
            Assert.True(alva.Stats.Captive);
            Room room = RoomGenerator.Instance.m_rooms.First(r => r.LevelElements.Any(e => e.GetComponentsInChildren<NPC>(true).Contains(alva)));
            while (!GameManager.Instance.CurrentRoom.ExitDoors.Any(d => d.TargetRoom == room)) EnterRoomBehind(EnterTheFloorsExitRoom().ExitDoors[0]);
            EnterRoomBehind(GameManager.Instance.CurrentRoom.ExitDoors.First(d => d.TargetRoom == room));

            // Beside her cage she calls him; he promises to get her out.
            Lever lever = room.GetComponentInChildren<CompanionSpawnSpot>().GetComponentInParent<LevelElement>().GetComponentInChildren<Lever>();
            float side = Mathf.Sign(alva.transform.position.x - lever.transform.position.x);
            m_player.transform.position = alva.transform.position + new Vector3(-side * 0.9f, 0.1f, 0f);
            Says(alva, "Psst! You there! Alva, brewer of potions. Get me out of this cage, will you?");
            Answer("FirstOption", TalkState.AddParty, "she asks to be freed");
            Says(alva, "Splendid. The lever, dear. Hit the lever.");

            // The cage's lever frees her; back beside her he takes her along.
            m_player.transform.position = lever.transform.position + new Vector3(-side * 2f, 0.1f, 0f);
            RunUntil(() => m_player.Utilities.IsGrounded() && !m_player.Components.DialogueManager.InDialogue, 600, "the player stands before the lever");
            WalkTo(lever.transform.position.x - side * 0.8f);
            Type("Attack");
            RunUntil(() => !alva.Stats.Captive, 120, "the lever opens the cage");
            m_player.transform.position = alva.transform.position + new Vector3(-side * 0.9f, 0.1f, 0f);
            Answer("ThirdOption", TalkState.YesNo, "she asks to come along");
            Says(alva, "Then we go together. Potions for whoever needs them.");
            RunUntil(() => alva.Stats.InPlayerGroup && !m_player.Components.DialogueManager.InDialogue, 900, "she joins the player");

            // Her ability: a potion. Ordered, she hands the anti potion out.
            Answer("SecondOption", TalkState.TalkPrompt, "the talk prompt opens beside her");
            Answer("SecondOption", TalkState.Potion, "her menu offers potions");
            Answer("FirstOption", TalkState.Potion, "she shows her potions");
            Says(alva, "And what do I get for it?");
            Answer("FirstOption", TalkState.Dialogue, "she wants more than a please");
            Says(alva, "Fine. Here. Don't drink it all at once.");
            RunUntil(() => alva.Stats.HasWeapon && alva.Stats.CurrentWeapon.name.StartsWith("AntiPotion"), 300, "she holds out the anti potion");
            Assert.Equal(1, alva.Stats.Loyality);   // 4, one less for the order, two for the potion
            AssertNoExceptions();
        }
    }
}
