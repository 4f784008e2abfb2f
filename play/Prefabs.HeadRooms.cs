// The rooms inside Von Wanst's head: the VonWanstHeadManager prefab (the GameManager instantiates it) with its head
// rooms in the order of HeadroomType (SetupRoom and HairMirror share slot 0, every other value sits one slot lower):
// the hair mirror's vault, the pawnshop's vault, the barber's vault, the Djinn's item vault and the pillar walk. An
// item vault is a room whose items lie on the floor and whose pedestal takes the one item the monkey puts on it before
// the hourglass runs out; the pillar walk's triggers lie ever farther out below its ledge. The monkey (the player in
// the head), the hourglass above it and the transition sounds. The haircut items that the barber's and the mirror's
// vaults hold (styles 0-5, the barber's 3-5; the item's last digit is the hair style). The mirror in the player's hut.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The haircut items that the library holds (the barber's and the mirror's vaults show them).</summary>
        static PickupItem[] HaircutItems()
        {
            // There are six items, Haircut0 to Haircut5. The loop index becomes the name's last
            // digit, and each item gets a value of 5.
            var items = new PickupItem[6];
            for (int i = 0; i < items.Length; i++) items[i] = Valued(PlainItem("Haircut" + i, 1, SoundMaterials.WOOD_SOLID_SMALL), 5);
            return items;
        }

        /// <summary>The head manager prefab: its rooms (in HeadroomType's order), the monkey, the hourglass and the sounds.</summary>
        public static VonWanstHeadManager HeadManagerPrefab(ItemLibrary library)
        {
            // The using block disposes the BuildingAssets scope when the method returns, including
            // the return inside the block.
            using (EngineLoop.BuildingAssets())
            {
                GameObject root = Kit.Prefab("VonWanstHeadManager");
                VonWanstHeadManager manager = root.AddComponent<VonWanstHeadManager>();
                // The barber's vault holds only Haircut3 to Haircut5, while the mirror's vault
                // lists all six.
                string[] haircuts = { "Haircut3", "Haircut4", "Haircut5" };
                // The rooms' array order is what the manager indexes by. Each room's own
                // HeadroomType is also written into the room by HeadRoomShell.
                var rooms = new HeadRoom[]
                {
                    VaultRoom("HairMirrorHead", HeadroomType.HairMirror, new[] { "Haircut0", "Haircut1", "Haircut2", "Haircut3", "Haircut4", "Haircut5" }, library),
                    VaultRoom("PawnshopHead", HeadroomType.Pawnshop, new[] { "Apple", "Shield", "FastPotion", "PeasantCap" }, library),
                    VaultRoom("BarberShopHead", HeadroomType.BarberShop, haircuts, library),
                    VaultRoom("ItemVaultHead", HeadroomType.ItemVault, new[] { "Stick", "Bone", "Apple", "Cup" }, library),
                    PillarWalkRoom(),
                };
                Kit.Set(manager, "m_headRooms", rooms);
                Kit.Set(manager, "m_monkey", PlayerBody("Monkey", LocaDatabase.Characters.Monkey));
                Kit.Set(manager, "m_hourglassPrefab", HourglassPrefab());
                // Inactive items are tinted to 30 percent grey at full alpha. Active items use
                // plain white, which leaves their colours unchanged.
                Kit.Set(manager, "m_inactiveItemColor", new Color(0.3f, 0.3f, 0.3f, 1f));
                Kit.Set(manager, "m_activeColor", Color.white);
                Kit.Set(manager, "m_transitionSounds", KitSound.Clips());
                return manager;
            }
        }

        /// <summary>The wobble over the screen while the white fade goes into a head and out of it (its sprite's material
        /// wobbles along the curve).</summary>
        static GameObject WobbleMaskPrefab()
        {
            using (EngineLoop.BuildingAssets())
            {
                GameObject prefab = Kit.Prefab("WobbleFXMask");
                SpriteRenderer renderer = prefab.AddComponent<SpriteRenderer>();
                renderer.sprite = KitArt.Blank;
                // Each call creates its own material on the Sprites/Default shader, so no other
                // sprite shares the wobble material.
                renderer.sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = "WobbleMaterial" };
                // The curve runs linearly from (0, 0) to (1, 1), so the wobble's intensity equals
                // the progress along it. Halfway through, the intensity is 0.5.
                Kit.Set(prefab.AddComponent<WobbleFX>(), "wobbleIntensityProgression", AnimationCurve.Linear(0f, 0f, 1f, 1f));
                return prefab;
            }
        }

        /// <summary>The hourglass above the monkey: its sand runs down over the room's time (the clip sped up to it).</summary>
        static GameObject HourglassPrefab()
        {
            GameObject hourglass = Kit.Prefab("HeadroomHourglass");
            KitArt.SpriteChild("Glass", hourglass.transform, new Vector2(0.5f, 0.8f));
            var clips = new RuntimeAnimatorController { name = "HourglassController", defaultState = "Running down" };
            // The single clip is 1 long and is the default state, so the sand starts running down
            // as soon as the hourglass exists.
            clips.AddClip(new AnimationClip { name = "Running down", length = 1f });
            Animator animator = hourglass.AddComponent<Animator>();
            animator.runtimeAnimatorController = clips;
            // FollowObject is added without a target here.
            hourglass.AddComponent<FollowObject>();
            Kit.Set(hourglass.AddComponent<HeadroomHourglass>(), "m_animator", animator);
            return hourglass;
        }

        /// <summary>A head room: the room template of the given kind, 20 units wide with its floor and walls, the monkey's
        /// spawn point at its left and the head text (hidden until a text is given).</summary>
        static T HeadRoomShell<T>(string name, HeadroomType type, out Transform elements) where T : HeadRoom
        {
            T room = RoomTemplate<T>(name, false);
            // The level-element parent is read from the template and passed out. This lets each
            // caller put its floors, items and triggers under it.
            elements = (Transform)Kit.Get(room, "m_levelElementParent");
            // Each wall is 1 wide at x ±10.5, so the inner faces lie at ±10 and leave a 20-wide
            // room. The walls are centred at half the room height, so they rise from y 0 to
            // c_roomHeight.
            Ground("WallLeft", room.transform, new Vector2(1f, c_roomHeight), new Vector3(-10.5f, c_roomHeight / 2f, 0f)).gameObject.layer = Layers.Wall;
            Ground("WallRight", room.transform, new Vector2(1f, c_roomHeight), new Vector3(10.5f, c_roomHeight / 2f, 0f)).gameObject.layer = Layers.Wall;
            // Before each wall an edge: the monkey or an item that goes into it comes out before the other wall (HeadroomEdgeTeleporter).
            HeadroomEdge("EdgeLeft", room.transform, -9.9f, KitArt.Child("OutRight", room.transform, new Vector3(9f, 0f, 0f)));
            HeadroomEdge("EdgeRight", room.transform, 9.9f, KitArt.Child("OutLeft", room.transform, new Vector3(-9f, 0f, 0f)));
            Kit.Set(room, "m_headroomType", type);
            // The monkey spawns 3 units in from the left wall, 0.1 above the floor line.
            room.SpawnPosition = KitArt.Child("SpawnPosition", room.transform, new Vector3(-7f, 0.1f, 0f));
            // The text sits 6 up in the room's middle and starts inactive.
            var text = KitArt.Child("HeadText", room.transform, new Vector3(0f, 6f, 0f)).gameObject.AddComponent<TMPro.TextMeshPro>();
            text.gameObject.SetActive(false);
            room.Text = text;
            return room;
        }

        /// <summary>A head room's edge at x: a trigger as high as the room that moves what enters it across to target's x.</summary>
        static void HeadroomEdge(string name, Transform room, float x, Transform target)
        {
            // The edge object stands at y 0. Its trigger's offset of half the room height makes it
            // span y 0 to c_roomHeight.
            Transform edge = KitArt.Child(name, room, new Vector3(x, 0f, 0f));
            var trigger = edge.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(0.2f, c_roomHeight);
            trigger.offset = new Vector2(0f, c_roomHeight / 2f);
            Kit.Set(edge.gameObject.AddComponent<HeadroomEdgeTeleporter>(), "m_target", target);
        }

        /// <summary>An item vault: the items (from the library) lying on its floor, the pedestal at its right that takes the
        /// chosen item (its tongue shows when the monkey is nearest), the garbage spot and the selection particles.</summary>
        static ItemVault VaultRoom(string name, HeadroomType type, string[] itemNames, ItemLibrary library)
        {
            ItemVault vault = HeadRoomShell<ItemVault>(name, type, out Transform elements);
            // The 1-high floor is centred at y -0.5, so its top lies at y 0, where the items and
            // the pedestal stand.
            Ground("Floor", elements, new Vector2(20f, 1f), new Vector3(0f, -0.5f, 0f));
            KitArt.SpriteChild("FloorArt", elements, new Vector2(20f, 1f), new Vector3(0f, -0.5f, 0f));
            vault.gameObject.AddComponent<AudioSource>();
            Transform items = KitArt.Child("Items", elements);
            for (int i = 0; i < itemNames.Length; i++)
            {
                // Instantiate copies the library's prefab under Items. Setting the name afterwards
                // drops the "(Clone)" suffix that Unity appends, so the copy is named exactly as
                // in the library.
                PickupItem item = Object.Instantiate(library.GetItem(itemNames[i]), items);
                item.name = itemNames[i];
                // Items are spaced 1.2 apart from -5.5. Six haircuts land at -5.5, -4.3, -3.1,
                // -1.9, -0.7 and 0.5, and four items end at -1.9, all left of the pedestal at 5.
                item.transform.localPosition = new Vector3(-5.5f + 1.2f * i, 0f, 0f);
                // The head rooms lie in the village, whose slopes (layer 15) the items stand on from the start; the Djinn's
                // vault is entered from the tower, whose items stand on its floors.
                if (type != HeadroomType.ItemVault) Kit.Set(item, "m_groundMask", (LayerMask)((LayerMask)Kit.Get(item, "m_groundMask") | (1 << 15)));
            }
            Kit.Set(vault, "m_itemParent", items);
            // The garbage spot lies 8 up in the room's middle.
            Kit.Set(vault, "m_garbageSpot", KitArt.Child("GarbageSpot", elements, new Vector3(0f, 8f, 0f)));

            // The pedestal stands at x 5. Its 2 by 2 trigger spans x 4 to 6 and y 0 to 2.
            GameObject stand = KitArt.Child("Pedestal", elements, new Vector3(5f, 0f, 0f)).gameObject;
            var area = stand.AddComponent<BoxCollider2D>();
            area.isTrigger = true;
            area.size = new Vector2(2f, 2f);
            area.offset = new Vector2(0f, 1f);
            HeadRoomPedestal pedestal = stand.AddComponent<HeadRoomPedestal>();
            Kit.Set(pedestal, "m_areaCollider", area);
            Kit.Set(pedestal, "m_locationPivotPoint", KitArt.Child("Pivot", stand.transform).gameObject);
            // The tongue starts hidden. The Appear and Disappear triggers switch it between the
            // two looping clips.
            var tongueClips = new RuntimeAnimatorController { name = "TongueController", defaultState = "hidden" };
            tongueClips.AddClip(new AnimationClip { name = "hidden", isLooping = true });
            tongueClips.AddClip(new AnimationClip { name = "shown", isLooping = true });
            tongueClips.AddParameter("Appear", AnimatorControllerParameterType.Trigger);
            tongueClips.AddParameter("Disappear", AnimatorControllerParameterType.Trigger);
            tongueClips.AddTransition("Appear", "shown");
            tongueClips.AddTransition("Disappear", "hidden");
            GameObject tongue = KitArt.SpriteChild("Tongue", stand.transform, new Vector2(1.5f, 0.3f), new Vector3(0f, 0.1f, 0f)).gameObject;
            tongue.AddComponent<Animator>().runtimeAnimatorController = tongueClips;
            Kit.Set(pedestal, "m_tongue", tongue);
            Kit.Set(pedestal, "m_tongueAnimationSpeed", 1f);
            // The list holds this single pedestal, so each vault built here takes exactly one
            // item.
            Kit.Set(vault, "m_pedestals", new List<HeadRoomPedestal> { pedestal });

            Kit.Set(vault, "m_inactiveItemColor", new Color(0.3f, 0.3f, 0.3f, 1f));
            Kit.Set(vault, "m_itemSelectionParticles", Kit.Prefab("ItemSelectionParticles").AddComponent<ParticleSystem>());
            Kit.Set(vault, "m_pillowSounds", KitSound.Clips());
            // The mirror's corner where the haircuts not wanted are put away.
            GameObject ignore = KitArt.Child("IgnoreArea", elements, new Vector3(-9f, 0f, 0f)).gameObject;
            var ignoreBox = ignore.AddComponent<BoxCollider2D>();
            ignoreBox.isTrigger = true;
            ignoreBox.size = new Vector2(1.5f, 2f);
            ignoreBox.offset = new Vector2(0f, 1f);
            Kit.Set(vault, "m_ignoreArea", ignore.AddComponent<TriggerTagEvents>());
            return vault;
        }

        /// <summary>The pillar walk: the monkey on a ledge at the left; below it, four landing triggers ever farther out
        /// (bad, okay, good, great: the index it returns).</summary>
        static PillarWalk PillarWalkRoom()
        {
            PillarWalk walk = HeadRoomShell<PillarWalk>("PillarWalkHead", HeadroomType.PillarWalk, out Transform elements);
            // The spawn point is moved onto the ledge. The ledge is 4 high and centred at y 2, so
            // its top is at 4, and the monkey starts 0.1 above it at x -8, inside the ledge's span
            // of -10 to -7.
            walk.SpawnPosition.localPosition = new Vector3(-8f, 4.1f, 0f);
            Ground("Ledge", elements, new Vector2(3f, 4f), new Vector3(-8.5f, 2f, 0f));
            Ground("Floor", elements, new Vector2(20f, 1f), new Vector3(0f, -0.5f, 0f));
            var triggers = new TriggerTagEvents[4];
            for (int i = 0; i < triggers.Length; i++)
            {
                // The pillars are centred at -5.5, -1.5, 2.5 and 6.5, and each is 4 wide. Together
                // they tile x -7.5 to 8.5 without gaps, so a higher index always lies farther from
                // the ledge.
                GameObject pillar = KitArt.Child("Pillar" + i, elements, new Vector3(-5.5f + 4f * i, 0f, 0f)).gameObject;
                var box = pillar.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                box.size = new Vector2(4f, 1f);
                // Each trigger spans y 0 to 1 and rests on the floor's top.
                box.offset = new Vector2(0f, 0.5f);
                triggers[i] = pillar.AddComponent<TriggerTagEvents>();
                // Each trigger reports only objects tagged Player.
                triggers[i].Tags.Add("Player");
            }
            Kit.Set(walk, "m_triggers", triggers);
            return walk;
        }

        /// <summary>The mirror in the player's hut: talked to, it sends the player into the head to choose his hair.</summary>
        public static MirrorTalk MirrorIn(Transform parent, Vector3 localPosition)
        {
            GameObject mirrorObject = KitArt.Child("Mirror", parent, localPosition).gameObject;
            // The talk area is 2 by 3, shifted 0.5 to the left and centred 1.5 up.
            TalkArea(mirrorObject, new Vector2(2f, 3f), new Vector2(-0.5f, 1.5f));
            MirrorTalk mirror = mirrorObject.AddComponent<MirrorTalk>();
            // The mirror gets a fresh options object of its own, like the guards do.
            Kit.Set(mirror, "m_dialogueOptions", new DialoguePriorityOptions());
            Kit.Set(mirror, "m_audioComponents", NpcVoice(mirrorObject.transform));
            // The icon point sits 2 above the mirror.
            Kit.Set(mirror, "m_iconPosition", KitArt.Child("Icon", mirrorObject.transform, new Vector3(0f, 2f, 0f)));
            return mirror;
        }
    }
}
