// The tower after its first segment: Dungeon 2, which SegmentManager builds when the player first enters the exit room
// of Dungeon 1, and the elements that join and fill it: the segment end (a gap whose StartNewSegmentTrigger drops the
// player into the next segment), stairs that lead into a deeper depth layer (two LayerSwitches and a
// RuleDepthLayerIncrement) and a gap element with a rule that no gap follows it; its second floor's hub, which the
// generator builds with Evelius's stairs. Blank placeholder art throughout.
// Dungeon 3 and 4 are built the same way; Dungeon 4 has one floor, whose exit room ends in the door to the tower's
// exit room (SegmentManager.m_exitRooms: its doors lead to the village and the cave). Every dungeon holds the doors
// onto and off the balcony, which SegmentManager places in the dungeon it draws and the one two higher. The demo's
// tower ends with Dungeon 2. Dungeon 3 holds the special rooms (Prefabs.Unique.cs).
using System.Collections.Generic;
using LuckyTower.Evelius;
using LuckyTower.LevelLayers;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The camera size and music of Dungeon 2's hub (Room.EnterRoom sets them).</summary>
        public const float SegmentHubCamSize = 7f;
        /// <summary>
        /// FurtherDungeonConfigLists copies both constants onto the hub room's overrides, so
        /// changing either one changes the hub of every further dungeon.
        /// </summary>
        public const AudioManager.MusicTypes SegmentHubMusic = AudioManager.MusicTypes.DungeonMusic;

        /// <summary>The config lists of Dungeon 2 to 4 (Evelius's settings shared with Dungeon 1); the demo's tower ends with Dungeon 2.
        /// Dungeon 2 has two unique rooms, the riddle master's and the gambler's; Dungeon 3 two more (Prefabs.Unique).</summary>
        static List<ConfigList> FurtherDungeonConfigLists(EveliusSettings evelius, bool demo, ItemLibrary items)
        {
            // One hub room is built and handed to every pass of the loop below, so all further
            // dungeons share this object, and the camera size and music set on it next hold for
            // each of them.
            Room hub = HubRoom("SegmentHub");
            Kit.Set(hub, "m_overrideCamsize", SegmentHubCamSize);
            Kit.Set(hub, "m_roomMusic", SegmentHubMusic);
            // The riddle and gambler rooms are built once, before the loop, so Dungeon 2's and
            // Dungeon 3's unique lists point at the same room objects rather than separate copies.
            Room riddleRoom = RiddleRoom(items);   // Prefabs.Riddle.cs
            Room gamblerRoom = GamblerRoom(items);   // Prefabs.Gambler.cs
            // These Evelius setup calls run once on the shared settings before any configuration
            // exists; every configuration later stores a reference to this same EveliusSettings,
            // and AddSpecialItems rewrites its item lists on each pass with the same contents.
            EveliusChests(evelius);   // Prefabs.Chests.cs
            EveliusHourglass(evelius, items);   // Prefabs.Evelius.cs
            EveliusItems(evelius, items);
            var lists = new List<ConfigList>();
            // The loop steps through the TowerSegment enum by increment, so every enum value from
            // DungeonTwo up to the bound gets a pass. With demo true the bound equals the start,
            // and only Dungeon 2's list is produced; otherwise the lists come back in loop order.
            for (var segment = SegmentManager.TowerSegment.DungeonTwo; segment <= (demo ? SegmentManager.TowerSegment.DungeonTwo : SegmentManager.TowerSegment.DungeonFour); segment++)
            {
                // Each pass builds a fresh configuration that the Add calls then fill; AddSleeper,
                // for one, returns at once unless the segment is Dungeon 3.
                SegmentConfiguration config = FurtherDungeonConfiguration(segment, hub, evelius, items);
                AddSpecialItems(config, evelius, items);   // Prefabs.SpecialItems.cs
                AddPotionPuzzles(segment, config, items);   // Prefabs.Cauldron.cs
                AddContraptions(config, items);   // Prefabs.Contraptions.cs
                AddSleeper(config, items);   // Prefabs.Sleeper.cs
                if (segment == SegmentManager.TowerSegment.DungeonTwo)
                {
                    // Dungeon 2 first gets a one-room list and a range of (1, 1); three lines down
                    // the gambler's room is appended and the range overwritten with (2, 2), so the
                    // finished list is riddle room, then gambler's room.
                    Kit.Set(config, "m_uniqueRooms", Weighted(riddleRoom));
                    Kit.Set(config, "m_uniqueRoomRange", Vector2Int.one);
                }
                // A unique room comes once a run, and RoomGenerator counts the ones already used against each dungeon's
                // list: Dungeon 3's holds the riddle master's room too.
                if (segment == SegmentManager.TowerSegment.DungeonThree) config.UniqueRooms.Insert(0, new WeightedElement<Room>(riddleRoom));
                // The gambler's room is Dungeon 2's second unique room (Dungeon 3's list holds it too, as it holds the riddle
                // master's); Dungeon 2's rooms hold the strongman's test of strength.
                if (segment == SegmentManager.TowerSegment.DungeonTwo) { config.UniqueRooms.Add(new WeightedElement<Room>(gamblerRoom)); Kit.Set(config, "m_uniqueRoomRange", new Vector2Int(2, 2)); }
                // A fresh strongman element is appended with weight 0.3, after the Add calls above
                // have already filled Dungeon 2's trap list.
                if (segment == SegmentManager.TowerSegment.DungeonTwo) config.TrapElements.Add(new WeightedElement<LevelElement>(StrongmanElement(items), 0.3f));   // Prefabs.Strongman.cs
                // The index is 1, behind the riddle room inserted at 0 above, so Dungeon 3's list
                // starts with riddle, then gambler, then the rooms AddUniqueRooms gave it; the
                // earlier insertion also guarantees the list is long enough for index 1.
                if (segment == SegmentManager.TowerSegment.DungeonThree) config.UniqueRooms.Insert(1, new WeightedElement<Room>(gamblerRoom));
                // The asset name is the enum's string form plus a suffix, for example DungeonTwo
                // gives "DungeonTwoConfigs"; each list holds one weighted configuration, so every
                // dungeon always uses the configuration built on this pass.
                ConfigList list = Kit.Asset<ConfigList>(segment + "Configs");
                Kit.Set(list, "m_configs", Weighted(config));
                lists.Add(list);
            }
            return lists;
        }

        /// <summary>
        /// A dungeon of three floors (Dungeon 4: one; 8 in all, SegmentManager's default total; ending in the door to the tower's exit) whose rooms are made of ledges, gaps and stairs (difficulty 1 each, 4 per room). The
        /// second floor's hub is generated (RoomGenerator, RoomType.HUB): its three doors, the stairs down and, before
        /// them, Evelius's stairs, the vending machines (Prefabs.Chests) and the gate; the locked chest and its key.
        /// Dungeon 3's and 4's rooms are decorated with trap inlets and wall monsters (Prefabs.Decorations).
        /// </summary>
        static SegmentConfiguration FurtherDungeonConfiguration(SegmentManager.TowerSegment segment, Room hub, EveliusSettings evelius, ItemLibrary items)
        {
            // The configuration asset takes the bare segment name ("DungeonThree" and so on),
            // which keeps it apart from the "Configs" list that holds it.
            SegmentConfiguration config = Kit.Asset<SegmentConfiguration>(segment.ToString());
            Kit.Set(config, "m_segment", segment);
            // Dungeon 4 gets a single floor; every other segment gets three.
            Kit.Set(config, "m_floorCount", segment == SegmentManager.TowerSegment.DungeonFour ? 1 : 3);
            Kit.Set(config, "m_minLevelElements", 6);   // the generated hub's doors come at the sixth element at the latest
            // With the increment at 0, every floor keeps the base of 4, and the regular elements
            // below cost 1 each.
            Kit.Set(config, "m_baseDifficuty", 4);
            Kit.Set(config, "m_difficultyIncrement", 0);
            // Unique rooms start switched off; for Dungeon 2 the caller raises the range after
            // this method returns.
            Kit.Set(config, "m_uniqueRoomRange", Vector2Int.zero);
            // Goo starts off for every dungeon; only Dungeon 3 calls AddGoo further down.
            Kit.Set(config, "m_gooChance", 0f);
            // The offset from DungeonOne sets the curve's start. A difference of 1 gives 0.2 and a
            // curve from 0.2 to 0.8. A difference of 3 gives 0.6, and the end is capped by
            // Mathf.Min at 1 instead of 1.2.
            float leastDifficulty = 0.2f * (segment - SegmentManager.TowerSegment.DungeonOne);   // the monsters' equipment rises with the dungeons
            Kit.Set(config, "m_enemyDifficulty", AnimationCurve.Linear(0f, leastDifficulty, 1f, Mathf.Min(1f, leastDifficulty + 0.6f)));
            // The shared hub from the caller is the only floor hub choice, so every floor hub of
            // this dungeon is that one room.
            Kit.Set(config, "m_floorHUBs", Weighted(hub));

            LevelElement end = Element("EndPlatform", true);
            Kit.Set(config, "m_entrances", Weighted(Element("Entrance", true)));
            Kit.Set(config, "m_exits", Weighted(Element("Exit", true)));
            Kit.Set(config, "m_endElements", Weighted(end));
            // Dungeon 4's exit room ends in a door element instead of the falling gap, so after
            // the last dungeon no StartNewSegmentTrigger is placed.
            Kit.Set(config, "m_segmentEnds", Weighted(segment == SegmentManager.TowerSegment.DungeonFour ? Element("TowerExitDoor", true) : SegmentEndGap()));
            // Every dungeon's configuration gets both balcony doors; the dungeon that
            // SegmentManager draws and the one two higher are the ones that use them.
            BalconyDoors(config);
            // The same ThreeDoors object fills both three-doors slots, so a change to it shows up
            // in both.
            LevelElement threeDoors = ThreeDoorsElement();
            Kit.Set(config, "m_threeDoors", Weighted(threeDoors));
            Kit.Set(config, "m_threeDoorsRoomCenter", Weighted(threeDoors));
            Kit.Set(config, "m_hubGateElements", Weighted(HubGateElement()));
            Kit.Set(config, "m_wall", WallElement());
            Kit.Set(config, "m_eveliusSettings", evelius);
            // The stairs are built from the shared settings, so every further dungeon gets its own
            // stairs object tied to the same EveliusSettings.
            Kit.Set(config, "m_eveliusStairs", EveliusStairs(evelius));   // Prefabs.Evelius.cs
            AddChestsAndAutomats(config);   // Prefabs.Chests.cs
            AddCompanionRooms(config);   // Prefabs.Companions.cs

            // The ledge, gap and stairs are built anew on each call, so no two dungeons share
            // these element objects.
            LevelElement ledge = Element("Ledge", false);
            Kit.Set(ledge, "m_difficulty", 1);
            Torch(ledge.transform, new Vector3(0f, 3f, 0.5f));   // Prefabs.LightsOut.cs
            LevelElement gap = Element("Gap", false);
            Kit.Set(gap, "m_difficulty", 1);
            Kit.Set(gap, "m_elementType", LevelElementType.Gap);
            JumpWaypoint(gap);   // Prefabs.Ui.cs
            // This rule sits on the gap itself, with once set. Its private selection is switched
            // to the nested enum's "not" value, which negates the type test against Gap. Because
            // the nested type is found by name through reflection, renaming it makes GetNestedType
            // return null, and Enum.Parse then throws.
            RuleLevelElementType noGap = Kit.Asset<RuleLevelElementType>("NoGapAfterGap");
            noGap.once = true;
            noGap.type = LevelElementType.Gap;
            Kit.Set(noGap, "selection", System.Enum.Parse(typeof(RuleLevelElementType).GetNestedType("typeSelectionEnum", System.Reflection.BindingFlags.NonPublic), "not"));
            Kit.Set(gap, "m_elementRules", new Rule[] { noGap });
            LevelElement stairs = DepthStairs();
            // Weights of 1, 4 and 1 make a gap the likely pick: 4 out of 6, about 67 percent, with
            // ledge and stairs at about 17 percent each, before rules such as the no-gap-after-gap
            // rule remove candidates.
            Kit.Set(config, "m_regularElements", new List<WeightedElement<LevelElement>>
            {
                new WeightedElement<LevelElement>(ledge, 1f),
                new WeightedElement<LevelElement>(gap, 4f),
                new WeightedElement<LevelElement>(stairs, 1f),
            });
            // The same stairs object is both a regular element and the big stairs, so changes made
            // in DepthStairs apply to both uses.
            Kit.Set(config, "m_bigStairs", stairs);
            AddLightsOutTrap(config);   // Prefabs.LightsOut.cs
            AddHammerGuyWalls(segment, config, items);   // Prefabs.HammerGuy.cs
            AddPowderKeg(segment, config);   // Prefabs.PowderKeg.cs
            AddBridges(config);   // Prefabs.Bridges.cs
            AddHazards(config);   // Prefabs.Hazards.cs
            AddStompers(config);   // Prefabs.Stompers.cs
            AddParkourGap(config);   // Prefabs.Parkour.cs
            // Goo, the floor sign and the extra unique rooms go only into Dungeon 3.
            if (segment == SegmentManager.TowerSegment.DungeonThree) AddGoo(config);   // Prefabs.Goo.cs
            if (segment == SegmentManager.TowerSegment.DungeonThree) AddFloorSign(config);   // Prefabs.FloorSign.cs
            if (segment == SegmentManager.TowerSegment.DungeonThree) AddUniqueRooms(config);   // Prefabs.Unique.cs
            // Dungeon 2 gets no decorations and no enemies; Dungeon 3 and 4 get both.
            if (segment != SegmentManager.TowerSegment.DungeonTwo) AddDecorations(config);   // Prefabs.Decorations.cs
            if (segment != SegmentManager.TowerSegment.DungeonTwo) AddEnemies(config);   // Prefabs.Enemies.cs
            // Critters go into every further dungeon.
            AddCritters(config);   // Prefabs.Critters.cs
            return config;
        }

        /// <summary>
        /// The end elements of the rooms that lead onto the balcony (in the dungeon SegmentManager draws) and off it (two
        /// dungeons higher): each is a door itself, as SegmentManager looks the door up in the element (GetComponentInChildren)
        /// also while its room is inactive, when only the element's own object is searched.
        /// </summary>
        static void BalconyDoors(SegmentConfiguration config)
        {
            Kit.Set(config, "m_balconyEntrance", BalconyDoorElement("BalconyEntrance"));
            Kit.Set(config, "m_balconyExit", BalconyDoorElement("BalconyExit"));
        }

        static LevelElement BalconyDoorElement(string name)
        {
            LevelElement element = Element(name, false);
            DoorOn(element.transform);
            return element;
        }

        /// <summary>The room that Dungeon 4's last door leads into (SegmentManager.m_exitRooms): its entrance door on the left, and
        /// three exit doors: [0] to the village, [1] a second, [2] into the cave.</summary>
        static Room TowerExitRoom()
        {
            // HubShell hands back the parent under which the doors are placed.
            Room room = HubShell("TowerExit", out Transform elements);
            Kit.Set(room, "m_roomType", RoomType.Exit);
            Kit.Set(room, "m_entranceDoor", DoorObject("Entrance", elements, new Vector3(-8f, 0f, 0f)));
            var exits = new List<Door>();
            // The exit doors sit at x = -2, 2 and 6 (that is, -2 + 4·i), right of the entrance at
            // -8. Their list index is their order from the left, so [0] is the leftmost door.
            for (int i = 0; i < 3; i++) exits.Add(DoorObject("Exit" + (i + 1), elements, new Vector3(-2f + 4f * i, 0f, 0f)));
            Kit.Set(room, "m_exitDoors", exits);
            return room;
        }

        /// <summary>Dungeon 4's ceiling piece and the line below it (RoomGenerator.SpawnCeiling): blank sprites.</summary>
        static GameObject CeilingPiece(string name, Vector2 size)
        {
            GameObject root = Kit.Prefab(name);
            root.AddComponent<SpriteRenderer>().sprite = KitArt.Blank;
            // The size is applied as the transform's scale, not to the sprite, so the blank sprite
            // is stretched by size.x and size.y.
            root.transform.localScale = new Vector3(size.x, size.y, 1f);
            return root;
        }

        /// <summary>A generated hub's three doors, on a floor three elements wide.</summary>
        static LevelElement ThreeDoorsElement()
        {
            LevelElement element = Element("ThreeDoors", false);
            // In and out points at ±1.5 element widths put the joints at the edges of a floor
            // three widths wide, centred on the element.
            Kit.Set(element, "m_inPoint", new Vector2(-1.5f * c_elementWidth, 0f));
            Kit.Set(element, "m_outPoint", new Vector2(1.5f * c_elementWidth, 0f));
            // The element must already have a "Floor" child with a BoxCollider2D; if it is
            // missing, Find or GetComponent yields null and this line throws.
            element.transform.Find("Floor").GetComponent<BoxCollider2D>().size = new Vector2(3f * c_elementWidth, 1f);
            // The doors sit at -1, 0 and +1 element widths, one in the middle of each third of the
            // floor.
            for (int i = 0; i < 3; i++) DoorObject("Door" + (i + 1), element.transform, new Vector3((i - 1) * c_elementWidth, 0f, 0f));
            HubRoomChecks(element.transform);   // Prefabs.Companions.cs
            return element;
        }

        /// <summary>The generated hub's gate: a lever (hit, it locks the hub's entrance) and the floor sign's decoration.</summary>
        static LevelElement HubGateElement()
        {
            LevelElement element = Element("HubGate", false);
            LeverObject(element.transform, new Vector3(-1f, 0f, 0f));
            // The floor sign's art child gets only a Decoration component; the lever at x = -1 is
            // the gate's working part.
            KitArt.Child("FloorSign", element.transform, new Vector3(1f, 2f, 0f)).gameObject.AddComponent<Decoration>();
            return element;
        }

        /// <summary>The end of a segment's exit room: a floor, then a gap whose trigger takes the player to the next segment.</summary>
        static LevelElement SegmentEndGap()
        {
            // The segment end is built from a bare prefab rather than through Element, so it sets
            // its own points and direction below.
            GameObject root = Kit.Prefab("SegmentEnd");
            LevelElement element = root.AddComponent<LevelElement>();
            Kit.Set(element, "m_inPoint", new Vector2(-4f, 0f));
            Kit.Set(element, "m_outPoint", new Vector2(4f, 0f));
            Kit.Set(element, "m_elementDirection", ElementDirection.Any);
            // The floor is centred at x = -2 and is 4 wide, so it covers -4 to 0, from the in
            // point to the middle; past x = 0 there is no ground.
            Ground("Floor", root.transform, new Vector2(4f, 1f), new Vector3(-2f, -0.5f, 0f));
            KitArt.SpriteChild("FloorArt", root.transform, new Vector2(4f, 1f), new Vector3(-2f, -0.5f, 0f));
            // The trigger is centred at (1.5, -3) and measures 3 by 2, so it covers x 0 to 3 and y
            // -4 to -2, below floor level: a player who walks off the floor's edge falls through
            // it.
            Transform gap = KitArt.Child("Gap", root.transform, new Vector3(1.5f, -3f, 0f));
            var trigger = gap.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(3f, 2f);
            // StartNewSegmentTrigger sits on the same object as the trigger collider, so it fires
            // for that collider.
            gap.gameObject.AddComponent<StartNewSegmentTrigger>();
            return element;
        }

        /// <summary>Stairs into the next depth layer: a floor with a LayerSwitch at either end (RoomGenerator gives them the
        /// room's layer and the one below), a railing that is solid only while the player is on its layer or above, and
        /// the rule that puts the elements after it one depth layer deeper.</summary>
        static LevelElement DepthStairs()
        {
            LevelElement element = Element("Stairs", false);
            Kit.Set(element, "m_difficulty", 1);
            Kit.Set(element, "m_elementType", LevelElementType.BigStairs);
            // The outline of its floor, where RoomGenerator starts the shape over the deeper layer.
            var outline = element.transform.Find("Floor").gameObject.AddComponent<EdgeCollider2D>();
            // The outline is a single edge across the element's width at height 0.5.
            outline.points = new[] { new Vector2(-c_elementWidth / 2f, 0.5f), new Vector2(c_elementWidth / 2f, 0.5f) };
            for (int i = 0; i < 2; i++)
            {
                // Its pivot in the floor, under what lies on it (LayerManager counts the switches above a thing for its layer).
                Transform t = KitArt.Child(i == 0 ? "SwitchUpper" : "SwitchLower", element.transform, new Vector3(i == 0 ? -2f : 2f, -0.5f, 0f));
                var trigger = t.gameObject.AddComponent<BoxCollider2D>();
                trigger.isTrigger = true;
                trigger.size = new Vector2(0.5f, 2f);
                trigger.offset = new Vector2(0f, 1.5f);
                t.gameObject.AddComponent<LayerSwitch>();
            }
            Transform railing = KitArt.Child("Railing", element.transform, new Vector3(0f, 4f, 0f));
            // The railing sits 4 above the floor on the Ground layer, so it blocks like ground
            // while its collider is active.
            railing.gameObject.layer = Layers.Ground;
            var railingCollider = railing.gameObject.AddComponent<BoxCollider2D>();
            railingCollider.size = new Vector2(c_elementWidth, 0.2f);
            ObjectLayerSet layerSet = railing.gameObject.AddComponent<ObjectLayerSet>();
            Kit.Set(layerSet, "activeCollider", railingCollider);
            // ObjectLayerSet controls the railing collider and switches it off when the railing is
            // higher than the player.
            Kit.Set(layerSet, "deactivateColliderIfHigherThanPlayer", true);
            RuleDepthLayerIncrement deeper = Kit.Asset<RuleDepthLayerIncrement>("DepthLayerIncrement");
            // The depth rule fires once, so a single stairs element lowers the elements after it
            // by one layer.
            deeper.once = true;
            Kit.Set(element, "m_elementRules", new Rule[] { deeper });
            return element;
        }
    }
}
