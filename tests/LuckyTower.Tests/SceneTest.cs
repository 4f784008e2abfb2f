// Shared set-up for the tests that play the game's scenes: the shipped data seeded, optionally a fresh profile, the
// scenes registered, the exceptions the game's code logs captured (and asserted), typing a command, booting to the
// main menu, loading MasterScene and letting the player land, going into the room of what the generator placed.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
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
    /// The constructor's order matters: data is seeded, profile one is deleted, prepare runs,
    /// scenes are registered, and only then is the log hooked. Dispose unhooks before base
    /// disposal, so one test's log never reaches another test's instance.
    /// </summary>
    public abstract class SceneTest : GameTest
    {
        /// <summary>What the game's code threw (logged as exceptions) during the test.</summary>
        protected readonly List<string> m_exceptions = new List<string>();

        /// <summary>The player that LoadMasterScene landed.</summary>
        protected Player m_player;

        /// <param name="freshProfile">profile 1 deleted first: a new game</param>
        /// <param name="seedShippedData">the shipped data as it ships (other tests write their own LocaDatabase into the shared data folder)</param>
        /// <param name="prepare">run after the data is seeded and the profile deleted, before the scenes are registered</param>
        protected SceneTest(bool freshProfile = false, bool seedShippedData = true, System.Action prepare = null)
        {
            if (seedShippedData) ShippedData.Seed();
            if (freshProfile) ForgetProfileOne();
            // prepare runs after profile one is gone and before RegisterAll, so it can delete or
            // write other profiles' files before any scene starts.
            prepare?.Invoke();
            Scenes.RegisterAll();
            // The hook is subscribed last, so only exceptions logged from here on are collected.
            Application.logMessageReceived += OnLog;
        }

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        protected virtual void OnLog(string text, string stack, LogType type)
        {
            // Only LogType.Exception entries are kept, with their stack traces appended. Errors
            // and asserts logged under other types never fail AssertNoExceptions.
            if (type == LogType.Exception) m_exceptions.Add(text + "\n" + stack);
        }

        /// <summary>The game's code threw nothing on the way.</summary>
        protected void AssertNoExceptions() => Assert.True(m_exceptions.Count == 0, string.Join("\n", m_exceptions));

        /// <summary>Runs frames until the condition holds (at most maxFrames); on failure says what the game's code threw.</summary>
        protected void RunUntil(System.Func<bool> condition, int maxFrames, string what)
        {
            // EngineLoop.RunUntil reports whether the condition held within maxFrames. Collected
            // exceptions are appended to the message, since a thrown exception often explains why
            // the condition never held.
            Assert.True(EngineLoop.RunUntil(condition, maxFrames), what + (m_exceptions.Count > 0 ? "\n" + string.Join("\n", m_exceptions) : ""));
        }

        /// <summary>Runs one typed command and lets go of what it held.</summary>
        protected static void Type(string command)
        {
            // Commands.Apply returns a frame count, and those frames are run before the held
            // inputs are released. For example, "hold MoveRight 30" keeps MoveRight down for 30
            // frames.
            EngineLoop.Run(Commands.Apply(command));
            Commands.ReleaseHeld();
        }

        /// <summary>Profile 1 deleted: the next game on it is a new game.</summary>
        protected static void ForgetProfileOne()
        {
            // This is the same folder layout that ProfileDataTests builds with its Folder helper;
            // a folder that does not exist is skipped.
            string profile = Path.Combine(Application.streamingAssetsPath, "SaveFiles", "CloudFiles", "PROFILE_ONE");
            if (Directory.Exists(profile)) Directory.Delete(profile, true);
        }

        protected static bool InMainMenu()
        {
            var menu = Object.FindObjectOfType<MainMenuHandler>();
            // The scene name, the handler's presence and its m_initialized flag must all hold. The
            // flag is read with Kit.Get and cast to bool, and the null check on menu comes before
            // that read.
            return SceneManager.GetActiveScene().name == "MainMenu" && menu != null && (bool)Kit.Get(menu, "m_initialized");
        }

        protected static bool InTower()
        {
            // GameManager.Instance is null-checked before Initialized is read, because right after
            // a load it may not exist yet.
            return SceneManager.GetActiveScene().name == "MasterScene" && GameManager.Instance != null && GameManager.Instance.Initialized;
        }

        /// <summary>Runs until the end screen (tavern, cave, throne, funeral) shows with its menu button selected, then types the
        /// commands (Down: to the new run button below it; Submit).</summary>
        protected void OnTheEndScreen(params string[] commands)
        {
            // The end screen counts as ready once the EventSystem's selected object is UIManager's
            // m_quitButton. Only 10 frames are allowed for that.
            var menu = (GameObject)Kit.Get(UIManager.Instance, "m_quitButton");
            RunUntil(() => UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == menu, 10, "the end screen's menu button is selected");
            foreach (string command in commands) Type(command);
        }

        /// <summary>The splash scene boots into the main menu, which then settles for 10 frames.</summary>
        protected void BootToMainMenu()
        {
            Scenes.Start();
            // InMainMenu gets only 10 frames after Scenes.Start. On failure the collected
            // exceptions form the message.
            Assert.True(EngineLoop.RunUntil(InMainMenu, 10), string.Join("\n", m_exceptions));
            EngineLoop.Run(10);
        }

        /// <summary>The player spawned, free to move (the spawn freezes him for a second), dynamic and on the ground.</summary>
        protected static bool PlayerLanded()
        {
            // The four checks run in order, so the CurrentPlayer null check guards the reads of
            // Stats, Components and Utilities.
            return Player.CurrentPlayer != null && Player.CurrentPlayer.Stats.InputAllowed
                && Player.CurrentPlayer.Components.Rigidbody.bodyType == RigidbodyType2D.Dynamic && Player.CurrentPlayer.Utilities.IsGrounded();
        }

        /// <summary>Waits out the spawn and lets the player land (at most maxFrames), then 30 frames more.</summary>
        protected void LetThePlayerLand(int maxFrames, string what = "the player lands")
        {
            RunUntil(PlayerLanded, maxFrames, what);
            EngineLoop.Run(30);
        }

        /// <summary>MasterScene loaded (the tower for play's seed), the player landed in the start hub: m_player.</summary>
        protected Player LoadMasterScene(string what = "the player lands in the tower")
        {
            // The scene is loaded directly, with 300 frames to land. m_player is assigned only
            // here and in RestartWithSeed, so helpers that use it need one of these to run first.
            SceneManager.LoadScene("MasterScene");
            LetThePlayerLand(300, what);
            m_player = Player.CurrentPlayer;
            return m_player;
        }

        /// <summary>The room's exit door furthest to the right.</summary>
        protected static Door RightmostDoor(Room room)
        {
            // The search starts from the first exit door, so a hub with no exit doors throws. The
            // strict > keeps the earlier door when two doors share an x.
            Door door = room.ExitDoors[0];
            foreach (Door d in room.ExitDoors) if (d.transform.position.x > door.transform.position.x) door = d;
            return door;
        }

        /// <summary>Holds MoveRight until the player stands at the door, lets go and waits 20 frames.</summary>
        protected void WalkRightToDoor(Player player, Door door)
        {
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            // The wait ends once the player is within 0.1 of the door's x. A player already at or
            // past the door passes at once.
            RunUntil(() => player.transform.position.x >= door.transform.position.x - 0.1f, 300, "the player walks to the door");
            input.Release(RewiredConsts.InputActions.MoveRight);
            EngineLoop.Run(20);
        }

        /// <summary>The segment's monster spawned at the offset from the player, in the player's room (as MonsterSpawnSpot does).</summary>
        protected Enemy Monster(float offsetX)
        {
            // The monster is always Dungeon One's, whatever segment the player is in. It is
            // parented to the current room.
            Character prefab = GameManager.Instance.EnemyLibrary.GetMonsterBySegment(SegmentManager.TowerSegment.DungeonOne);
            var monster = (Enemy)Object.Instantiate(prefab, m_player.transform.position + new Vector3(offsetX, 0f, 0f), Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            EngineLoop.Run(2);
            return monster;
        }

        /// <summary>The library's death potion at the player's feet, taken up (PickUp) and drunk (Use): he dies.</summary>
        protected void DrinkTheDeathPotion(Player player)
        {
            // The potion is placed 0.1 above the player's feet, in the current room. The 10 frames
            // that follow let it settle before PickUp.
            PickupItem death = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem("DeathPotion"), player.transform.position + Vector3.up * 0.1f, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            EngineLoop.Run(10);
            Type("PickUp");
            RunUntil(() => player.Stats.CurrentWeapon == death.ItemWeapon, 60, "the player holds the death potion");
            EngineLoop.Run(20);
            Type("Use");
            RunUntil(() => player.Stats.Dead, 300, "the player drinks it and dies");
        }

        /// <summary>The generated instance of T (the first in the tower's rooms, active or not).</summary>
        protected static T Generated<T>() where T : Component
        {
            // Inactive objects are included. Ordering by x makes "first" mean the leftmost in
            // world space, not the first room generated.
            T found = Object.FindObjectsOfType<T>(true).OrderBy(c => c.transform.position.x).FirstOrDefault();
            Assert.True(found != null, "the generator placed no " + typeof(T).Name + " in the tower");
            return found;
        }

        static Room RoomOf(Component c)
        {
            // A component's room is the generated room whose level elements contain its transform,
            // inactive ones included. First throws if no room does.
            return RoomGenerator.Instance.m_rooms.First(r => r.LevelElements.Any(e => e.GetComponentsInChildren<Transform>(true).Contains(c.transform)));
        }

        /// <summary>The hub's door into a room that holds a T (not the segment's exit room: its first entry builds the next segment).</summary>
        protected static Door DoorToRoomWith<T>() where T : Component
        {
            Room exitRoom = SegmentManager.Instance.SegmentList[1].ExitRoom;
            // Target rooms are searched including inactive components. First throws if no hub door
            // fits, for example when the only room with a T is the exit room.
            return GameManager.Instance.SegmentStartHub.ExitDoors.First(d => d.TargetRoom != exitRoom && d.TargetRoom.GetComponentInChildren<T>(true) != null);
        }

        /// <summary>The player goes through the hub door that leads to the trap's room (Up at the door).</summary>
        protected Room EnterRoomOf(Component trap)
        {
            Room room = RoomOf(trap);
            // Only the start hub's doors are searched, so the trap's room must open off that hub,
            // or First throws.
            return EnterRoomBehind(GameManager.Instance.SegmentStartHub.ExitDoors.First(d => d.TargetRoom == room));
        }

        /// <summary>The player stands at the door and goes through it (Up) into the room behind it.</summary>
        protected Room EnterRoomBehind(Door door)
        {
            Room room = door.TargetRoom;
            // The player is put 0.1 above the door. After landing, 10 more frames pass before Up
            // is typed.
            m_player.transform.position = door.transform.position + Vector3.up * 0.1f;
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands at the door");
            EngineLoop.Run(10);
            Type("Up");
            // The wait needs three things: the current room switched, the door transition over,
            // and input returned, within 900 frames. The next 10 frames let the room settle.
            RunUntil(() => GameManager.Instance.CurrentRoom == room && !GameManager.Instance.InEnterDoor && m_player.Stats.InputAllowed, 900, "the player enters " + room.name);
            EngineLoop.Run(10);
            return room;
        }

        /// <summary>The player goes into the room of the tower's first gap and walks into it until he dies.</summary>
        protected TrapGap WalkIntoTheGap(out Room room)
        {
            TrapGap gap = Generated<TrapGap>();
            room = EnterRoomOf(gap);
            // He stands 2.5 before the gap, on the entrance side. The returned move points toward
            // the gap.
            string move = StandBefore(room, gap.transform.position.x, 2.5f);
            var input = Rewired.ReInput.players.GetPlayer(0);
            // The move name is mapped back to its Rewired action, so the walk can be held for as
            // many frames as the fall needs and released afterwards.
            int action = move == "MoveLeft" ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            input.Hold(action);
            RunUntil(() => m_player.Stats.Dead, 240, "the hero falls into the gap and dies");
            input.Release(action);
            return gap;
        }

        /// <summary>
        /// Through Dungeon 1's exit room (it builds Dungeon 2), down its gap into Dungeon 2's hub, and through the exit
        /// room of its first floor into the hub of the second.
        /// </summary>
        protected void WalkIntoDungeonTwosSecondHub()
        {
            List<SegmentManager.SegmentRooms> segments = SegmentManager.Instance.SegmentList;
            // The player enters the first segment's exit room from its start room; that entry is
            // what builds segment 2, which the next wait checks for within 10 frames.
            EnterRoomBehind(segments[1].StartRoom.ExitDoors.Find(d => d.TargetRoom == segments[1].ExitRoom));
            RunUntil(() => segments[2].Created, 10, "Dungeon 2 is built");
            // The player is put 4 above the StartNewSegmentTrigger in the exit room's end element,
            // and falls through it into Dungeon 2's start room.
            m_player.transform.position = segments[1].ExitRoom.EndElement.GetComponentInChildren<StartNewSegmentTrigger>().transform.position + Vector3.up * 4f;
            RunUntil(() => GameManager.Instance.CurrentRoom == segments[2].StartRoom && !GameManager.Instance.InEnterDoor, 600, "the player falls into Dungeon 2");
            LetThePlayerLand(120);
            // The door chosen is the first of Dungeon 2's hub whose target has the Exit flag. Find
            // gives null if none does, and EnterRoomBehind then throws.
            Door exitRoomDoor = segments[2].StartRoom.ExitDoors.Find(d => d.TargetRoom.RoomType.HasFlag(RoomType.Exit));
            EnterRoomBehind(exitRoomDoor);
            // The player goes from that floor exit room, through its first exit door, into the
            // second floor's hub.
            EnterRoomBehind(exitRoomDoor.TargetRoom.ExitDoors[0]);
        }

        /// <summary>Through the player's hub into the room that ends its floor: the floor's exit room, or on a segment's last floor
        /// the segment's exit room, whose first entry builds the next segment.</summary>
        protected Room EnterTheFloorsExitRoom()
        {
            // The bitwise test matches a target with either flag, and Find takes the first
            // matching door.
            return EnterRoomBehind(GameManager.Instance.CurrentRoom.ExitDoors.Find(d => (d.TargetRoom.RoomType & (RoomType.Exit | RoomType.SegmentEnd)) != 0));
        }

        /// <summary>From the player's hub up to the next segment's hub: through each floor's exit room, and down the segment
        /// exit room's gap (put over it: the way there is the room's content).</summary>
        protected Room ClimbIntoTheNextSegment()
        {
            // The next segment's index is taken from the player's SegmentID before any climbing
            // changes it.
            int next = m_player.Stats.SegmentID + 1;
            while (!EnterTheFloorsExitRoom().RoomType.HasFlag(RoomType.SegmentEnd)) EnterRoomBehind(GameManager.Instance.CurrentRoom.ExitDoors[0]);
            List<SegmentManager.SegmentRooms> segments = SegmentManager.Instance.SegmentList;
            RunUntil(() => segments[next].Created, 10, "the next segment is built");
            // As in the Dungeon 2 walk, he falls from 4 above the previous segment's trigger into
            // the next segment's start room.
            m_player.transform.position = segments[next - 1].ExitRoom.EndElement.GetComponentInChildren<StartNewSegmentTrigger>().transform.position + Vector3.up * 4f;
            RunUntil(() => GameManager.Instance.CurrentRoom == segments[next].StartRoom && !GameManager.Instance.InEnterDoor, 600, "the player falls into the next segment");
            LetThePlayerLand(120);
            return segments[next].StartRoom;
        }

        /// <summary>Up the tower from hub to hub until the hub holds a T (one that passes which, if given) or a hub's door leads to a room that does, and through that door;
        /// where no hub up to Dungeon 4 does, the same in the towers of the next seeds.</summary>
        protected Room EnterRoomWith<T>(System.Func<T, bool> which = null) where T : Component
        {
            // With no predicate given, every T is accepted.
            which ??= t => true;
            while (true)
            {
                // The current hub is checked first, active components only. Doors' target rooms
                // are checked with inactive ones included.
                if (GameManager.Instance.CurrentRoom.GetComponentsInChildren<T>().Any(which)) return GameManager.Instance.CurrentRoom;
                Door door = GameManager.Instance.CurrentRoom.ExitDoors.FirstOrDefault(d => d.TargetRoom.GetComponentsInChildren<T>(true).Any(which));
                if (door != null) return EnterRoomBehind(door);
                // The order of choices matters: a restart happens only from Dungeon 4's hub;
                // otherwise he climbs into the next segment if a door leads to its end room, and
                // otherwise goes up one floor. The loop then looks again from the new hub.
                if (InDungeonFoursHub()) RestartWithTheNextSeed("no hub up to Dungeon 4 leads to a room with a " + typeof(T).Name);
                else if (GameManager.Instance.CurrentRoom.ExitDoors.Any(d => d.TargetRoom.RoomType.HasFlag(RoomType.SegmentEnd))) ClimbIntoTheNextSegment();
                else EnterRoomBehind(EnterTheFloorsExitRoom().ExitDoors[0]);
            }
        }

        /// <summary>The player's hub is Dungeon 4's: the room that ends its floor ends in the door to the tower's exit, not in a gap into a next dungeon.</summary>
        protected static bool InDungeonFoursHub()
        {
            // A segment-end room whose end element has no StartNewSegmentTrigger, even among
            // inactive children, marks Dungeon 4's hub.
            return GameManager.Instance.CurrentRoom.ExitDoors.Any(d => d.TargetRoom.RoomType.HasFlag(RoomType.SegmentEnd) && d.TargetRoom.EndElement.GetComponentInChildren<StartNewSegmentTrigger>(true) == null);
        }
        /// <summary>How many towers the search for what a test meets goes through: play's seed's and the next ones'.</summary>
        const int c_towersSearched = 8;

        /// <summary>
        /// Where play's seed builds no room that holds what the test meets (what the generator draws moves with every element
        /// added to the tower), the run restarted through the cheat console with the next seed (`restart N`), the player
        /// landed in the new tower's start hub: m_player. Fails (what) once the towers searched are through.
        /// </summary>
        protected void RestartWithTheNextSeed(string what)
        {
            // The search continues at the seed after the one in use. With MasterSeed m, the towers
            // of seeds m to m+7 are searched, and asking for m+8 fails with the message listing
            // the seeds already tried.
            int seed = SegmentManager.Instance.UsedSeed + 1;
            Assert.True(seed < Scenes.MasterSeed + c_towersSearched, what + " in the towers of seeds " + Scenes.MasterSeed + " to " + (seed - 1));
            RestartWithSeed(seed);
        }

        /// <summary>The run restarted through the cheat console with the seed (`restart N`), the player landed in the new tower's start hub: m_player.</summary>
        protected void RestartWithSeed(int seed)
        {
            GameManager run = GameManager.Instance;
            Type("key Return C");
            Type("type restart " + seed);
            Type("Submit");
            // The old GameManager is kept so the wait needs a new, initialized instance, not the
            // old one that still reports Initialized.
            RunUntil(() => InTower() && GameManager.Instance != run, 300, "the run restarts with seed " + seed);
            LetThePlayerLand(300);
            m_player = Player.CurrentPlayer;
        }

        /// <summary>Stands the player a little before x in the room, facing it.</summary>
        protected void StandFacing(Room room, float x, float distance)
        {
            // He is put 0.1 further back than the distance asked for, and then a 3-frame move
            // toward x turns him to face it.
            string move = StandBefore(room, x, distance + 0.1f);
            Type("hold " + move + " 3");
            EngineLoop.Run(10);
        }

        /// <summary>Up the tower into the room off a hub where the generator put the locked chest's key; the player takes it, goes
        /// into the chest's room off the same hub (its spawner puts the chest there when the room first starts) and strikes the
        /// lock with the key, which opens the chest. The chest's room.</summary>
        protected Room OpenTheLockedChest()
        {
            Room keyRoom = EnterRoomWith<TreasureKey>();
            TreasureKey key = keyRoom.GetComponentInChildren<TreasureKey>();
            // He stands 0.2 before the key, facing it, so PickUp takes the key.
            StandFacing(keyRoom, key.transform.position.x, 0.2f);
            Type("PickUp");
            // Holding some item is not enough: the TreasureKey on WeaponItem must be this very
            // key.
            RunUntil(() => m_player.Stats.WeaponItem != null && m_player.Stats.WeaponItem.GetComponent<TreasureKey>() == key, 60, "the player holds the key");
            // He goes back through the key room's entrance door to the hub. The chest's room is
            // then found among that hub's doors by its ChestSpawner, inactive ones included.
            Room hub = EnterRoomBehind(keyRoom.EntranceDoor);
            Room chestRoom = EnterRoomBehind(hub.ExitDoors.First(d => d.TargetRoom.GetComponentInChildren<ChestSpawner>(true) != null));
            // HasLock picks the locked chest out of the chests in the room.
            TreasureChest chest = chestRoom.GetComponentsInChildren<TreasureChest>().First(c => c.HasLock);
            StandFacing(chestRoom, chest.transform.position.x, 0.7f);
            Type("Attack");
            // The key is used up when it opens the lock; Unity's == null check detects the
            // destroyed key.
            RunUntil(() => key == null, 60, "the key opens the lock and is used up");
            return chestRoom;
        }

        /// <summary>From Dungeon 4's hub into its exit room, which builds the tower's exit, and through its last door into the tower's exit room.</summary>
        protected Room EnterTheTowersExit()
        {
            Room end = EnterTheFloorsExitRoom();
            // ExitID indexes the segment that holds the tower's exit. Its Created flag must turn
            // true within 10 frames.
            SegmentManager.SegmentRooms exit = SegmentManager.Instance.SegmentList[SegmentManager.Instance.ExitID];
            RunUntil(() => exit.Created, 10, "the tower's exit is built");
            // The door taken is the first Door under the exit room's end element.
            return EnterRoomBehind(end.EndElement.GetComponentInChildren<Door>());
        }

        /// <summary>The player goes through a door that loads the village (Up) and comes out there.</summary>
        protected void LeaveForTheVillage(Door door)
        {
            // The player is put 0.1 above the door and given 20 frames before Up, with no grounded
            // check.
            m_player.transform.position = door.transform.position + Vector3.up * 0.1f;
            EngineLoop.Run(20);
            Type("Up");
            RunUntil(() => SceneManager.GetActiveScene().name == "VillageScene" && Player.CurrentPlayer != null, 600, "the village loads");
            EngineLoop.Run(10);
        }

        /// <summary>
        /// Whether the hero, put before the thing, meets it alone: no monster within 8 of it (a wizard's spell and a witch's
        /// potion reach that far), no bat or bee within 7 (a bat wakes at 5 from its roost), no other trap within 4 (a
        /// pendulum's blade reaches nearly half an element to each side) and no snapping, striking, exploding or slippery trap
        /// item lying right at it (within 0.5).
        /// </summary>
        protected static bool Alone(Component thing)
        {
            Room room = thing.GetComponentInParent<Room>(true);
            float x = thing.transform.position.x;
            // under walks up the parent chain from child, the child itself included, and is true
            // once it meets parent.
            System.Func<Transform, Transform, bool> under = (child, parent) => { for (Transform t = child; t != null; t = t.parent) if (t == parent) return true; return false; };
            // Components inside the thing, or containing it, are not counted as neighbours.
            System.Func<Component, bool> other = c => !under(c.transform, thing.transform) && !under(thing.transform, c.transform);
            System.Func<Component, float> from = c => Mathf.Abs(c.transform.position.x - x);
            // Only x distances count, and inactive components are included. For example, a thing
            // at x 10 with an enemy at 17.5 is 7.5 away, under 8, so it is not alone.
            return !room.GetComponentsInChildren<Enemy>(true).Any(e => other(e) && from(e) < 8f)
                && !room.GetComponentsInChildren<FlyingBehaviour>(true).Any(f => other(f) && from(f) < 7f)
                && !room.GetComponentsInChildren<Trap>(true).Any(t => other(t) && !(t is FlyingBehaviour) && t.GetComponentInParent<PickupItem>(true) == null && from(t) < 4f)
                && !room.GetComponentsInChildren<SpecialItem>(true).Any(i => other(i) && (i is TrapItemMouseTrap || i is TrapItemRake || i is TrapItemExplosivePlant || i is TrapItemBananaPeel) && from(i) < 0.5f);
        }

        /// <summary>
        /// The hero meets the component alone where StandBefore puts him: no monster is in its room, and a floor of the level of
        /// the room's entrance runs under it (not a gap, not the stairs to the next floor up, not a floor up them).
        /// </summary>
        protected static bool OnTheEntranceFloorAlone(Component c)
        {
            Room room = c.GetComponentInParent<Room>(true);
            // The element holding c must share the entrance element's layer and must not be
            // BigStairs. No enemy may be in the room, even an inactive one, and a floor must run
            // under c.
            LevelElement element = room.LevelElements.First(e => e.GetComponentsInChildren<Transform>(true).Contains(c.transform));
            return element.Layer == room.LevelElements[0].Layer && element.ElementType != LevelElementType.BigStairs
                && room.GetComponentInChildren<Enemy>(true) == null && FloorUnder(room, c.transform.position.x);
        }

        /// <summary>A floor of the level of the room's entrance runs under x (the hero put there stands, not over a gap).</summary>
        protected static bool FloorUnder(Room room, float x)
        {
            float y = room.LevelElements[0].transform.position.y;
            // A floor is a non-trigger Ground collider whose top lies within 0.1 of the entrance
            // element's y and reaches more than 0.5 past x on each side. For example, at x 3 a
            // floor from 2.8 to 5 fails, because 2.8 is not below 2.5.
            return room.GetComponentsInChildren<Collider2D>(true).Any(f => f.gameObject.layer == Prefabs.Layers.Ground && !f.isTrigger
                && f.bounds.min.x < x - 0.5f && f.bounds.max.x > x + 0.5f && Mathf.Abs(f.bounds.max.y - y) < 0.1f);
        }

        /// <summary>The component's room has a floor from end to end without a gap (a character running through it ends at its far
        /// wall, not down a pit).</summary>
        protected static bool NoGapInItsRoom(Component c)
        {
            Room room = c.GetComponentInParent<Room>(true);
            float y = room.LevelElements[0].transform.position.y;
            // Entrance-level floors are sorted by their left edge; if none exist, floors[0]
            // throws.
            Bounds[] floors = room.GetComponentsInChildren<Collider2D>(true).Where(f => f.gameObject.layer == Prefabs.Layers.Ground && !f.isTrigger && Mathf.Abs(f.bounds.max.y - y) < 0.1f)
                .Select(f => f.bounds).OrderBy(b => b.min.x).ToArray();
            float reach = floors[0].max.x;
            foreach (Bounds floor in floors)
            {
                // A floor that starts more than 0.05 past the reach so far leaves a gap. For
                // example, [0,4] then [4.03,8] passes, while [0,4] then [4.2,8] fails.
                if (floor.min.x > reach + 0.05f) return false;
                reach = Mathf.Max(reach, floor.max.x);
            }
            return true;
        }

        /// <summary>Holds MoveLeft or MoveRight towards x until the condition holds.</summary>
        protected void WalkTowards(float x, System.Func<bool> condition, string what)
        {
            var input = Rewired.ReInput.players.GetPlayer(0);
            // The direction is chosen once, from the current position: a player exactly at x moves
            // right.
            int action = x < m_player.transform.position.x ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            input.Hold(action);
            RunUntil(condition, 600, what);
            input.Release(action);
        }

        /// <summary>Puts the player on the floor a few units before x (on the room entrance's side, or on the side given: +1 right
        /// of x, -1 left of it) and returns the move action towards x.</summary>
        protected string StandBefore(Room room, float x, float distance, float side = 0f)
        {
            // By default he stands on the entrance side: an entrance right of x gives +1.
            // Mathf.Sign returns 1 for 0, so an x equal to the entrance's also puts him on the
            // right.
            if (side == 0f) side = Mathf.Sign(room.LevelElements[0].transform.position.x - x);
            m_player.transform.position = new Vector3(x + side * distance, room.LevelElements[0].transform.position.y + 0.1f, m_player.transform.position.z);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player lands before the trap");
            // A player placed right of x must move left to reach it, and one placed left must move
            // right.
            return side > 0 ? "MoveLeft" : "MoveRight";
        }
    }
}
