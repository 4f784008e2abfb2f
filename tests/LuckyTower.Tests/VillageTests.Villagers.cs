// The villagers in their huts: Hubert's mother speaks up when the player first comes in, of her family as sick as
// Hubert's gold left them, and then has her last word.
using LuckyTower.CharacterSystem;
using LuckyTower.Village;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public partial class VillageTests
    {
        [Fact]
        public void HubertsMotherTellsHowSickHerFamilyStillIsByTheGoldHubertBroughtHome()
        {
            Player player = EnterVillage(data => data.HubertGold = 30);
            HubertsMom mom = Object.FindObjectOfType<HubertsMom>();
            TMPro.TMP_Text line = mom.AudioComponents.TextBox;
            EnterHouse(player, "HubertHut");
            RunUntil(() => line.gameObject.activeSelf, 300, "she speaks up");
            Assert.Equal("Hubert sent some gold home. Some of us are on our feet again.", line.text);
            RunUntil(() => line.gameObject.activeSelf && line.text == "A little more, and the doctor comes again.", 900, "her last word");
            RunUntil(() => !mom.DialogueOptions.Talking && player.Stats.AllowMovement, 900, "the player may go");
            AssertNoExceptions();
        }
    }
}
