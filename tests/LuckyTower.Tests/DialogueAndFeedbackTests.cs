// Dialogue, hints and the player's feedback in the tower (MasterScene as play builds it): the talking painting in the
// start hub, the move hint, AudioManager's music, CameraManager's follow, room size and shake.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using LuckyTower.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Every test starts from a fresh profile with the hint and camera files removed, so the game
    /// behaves as on its first start.
    /// </summary>
    public class DialogueAndFeedbackTests : SceneTest
    {
        /// <summary>
        /// The prepare callback deletes the files before the base runs its setup.
        /// </summary>
        public DialogueAndFeedbackTests()
            : base(freshProfile: true, prepare: () =>
            {
                // No hint done yet and no camera settings, as at the game's first start.
                if (File.Exists(FilePaths.IngameClues)) File.Delete(FilePaths.IngameClues);
                if (File.Exists(FilePaths.CameraSettings)) File.Delete(FilePaths.CameraSettings);
            })
        {
        }

        /// <summary>Booted through the main menu (on a first start it sets the camera settings: zoom 1), MasterScene loaded, the
        /// player spawned in the start hub and standing (input allowed).</summary>
        Player EnterTower()
        {
            BootToMainMenu();
            SceneManager.LoadScene("MasterScene");
            // The limit of 240 covers the scene load, the game's initialization and the player's
            // landing.
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.Initialized && Player.CurrentPlayer != null
                && Player.CurrentPlayer.Stats.InputAllowed && Player.CurrentPlayer.Utilities.IsGrounded(), 240, "the player stands in the tower");
            // Ten more steps let the first frames after spawning settle.
            EngineLoop.Run(10);
            return Player.CurrentPlayer;
        }

        /// <summary>
        /// A missing or destroyed hint counts as not showing, which lets the check run after a hint
        /// is gone.
        /// </summary>
        static bool Appears(HintObject hint) => hint != null && hint.GetComponent<Animator>().GetBool("Appear");

        [Fact]
        public void TheMoveHintShowsAtTheStartOfARunAndIsDoneForGoodOnceThePlayerWalks()
        {
            EnterTower();
            HintObject hint = HintManager.Instance.CurrentHint;
            Assert.IsType<MoveHint>(hint);
            // While a hint is still to do, its name stands in the clues file.
            Assert.Contains("MoveHint", File.ReadAllText(FilePaths.IngameClues));
            RunUntil(() => Appears(hint), 180, "the move hint fades in");

            Type("hold MoveRight 10");
            // Walking ends the hint at once, before any further steps are run.
            Assert.Null(HintManager.Instance.CurrentHint);
            Assert.False(Appears(hint));
            // Walking removes it from the clues file, which marks it done for good.
            Assert.DoesNotContain("MoveHint", File.ReadAllText(FilePaths.IngameClues));

            // The next run (the cheat console's restart: HintManager's Awake and Start, the hints left in ingameClues) does not show it again.
            GameManager run = GameManager.Instance;
            // Return and C open the cheat console, the restart command is typed, and Submit runs
            // it.
            Type("key Return C");
            Type("type restart");
            Type("Submit");
            // A new GameManager instance tells the next run apart from the one that was restarted.
            RunUntil(() => GameManager.Instance != run && GameManager.Instance.Initialized && Player.CurrentPlayer != null && Player.CurrentPlayer.Stats.InputAllowed, 300, "the next run starts");
            EngineLoop.Run(10);
            // No MoveHint object exists in the new run.
            Assert.Empty(Object.FindObjectsOfType<MoveHint>());
            Assert.Null(HintManager.Instance.CurrentHint);
            Assert.NotEmpty(Object.FindObjectsOfType<JumpHint>());   // the hint it held back is spawned from the start now
            AssertNoExceptions();
        }

        [Fact]
        public void TheJumpHintFollowsTheMoveHintAndShowsAtAGapUntilThePlayerJumps()
        {
            // The player is kept in m_player because GoThrough and the later positioning use it.
            m_player = EnterTower();
            // At the start the jump hint is held back while the drop hint already exists.
            Assert.Empty(Object.FindObjectsOfType<JumpHint>());
            Assert.NotEmpty(Object.FindObjectsOfType<DropHint>());
            Type("hold MoveRight 10");
            // Walking finishes the move hint, and exactly one jump hint is spawned.
            JumpHint jump = Assert.Single(Object.FindObjectsOfType<JumpHint>());

            // Into Dungeon 1's exit room (it builds Dungeon 2): a monster there that sees him brings up the attack hint, which
            // stops the game until he swings his fist.
            List<SegmentManager.SegmentRooms> segments = SegmentManager.Instance.SegmentList;
            // The door taken is the one in the second segment's start room that leads to that
            // segment's exit room.
            GoThrough(segments[1].StartRoom.ExitDoors.First(d => d.TargetRoom == segments[1].ExitRoom));
            // The attack hint comes only if a monster sees him, so it is handled only when it is
            // current.
            if (HintManager.Instance.CurrentHint is AttackHint)
            {
                Type("Attack");
                // The attack hint's end is marked by time running at normal speed again.
                RunUntil(() => !(HintManager.Instance.CurrentHint is AttackHint) && Time.timeScale == 1f, 120, "a swing ends the attack hint");
            }

            // Down its gap into Dungeon 2's hub, and up from hub to hub into the first room whose first element past the
            // entrance is a gap (in another room the first gap may lie beyond stairs, in another depth layer).
            m_player.transform.position = segments[1].ExitRoom.EndElement.GetComponentInChildren<StartNewSegmentTrigger>().transform.position + Vector3.up * 4f;
            // The limit of 600 covers the fall, and the check also waits until the door entering
            // has finished.
            RunUntil(() => GameManager.Instance.CurrentRoom == segments[2].StartRoom && !GameManager.Instance.InEnterDoor, 600, "the player falls into Dungeon 2");
            // The room must not be a hub and must have at least two elements, the second being a
            // gap.
            Room room = EnterRoomWith<Room>(r => !r.RoomType.HasFlag(RoomType.HUB) && r.LevelElements.Count > 1 && r.LevelElements[1].ElementType == LevelElementType.Gap);

            // On to the gap's edge.
            LevelElement gap = room.LevelElements[1];
            // He walks toward the gap from whichever side he stands on.
            int move = gap.transform.position.x < m_player.transform.position.x ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(move);
            // The jump hint becomes current as he reaches the gap's edge.
            RunUntil(() => HintManager.Instance.CurrentHint == jump, 600, "walking up to the gap brings up the jump hint");
            // Letting go stops him at the edge instead of walking him into the gap.
            input.Release(move);
            RunUntil(() => Appears(jump), 180, "the jump hint fades in at the gap");
            Type("Jump");
            Assert.Null(HintManager.Instance.CurrentHint);
            // Jumping removes the hint from the clues file.
            Assert.DoesNotContain("JumpHint", File.ReadAllText(FilePaths.IngameClues));
            AssertNoExceptions();
        }

        /// <summary>
        /// Once the player has hidden under the alcove hint, its trigger stays spent for the rest of the game's process
        /// (EnterAlcoveHint's static m_triggered), which any test that hides may have done: its first showing is met in play
        /// itself, started anew on fresh data. The player walks from the move hint to the start hub's hideout and waits for
        /// the hint (still to do), hides (Up) and stays hidden: the hint is done.
        /// </summary>
        [Fact]
        public void TheAlcoveHintInTheHubsHideoutShowsAsThePlayerWalksUpToItAndIsDoneOnceHeHides()
        {
            // A temporary data folder gives the child process its own fresh save data.
            string data = Directory.CreateTempSubdirectory("luckytower-alcove-").FullName;
            // The game's own assembly runs as a separate dotnet process, with its input and output
            // redirected for typed commands.
            var start = new ProcessStartInfo("dotnet", "\"" + typeof(Scenes).Assembly.Location + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // The game reads its data folder from this variable, so its files land in the
            // temporary folder.
            start.Environment["LUCKYTOWER_DATA"] = data;
            using Process play = Process.Start(start);
            // The clues file is mapped into the temporary folder by its path relative to the
            // default data folder.
            string clues = Path.Combine(data, Path.GetRelativePath(DataFolder, FilePaths.IngameClues));
            System.Func<string, string> type = commands =>
            {
                play.StandardInput.Write(commands);
                play.StandardInput.Flush();
                string line = null;
                // Each command ends with a newline, so Split('\n').Length - 1 counts them. For
                // example, "Up\nwait 30\n" splits into 3 parts, and 2 frame lines are awaited.
                // Lines that do not start with "[frame" are skipped.
                for (int n = commands.Split('\n').Length - 1; n > 0; ) if ((line = play.StandardOutput.ReadLine()).StartsWith("[frame")) n--;
                // The last line read is the last frame line, and its second "|" field holds the
                // player's position.
                return line.Split('|')[1];   // the player's position
            };
            // The commands wait, press Submit three times, wait, walk right for 10 and then 75,
            // and wait 200 for the hint.
            type("wait 60\nSubmit\nSubmit\nSubmit\nwait 300\nhold MoveRight 10\nhold MoveRight 75\nwait 200\n");
            // The hint is still to do when he reaches the hideout.
            Assert.Contains("EnterAlcoveHint", File.ReadAllText(clues));
            string hidden = type("Up\nwait 30\n");
            // Unchanged after holding MoveLeft means he stays hidden.
            Assert.Equal(hidden, type("hold MoveLeft 20\n"));
            type("quit\n");
            play.WaitForExit();
            // Once he has hidden, the hint is gone from the clues file.
            Assert.DoesNotContain("EnterAlcoveHint", File.ReadAllText(clues));
            // The temporary folder is removed only when every assertion before it has passed.
            Directory.Delete(data, true);
        }

        /// <summary>The player at the door, Up, until he stands in the room behind it.</summary>
        void GoThrough(Door door)
        {
            // He is placed 0.1 above the door so that he lands within the 60 allowed.
            m_player.transform.position = new Vector3(door.transform.position.x, door.transform.position.y + 0.1f, m_player.transform.position.z);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands at the door");
            Type("Up");
            // The limit of 900 covers the door's transition, and input must be allowed again
            // before the wait ends.
            RunUntil(() => GameManager.Instance.CurrentRoom == door.TargetRoom && !GameManager.Instance.InEnterDoor && m_player.Stats.InputAllowed, 900, "the player enters " + door.TargetRoom.name);
            // Ten more steps let the new room settle.
            EngineLoop.Run(10);
        }

        [Fact]
        public void TheDropHintShowsWhileThePlayerHoldsAnItemAndOnceDoneTheSwapHintFreezesTheGameWithTwoItemsUntilHeSwaps()
        {
            Player player = EnterTower();
            Type("hold MoveRight 10");
            Assert.Empty(Object.FindObjectsOfType<SwapHint>());
            // The stick is placed 0.3 ahead in the direction the player faces, taken from the sign
            // of his x scale, and 0.1 up.
            PickupItem stick = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem("Stick"), player.transform.position + new Vector3(0.3f * Mathf.Sign(player.transform.localScale.x), 0.1f, 0f), Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            EngineLoop.Run(10);
            Type("PickUp");
            // Holding an item brings up the drop hint.
            RunUntil(() => HintManager.Instance.CurrentHint is DropHint, 60, "holding the stick brings up the drop hint");
            HintObject drop = HintManager.Instance.CurrentHint;
            RunUntil(() => Appears(drop), 180, "the drop hint fades in");

            var input = Rewired.ReInput.players.GetPlayer(0);
            // Holding Down while PickUp is typed drops the stick.
            input.Hold(RewiredConsts.InputActions.Down);
            Type("PickUp");
            input.Release(RewiredConsts.InputActions.Down);
            RunUntil(() => player.Stats.CurrentWeaponType == WeaponType.None, 60, "the player lets go of the stick");
            // Five steps let the dropped stick land before the current hint is checked.
            EngineLoop.Run(5);
            Assert.IsType<GrabHint>(HintManager.Instance.CurrentHint);   // the stick lies at his feet, not yet grabbed under the grab hint
            // Dropping the stick marks the drop hint done.
            Assert.DoesNotContain("DropHint", File.ReadAllText(FilePaths.IngameClues));
            // Exactly one swap hint now exists, spawned once the drop hint was done.
            SwapHint swap = Assert.Single(Object.FindObjectsOfType<SwapHint>());

            // The swap hint it held back shows once he holds two items (the stick goes to the back hand), until he swaps.
            EngineLoop.Run(30);   // the drop's end
            Type("PickUp");
            RunUntil(() => player.Stats.CurrentWeapon == stick.ItemWeapon, 60, "the player picks the stick up again");
            // The bone is placed the same way as the stick, in front of him.
            PickupItem bone = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem("Bone"), player.transform.position + new Vector3(0.3f * Mathf.Sign(player.transform.localScale.x), 0.1f, 0f), Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            EngineLoop.Run(20);
            Type("PickUp");
            RunUntil(() => HintManager.Instance.CurrentHint == swap, 60, "holding two items brings up the swap hint");
            // The stick has gone to the second hand and the bone is in front.
            Assert.Same(stick, player.Stats.ItemInSecondHand);
            RunUntil(() => Appears(swap), 180, "the swap hint fades in");

            // It freezes the game under the vignette (the circle around him) until he swaps; then time runs again.
            var circle = (UberFogOccluder)Kit.Get(CameraManager.Instance, "m_vignetteOccluder_Cirlce");
            EngineLoop.Run(30);
            // The swap hint freezes the game, so time stands still.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(circle.gameObject.activeInHierarchy);
            Type("Swap");
            // Swapping brings the stick back to the front hand.
            RunUntil(() => player.Stats.CurrentWeapon == stick.ItemWeapon, 60, "the stick back in front");
            Assert.NotSame(swap, HintManager.Instance.CurrentHint);
            // Time runs again once he swaps.
            Assert.Equal(1f, Time.timeScale);
            RunUntil(() => !circle.gameObject.activeInHierarchy, 120, "the vignette goes");
            // Swapping marks the swap hint done.
            Assert.DoesNotContain("SwapHint", File.ReadAllText(FilePaths.IngameClues));
            AssertNoExceptions();
        }

        [Fact]
        public void WalkingUpToThePaintingOpensTheTalkPromptAndTalkingPlaysWanstsLineWithItsSubtitle()
        {
            Player player = EnterTower();
            InteractionWindow window = player.Components.InteractionWindow;
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveLeft);
            // The limit of 400 is how long he may walk left before the prompt must open.
            RunUntil(() => window.IsOpen, 400, "walking left up to the painting opens the talk prompt");
            input.Release(RewiredConsts.InputActions.MoveLeft);
            // The window is in its talk prompt state.
            Assert.Equal(TalkState.TalkPrompt, window.State);
            Assert.IsType<PaintingTalk>(player.Components.DialogueManager.CurrentDialogueTrigger);
            // The prompt is both visible and bound to a second action.
            RunUntil(() => window.IsVisible && window.SecondAction != null, 60, "the prompt shows and takes the talk key");

            // Holding SecondOption for 3 starts the talk.
            Type("hold SecondOption 3");
            TMPro.TMP_Text subtitle = player.Components.AudioComponents.TextBox;
            RunUntil(() => subtitle.gameObject.activeInHierarchy, 60, "Wanst says his line");
            // The subtitle must show the painting's line word for word.
            Assert.Equal("Who paints a tower inside a tower? Ah, art.", subtitle.text);
            Assert.True(player.Components.DialogueManager.InDialogue);
            AudioSource voice = player.Components.AudioComponents.AudioSource;
            // The voice clip is the one that belongs to the line.
            Assert.Equal("wanst_painting_1_1_en", voice.clip.name);
            Assert.True(voice.isPlaying);
            // Talking closes the prompt window.
            Assert.False(window.IsOpen);

            // The line ends when the subtitle hides and the dialogue ends, within 300.
            RunUntil(() => !subtitle.gameObject.activeInHierarchy && !player.Components.DialogueManager.InDialogue, 300, "the line ends");
            // The voice stops when the line ends.
            Assert.False(voice.isPlaying);
            EngineLoop.Run(1);   // a frame after the line its callback lets go of the painting
            Assert.Null(player.Components.DialogueManager.CurrentDialogueTrigger);
            AssertNoExceptions();
        }

        [Fact]
        public void TheTowerFadesInTheDungeonMusic()
        {
            EnterTower();
            AudioManager audio = AudioManager.Instance;
            // The music must be the dungeon music, on the library's first track.
            Assert.Equal(AudioManager.MusicTypes.DungeonMusic, audio.CurrentMusic);
            Assert.Same(audio.AudioLibrary.DungeonMusic[0], audio.MusicTrack.clip);
            Assert.True(audio.MusicTrack.isPlaying);
            Assert.True(audio.MusicTrack.loop);
            // The volume starts below 0.5, which shows it is fading in.
            Assert.True(audio.MusicTrack.volume < 0.5f);
            EngineLoop.Run(150);
            // After 150 steps the volume has reached 0.5, to two decimals.
            Assert.Equal(0.5f, audio.MusicTrack.volume, 2);
            AssertNoExceptions();
        }

        [Fact]
        public void TheCameraFollowsThePlayerIntoTheNextRoomAtTheRoomsSizeAndShakesOnAHit()
        {
            m_player = EnterTower();
            CameraManager cameras = CameraManager.Instance;
            Room hub = GameManager.Instance.CurrentRoom;
            // The virtual camera follows the player's focus point.
            Assert.Same(m_player.Components.CameraFocusPoint, cameras.VirtualCamera.Follow);
            Assert.Equal(6.3f, Camera.main.orthographicSize, 3);   // the regular size at zoom 1
            // The camera's x sits at the middle of the hub's collider.
            Assert.Equal(hub.CompositeCollider.bounds.center.x, Camera.main.transform.position.x, 2);

            // Through the hub's door into the room of the generator's spikes: the camera goes along, confined to that room.
            TrapSpike spike = Generated<TrapSpike>();
            // EnterRoomOf takes the player through the hub's door into the spike's room.
            Room room = EnterRoomOf(spike);
            Bounds bounds = room.CompositeCollider.bounds;
            // The camera is confined to the new room's collider.
            Assert.Same(room.CompositeCollider, cameras.CameraConfiner.m_BoundingShape2D);
            // The camera's z is replaced by the room's center z, so only x and y are tested
            // against the room.
            Assert.True(bounds.Contains(new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, bounds.center.z)), "camera at " + Camera.main.transform.position + ", room " + bounds);
            // The lens keeps the regular size in the new room.
            Assert.Equal(6.3f, cameras.VirtualCamera.m_Lens.OrthographicSize, 3);

            // A hit by the spikes shakes the camera (the damage shake of the hit character), and the shake dies down.
            var noise = cameras.VirtualCamera.GetCinemachineComponent<Cinemachine.CinemachineBasicMultiChannelPerlin>();
            // There is no shake before the hit.
            Assert.Equal(0f, noise.m_AmplitudeGain);
            var input = Rewired.ReInput.players.GetPlayer(0);
            // StandBefore returns the direction toward the spike, and the player starts 3 before
            // it and walks that way.
            int move = StandBefore(room, spike.transform.position.x, 3f) == "MoveLeft" ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            input.Hold(move);
            // The camera's noise gain rises above 0 when the spike hits him.
            RunUntil(() => noise.m_AmplitudeGain > 0f, 180, "the player walks into the spikes and the camera shakes");
            input.Release(move);
            // The shake has died down once the gain is back to 0.
            RunUntil(() => noise.m_AmplitudeGain == 0f, 120, "the shake ends");
            AssertNoExceptions();
        }
    }
}
