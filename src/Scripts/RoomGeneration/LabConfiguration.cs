/*
 * Unity asset, made from the editor menu, that stores what a lab layout draws on. It holds the
 * grid size and floor count; the door, regular, wall, stair and special level elements; weighted
 * lists of hide objects, enemies, alarms and level elements; a room segment configuration; and
 * room lists under a testing header. It only holds data, and every serialized field has a get/set
 * property that reads or writes it directly.
 */
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    [CreateAssetMenu(fileName = "Lab Configuration", menuName = "Lucky Tower/Lab Configuration")]
    public class LabConfiguration : ScriptableObject
    {
        [Header("Base Settings")]
        [SerializeField] private int m_floors;
        /// <summary>
        /// The inspector keeps width at 6 or more and height at 5 or more, but floors has no
        /// minimum, so 0 can be entered.
        /// </summary>
        [SerializeField, Min(6)] private int m_width;
        [SerializeField, Min(5)] private int m_height;

        [Header("Doors")]
        [SerializeField] private LevelElement m_entranceDoor;
        [SerializeField] private LevelElement m_door;
        [SerializeField] private LevelElement m_bottomRightDoor;

        [Header("Regular")]

        [SerializeField] private LevelElement m_regular;
        [SerializeField] private LevelElement m_bottomRightRegular;
        [SerializeField] private LevelElement m_wall;

        [Header("Hide Objects")]

        [SerializeField] private List<WeightedElement<GameObject>> m_hideObjects;

        [Header("Enemies")]

        [SerializeField] private List<WeightedElement<PatrolingEnemy>> m_wizards;
        [SerializeField] private List<WeightedElement<PatrolingEnemy>> m_enemies;
        [SerializeField] private List<WeightedElement<LabAlarm>> m_alarms;

        [Header("Stairs")]

        [SerializeField] private LevelElement m_stair;
        /// <summary>
        /// Stairs and suction pipes each come as a plain element and a Flip element, stored as two
        /// separate references rather than one asset with a flag.
        /// </summary>
        [SerializeField] private LevelElement m_stairFlip;

        [Header("Special")]

        [SerializeField] private LevelElement m_alarm;
        [SerializeField] private LevelElement m_suctionPipe;
        [SerializeField] private LevelElement m_suctionPipeFlip;

        [SerializeField] private SegmentConfiguration m_roomConfig;

        /// <summary>
        /// The room configuration and these three weighted lists have no header of their own, so
        /// the inspector shows them under the Special header.
        /// </summary>
        [SerializeField] private List<WeightedElement<LevelElement>> m_levelElements;
        [SerializeField] private List<WeightedElement<LevelElement>> m_openExitElements;
        [SerializeField] private List<WeightedElement<LevelElement>> m_exitElements;

        [Header("Testing")]
        [SerializeField] private List<WeightedElement<Room>> m_exitRooms;
        [SerializeField] private List<WeightedElement<Room>> m_keyRooms;
        [SerializeField] private List<WeightedElement<Room>> m_regularRooms;


        /// <summary>
        /// Setters write straight to the fields, so code can set Width below 6 or Height below 5
        /// without the inspector clamp.
        /// </summary>
        public int Floors { get => m_floors; set => m_floors = value; }
        public int Width { get => m_width; set => m_width = value; }
        public int Height { get => m_height; set => m_height = value; }
        public LevelElement Door { get => m_door; set => m_door = value; }
        public LevelElement EntranceDoor { get => m_entranceDoor; set => m_entranceDoor = value; }
        public LevelElement Regular { get => m_regular; set => m_regular = value; }
        public LevelElement BottomRightDoor { get => m_bottomRightDoor; set => m_bottomRightDoor = value; }
        public LevelElement BottomRightRegular { get => m_bottomRightRegular; set => m_bottomRightRegular = value; }
        public LevelElement Wall { get => m_wall; set => m_wall = value; }
        public LevelElement Stair { get => m_stair; set => m_stair = value; }
        public LevelElement StairFlip { get => m_stairFlip; set => m_stairFlip = value; }
        public LevelElement SuctionPipe { get => m_suctionPipe; set => m_suctionPipe = value; }
        public LevelElement SuctionPipeFlip { get => m_suctionPipeFlip; set => m_suctionPipeFlip = value; }
        public SegmentConfiguration RoomConfig { get => m_roomConfig; set => m_roomConfig = value; }
        public List<WeightedElement<LevelElement>> LevelElements { get => m_levelElements; set => m_levelElements = value; }
        public List<WeightedElement<LevelElement>> OpenExitElements { get => m_openExitElements; set => m_openExitElements = value; }
        public List<WeightedElement<LevelElement>> ExitElements { get => m_exitElements; set => m_exitElements = value; }
        public List<WeightedElement<Room>> ExitRooms { get => m_exitRooms; set => m_exitRooms = value; }
        public List<WeightedElement<Room>> KeyRooms { get => m_keyRooms; set => m_keyRooms = value; }
        public List<WeightedElement<Room>> RegularRooms { get => m_regularRooms; set => m_regularRooms = value; }
        public List<WeightedElement<GameObject>> HideObjects { get => m_hideObjects; set => m_hideObjects = value; }
        public List<WeightedElement<PatrolingEnemy>> Wizards { get => m_wizards; set => m_wizards = value; }
        public List<WeightedElement<PatrolingEnemy>> Enemies { get => m_enemies; set => m_enemies = value; }
        public List<WeightedElement<LabAlarm>> Alarms { get => m_alarms; set => m_alarms = value; }
    }
}
