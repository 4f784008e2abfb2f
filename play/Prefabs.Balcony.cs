// The balcony and the lair (SegmentManager.m_balconyPrefab, m_labTransitionRooms): the balcony room with its
// BalconyGenerator and the pieces it lays out (the entrance balcony, the sword window, the lair tower, windows and their
// connections, balconies and glasshouses with a door each, the exit balconies whose door stands in a
// BalconyDepthSwitch), the lair's rooms behind the tower door (a death-trap room, Evelius's lair, limbo with Evelius's
// heart: Prefabs.Endgame) and the transition room between the balcony, Evelius's lair and the top of the dungeon two
// higher. Blank placeholder art.
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The balcony prefab: a room of the Balcony type with its generator and the fixed exit door (ExitDoors[0] until the exit balcony's door takes its place).</summary>
        static BalconyGenerator BalconyPrefab(ItemLibrary items)
        {
            // The room starts from the shared room template and is marked as the Balcony type,
            // which is what tells it apart from the lair rooms built below.
            Room room = RoomTemplate("Balcony", false);
            Kit.Set(room, "m_roomType", RoomType.Balcony);
            // The generator lays out a grid 9 pieces wide and 24 high, 4 units apart, downwards from the room's origin.
            var bounds = room.GetComponent<BoxCollider2D>();
            // Worked from the grid above: pieces sit from x 0 to 32 and from y 0 down to -92, and
            // this box spans x -9 to 41 and y -97 to 13, so it holds every piece with a margin on
            // each side.
            bounds.size = new Vector2(50f, 110f);
            bounds.offset = new Vector2(16f, -42f);
            // The exit door stands at x -20, outside the box's left side at -9, so it lies off the
            // grid the generator fills.
            Door exitDoor = DoorObject("ExitDoor", room.transform, new Vector3(-20f, 20f, 0f));
            Kit.Set(room, "m_exitDoors", new List<Door> { exitDoor });

            // Its edges left and right of the pieces, as high as the room: an item that falls over one is kept for the
            // village, which lays it at its drop spot on that side (BalconyDropTrigger).
            BalconyEdge("DropLeft", room.transform, -5.75f, 6.5f, "Left");
            // The left edge spans x -9 to -2.5 and the right one x 39 to 41, so each one's outer
            // side lines up with a side of the room's box.
            BalconyEdge("DropRight", room.transform, 40f, 2f, "Right");

            // The generator sits on the room's own object; each Kit.Set below names the generator
            // field that takes the value.
            BalconyGenerator generator = room.gameObject.AddComponent<BalconyGenerator>();
            Kit.Set(generator, "m_exitDoor", exitDoor);
            // Only the entrance balcony, the lair tower, the balconies and the glasshouses get a
            // door; the sword window, windows, folding spot and connections are bare floors.
            Kit.Set(generator, "m_entranceBalcony", BalconyPiece("EntranceBalcony", true).gameObject);
            Kit.Set(generator, "m_swordWindow", BalconyPiece("SwordWindow", false).gameObject);
            Kit.Set(generator, "m_lairTower", BalconyPiece("LairTower", true).gameObject);
            // Each Weighted list gets a single room, so every pick from it returns that room; the
            // death-trap room has one exit and Evelius's lair has two.
            Kit.Set(generator, "m_deathTrapRooms", Weighted(LairRoom("DeathTrapRoom", 1)));
            Kit.Set(generator, "m_eveliusLairs", Weighted(LairRoom("EveliusLair", 2)));
            Kit.Set(generator, "m_limboPrefab", LimboRoom(items));   // Prefabs.Endgame.cs: with Evelius's heart

            // One window object fills the top, centre and bottom lists, so every window slot gets
            // the same piece whatever its row.
            GameObject window = BalconyPiece("Window", false).gameObject;
            Kit.Set(generator, "m_windowsTop", Weighted(window));
            Kit.Set(generator, "m_windowsCenter", Weighted(window));
            Kit.Set(generator, "m_windowsBottom", Weighted(window));
            Kit.Set(generator, "m_foldingSpot", BalconyPiece("FoldingSpot", false).gameObject);
            GameObject balcony = BalconyPiece("Balcony", true).gameObject;
            Kit.Set(generator, "m_balconiesLeft", Weighted(balcony));
            Kit.Set(generator, "m_balconiesCenter", Weighted(balcony));
            Kit.Set(generator, "m_balconiesRight", Weighted(balcony));
            // ExitBalcony runs once, and that one object serves all three exit sides.
            GameObject exitBalcony = ExitBalcony();
            Kit.Set(generator, "m_exitBalconyLeft", exitBalcony);
            Kit.Set(generator, "m_exitBalconyCenter", exitBalcony);
            Kit.Set(generator, "m_exitBalconyRight", exitBalcony);
            GameObject glassHouse = BalconyPiece("GlassHouse", true).gameObject;
            Kit.Set(generator, "m_glassHousesLeft", Weighted(glassHouse));
            Kit.Set(generator, "m_glassHousesCenter", Weighted(glassHouse));
            Kit.Set(generator, "m_glassHousesRight", Weighted(glassHouse));
            // The same connection piece serves the vertical links on both sides and the horizontal
            // ones.
            GameObject connection = BalconyPiece("Connection", false).gameObject;
            Kit.Set(generator, "m_verticalLeft", Weighted(connection));
            Kit.Set(generator, "m_verticalRight", Weighted(connection));
            Kit.Set(generator, "m_horizontal", Weighted(connection));
            // The hatch in the roof above the exit door (out of the way), its lid (BoxCollider2D) shut: no code of the game opens
            // it, so a companion that comes onto the balcony waits for it to open (CompanionDialogueTrigger).
            GameObject hatch = Ground("Hatch", room.transform, new Vector2(1.5f, 0.3f), new Vector3(-20f, 24f, 0f)).gameObject;
            // The hatch's animator has two states, hatch_closed and hatch_open.
            hatch.AddComponent<Animator>().runtimeAnimatorController = Controller("Hatch", "hatch_closed", "hatch_open");
            // The BalconyHatch goes on the same object as the Animator, and the generator keeps a
            // reference to it.
            Kit.Set(generator, "m_hatch", hatch.AddComponent<BalconyHatch>());
            // No decorations and no bonus glasshouses: their chances stay 0.
            Kit.Set(generator, "m_decorationProbability", 0f);
            Kit.Set(generator, "m_bonusChance", 0);
            // The method returns the generator rather than the room; the room is reached through
            // the generator's GameObject.
            return generator;
        }

        /// <summary>An edge of the balcony: a trigger width wide at x, as high as the room, whose BalconyDropTrigger keeps
        /// what falls into it for the village's drop spot on its side (Left or Right).</summary>
        static void BalconyEdge(string name, Transform room, float x, float width, string side)
        {
            // y -42 is the room box's centre height, so with the 110-unit height below, each edge
            // covers the room from top to bottom.
            Transform edge = KitArt.Child(name, room, new Vector3(x, -42f, 0f));
            var trigger = edge.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(width, 110f);
            // Position is a non-public nested enum, so it is looked up by reflection and side is
            // parsed by name; a side that matches no member makes Enum.Parse throw, so only the
            // enum's exact names work.
            Kit.Set(edge.gameObject.AddComponent<BalconyDropTrigger>(), "m_position",
                System.Enum.Parse(typeof(BalconyDropTrigger).GetNestedType("Position", System.Reflection.BindingFlags.NonPublic), side));
        }

        /// <summary>A piece of the balcony: a floor 4 units wide with its art, and a door on it if asked.</summary>
        static Transform BalconyPiece(string name, bool withDoor)
        {
            GameObject root = Kit.Prefab(name);
            // The floor is 0.5 thick and centred 0.25 below the origin, so its top is at y 0,
            // where a door at the origin stands. Its width of 4 equals the grid spacing, so
            // neighbouring pieces meet edge to edge.
            Ground("Floor", root.transform, new Vector2(4f, 0.5f), new Vector3(0f, -0.25f, 0f));
            KitArt.SpriteChild("Art", root.transform, new Vector2(4f, 0.5f), new Vector3(0f, -0.25f, 0f));
            if (withDoor) DoorObject("Door", root.transform, Vector3.zero);
            return root.transform;
        }

        /// <summary>
        /// The exit balcony: its floor is solid for the player only while he is on it (a BalconyDepthSwitch whose trigger
        /// lies over the floor: entered from above, it takes the player and the items on it into its sorting group); its door,
        /// inside the switch, leads off the balcony.
        /// </summary>
        static GameObject ExitBalcony()
        {
            // The piece is built without a door because its door belongs under the depth switch
            // instead.
            Transform root = BalconyPiece("ExitBalcony", false);
            Transform switchObject = KitArt.Child("DepthSwitch", root);
            var trigger = switchObject.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            // With this offset the trigger spans y -0.5 to 2.5 and x -2 to 2, which covers the
            // floor and the space above it.
            trigger.size = new Vector2(4f, 3f);
            trigger.offset = new Vector2(0f, 1f);
            // The throw-safety collider matches the floor in size and place and sits on the ground
            // layer; it starts inactive, and the switch holds it.
            Transform safety = KitArt.Child("ThrowSafety", switchObject, new Vector3(0f, -0.25f, 0f));
            safety.gameObject.layer = Layers.Ground;
            safety.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(4f, 0.5f);
            safety.gameObject.SetActive(false);
            var sortingGroup = KitArt.Child("SortingGroup", switchObject).gameObject.AddComponent<UnityEngine.Rendering.SortingGroup>();
            DoorObject("Door", switchObject, Vector3.zero);
            BalconyDepthSwitch depthSwitch = switchObject.gameObject.AddComponent<BalconyDepthSwitch>();
            // Only the player's layer sets off the switch, and only objects on the items layer are
            // taken into its sorting group.
            Kit.Set(depthSwitch, "m_initiatorCollisionLayer", (LayerMask)(1 << Layers.Player));
            Kit.Set(depthSwitch, "m_objectsToStore", (LayerMask)(1 << Layers.Items));
            // This looks for the child named Floor that BalconyPiece made, and takes that child's
            // BoxCollider2D.
            Kit.Set(depthSwitch, "m_objectColliders", new Collider2D[] { root.Find("Floor").GetComponent<BoxCollider2D>() });
            Kit.Set(depthSwitch, "m_throwSafetyCollider", safety.GetComponent<BoxCollider2D>());
            Kit.Set(depthSwitch, "m_sortingGroup", sortingGroup);
            return root.gameObject;
        }

        /// <summary>A room of the lair: its entrance door on the left and exit doors to the right of it.</summary>
        static Room LairRoom(string name, int exits)
        {
            // HubShell gives back, through the out parameter, the parent that holds the room's
            // elements, and every door is placed under it.
            Room room = HubShell(name, out Transform elements);
            Kit.Set(room, "m_roomType", RoomType.Regular);
            Kit.Set(room, "m_entranceDoor", DoorObject("Entrance", elements, new Vector3(-8f, 0f, 0f)));
            var exitDoors = new List<Door>();
            // Exit i sits at 8 - 4i: one exit is at x 8, and two exits are at 8 and 4, named Exit1
            // and Exit2. With zero exits the list stays empty.
            for (int i = 0; i < exits; i++) exitDoors.Add(DoorObject("Exit" + (i + 1), elements, new Vector3(8f - 4f * i, 0f, 0f)));
            Kit.Set(room, "m_exitDoors", exitDoors);
            return room;
        }

        /// <summary>The room between the balcony and the dungeon two higher: the balcony's door, the door from Evelius's lair, the door up.</summary>
        static Room LairTransitionRoom()
        {
            Room room = LairRoom("LairTransition", 1);
            // LairRoom doesn't hand out its elements parent, so the parent is read back from the
            // room's field. FromLair sits at x -2, between the entrance at -8 and the single exit
            // at 8.
            Kit.Set(room, "m_additionalEntrance", DoorObject("FromLair", (Transform)Kit.Get(room, "m_levelElementParent"), new Vector3(-2f, 0f, 0f)));
            return room;
        }
    }
}
