// The special rooms of Dungeon 3 (SegmentConfiguration.m_uniqueRooms, two of them a run: RoomGenerator puts them behind the
// doors of the dungeon's second hub): the Indiana Jones room (IndianaJonesRoomGenerator snaps platforms from its entrance
// to the pedestals of the prize and of a gold sack; taking the prize brings its ceiling spikes down, PuzzleCeilingSpikes with
// DamageOnTouch), the hidden room (a button, a Lever whose event calls HiddenRoom.EnableHiddenDoor as the scene wires
// it: the hidden door opens onto the treasure room, whose SpawnTreasure lays out coins, a gold item and a chest) and the
// door to doom (Prefabs.DoorToDoom.cs); and now and then, in place of one of them, the semi-unique trap room
// (SemiUniqueConfig: a room that RoomGenerator generates of the dungeon's elements, harder than the others).
// Also Dungeon 3's fake doors (SegmentConfiguration.m_threeDoorVariants: RoomGenerator puts one now and then in place of
// a door of the second hub's three): a broom closet, a cardboard door, an iron maiden and a toilet, each a TrapFakeDoor
// that plays its trick when the player tries to go through it. Blank placeholder art.
using System.Collections.Generic;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using LuckyTower.Utilities;
using UnityEditor.Events;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>Dungeon 3's unique rooms (two of them in each run) and its fake doors.</summary>
        static void AddUniqueRooms(SegmentConfiguration config)
        {
            // This is the chance setting for one of the second hub's three doors being replaced by
            // a fake door.
            Kit.Set(config, "m_threeDoorSpecialProbability", 30);
            var fakeDoors = new List<WeightedElement<GameObject>>();
            // Each FakeDoorType value gets one fake door, with the constructor's default weight. A
            // new enum value therefore adds a door by itself.
            foreach (FakeDoorType type in System.Enum.GetValues(typeof(FakeDoorType))) fakeDoors.Add(new WeightedElement<GameObject>(FakeDoor(type)));
            Kit.Set(config, "m_threeDoorVariants", fakeDoors);
            // Both ends of the range are 2, so every run draws exactly two unique rooms.
            Kit.Set(config, "m_uniqueRoomRange", new Vector2Int(2, 2));
            Kit.Set(config, "m_uniqueRooms", new List<WeightedElement<Room>>
            {
                new WeightedElement<Room>(IndianaJonesRoom()),
                new WeightedElement<Room>(HiddenButtonRoom()),
            });
            // This adds to the list set just above, read back through UniqueRooms, so the draw is
            // two rooms out of three.
            config.UniqueRooms.Add(new WeightedElement<Room>(DoorToDoomRoom()));   // Prefabs.DoorToDoom.cs
            // Its semi-unique room, drawn now and then in place of a unique room (a tenth of a unique room's weight): a room
            // generated of the dungeon's own elements, harder than its others, named for its kind.
            SemiUniqueConfig trapRoom = Kit.Asset<SemiUniqueConfig>("TrapRoom");
            Kit.Set(trapRoom, "m_roomName", "TrapRoom");
            // The trap room is generated at difficulty 5 to 7.
            Kit.Set(trapRoom, "m_difficultyRange", new Vector2Int(5, 7));
            // The trap room is given the segment's own regular, trap and end element lists.
            Kit.Set(trapRoom, "m_regularElements", config.RegularElements);
            Kit.Set(trapRoom, "m_trapElements", config.TrapElements);
            Kit.Set(trapRoom, "m_endElements", config.EndElements);
            // A weight of 0.1 against the unique rooms' default weight makes the trap room about
            // ten times less likely to be drawn than any one of them.
            config.SemiUniqueRooms.Add(new WeightedElement<SemiUniqueConfig>(trapRoom, 0.1f));
        }

        /// <summary>A unique room: the room template (with a floor 20 units wide and walls, if asked) with its entrance element (a door) on the left, at x entranceX.</summary>
        static Room UniqueRoom(string name, UniqueRoomTypes type, float entranceX, bool withFloor, out Transform elements)
        {
            // Both branches end with elements read from m_levelElementParent on the next line, so
            // the HubShell out value is replaced.
            Room room = withFloor ? HubShell(name, out elements) : RoomTemplate(name, false);
            elements = (Transform)Kit.Get(room, "m_levelElementParent");
            Kit.Set(room, "m_roomType", RoomType.Unique);
            Kit.Set(room, "m_uniqueRoomType", type);
            // The entrance element carries the Door that is read back with GetComponentInChildren
            // two lines down.
            LevelElement entrance = Element("Entrance", true);
            entrance.transform.SetParent(elements, false);
            entrance.transform.localPosition = new Vector3(entranceX, 0f, 0f);
            Kit.Set(room, "m_entrance", entrance);
            Kit.Set(room, "m_entranceDoor", entrance.GetComponentInChildren<Door>());
            // The entrance is listed as an override element, so the room keeps it as a fixed
            // element.
            Kit.Set(room, "m_overrideElements", new List<LevelElement> { entrance });
            return room;
        }

        #region Fake doors
        /// <summary>
        /// A fake door where a door would stand: a trigger on the door layer (where the player looks for doors), its Animator
        /// (the broom closet's and the cardboard door's open states) and the tint and knobs its trick shows.
        /// </summary>
        static GameObject FakeDoor(FakeDoorType type)
        {
            GameObject root = Kit.Prefab("FakeDoor" + type);
            // The door layer is where the player looks for doors, so the fake door is found the
            // same way a real one is.
            root.layer = Layers.Door;
            var trigger = root.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(1.5f, 2.5f);
            // The trigger is raised by half its 2.5 height, so it spans y 0 to 2.5 from the floor
            // up.
            trigger.offset = new Vector2(0f, 1.25f);
            // Beyond the default, the controller holds only the broom closet's open-idle state and
            // the cardboard door's fallen state.
            root.AddComponent<Animator>().runtimeAnimatorController = Controller("FakeDoor", "broomDoor_openIdle", "CardBoardDoor_fallen");   // Prefabs.Traps.cs
            TrapFakeDoor door = root.AddComponent<TrapFakeDoor>();
            Kit.Set(door, "doorType", type);
            GameObject tint = KitArt.SpriteChild("Tint", root.transform, new Vector2(1.5f, 2.5f), new Vector3(0f, 1.25f, -0.1f)).gameObject;
            // The tint starts off, so the door looks plain until its trick shows it.
            tint.SetActive(false);
            Kit.Set(door, "m_tint", tint);
            Kit.Set(door, "m_baseKnobs", new[] { KitArt.SpriteChild("Knob", root.transform, new Vector2(0.2f, 0.2f), new Vector3(0.5f, 1.2f, -0.1f)).gameObject });
            // The opened knob sits 0.3 below the base knob and starts off.
            GameObject openedKnob = KitArt.SpriteChild("OpenedKnob", root.transform, new Vector2(0.2f, 0.2f), new Vector3(0.5f, 0.9f, -0.1f)).gameObject;
            openedKnob.SetActive(false);
            Kit.Set(door, "m_openedKnob", openedKnob);
            // The door art sits at z 0.1, behind the tint and knobs at -0.1.
            KitArt.SpriteChild("DoorArt", root.transform, new Vector2(1.5f, 2.5f), new Vector3(0f, 1.25f, 0.1f));
            return root;
        }
        #endregion

        #region Indiana Jones
        /// <summary>
        /// The Indiana Jones room: from its entrance three platforms (coins on them, a spike trap now and then) up to the
        /// pedestals, and the ceiling spikes six units above the floor, which IndianaJonesRoomGenerator lines along the room.
        /// </summary>
        static Room IndianaJonesRoom()
        {
            // This room has no floor of its own: the generator lays its platforms from the
            // entrance at x = -6.
            Room room = UniqueRoom("IndianaJonesRoom", UniqueRoomTypes.IndianaJones, -6f, false, out Transform elements);
            // Each wall is one unit wide and centred at half the room height, so it spans the
            // floor to c_roomHeight. The walls at -9.5 and 10.5 leave x -9 to 10 open.
            Transform wallLeft = Ground("WallLeft", room.transform, new Vector2(1f, c_roomHeight), new Vector3(-9.5f, c_roomHeight / 2f, 0f)).transform;
            wallLeft.gameObject.layer = Layers.Wall;
            Transform rightBorder = Ground("WallRight", room.transform, new Vector2(1f, c_roomHeight), new Vector3(10.5f, c_roomHeight / 2f, 0f)).transform;
            rightBorder.gameObject.layer = Layers.Wall;

            LevelElement pedestalPlatform = Element("PedestalPlatform", false);
            pedestalPlatform.transform.SetParent(elements, false);
            // The spike line starts at the left wall's inner face, six units up.
            Transform spikeMarker = KitArt.Child("CeilingSpikeStart", room.transform, new Vector3(-9f, 6f, 0f));
            IndianaJonesSpikes spikes = CeilingSpikes(room.transform);

            IndianaJonesRoomGenerator generator = room.gameObject.AddComponent<IndianaJonesRoomGenerator>();
            Kit.Set(generator, "traps", Weighted(SpikeElement()));   // Prefabs.Traps.cs
            Kit.Set(generator, "entrance", room.Entrance);
            Kit.Set(generator, "ceilingSpikeParent", spikes.transform);
            Kit.Set(generator, "levelElementParent", elements);
            Kit.Set(generator, "weightedStepPlatform", pedestalPlatform);
            Kit.Set(generator, "ceilingSpikeStartMarker", spikeMarker.gameObject);
            Kit.Set(generator, "cameraBoundsCollider", room.RoomCollider);
            Kit.Set(generator, "rightBorder", rightBorder.gameObject);
            // The step platform is created here but not parented under the room's elements.
            Kit.Set(generator, "platform", Element("Platform", false));
            Kit.Set(generator, "ceilingSpikePrefab", CeilingSpikePrefab());
            Kit.Set(generator, "m_coin", GoldCoinPrefab());   // Prefabs.Items.cs
            // Both ends are 3, so there are always exactly three platforms between the entrance
            // and the pedestals.
            Kit.Set(generator, "numLevelElements", new Vector2Int(3, 3));
            Kit.Set(generator, "spikeLength", 2f);

            // The pedestals are built on the pedestal platform that the generator places as its
            // weighted step.
            Pedestals(pedestalPlatform.transform, spikes);
            return room;
        }

        /// <summary>The ceiling spikes' parent: IndianaJonesSpikes with its sounds (the up and down loops are objects it turns on).</summary>
        static IndianaJonesSpikes CeilingSpikes(Transform room)
        {
            Transform t = KitArt.Child("CeilingSpikes", room);
            IndianaJonesSpikes spikes = t.gameObject.AddComponent<IndianaJonesSpikes>();
            spikes.SpikesUpSound = KitArt.Child("SpikesUpSound", t).gameObject;
            spikes.SpikesDownSound = KitArt.Child("SpikesDownSound", t).gameObject;
            // The up and down sound objects start off, and the spikes switch them on to play their
            // loops.
            spikes.SpikesUpSound.SetActive(false);
            spikes.SpikesDownSound.SetActive(false);
            spikes.SpikesHitSound = KitSound.Silent;
            spikes.SpikesHitSoundAudioSource = t.gameObject.AddComponent<AudioSource>();
            return spikes;
        }

        /// <summary>One piece of the ceiling spikes, four units wide, its points 0.7 below it: a solid ceiling while up, a damage trigger (instant death) while coming down.</summary>
        static GameObject CeilingSpikePrefab()
        {
            GameObject root = Kit.Prefab("CeilingSpike");
            var trigger = root.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            // The trigger is 0.7 tall and shifted down 0.35, so it spans y -0.7 to 0, just below
            // the solid ceiling.
            trigger.size = new Vector2(4f, 0.7f);
            trigger.offset = new Vector2(0f, -0.35f);
            DamageOnTouch damage = root.AddComponent<DamageOnTouch>();
            damage.DamageType = DamageOnTouch.DamageTypes.Instakill;
            damage.DamageAnimationType = DamageOnTouch.DamageAnimationTypes.Spikes;
            damage.TargetLayerMask = TrapTargets;
            // The ceiling is 0.2 tall and centred at 0.1, so it spans y 0 to 0.2, directly above
            // the points' trigger.
            BoxCollider2D ceiling = Ground("Ceiling", root.transform, new Vector2(4f, 0.2f), new Vector3(0f, 0.1f, 0f));
            PuzzleCeilingSpikes puzzleSpikes = root.AddComponent<PuzzleCeilingSpikes>();
            puzzleSpikes.ceilingCollider = ceiling;
            KitArt.SpriteChild("SpikeArt", root.transform, new Vector2(4f, 0.7f), new Vector3(0f, -0.35f, 0f));
            return root;
        }

        /// <summary>
        /// The two pedestals on their platform, each an IndianaWeightedStep (trigger, Animator) with the place of its
        /// prize above it: the item pedestal, whose prize the loot log draws, and the gold pedestal (a gold sack that the
        /// item pedestal fills to the prize's weight). Each is the other's pedestal: how fast the spikes come down
        /// depends on both.
        /// </summary>
        static void Pedestals(Transform platform, IndianaJonesSpikes spikes)
        {
            // The item pedestal sits at x = -1.5 and the gold pedestal at 1.5, three units apart.
            // The golden idol is valued at 30.
            IndianaWeightedStep item = Pedestal("ItemPedestal", platform, -1.5f, spikes, Valued(PlainItem("GoldenIdol", 2, SoundMaterials.METAL_SOLID_SMALL), 30));   // Prefabs.Items.cs
            PickupItem sack = GoldSackPrefab(GoldCoinPrefab().gameObject);
            // The sack starts empty, so any gold in it is what the item pedestal puts in.
            Kit.Set(sack.GetComponent<GoldSack>(), "m_startGold", Vector2.zero);   // empty: the item pedestal fills it
            IndianaWeightedStep gold = Pedestal("GoldPedestal", platform, 1.5f, spikes, sack);
            // Each pedestal gets a reference to the other.
            Kit.Set(item, "m_goldPedestal", gold);
            Kit.Set(gold, "m_otherPedestal", item);
        }

        static IndianaWeightedStep Pedestal(string name, Transform platform, float x, IndianaJonesSpikes spikes, PickupItem prize)
        {
            Transform t = KitArt.Child(name, platform, new Vector3(x, 0f, 0f));
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(0.8f, 1f);
            // The trigger is raised by half its height, so it covers y 0 to 1 above the pedestal.
            trigger.offset = new Vector2(0f, 0.5f);
            IndianaWeightedStep step = t.gameObject.AddComponent<IndianaWeightedStep>();   // and its Animator
            Kit.Set(step, "jonesSpikes", spikes);
            // The prize rests 0.2 units above the pedestal's origin.
            Kit.Set(step, "prizePosition", KitArt.Child("PrizePosition", t, new Vector3(0f, 0.2f, 0f)).gameObject);
            Kit.Set(step, "possiblePrizes", Weighted(prize));
            KitArt.SpriteChild("PedestalArt", t, new Vector2(0.8f, 0.1f), new Vector3(0f, 0.05f, 0f));
            return step;
        }
        #endregion

        #region Hidden room and treasure
        /// <summary>
        /// The hidden room's unique room: a floor, the button (a lever; its true event calls HiddenRoom.EnableHiddenDoor,
        /// wired as the scene does) and the hidden door it opens onto the treasure room.
        /// </summary>
        static Room HiddenButtonRoom()
        {
            // This room uses UniqueRoomTypes.None, with a floor and its entrance at x = -7.
            Room room = UniqueRoom("HiddenRoomButton", UniqueRoomTypes.None, -7f, true, out Transform elements);
            // The button sits at x = 2 and the hidden door at x = 6, both under the room's
            // elements.
            Lever button = LeverObject(elements, new Vector3(2f, 0f, 0f));   // Prefabs.Traps.cs
            HiddenRoom hidden = button.gameObject.AddComponent<HiddenRoom>();
            Kit.Set(hidden, "m_door", DoorObject("HiddenDoor", elements, new Vector3(6f, 0f, 0f)));
            Kit.Set(hidden, "m_hiddenRoom", TreasureRoom());
            // A persistent listener is serialized with the lever, so the call survives in the
            // prefab the way a scene's wiring does.
            UnityEventTools.AddPersistentListener(button.m_triggerTrueEvent, hidden.EnableHiddenDoor);
            return room;
        }

        /// <summary>The treasure room behind the hidden door: SpawnTreasure lays out coin piles and a gold item along the floor and a chest further in.</summary>
        static Room TreasureRoom()
        {
            // The treasure room has its own entrance at x = -7 and a floor, and
            // UniqueRoomTypes.HiddenTreasure marks it as the room behind the door.
            Room room = UniqueRoom("TreasureRoom", UniqueRoomTypes.HiddenTreasure, -7f, true, out Transform elements);
            Transform t = KitArt.Child("Treasure", elements);
            SpawnTreasure treasure = t.gameObject.AddComponent<SpawnTreasure>();
            Kit.Set(treasure, "m_coin", GoldCoinPrefab());
            Kit.Set(treasure, "m_goldItems", new List<WeightedElement<PickupItem>>
            {
                new WeightedElement<PickupItem>(Valued(PlainItem("GoldenCup", 1, SoundMaterials.METAL_HOLLOW_SMALL), 20)),
                new WeightedElement<PickupItem>(Valued(PlainItem("GoldenCrown", 1, SoundMaterials.METAL_HOLLOW_SMALL), 40)),
            });
            // The chest uses the Heavy weight step and is valued at 50.
            Kit.Set(treasure, "m_goldChests", Weighted(Valued(PlainItem("GoldChest", (int)PickupItem.WeightSteps.Heavy, SoundMaterials.WOOD_SOLID_SMALL), 50)));
            // The coin positions sit at x = ±3 and the item positions at 5 and 8, all half a unit
            // up. The chest's further position is at 8.
            Kit.Set(treasure, "m_coinPosition1", KitArt.Child("CoinPosition1", t, new Vector3(-3f, 0.5f, 0f)));
            Kit.Set(treasure, "m_coinPosition2", KitArt.Child("CoinPosition2", t, new Vector3(3f, 0.5f, 0f)));
            Kit.Set(treasure, "m_itemPosition1", KitArt.Child("ItemPosition1", t, new Vector3(5f, 0.5f, 0f)));
            Kit.Set(treasure, "m_itemPosition2", KitArt.Child("ItemPosition2", t, new Vector3(8f, 0.5f, 0f)));
            Kit.Set(treasure, "m_parent", elements);
            // The room holds four to six gold piles, with 5 to 10 per pile as SpawnTreasure reads
            // these ranges.
            Kit.Set(treasure, "m_goldPileRange", new Vector2Int(4, 6));
            Kit.Set(treasure, "m_goldPerPileRange", new Vector2Int(5, 10));
            return room;
        }
        #endregion
    }
}
