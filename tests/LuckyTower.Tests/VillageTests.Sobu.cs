// Sobu in the throne room: the king comes in through the secret door on the street; Sobu speaks up on the first visit,
// and talked to later he gives his hints; his teleporter starts a run in Evelius' lair.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    public partial class VillageTests
    {
        [Fact]
        public void SobuGreetsTheKingInTheThroneRoomAndThenHintsAtAlva()
        {
            // King and Sobu are set but FirstThrone is not, so this is the first visit to the
            // throne room.
            Player player = EnterVillage(data => { data.King = true; data.Sobu = true; });
            Door secret = GameObject.Find("SecretVillageDoor").GetComponent<Door>();
            // The player stands half a unit above the secret door, so typing Up goes through it.
            player.transform.position = secret.transform.position + Vector3.up * 0.5f;
            EngineLoop.Run(20);
            Type("Up");
            RunUntil(() => GameManager.Instance.CurrentRoom.name == "ThroneRoom" && player.Stats.InputAllowed && !GameManager.Instance.InEnterDoor, 400, "through the secret door into the throne room");

            SobuVillage sobu = Object.FindObjectOfType<SobuVillage>();
            var input = Rewired.ReInput.players.GetPlayer(0);
            // The player walks left toward Sobu only until Sobu starts talking.
            input.Hold(RewiredConsts.InputActions.MoveLeft);
            RunUntil(() => sobu.DialogueOptions.Talking, 300, "Sobu speaks up");
            input.Release(RewiredConsts.InputActions.MoveLeft);
            // The wait ends when FirstThrone is set and Sobu has finished.
            RunUntil(() => DataManager.Instance.VillageData.FirstThrone && !sobu.DialogueOptions.Talking, 900, "Sobu's first words end");
            // The file check shows the first visit was written to disk, not only set in memory.
            Assert.True(FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).FirstThrone);

            // Talked to again, he hints at Alva, whom the player has not brought home.
            InteractionWindow window = player.Components.InteractionWindow;
            // A non-null SecondAction means the talk option is on offer.
            RunUntil(() => window.IsVisible && window.SecondAction != null, 900, "his talk prompt opens");
            Type("hold SecondOption 3");
            RunUntil(() => sobu.AudioComponents.TextBox.gameObject.activeSelf, 300, "Sobu answers");
            // The data has no Alva set, so his hint is about her.
            Assert.Equal("Have you seen Alva? The witch knows a potion or two against Evelius.", sobu.AudioComponents.TextBox.text);
            AssertNoExceptions();
        }
    
        [Fact]
        public void SobusTeleporterStartsTheRunInEveliusLairWhoseDoorLeadsOnUpTheTower()
        {
            // FirstThrone is already set, so Sobu's first words don't hold up the test.
            Player player = EnterVillage(data => { data.King = true; data.Sobu = true; data.FirstThrone = true; });
            // The shared m_player field points at this player before EnterRoomBehind is called.
            m_player = player;
            EnterRoomBehind(GameObject.Find("SecretVillageDoor").GetComponent<Door>());
            Assert.Equal("ThroneRoom", GameManager.Instance.CurrentRoom.name);

            // The teleporter beside the throne loads the tower, whose run starts in Evelius' lair at its entrance.
            Door teleporter = Object.FindObjectOfType<SobuVillage>().transform.parent.GetComponentsInChildren<Door>().First(d => d.name.StartsWith("Teleporter"));
            player.transform.position = teleporter.transform.position + Vector3.up * 0.5f;
            EngineLoop.Run(20);
            Type("Up");
            RunUntil(() => SceneManager.GetActiveScene().name == "MasterScene" && GameManager.Instance.Initialized, 600, "the teleporter loads the tower");
            SegmentManager segments = SegmentManager.Instance;
            // The lair is the first non-exit room of the segment at BalconyID.
            Room lair = segments.SegmentList[segments.BalconyID].NonExitRooms[0];
            Assert.Same(lair, GameManager.Instance.CurrentRoom);
            Assert.Equal(SegmentManager.SegmentType.Lair, lair.SegmentType);
            // After arrival the player's TeleportLair flag is off.
            Assert.False(player.Stats.TeleportLair);

            // Its door leads into the lair's transition room; entering that builds the dungeon two above the balcony's
            // entrance, whose balcony exit room its door leads up into.
            Room transition = EnterRoomBehind(lair.ExitDoors[0]);
            Assert.Same(segments.SegmentList[segments.BalconyID].ExitRoom, transition);
            // Building the dungeon above can take a few frames, so the test waits up to 10 for the
            // transition room's exit door to get a target.
            RunUntil(() => transition.ExitDoors[0].TargetDoor != null, 10, "the dungeon above is built and joined to the transition room");
            Room top = EnterRoomBehind(transition.ExitDoors[0]);
            // The top room is the special room of the segment two above the balcony's entrance.
            Assert.Same(segments.SegmentList[segments.BalconyEntranceID + 2].SpecialRoom, top);
            AssertNoExceptions();
        }
}
}
