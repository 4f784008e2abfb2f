// Sobu in the throne room: the king comes in through the secret door on the street; Sobu speaks up on the first visit,
// and talked to later he gives his hints.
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
        public void SobuGreetsTheKingInTheThroneRoomAndThenHintsAtAlva()
        {
            Player player = EnterVillage(data => { data.King = true; data.Sobu = true; });
            Door secret = GameObject.Find("SecretVillageDoor").GetComponent<Door>();
            player.transform.position = secret.transform.position + Vector3.up * 0.5f;
            EngineLoop.Run(20);
            Type("Up");
            RunUntil(() => GameManager.Instance.CurrentRoom.name == "ThroneRoom" && player.Stats.InputAllowed && !GameManager.Instance.InEnterDoor, 400, "through the secret door into the throne room");

            SobuVillage sobu = Object.FindObjectOfType<SobuVillage>();
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveLeft);
            RunUntil(() => sobu.DialogueOptions.Talking, 300, "Sobu speaks up");
            input.Release(RewiredConsts.InputActions.MoveLeft);
            RunUntil(() => DataManager.Instance.VillageData.FirstThrone && !sobu.DialogueOptions.Talking, 900, "Sobu's first words end");
            Assert.True(FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).FirstThrone);

            // Talked to again, he hints at Alva, whom the player has not brought home.
            InteractionWindow window = player.Components.InteractionWindow;
            RunUntil(() => window.IsVisible && window.SecondAction != null, 900, "his talk prompt opens");
            Type("hold SecondOption 3");
            RunUntil(() => sobu.AudioComponents.TextBox.gameObject.activeSelf, 300, "Sobu answers");
            Assert.Equal("Have you seen Alva? The witch knows a potion or two against Evelius.", sobu.AudioComponents.TextBox.text);
            AssertNoExceptions();
        }
    }
}
