// The villagers in their huts: Hubert's mother speaks up when the player first comes in, of her family as sick as
// Hubert's gold left them, and then has her last word; Alva brews the Evelius potion from the ingredients of her recipe.
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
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
            // With 30 gold brought home, her first line is the one asserted below.
            Player player = EnterVillage(data => data.HubertGold = 30);
            HubertsMom mom = Object.FindObjectOfType<HubertsMom>();
            TMPro.TMP_Text line = mom.AudioComponents.TextBox;
            EnterHouse(player, "HubertHut");
            RunUntil(() => line.gameObject.activeSelf, 300, "she speaks up");
            Assert.Equal("Hubert sent some gold home. Some of us are on our feet again.", line.text);
            // The lines between her first and last are passed over; the wait is only for the last
            // one.
            RunUntil(() => line.gameObject.activeSelf && line.text == "A little more, and the doctor comes again.", 900, "her last word");
            // Only after she stops talking is the player free to move.
            RunUntil(() => !mom.DialogueOptions.Talking && player.Stats.AllowMovement, 900, "the player may go");
            AssertNoExceptions();
        }

        [Fact]
        public void AlvaBrewsTheEveliusPotionFromTheIngredientsOfHerRecipeAndHandsItOver()
        {
            // She gave the recipe; its apple and bone are kept in the hut. The player takes both and goes out.
            Player player = EnterVillage(data =>
            {
                data.Alva = true;
                data.AlvaRecipe = true;
                data.HouseLevel = 1;
                // The apple lies at x = -6.5 and the bone at -4.5, both at y 160.5 in the hut.
                foreach (string name in new[] { "Apple", "Bone" })
                    data.PlayerItems.Add(new ItemData { Name = name, Position = new Vector3(name == "Apple" ? -6.5f : -4.5f, 160.5f, 0f), Rotation = Quaternion.identity, Scale = Vector3.one });
            });
            foreach (PickupItem item in VillageManager.Instance.SpawnHutRoom.GetComponentsInChildren<PickupItem>())
            {
                player.transform.position = item.transform.position + new Vector3(-0.2f, 0.1f, 0f);
                EngineLoop.Run(10);
                Type("PickUp");
                PickupItem taken = item;
                // With two items, one ends up in each hand, so either hand counts.
                RunUntil(() => player.Stats.WeaponItem == taken || player.Stats.ItemInSecondHand == taken, 60, "the player takes the " + item.ItemName);
                EngineLoop.Run(20);
            }
            // He stands half a unit above the hut's door and types Up to go out.
            player.transform.position = VillageManager.Instance.SpawnHutRoom.EntranceDoor.transform.position + Vector3.up * 0.5f;
            EngineLoop.Run(20);
            Type("Up");
            RunUntil(() => GameManager.Instance.CurrentRoom == VillageManager.Instance.Overworld && !GameManager.Instance.InEnterDoor, 400, "out of the hut");
            Room hut = EnterHouse(player, "AlvaHut");
            AlvaVillage alva = Object.FindObjectOfType<AlvaVillage>();
            TMPro.TMP_Text line = alva.AudioComponents.TextBox;
            Transform cauldron = GameObject.Find("Cauldron").transform;

            // Into her cauldron: the one, then the other, all of the recipe.
            player.transform.position = cauldron.position + new Vector3(-1.2f, 0.1f, 0f);
            EngineLoop.Run(20);
            Type("Throw");
            RunUntil(() => line.gameObject.activeSelf && line.text == "Good, that goes in. What else is missing?", 600, "the first goes in");
            RunUntil(() => !alva.DialogueOptions.Talking, 600, "her line ends");
            // After the first throw, the other item must be in the main hand before the second
            // Throw.
            RunUntil(() => player.Stats.HasWeapon, 60, "the other comes into the hand");
            Type("Throw");
            RunUntil(() => line.gameObject.activeSelf && line.text == "That's all of it! Leave me to brew in peace.", 600, "she brews");
            RunUntil(() => !alva.DialogueOptions.Talking, 600, "her line ends");

            player.transform.position = hut.EntranceDoor.transform.position + Vector3.up * 0.5f;
            EngineLoop.Run(20);
            Type("Up");   // out: the brew is done
            RunUntil(() => GameManager.Instance.CurrentRoom == VillageManager.Instance.Overworld && !GameManager.Instance.InEnterDoor, 400, "out of her hut");
            // Leaving the hut after she has all the ingredients writes AlvaPotion to the saved
            // village data.
            Assert.True(FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).AlvaPotion);
            // The check includes inactive items, so no ingredient is left even hidden.
            Assert.Empty(hut.GetComponentsInChildren<PickupItem>(true));   // the ingredients went into the brew

            // Back in, talk: she hands over the Evelius potion.
            EnterHouse(player, "AlvaHut");
            // He stands one unit left of Alva to get her talk prompt.
            player.transform.position = alva.transform.position + new Vector3(-1f, 0.1f, 0f);
            InteractionWindow window = player.Components.InteractionWindow;
            RunUntil(() => window.IsVisible && window.SecondAction != null, 300, "her talk prompt opens");
            Type("hold SecondOption 3");
            // The potion shows up as a PickupItem in her hut.
            RunUntil(() => System.Array.Exists(hut.GetComponentsInChildren<PickupItem>(), i => i.ItemName == "EveliusPotion"), 900, "she hands over the Evelius potion");
            AssertNoExceptions();
        }
    }
}
