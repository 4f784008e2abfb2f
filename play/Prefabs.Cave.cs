// The cave under the tower, which SegmentManager builds when the player first enters the tower's exit room (its door [2]
// leads in): the cave configuration (clusters of rooms that RoomGenerator.GenerateCave joins by their doors), the transit
// room between the exit room and the first cluster, and the cave's segment configuration: rooms of an entrance door, a
// platform and an end element with two doors (three doors a room, as the dead-end search wants), dead ends without a
// door, and the exit element whose door leads into the next cluster (the last cluster's loads the village's cave).
// Blank placeholder art.
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The cave: two clusters of seven and eight rooms, the transit room before them.</summary>
        static CaveConfiguration CaveConfigurationAsset()
        {
            // The cave has two clusters, and m_transitRooms is built from the one transit room, so
            // that room is the only one offered.
            CaveConfiguration caves = Kit.Asset<CaveConfiguration>("CaveConfiguration");
            Kit.Set(caves, "m_caveConfig", CaveSegmentConfiguration());
            Kit.Set(caves, "m_clusterCount", 2);
            Kit.Set(caves, "m_transitRooms", Weighted(CaveTransitRoom()));
            return caves;
        }

        /// <summary>The cave's rooms: entrance door, platforms, and a fork of two doors at the end; dead ends; the exit door.</summary>
        static SegmentConfiguration CaveSegmentConfiguration()
        {
            SegmentConfiguration config = Kit.Asset<SegmentConfiguration>("Cave");
            Kit.Set(config, "m_segment", SegmentManager.TowerSegment.Cave);
            // The base difficulty and goo chance are zero, and the enemy difficulty is a new curve
            // with no keys.
            Kit.Set(config, "m_baseDifficuty", 0);
            Kit.Set(config, "m_gooChance", 0f);
            Kit.Set(config, "m_enemyDifficulty", new AnimationCurve());

            // One platform element fills the regular, segment-end, three-doors and
            // three-doors-centre lists, so every such place in a cave room draws this same
            // platform.
            LevelElement platform = Element("CavePlatform", false);
            // The fork's two doors stand clear of the end wall, which RoomGenerator puts 1.5 units into the room's last element.
            LevelElement fork = Element("CaveFork", true);
            // The fork's "Door" child is moved to x -2 and a second door, Door2, is added at x 1,
            // so the two doors stand 3 units apart.
            fork.transform.Find("Door").localPosition = new Vector3(-2f, 0f, 0f);
            DoorObject("Door2", fork.transform, new Vector3(1f, 0f, 0f));
            // The entrance, exit and fork are made with true and the dead end and platform with
            // false, matching the rooms' door layout: doors at the entrance, exit and fork, none
            // on the dead end.
            Kit.Set(config, "m_entrances", Weighted(Element("CaveEntrance", true)));
            Kit.Set(config, "m_exits", Weighted(Element("CaveExit", true)));
            Kit.Set(config, "m_endElements", Weighted(fork));
            Kit.Set(config, "m_deadEnd", Weighted(Element("CaveDeadEnd", false)));
            Kit.Set(config, "m_regularElements", Weighted(platform));
            Kit.Set(config, "m_segmentEnds", Weighted(platform));
            Kit.Set(config, "m_threeDoors", Weighted(platform));
            Kit.Set(config, "m_threeDoorsRoomCenter", Weighted(platform));
            Kit.Set(config, "m_wall", WallElement());
            return config;
        }

        /// <summary>The room between the tower's exit room and the cave: its entrance door, and its exit door into the first cluster.</summary>
        static Room CaveTransitRoom()
        {
            Room room = HubShell("CaveTransit", out Transform elements);
            Kit.Set(room, "m_roomType", RoomType.Cave);
            // The entrance door at x -6 and the exit door at x 6 stand 12 units apart; m_exitDoors
            // is a list holding only that one door.
            Kit.Set(room, "m_entranceDoor", DoorObject("Entrance", elements, new Vector3(-6f, 0f, 0f)));
            Kit.Set(room, "m_exitDoors", new List<Door> { DoorObject("Exit", elements, new Vector3(6f, 0f, 0f)) });
            return room;
        }
    }
}
