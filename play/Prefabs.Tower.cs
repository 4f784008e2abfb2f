// The tower's content for MasterScene: one segment configuration and the fewest room templates that SegmentManager
// and RoomGenerator need to build the first segment for a seed (a start hub with three doors; entrance, platform,
// end and exit elements; a wall), each with blank placeholder art and the colliders the player walks on.
using System.Collections.Generic;
using LuckyTower.Evelius;
using LuckyTower.Utilities;
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The layers that the scenes' colliders use (names as the game's code asks for them).</summary>
        public static class Layers
        {
            /// <summary>
            /// Fixed numbers that the builders below put on colliders; Name pairs each one with its
            /// name.
            /// </summary>
            public const int Ground = 8, Player = 9, Door = 10, Wall = 11, Items = 12, OneWayPlatforms = 13, Room = 14;

            /// <summary>
            /// Assigns each of these numbers its name, so code that asks for a layer by name gets
            /// these numbers.
            /// </summary>
            public static void Name()
            {
                LayerMask.SetLayerName(Ground, "Ground");
                LayerMask.SetLayerName(Player, "Player");
                LayerMask.SetLayerName(Door, "Door");
                LayerMask.SetLayerName(Wall, "Wall");
                LayerMask.SetLayerName(Items, "Items");
                LayerMask.SetLayerName(OneWayPlatforms, "OneWayPlatforms");
                LayerMask.SetLayerName(Room, "Room");
            }
        }

        /// <summary>
        /// An element's width: in and out points at ±3 and a floor 6 wide. The aiming stomper's
        /// detection box also takes this width.
        /// </summary>
        const float c_elementWidth = 6f;
        /// <summary>
        /// The room's height: the bounds are 8 high from y 0, and the hub walls are the same
        /// height.
        /// </summary>
        const float c_roomHeight = 8f;

        /// <summary>The SegmentManager prefab with its RoomGenerator, the content of the first segment (Dungeon 1, one floor),
        /// of the further dungeons and the tower's exit (Prefabs.Segments; Dungeon 2's unique room holds one of the items), the
        /// balcony and the lair (Prefabs.Balcony), the cave (Prefabs.Cave).</summary>
        public static SegmentManager SegmentManagerPrefab(int seed, bool demo, ItemLibrary items)
        {
            // Everything is built inside the using block, whose object is disposed when the method
            // leaves it, including through the return below.
            using (EngineLoop.BuildingAssets())
            {
                SegmentConfiguration config = DungeonOneConfiguration();
                ConfigList configList = Kit.Asset<ConfigList>("DungeonOneConfigs");
                // The Dungeon 1 list holds just this one configuration.
                Kit.Set(configList, "m_configs", new List<WeightedElement<SegmentConfiguration>> { new WeightedElement<SegmentConfiguration>(config) });

                GameObject generatorObject = Kit.Prefab("RoomGenerator");
                RoomGenerator generator = generatorObject.AddComponent<RoomGenerator>();
                // Rooms are generated from this template, made with startRoom false.
                Kit.Set(generator, "m_roomPrefab", RoomTemplate("Room", false));
                Kit.Set(generator, "m_companionSettings", CompanionSettingsAsset(items));
                Kit.Set(generator, "m_segFourCeiling", CeilingPiece("SegFourCeiling", new Vector2(8f, 1f)));
                Kit.Set(generator, "m_segFourLine", CeilingPiece("SegFourLine", new Vector2(1f, 0.1f)));
                Kit.Set(generator, "m_endgameSpawn", EndgameSpawnElements());   // Prefabs.Endgame.cs

                GameObject managerObject = Kit.Prefab("SegmentManager");
                SegmentManager manager = managerObject.AddComponent<SegmentManager>();
                Kit.Set(manager, "m_roomGenerator", generator);
                // Dungeon 1's list comes first, then the further dungeons' lists, which share this
                // configuration's EveliusSettings.
                var configLists = new List<ConfigList> { configList };
                configLists.AddRange(FurtherDungeonConfigLists(config.EveliusSettings, demo, items));
                Kit.Set(manager, "m_configLists", configLists);
                // The top of the tower uses the same Dungeon 1 configuration.
                Kit.Set(manager, "m_topOfTowerConfig", config);
                Kit.Set(manager, "m_caveConfiguration", CaveConfigurationAsset());   // Prefabs.Cave.cs
                Kit.Set(manager, "m_exitRooms", Weighted(TowerExitRoom()));
                Kit.Set(manager, "m_balconyPrefab", BalconyPrefab(items));   // Prefabs.Balcony.cs
                Kit.Set(manager, "m_labTransitionRooms", Weighted(LairTransitionRoom()));
                Kit.Set(manager, "m_totalFloorCount", demo ? 4 : 8);   // Dungeon 1 one floor, Dungeon 2 and 3 three, Dungeon 4 one
                // With m_useSeed on, the seed passed in is the one stored.
                Kit.Set(manager, "m_useSeed", true);
                Kit.Set(manager, "m_seed", seed);
                return manager;
            }
        }

        /// <summary>Dungeon 1 with one floor: the start hub, then rooms of entrance + one platform + end element between two walls.</summary>
        static SegmentConfiguration DungeonOneConfiguration()
        {
            SegmentConfiguration config = Kit.Asset<SegmentConfiguration>("DungeonOne");
            Kit.Set(config, "m_segment", LuckyTower.SegmentManager.TowerSegment.DungeonOne);
            Kit.Set(config, "m_floorCount", 1);
            // The base difficulty and its increment are 0, the unique room range is zero, the goo
            // chance is 0, and the enemy difficulty curve has no keys.
            Kit.Set(config, "m_baseDifficuty", 0);
            Kit.Set(config, "m_difficultyIncrement", 0);
            Kit.Set(config, "m_uniqueRoomRange", Vector2Int.zero);
            Kit.Set(config, "m_gooChance", 0f);
            Kit.Set(config, "m_enemyDifficulty", new AnimationCurve());
            Kit.Set(config, "m_floorHUBs", Weighted(StartHub()));

            // The entrance, exit and end element each get a door in the middle; the platform has
            // none.
            LevelElement entrance = Element("Entrance", true);
            LevelElement exit = Element("Exit", true);
            LevelElement end = Element("EndPlatform", true);
            LevelElement platform = Element("Platform", false);
            Kit.Set(config, "m_entrances", Weighted(entrance));
            Kit.Set(config, "m_exits", Weighted(exit));
            Kit.Set(config, "m_endElements", Weighted(end));
            Kit.Set(config, "m_regularElements", Weighted(platform));
            Kit.Set(config, "m_segmentEnds", Weighted(SegmentEndGap()));
            // The one platform element also fills both three-door slots.
            Kit.Set(config, "m_threeDoors", Weighted(platform));
            Kit.Set(config, "m_threeDoorsRoomCenter", Weighted(platform));
            Kit.Set(config, "m_wall", WallElement());
            BalconyDoors(config);   // Prefabs.Segments.cs

            EveliusSettings evelius = Kit.Asset<EveliusSettings>("EveliusSettings");
            // A mood range of zero.
            Kit.Set(evelius, "m_moodRange", Vector2Int.zero);
            Kit.Set(config, "m_eveliusSettings", evelius);
            AddEvelius(config, evelius);   // Prefabs.Evelius.cs
            // AddItems, AddTraps and AddCharacters are partial void methods, so a call to one that
            // has no body in any part of the class compiles to nothing.
            AddItems(config);
            AddTraps(config);
            AddCharacters(config);
            return config;
        }

        // The segment's content beside its rooms, each built in its own file (Prefabs.Items, Prefabs.Traps, Prefabs.Characters).
        static partial void AddItems(SegmentConfiguration config);
        static partial void AddTraps(SegmentConfiguration config);
        static partial void AddCharacters(SegmentConfiguration config);

        /// <summary>
        /// Wraps one element in a one-item list, with WeightedElement's own default weight.
        /// </summary>
        static List<WeightedElement<T>> Weighted<T>(T element)
        {
            return new List<WeightedElement<T>> { new WeightedElement<T>(element) };
        }

        /// <summary>A Room template: trigger bounds, composite collider, element parent, four black borders, depth shapes.</summary>
        static Room RoomTemplate(string name, bool startRoom) => RoomTemplate<Room>(name, startRoom);

        /// <summary>A room template whose room is of the given kind (a head room, Prefabs.HeadRooms.cs).</summary>
        static T RoomTemplate<T>(string name, bool startRoom) where T : Room
        {
            GameObject root = Kit.Prefab(name);
            root.layer = Layers.Room;
            T room = root.AddComponent<T>();
            // Worked: 20 by 8 with its middle 4 up, the bounds run from x -10 to 10 and from the
            // floor at 0 to 8.
            var bounds = root.AddComponent<BoxCollider2D>();
            bounds.isTrigger = true;
            bounds.size = new Vector2(20f, c_roomHeight);
            bounds.offset = new Vector2(0f, c_roomHeight / 2f);
            // The camera bounds (CameraManager's confiner): the composite of the room's bounds box, on a static body.
            root.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
            var composite = root.AddComponent<CompositeCollider2D>();
            composite.isTrigger = true;
            // usedByComposite folds the bounds box into the composite, which is a trigger too.
            bounds.usedByComposite = true;
            Transform elements = KitArt.Child("LevelElements", root.transform);
            // The borders go into the array in the order of these names (top, bottom, right,
            // left), and Room gets them in that order.
            var borders = new SpriteRenderer[4];
            string[] borderNames = { "BorderTop", "BorderBottom", "BorderRight", "BorderLeft" };
            for (int i = 0; i < 4; i++) borders[i] = KitArt.SpriteChild(borderNames[i], root.transform, Vector2.one);
            VertexShape depthBg = KitArt.Child("DepthBg", root.transform).gameObject.AddComponent<VertexShape>();
            VertexShape depthFg = KitArt.Child("DepthFg", root.transform).gameObject.AddComponent<VertexShape>();
            // The start room's random decorations: EnableRandomObject shows one of them on Start and one more when
            // the player first leaves (each drawn from the list and taken out of it).
            EnableRandomObject randomObject = root.AddComponent<EnableRandomObject>();
            // Two decorations at x -3 and 3, 4 up and 0.5 back, inactive until one is picked.
            var decorations = new List<WeightedElement<GameObject>>();
            for (int i = 0; i < 2; i++)
            {
                GameObject decoration = KitArt.SpriteChild("Decoration" + (i + 1), root.transform, Vector2.one, new Vector3(-3f + 6f * i, 4f, 0.5f)).gameObject;
                decoration.SetActive(false);
                decorations.Add(new WeightedElement<GameObject>(decoration));
            }
            Kit.Set(randomObject, "m_objects", decorations);

            Kit.Set(room, "m_levelElementParent", elements);
            Kit.Set(room, "m_collider", bounds);
            Kit.Set(room, "m_compositeCollider", composite);
            Kit.Set(room, "m_borders", borders);
            Kit.Set(room, "m_depthBgShape", depthBg);
            Kit.Set(room, "m_depthFgShape", depthFg);
            return room;
        }

        /// <summary>The start hub (the player's first room): a floor 20 units wide at y 0 with three doors, at the world origin.</summary>
        static Room StartHub()
        {
            return HubRoom("StartHub");
        }

        /// <summary>A hub room: a floor 20 units wide at y 0 with three doors, a painting and a hideout.</summary>
        static Room HubRoom(string name)
        {
            Room hub = HubShell(name, out Transform elements);
            // Doors at -6, 0 and 6, 6 apart on the 20-wide floor.
            DoorObject("Door1", elements, new Vector3(-6f, 0f, 0f));
            DoorObject("Door2", elements, new Vector3(0f, 0f, 0f));
            DoorObject("Door3", elements, new Vector3(6f, 0f, 0f));
            // The painting and hideout sit at ±8.5, between the outer doors and the walls at
            // ±10.5.
            Painting(elements, new Vector3(-8.5f, 0f, 0f));   // Prefabs.Ui.cs
            HideOutObject(elements, new Vector3(8.5f, 0f, 0f));   // Prefabs.HideOut.cs
            return hub;
        }

        /// <summary>
        /// A room of the HUB type without doors: the room template with a floor 20 units wide at y 0 (and its art) among
        /// its level elements (elements: their parent) and the walls at both ends.
        /// </summary>
        static Room HubShell(string name, out Transform elements)
        {
            Room room = RoomTemplate(name, true);
            Kit.Set(room, "m_roomType", RoomType.HUB);
            // Kit.Get returns the element parent set in RoomTemplate, cast back to a Transform, so
            // the floor goes among the level elements.
            elements = (Transform)Kit.Get(room, "m_levelElementParent");
            // Worked: 1 high and centred at -0.5, the floor's top is at y 0.
            Ground("Floor", elements, new Vector2(20f, 1f), new Vector3(0f, -0.5f, 0f));
            KitArt.SpriteChild("FloorArt", elements, new Vector2(20f, 1f), new Vector3(0f, -0.5f, 0f));
            // Ground puts the box on the ground layer, and this line then moves it to the wall
            // layer. Worked: 1 wide at ±10.5, each wall spans from 10 to 11 out, just outside the
            // bounds' ±10, and 8 high with its middle at 4.
            Ground("WallLeft", room.transform, new Vector2(1f, c_roomHeight), new Vector3(-10.5f, c_roomHeight / 2f, 0f)).gameObject.layer = Layers.Wall;
            Ground("WallRight", room.transform, new Vector2(1f, c_roomHeight), new Vector3(10.5f, c_roomHeight / 2f, 0f)).gameObject.layer = Layers.Wall;
            return room;
        }

        /// <summary>A solid box on the ground layer.</summary>
        static BoxCollider2D Ground(string name, Transform parent, Vector2 size, Vector3 localPosition)
        {
            // The box is not a trigger and has no offset, so it is a solid box centred on
            // localPosition.
            Transform t = KitArt.Child(name, parent, localPosition);
            t.gameObject.layer = Layers.Ground;
            var box = t.gameObject.AddComponent<BoxCollider2D>();
            box.size = size;
            return box;
        }

        /// <summary>A door standing on the floor at localPosition: trigger on the door layer, Animator, its centre 1.5 up.</summary>
        static Door DoorObject(string name, Transform parent, Vector3 localPosition)
        {
            // Makes the child at localPosition, and DoorOn adds all its parts.
            return DoorOn(KitArt.Child(name, parent, localPosition));
        }

        /// <summary>The door's parts (trigger, Animator, Door, centre, art) on the object t.</summary>
        static Door DoorOn(Transform t)
        {
            // Worked: 2.5 high with its middle 1.25 up, the trigger stands from the door's foot to
            // 2.5, and the art matches it at z 0.1.
            t.gameObject.layer = Layers.Door;
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(1.5f, 2.5f);
            trigger.offset = new Vector2(0f, 1.25f);
            // The animator is added with no controller.
            t.gameObject.AddComponent<Animator>();
            Door door = t.gameObject.AddComponent<Door>();
            door.DoorCenter = KitArt.Child("DoorCenter", t, new Vector3(0f, 1.5f, 0f));
            KitArt.SpriteChild("DoorArt", t, new Vector2(1.5f, 2.5f), new Vector3(0f, 1.25f, 0.1f));
            // Its light, which comes on while the room's lights are out (DoorLightEvents, one of the room's ILightsOutHandlers).
            Transform light = KitArt.Child("DoorLight", t, new Vector3(0f, 1.5f, 0f));
            // A Universal Render Pipeline 2D light on the DoorLight child, 1.5 up like the door's
            // centre.
            light.gameObject.AddComponent<UnityEngine.Rendering.Universal.Light2D>();
            t.gameObject.AddComponent<DoorLightEvents>().DoorLightObject = light.gameObject;
            return door;
        }

        /// <summary>A level element 6 units wide: a floor from its in point to its out point, and a door in its middle if asked.</summary>
        static LevelElement Element(string name, bool withDoor)
        {
            GameObject root = Kit.Prefab(name);
            LevelElement element = root.AddComponent<LevelElement>();
            // Worked: in at (-3, 0) and out at (3, 0), 6 apart along the floor line.
            Kit.Set(element, "m_inPoint", new Vector2(-c_elementWidth / 2f, 0f));
            Kit.Set(element, "m_outPoint", new Vector2(c_elementWidth / 2f, 0f));
            Kit.Set(element, "m_elementDirection", ElementDirection.Any);
            // The floor is 6 wide with its top at 0, running from the in point to the out point.
            Ground("Floor", root.transform, new Vector2(c_elementWidth, 1f), new Vector3(0f, -0.5f, 0f));
            KitArt.SpriteChild("FloorArt", root.transform, new Vector2(c_elementWidth, 1f), new Vector3(0f, -0.5f, 0f));
            // The door stands at the element's origin, in its middle.
            if (withDoor) DoorObject("Door", root.transform, Vector3.zero);
            return element;
        }

        /// <summary>The wall closing a room at either end.</summary>
        static LevelElement WallElement()
        {
            GameObject root = Kit.Prefab("Wall");
            LevelElement element = root.AddComponent<LevelElement>();
            // In and out are both at zero, so the wall takes up no length between elements.
            Kit.Set(element, "m_inPoint", Vector2.zero);
            Kit.Set(element, "m_outPoint", Vector2.zero);
            // The wall piece stacks copies of itself upwards (Wall.HandleWalls) until it meets a border or its count.
            // RoomGenerator stands the wall 5.63 above the room's floor: the piece reaches down to the floor and up to
            // where HandleWalls puts the next copy (3.6 up; UpdateCollider lengthens this collider by that for each copy).
            Transform piece = KitArt.Child("Wall", root.transform);
            piece.gameObject.layer = Layers.Wall;
            Wall wall = piece.gameObject.AddComponent<Wall>();
            var itemCollider = piece.gameObject.AddComponent<BoxCollider2D>();
            // Worked: the height is 5.63 + 3.6 = 9.23 and the offset (3.6 - 5.63) / 2 = -1.015, so
            // the box runs from -1.015 - 4.615 = -5.63 to -1.015 + 4.615 = 3.6.
            itemCollider.size = new Vector2(1f, 5.63f + 3.6f);
            itemCollider.offset = new Vector2(0f, (3.6f - 5.63f) / 2f);
            // The art takes the collider's size and offset.
            KitArt.SpriteChild("WallArt", piece, itemCollider.size, itemCollider.offset);
            GameObject masking = KitArt.Child("Masking", piece).gameObject;
            masking.SetActive(false);
            // Masking and fade start inactive, and the Wall holds both.
            GameObject fade = KitArt.Child("Fade", piece).gameObject;
            fade.SetActive(false);
            Kit.Set(wall, "m_wallMasking", masking);
            Kit.Set(wall, "m_fade", fade);
            // Front and back sit half a unit either side of the piece, at the edges of its 1-wide
            // collider.
            Kit.Set(wall, "m_front", KitArt.Child("Front", piece, new Vector3(-0.5f, 0f, 0f)));
            Kit.Set(wall, "m_back", KitArt.Child("Back", piece, new Vector3(0.5f, 0f, 0f)));
            Kit.Set(wall, "m_itemCollider", itemCollider);
            // The Wall names its own component as m_wallPrefab, the piece it stacks copies of.
            Kit.Set(wall, "m_wallPrefab", wall);
            return element;
        }
    }
}
