// The tower run and its world generation, as play builds MasterScene: SegmentManager and RoomGenerator build the first
// segment for the seed; the exit room of a segment builds the next segment when the player first enters it; rules on
// level elements filter what may follow them; stairs move the player between the depth layers of a room; the balcony
// entrance room leads onto the balcony, the lair and up to the dungeon two higher.
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Each test drives MasterScene step by step through SceneTest's helpers and asserts on the
    /// singletons the scene builds (GameManager, SegmentManager, RoomGenerator), so which rooms,
    /// doors and elements exist depends on the seed the tower is built from.
    /// </summary>
    public class TowerTests : SceneTest
    {
        /// <summary>MasterScene loaded, the tower built, the player landed in the start hub.</summary>
        void EnterTower()
        {
            SceneManager.LoadScene("MasterScene");
            // GameManager.Instance is checked for null before Initialized so the condition does
            // not throw while the scene is still loading.
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.Initialized, 10, "the tower is built");
            LetThePlayerLand(180);
        }

        /// <summary>
        /// Read through Player.CurrentPlayer on every use, so it always follows whichever player
        /// object is current at the time.
        /// </summary>
        static Player ThePlayer => Player.CurrentPlayer;

        /// <summary>Holds MoveRight or MoveLeft until the player reaches x.</summary>
        void WalkTo(float x)
        {
            var input = Rewired.ReInput.players.GetPlayer(0);
            // The direction is fixed once from the starting position, so a player who overshoots
            // is not turned back.
            bool right = ThePlayer.transform.position.x < x;
            int action = right ? RewiredConsts.InputActions.MoveRight : RewiredConsts.InputActions.MoveLeft;
            input.Hold(action);
            // The 0.1 tolerance ends the walk near the target rather than exactly on it; walking
            // right from x = 2 to x = 5, the loop stops once x reaches 4.9.
            RunUntil(() => right ? ThePlayer.transform.position.x >= x - 0.1f : ThePlayer.transform.position.x <= x + 0.1f, 600,
                "the player walks to " + x + " (at " + ThePlayer.transform.position + ")");
            input.Release(action);
            // After release, the extra steps let the player slow to a stop before the caller reads
            // his position.
            EngineLoop.Run(20);
        }

        /// <summary>Walks to the door and goes through it (Up) into the room behind it.</summary>
        void GoThrough(Door door)
        {
            // The target room is read before the player moves, so the wait below compares against
            // the room this door led to at the start.
            Room target = door.TargetRoom;
            WalkTo(door.transform.position.x);
            EngineLoop.Run(Commands.Apply("Up"));
            // Releasing the held Up keeps it from carrying over into the room behind the door.
            Commands.ReleaseHeld();
            // Waiting for InEnterDoor to clear as well as the room change keeps the next step from
            // acting while the door transition is still running.
            RunUntil(() => GameManager.Instance.CurrentRoom == target && !GameManager.Instance.InEnterDoor, 600, "the player goes through the door into " + target.name);
            EngineLoop.Run(10);
        }

        /// <summary>From the start hub through the door of Dungeon 1's exit room (which builds Dungeon 2 when the player first enters it).</summary>
        void EnterTheExitRoom()
        {
            // SegmentList is indexed so that entry 1 holds Dungeon 1 and entry 2 Dungeon 2, as the
            // assertions in the first test show.
            SegmentManager.SegmentRooms dungeonOne = SegmentManager.Instance.SegmentList[1];
            // First throws if the start hub has no door into the exit room.
            GoThrough(dungeonOne.StartRoom.ExitDoors.First(d => d.TargetRoom == dungeonOne.ExitRoom));
            // Entry 2 reports Created only after the exit room has been entered, so this wait is
            // what makes Dungeon 2's rooms available to the caller.
            RunUntil(() => SegmentManager.Instance.SegmentList[2].Created, 10, "Dungeon 2 is built");
        }

        /// <summary>From Dungeon 1's exit room down its gap into Dungeon 2's hub.</summary>
        Room FallIntoSegmentTwo()
        {
            // The hub is read before the fall so the wait can compare against it.
            Room hub = SegmentManager.Instance.SegmentList[2].StartRoom;
            // The way to the gap is Dungeon 1's content (traps, puzzles): the player is put over the gap and falls in.
            StartNewSegmentTrigger gap = SegmentManager.Instance.SegmentList[1].ExitRoom.EndElement.GetComponentInChildren<StartNewSegmentTrigger>();
            // Four units above the trigger, gravity carries the player into it with no input.
            ThePlayer.transform.position = gap.transform.position + Vector3.up * 4f;
            RunUntil(() => GameManager.Instance.CurrentRoom == hub && !GameManager.Instance.InEnterDoor, 600, "the player falls into the next segment");
            EngineLoop.Run(30);
            return hub;
        }

        [Fact]
        public void EnteringTheExitRoomBuildsTheNextSegmentWhoseGapTakesThePlayerThere()
        {
            EnterTower();
            List<SegmentManager.SegmentRooms> segments = SegmentManager.Instance.SegmentList;
            Assert.Equal(RoomType.SegmentEnd, segments[1].ExitRoom.RoomType);
            // Before the exit room is entered, the next segment is neither marked created nor
            // given a start room.
            Assert.False(segments[2].Created);
            Assert.Null(segments[2].StartRoom);

            EnterTheExitRoom();
            Room hub = segments[2].StartRoom;
            Assert.NotNull(hub);
            Assert.Equal(SegmentManager.TowerSegment.DungeonTwo, hub.TowerSegment);
            // Every hub door leads to a Dungeon 2 room, so the new segment is not joined into
            // another segment's rooms.
            Assert.All(hub.ExitDoors, door => Assert.Equal(SegmentManager.TowerSegment.DungeonTwo, door.TargetRoom.TowerSegment));
            Assert.NotNull(segments[2].ExitRoom);
            // While the next segment is built, the gap's trigger in Dungeon 1's exit room is
            // pointed at the new hub.
            Assert.Same(hub, segments[1].ExitRoom.EndElement.GetComponentInChildren<StartNewSegmentTrigger>().TargetRoom);

            Assert.Same(hub, FallIntoSegmentTwo());
            // After the fall the player's SegmentID is the new segment's, and he is grounded with
            // input allowed again.
            Assert.Equal(2, ThePlayer.Stats.SegmentID);
            Assert.True(hub.gameObject.activeInHierarchy);
            Assert.True(ThePlayer.Utilities.IsGrounded());
            Assert.True(ThePlayer.Stats.InputAllowed);
            AssertNoExceptions();
        }

        [Fact]
        public void RulesOfALevelElementFilterWhatFollowsIt()
        {
            EnterTower();
            EnterTheExitRoom();

            // Dungeon 2's rooms: a gap's rule (RuleLevelElementType "not Gap", once) keeps the next element from being a
            // gap; the stairs' rule (RuleDepthLayerIncrement) puts the elements after them one depth layer deeper.
            List<Room> rooms = RoomGenerator.Instance.m_rooms;
            // The counters make sure the loop met gaps and stairs at all; without them, a room set
            // with neither would pass every check.
            int gaps = 0, stairs = 0;
            foreach (Room room in rooms)
            {
                List<LevelElement> elements = room.LevelElements;
                // i runs from 1 to Count - 3, so elements[i + 1] is always in range and the first
                // element and the last two are never checked; with 6 elements, i takes 1, 2 and 3.
                for (int i = 1; i < elements.Count - 2; i++)
                {
                    // HasFlag is used because an element's type may combine several
                    // LevelElementType flags.
                    if (elements[i].ElementType.HasFlag(LevelElementType.Gap))
                    {
                        gaps++;
                        Assert.False(elements[i + 1].ElementType.HasFlag(LevelElementType.Gap), room.name + ": a gap follows a gap");
                    }
                    if (elements[i].ElementType.HasFlag(LevelElementType.BigStairs))
                    {
                        stairs++;
                        // A stairs element on layer 0 must be followed by an element on layer 1.
                        Assert.Equal(elements[i].Layer + 1, elements[i + 1].Layer);
                    }
                }
            }
            // Requires more than one gap and at least one stairs across all rooms, which holds for
            // the seed the scene uses.
            Assert.True(gaps > 1 && stairs > 0);
            AssertNoExceptions();
        }

        [Fact]
        public void RoomsSetCameraAndMusicAndStairsMoveThePlayerToTheDeeperLayer()
        {
            EnterTower();
            EnterTheExitRoom();
            Room hub = FallIntoSegmentTwo();

            // Room.EnterRoom: the hub's own camera size and music.
            Assert.Equal(Prefabs.SegmentHubCamSize, CameraManager.Instance.VirtualCamera.m_Lens.OrthographicSize);
            Assert.Equal(Prefabs.SegmentHubMusic, AudioManager.Instance.CurrentMusic);

            // A room behind the hub: the regular camera size; its stairs.
            Door door = hub.ExitDoors.First(d => d.TargetRoom != SegmentManager.Instance.SegmentList[2].ExitRoom
                && d.TargetRoom.LevelElements.Any(e => e.ElementType.HasFlag(LevelElementType.BigStairs)));
            Room room = door.TargetRoom;
            GoThrough(door);
            Assert.Equal(CameraManager.Instance.RegularCamSize, CameraManager.Instance.VirtualCamera.m_Lens.OrthographicSize);
            LevelElement stairsElement = room.LevelElements.First(e => e.ElementType.HasFlag(LevelElementType.BigStairs));
            // Orders the stairs' two switches by layer so the walks below know which side is up
            // and which is down.
            LevelSwitchPair switches = new LevelSwitchPair(stairsElement);
            // The railing is the collider on the stairs' ObjectLayerSet child; it is enabled while
            // the player is on the upper layer.
            Collider2D railing = stairsElement.GetComponentInChildren<ObjectLayerSet>().GetComponent<Collider2D>();
            Assert.Equal(0, LevelLayers.LayerManager.CurrentPlayerLayer);
            Assert.True(railing.enabled);
            // The x lands one unit beyond the upper switch, on the side away from the lower one:
            // upper at 10 and lower at 14 give sign 1 and x = 9; the y sits just above the room's
            // first element.
            ThePlayer.transform.position = new Vector3(switches.Upper.transform.position.x - Mathf.Sign(switches.Lower.transform.position.x - switches.Upper.transform.position.x), room.LevelElements[0].transform.position.y + 0.1f, ThePlayer.transform.position.z);   // beside the stairs: the way there is what the seed draws
            EngineLoop.Run(30);

            // Down the stairs past the lower switch: the player is on the layer below, the railing of the layer above lets go.
            WalkTo(switches.Lower.transform.position.x + (switches.Lower.transform.position.x - switches.Upper.transform.position.x) * 0.5f);
            Assert.Equal(switches.Lower.OnLayer, LevelLayers.LayerManager.CurrentPlayerLayer);
            Assert.Equal(1, switches.Lower.OnLayer);
            Assert.False(railing.enabled);

            // And back up past the upper switch.
            WalkTo(switches.Upper.transform.position.x + (switches.Upper.transform.position.x - switches.Lower.transform.position.x) * 0.5f);
            Assert.Equal(0, LevelLayers.LayerManager.CurrentPlayerLayer);
            Assert.True(railing.enabled);
            AssertNoExceptions();
        }

        [Fact]
        public void TheSegmentExitsLeadUpToDungeonFourAndTheTowersExitWhoseDoorLoadsTheVillage()
        {
            LoadMasterScene();
            for (int segment = 2; segment <= 4; segment++)
                Assert.Equal(SegmentManager.TowerSegment.DungeonOne + segment - 1, ClimbIntoTheNextSegment().TowerSegment);

            // Dungeon 4's exit room builds the tower's exit; its last door leads into it, whose first door goes to the village.
            Room exit = EnterTheTowersExit();
            // ExitID indexes SegmentList at the entry that holds the tower's exit room.
            Assert.Same(SegmentManager.Instance.SegmentList[SegmentManager.Instance.ExitID].StartRoom, exit);
            LeaveForTheVillage(exit.ExitDoors[0]);
            // Leaving through the exit's first door makes the village overworld the current room.
            Assert.Same(VillageManager.Instance.Overworld, GameManager.Instance.CurrentRoom);
            AssertNoExceptions();
        }

        [Fact]
        public void TheBalconyEntranceLeadsOntoTheBalconyAndTheLairAndUpToTheDungeonTwoHigher()
        {
            LoadMasterScene();
            SegmentManager segments = SegmentManager.Instance;
            Assert.Equal(2, segments.BalconyEntranceID);   // the seed's balcony entrance is in Dungeon 2
            Room entranceRoom = EnterRoomWith<Room>(r => r.RoomType.HasFlag(RoomType.BalconyEntrance));
            // With BalconyEntranceID 2, the entrance room is the SpecialRoom of SegmentList entry
            // 1.
            Assert.Same(segments.SegmentList[segments.BalconyEntranceID - 1].SpecialRoom, entranceRoom);
            // The balcony and the lair are built only once the entrance room is entered.
            RunUntil(() => segments.BalconyCreated, 10, "entering the room builds the balcony and the lair");

            // The door at the room's end leads onto the balcony, whose exit door leads into the lair's transition room.
            Room balcony = EnterRoomBehind(entranceRoom.EndElement.GetComponentInChildren<Door>());
            Assert.Same(segments.Balcony, balcony);
            // The lair's transition room is the exit room of the entry at BalconyID.
            Room transition = segments.SegmentList[segments.BalconyID].ExitRoom;
            Assert.Same(transition, balcony.ExitDoors[0].TargetRoom);

            // The lair tower's door: the death-trap room, Evelius's lair and its door into the transition room.
            Room deathTrap = EnterRoomBehind(balcony.GetComponentsInChildren<Door>().First(d => d.TargetDoor != null && d.TargetRoom.SegmentType == SegmentManager.SegmentType.Lair));
            Room lair = EnterRoomBehind(deathTrap.ExitDoors[0]);
            Assert.Same(segments.SegmentList[segments.BalconyID].NonExitRooms[0], lair);
            Assert.Same(transition, EnterRoomBehind(lair.ExitDoors[0]));
            // The balcony and the lair share one SegmentList entry, so every room of the lair
            // carries that ID.
            Assert.Equal(segments.BalconyID, segments.LairID);
            Assert.All(new[] { deathTrap, lair, transition }, room => Assert.Equal(segments.LairID, room.SegmentID));

            // Its entrance leads back out onto the exit balcony, whose depth switch takes the player into its sorting group
            // (and lets go of him when he goes back in).
            Assert.Same(balcony, EnterRoomBehind(transition.EntranceDoor));
            // On the balcony, the depth switch parents the player under an object with a
            // SortingGroup; back in the transition room he has no parent at all.
            Assert.NotNull(m_player.transform.parent.GetComponent<UnityEngine.Rendering.SortingGroup>());
            Assert.Same(transition, EnterRoomBehind(balcony.ExitDoors[0]));
            Assert.Null(m_player.transform.parent);

            // Entering it builds the dungeon two higher, whose balcony exit room its door leads up into.
            RunUntil(() => transition.ExitDoors[0].TargetDoor != null, 10, "Dungeon 4 is built and joined to the transition room");
            Room top = EnterRoomBehind(transition.ExitDoors[0]);
            // With BalconyEntranceID 2, the room reached is the SpecialRoom of entry 4, which the
            // next assertions show to be a Dungeon 4 balcony exit.
            Assert.Same(segments.SegmentList[segments.BalconyEntranceID + 2].SpecialRoom, top);
            Assert.True(top.RoomType.HasFlag(RoomType.BalconyExit));
            Assert.Equal(SegmentManager.TowerSegment.DungeonFour, top.TowerSegment);
            AssertNoExceptions();
        }

        /// <summary>An item thrown over the balcony's left edge on a new profile's first run (its village saved as the
        /// profile began) is kept for the village's drop spot on the left.</summary>
        [Fact]
        public void AnItemThrownOverTheBalconysEdgeIsKeptForTheVillage()
        {
            ForgetProfileOne();
            PlayerPrefs.SetInt("deletedata", 1);   // not the first launch (its wipe comes with the main menu)
            LoadMasterScene();
            Room entranceRoom = EnterRoomWith<Room>(r => r.RoomType.HasFlag(RoomType.BalconyEntrance));
            Room balcony = EnterRoomBehind(entranceRoom.EndElement.GetComponentInChildren<Door>());
            // The player on the leftmost piece's floor, facing left, a stick in his hand.
            Bounds floor = balcony.GetComponentsInChildren<BoxCollider2D>().Where(c => c.name == "Floor").OrderBy(c => c.bounds.min.x).First().bounds;
            // The player stands 0.6 in from that floor's left edge, just above its top.
            m_player.transform.position = new Vector3(floor.min.x + 0.6f, floor.max.y + 0.1f, 0f);
            // A short hold turns the player to face left without walking him off the edge.
            Type("hold MoveLeft 2");
            EngineLoop.Run(30);
            // The stick is parented to the balcony so it belongs to that room like its other
            // objects.
            PickupItem stick = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem("Stick"), m_player.transform.position + new Vector3(0f, 0.1f, 0f), Quaternion.identity, balcony.transform);
            EngineLoop.Run(10);
            Type("PickUp");
            RunUntil(() => m_player.Stats.WeaponItem == stick, 60, "the player holds the stick");
            EngineLoop.Run(20);
            Type("Throw");
            // A destroyed Unity object compares equal to null, so the wait ends once the stick has
            // been destroyed after falling.
            RunUntil(() => stick == null, 300, "the stick falls over the edge");
            // The thrown stick is recorded by name in the village data's left drop area.
            Assert.Contains(DataManager.Instance.VillageData.DropAreaLeft, item => item.Name == "Stick");
            AssertNoExceptions();
        }

        /// <summary>Von Wanst who drinks the death potion on the balcony dies there (Die turns his body's outline off for
        /// his death animation).</summary>
        [Fact]
        public void VonWanstDyingOnTheBalconyDiesThere()
        {
            LoadMasterScene();
            Room entranceRoom = EnterRoomWith<Room>(r => r.RoomType.HasFlag(RoomType.BalconyEntrance));
            EnterRoomBehind(entranceRoom.EndElement.GetComponentInChildren<Door>());
            DrinkTheDeathPotion(m_player);
            // The 60 steps give his death animation time to play, so an exception thrown during it
            // is caught by the check below.
            EngineLoop.Run(60);   // his death animation
            AssertNoExceptions();
        }

        [Fact]
        public void TheCavesLastExitLoadsTheVillageCave()
        {
            LoadMasterScene();
            Room hub = null;
            // After the loop, hub holds the last hub reached, Dungeon 4's.
            for (int segment = 2; segment <= 4; segment++) hub = ClimbIntoTheNextSegment();

            // Entering the tower's exit builds the cave, whose rooms are joined among themselves (Dungeon 4's hub keeps its
            // doors); the exit's third door leads through the transit room into the first cluster.
            Room exit = EnterTheTowersExit();
            // The exit's third door is joined only once the cave has been built.
            RunUntil(() => exit.ExitDoors[2].TargetDoor != null, 10, "the cave is built");
            Assert.All(hub.ExitDoors, door => Assert.Equal(SegmentManager.TowerSegment.DungeonFour, door.TargetRoom.TowerSegment));
            // The inner call goes through the exit's third door into the transit room; the outer
            // goes through that room's first exit door into the first cluster.
            EnterRoomBehind(EnterRoomBehind(exit.ExitDoors[2]).ExitDoors[0]);

            // Through each cluster along its doors to its exit room, whose exit door leads into the next cluster; the last one's
            // loads the village, where the player comes out at the cave.
            List<SegmentManager.SegmentRooms> segments = SegmentManager.Instance.SegmentList;
            // Clusters occupy SegmentList from FirstCaveID to its end, so the last entry is the
            // one whose exit leads to the village.
            for (int cluster = SegmentManager.Instance.FirstCaveID; cluster < segments.Count; cluster++)
            {
                // WayTo starts from the current room each time, which is the room the previous
                // cluster's exit door led into.
                foreach (Door door in WayTo(segments[cluster].ExitRoom)) EnterRoomBehind(door);
                Door exitDoor = segments[cluster].ExitRoom.GetComponentsInChildren<Door>().First(d => d.Type == Door.DoorType.Exit);
                // Every cluster but the last is left through its exit door into the next one; the
                // last one's door loads the village.
                if (cluster < segments.Count - 1) EnterRoomBehind(exitDoor);
                else LeaveForTheVillage(exitDoor);
            }
            Assert.Equal(VillageManager.LoadScene.VillageCave, Player.CurrentPlayer.Stats.LoadScene);
            // The x positions are compared rounded to one decimal place.
            Assert.Equal(VillageManager.Instance.SpawnCaveRoom.EntranceDoor.TargetDoor.transform.position.x, Player.CurrentPlayer.transform.position.x, 1);
            AssertNoExceptions();
        }

        /// <summary>The doors from the player's room to the room, the fewest (a breadth-first search along the doors' targets).</summary>
        static List<Door> WayTo(Room room)
        {
            // A breadth-first search: each reached room maps to the doors that first reached it,
            // starting with the current room and an empty path.
            var way = new Dictionary<Room, List<Door>> { [GameManager.Instance.CurrentRoom] = new List<Door>() };
            var next = new Queue<Room>(way.Keys);
            // If the room cannot be reached, the queue runs empty and Dequeue throws.
            while (!way.ContainsKey(room))
            {
                Room from = next.Dequeue();
                // Inactive doors are included, since rooms other than the current one may be
                // inactive.
                foreach (Door door in from.GetComponentsInChildren<Door>(true))
                    if (door.TargetDoor != null && !way.ContainsKey(door.TargetRoom))
                    {
                        // The path to the door's room is the path to this room copied, with the
                        // door appended.
                        way[door.TargetRoom] = new List<Door>(way[from]) { door };
                        next.Enqueue(door.TargetRoom);
                    }
            }
            return way[room];
        }

        /// <summary>The two LayerSwitches of a stairs element, upper (its room's layer) and lower (the next layer).</summary>
        struct LevelSwitchPair
        {
            public readonly LevelLayers.LayerSwitch Upper, Lower;

            /// <summary>
            /// Expects exactly two LayerSwitches below the stairs element.
            /// </summary>
            public LevelSwitchPair(LevelElement stairs)
            {
                LevelLayers.LayerSwitch[] switches = stairs.GetComponentsInChildren<LevelLayers.LayerSwitch>();
                // The switch with the lower OnLayer is the upper one; with layers 0 and 1, Upper
                // is the switch on layer 0.
                Upper = switches[0].OnLayer < switches[1].OnLayer ? switches[0] : switches[1];
                // The reference comparison picks whichever switch was not chosen as Upper.
                Lower = Upper == switches[0] ? switches[1] : switches[0];
            }
        }
    }
}
