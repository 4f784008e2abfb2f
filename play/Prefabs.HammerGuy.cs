// The hammer guy of Dungeon 3 and 4 (their trap walls, which RoomGenerator puts at a room's end in place of the plain
// wall): a wall (HammerGuyWall) that, once Von Wanst sees it on its layer, cracks ("break"); its clip's event
// "HammerGuyBreaksOut" lets the hammer guy out (TrapHammerGuy). He runs through the room, his front trigger
// (DetectPlayer) grabs the player he reaches, and his "hit" clip's events "KillPlayer" and "AnimationEnd" smash him.
// Running into a wall (Wall layer) he dies; the hit wakes the Damagable that restarts him. Exit rooms keep plain walls.
// Before his wall stands a hideout, where the hidden player is safe from him. Where he ends (off the room, or down a
// gap) he leaves his hammer, an item that repairs armour, helmets and shields.
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>
        /// The hammer (HammerSpecialItem): swung at an armour, a helmet or a shield that has lost hits, it gives one back (its
        /// repair sparks). It strikes what the fist strikes, and the items. Also in the item library.
        /// </summary>
        static PickupItem HammerItemPrefab()
        {
            PickupItem item = ItemPrefab("Hammer", 2, SoundMaterials.METAL_SOLID_BIG);   // Prefabs.Items.cs
            // Each 1 << layer sets that layer's bit, and the ORs join the bits. The hammer
            // therefore strikes enemies, damagables (the hammer guy's own Damagable lies on this
            // layer) and loose items.
            item.GetComponent<Weapon>().TargetLayerMask = (1 << CharacterLayers.Enemy) | (1 << DamagablesLayer) | (1 << Layers.Items);
            HammerSpecialItem special = Special<HammerSpecialItem>(item);
            // The repair particles come from a new prefab object with a ParticleSystem, built
            // fresh for each hammer.
            Kit.Set(special, "m_repairEffectParticles", Kit.Prefab("RepairSparks").AddComponent<ParticleSystem>());
            return item;
        }

        /// <summary>Dungeon 3 and 4's trap walls: the hammer guy's wall, in a fifth of the regular rooms' walls.</summary>
        static void AddHammerGuyWalls(SegmentManager.TowerSegment segment, SegmentConfiguration config, ItemLibrary items)
        {
            // DungeonTwo returns before anything is set, so its configuration keeps its own
            // trap-wall settings. Every other segment passed in gets the hammer guy's wall.
            if (segment == SegmentManager.TowerSegment.DungeonTwo) return;
            // Read as a percentage, 20 gives the fifth of regular walls named in the summary.
            Kit.Set(config, "m_trapWallProbability", 20);
            // Weighted wraps the one element, so the hammer guy's wall is the only trap wall these
            // segments can pick.
            Kit.Set(config, "m_trapWalls", Weighted(HammerGuyWallElement(items)));
            // Exits and segment ends are marked as not allowing trap walls, so those rooms always
            // keep the plain wall. Running this again changes nothing further.
            foreach (WeightedElement<LevelElement> exit in config.Exits) exit.Element.TrapWallAllowed = false;
            foreach (WeightedElement<LevelElement> end in config.SegmentEnds) end.Element.TrapWallAllowed = false;
        }

        /// <summary>
        /// The plain wall (Prefabs.Tower) with the HammerGuyWall on its root: its animator (idle, "break" on the trigger,
        /// whose clip lets the hammer guy out at its end, then "FinalWall"), the cracks it hides once woken, its rumble, and
        /// a hideout in the room before it.
        /// </summary>
        static LevelElement HammerGuyWallElement(ItemLibrary items)
        {
            // The element starts as the plain wall, and only its root gains the hammer-guy pieces.
            // The name is changed so the two can be told apart.
            LevelElement element = WallElement();
            element.name = "HammerGuyWall";
            GameObject root = element.gameObject;
            // Controller is given the clips in the order idle, break, FinalWall. The index 1 used
            // below depends on that order.
            RuntimeAnimatorController controller = Controller("HammerGuyWall", "idle", "break", "FinalWall");
            controller.defaultState = "idle";
            // The "break" trigger enters the break state. When break finishes, it passes on to
            // FinalWall.
            controller.AddTransition("break", "break");
            controller.AddExitTransition("break", "FinalWall");
            AnimationClip breakClip = controller.animationClips[1];
            // The clip is 2 long. The camera shake fires half a second before the break-out, and
            // the break-out fires on the clip's last moment, just before FinalWall takes over.
            breakClip.length = 2f;
            breakClip.AddEvent(new AnimationEvent { time = 1.5f, functionName = "HammerGuyBreaksOutCameraShake" });
            breakClip.AddEvent(new AnimationEvent { time = 2f, functionName = "HammerGuyBreaksOut" });
            root.AddComponent<Animator>().runtimeAnimatorController = controller;
            AudioSource rumble = root.AddComponent<AudioSource>();
            rumble.clip = KitSound.Silent;
            HammerGuyWall wall = root.AddComponent<HammerGuyWall>();
            wall.OnDismantle = new UnityEvent();
            Kit.Set(wall, "parentElement", element);
            // Every call builds its own hammer guy prefab, and with it a new hammer item, so walls
            // from separate calls share no hammer guy.
            Kit.Set(wall, "hammerGuyPrefab", HammerGuyPrefab(items).gameObject);
            // The cracks, the guy's spawn offset and the hideout are all shifted down by the same
            // 5.63. This keeps their heights relative to each other: cracks at 1 - 5.63 = -4.63,
            // the guy at 0.05 - 5.63 = -5.58, and the hideout at -5.63.
            Kit.Set(wall, "m_renderer", KitArt.SpriteChild("Cracks", root.transform, new Vector2(0.2f, 2f), new Vector3(-0.6f, 1f - 5.63f, 0f)));
            Kit.Set(wall, "m_audioSource", rumble);
            // He comes out 1.5 before the wall (on the room's side: the wall's x scale turns it), on the floor.
            Kit.Set(wall, "newHammerGuyOffset", new Vector3(-1.5f, 0.05f - 5.63f, 0f));
            // A hideout on the room's floor 4 before the wall, which the hammer guy runs past (not damaged by him).
            HideOutObject(root.transform, new Vector3(-4f, -5.63f, 0f));   // Prefabs.HideOut.cs
            return element;
        }

        /// <summary>
        /// The hammer guy: a solid body (that lets the player through) on a dynamic rigidbody, his animator (running from
        /// the start; "hit" with the events that kill the caught one; dying, turning, slipping), the front trigger that
        /// catches the player and meets walls, the trigger over his head that pushes off who lands on it, the one that
        /// tells him squashed against a wall, his Damagable (woken after a hit), hammer, corpse, fall and pool of blood.
        /// </summary>
        static TrapHammerGuy HammerGuyPrefab(ItemLibrary items)
        {
            GameObject root = Kit.Prefab("HammerGuy");
            // The body box is 0.8 wide and 2 high with its centre at y 1, so it spans y 0 to 2
            // above the root.
            var body = root.AddComponent<BoxCollider2D>();
            body.size = new Vector2(0.8f, 2f);
            body.offset = new Vector2(0f, 1f);
            // The player's layer bit is excluded from the body's contacts, so the player passes
            // through the body. The separate triggers below still report him.
            body.excludeLayers = 1 << Layers.Player;
            // Rotation is frozen so the dynamic rigidbody keeps him upright when it is pushed or
            // hits walls.
            root.AddComponent<Rigidbody2D>().freezeRotation = true;
            // The clips come in this order: run 0, hit 1, turn 2, Slip 3, dead 4, smashed 5. The
            // indexes used below rely on it.
            RuntimeAnimatorController controller = Controller("HammerGuy", "hammerguy_run", "hit", "turn", "Slip", "dead", "smashed");
            controller.defaultState = "hammerguy_run";
            controller.AddTransition("hit", true, "hit", 0);
            controller.AddTransition("dead", true, "dead", 0);
            controller.AddTransition("smashed", true, "smashed", 0);
            // Restart, Slip's exit and turn's exit all return to the run, so every state except
            // hit, dead and smashed leads back to running.
            controller.AddTransition("Restart", "hammerguy_run");
            controller.AddTransition("Slip", "Slip");
            controller.AddExitTransition("Slip", "hammerguy_run");
            controller.AddExitTransition("turn", "hammerguy_run");
            // Dead (against a wall) or smashed, his body ends as the corpse on the floor and his hammer drops (DestroyHammerguy).
            foreach (AnimationClip end in new[] { controller.animationClips[4], controller.animationClips[5] }) end.AddEvent(new AnimationEvent { time = end.length, functionName = "DestroyHammerguy" });
            AnimationClip hit = controller.animationClips[1];
            // At a length of 0.75, KillPlayer fires at 0.3 and AnimationEnd at 0.7, which is 0.05
            // before the clip ends.
            hit.length = 0.75f;
            hit.AddEvent(new AnimationEvent { time = 0.3f, functionName = "KillPlayer" });
            hit.AddEvent(new AnimationEvent { time = 0.7f, functionName = "AnimationEnd" });
            root.AddComponent<Animator>().runtimeAnimatorController = controller;
            AudioSource voice = root.AddComponent<AudioSource>();
            TrapHammerGuy guy = root.AddComponent<TrapHammerGuy>();
            guy.OnDismantle = new UnityEvent();
            Kit.Set(guy, "speed", 7f);
            Kit.Set(guy, "m_transformToObject", items.GetItem("Bone"));   // what a transformation potion turns him into (as the sleeper)
            Kit.Set(guy, "groundLayer", (LayerMask)(1 << Layers.Ground));
            // A mask of 0 has no layer bits set, so no layer counts as stairs for him.
            Kit.Set(guy, "stairMask", (LayerMask)0);
            Kit.Set(guy, "slopeLayer", -1f);
            // Walls are found on the Wall layer, the same layer the plain walls and the guards'
            // blockers use.
            Kit.Set(guy, "wallMask", (LayerMask)(1 << Layers.Wall));
            Kit.Set(guy, "m_targetMask", (LayerMask)(1 << Layers.Player));
            Kit.Set(guy, "m_turnAroundWaitTime", new Vector2(2f, 5f));
            // The front trigger sits at x -0.7, ahead of him on his unscaled -x front, and spans y
            // 0.1 to 1.9. The head trigger spans y 2.05 to 2.35, just above the top of his body at
            // 2.
            Kit.Set(guy, "pushCollider", HammerGuyTrigger("Front", root.transform, new Vector2(0.6f, 1.8f), new Vector2(-0.7f, 1f)));
            Kit.Set(guy, "playerPushTrigger", HammerGuyTrigger("Head", root.transform, new Vector2(0.8f, 0.3f), new Vector2(0f, 2.2f)));
            // The squish box is 1 wide, against the body's 0.8, and spans y 0.2 to 1.8. It reaches
            // a little past his sides, where a wall would press.
            var squish = KitArt.Child("Squish", root.transform).gameObject.AddComponent<BoxCollider2D>();
            squish.isTrigger = true;
            squish.size = new Vector2(1f, 1.6f);
            squish.offset = new Vector2(0f, 1f);
            Kit.Set(guy, "squishCollider", squish);
            // The Damagable child covers the same 0.8 by 2 box as the body. It lies on
            // DamagablesLayer, which the hammer's target mask (and whatever else targets that
            // layer) can strike.
            Transform weak = KitArt.Child("Damagable", root.transform);
            var weakTrigger = weak.gameObject.AddComponent<BoxCollider2D>();
            weakTrigger.isTrigger = true;
            weakTrigger.size = new Vector2(0.8f, 2f);
            weakTrigger.offset = new Vector2(0f, 1f);
            weak.gameObject.layer = DamagablesLayer;
            Damagable damagable = weak.gameObject.AddComponent<Damagable>();
            // Health 1 means a single hit is enough to set off its damage.
            Kit.Set(damagable, "_health", 1);
            Kit.Set(damagable, "m_camShake", false);
            // The three events start empty but not null, so listeners can be added to them.
            damagable.DamageEvent = new UnityEvent();
            damagable.PushedEvent = new UnityEvent();
            damagable.DeadEvent = new UnityEvent();
            PickupItem hammer = HammerItemPrefab();   // his hammer, that he leaves where he ends
            // With worldPositionStays false, the local position below is measured from his root,
            // which puts the hammer 0.4 toward his front and 1.5 up.
            hammer.transform.SetParent(root.transform, false);
            hammer.transform.localPosition = new Vector3(-0.4f, 1.5f, 0f);
            // The hammer, corpse, fall and blood all start inactive. They only appear where he
            // ends.
            hammer.gameObject.SetActive(false);
            SpriteRenderer corpse = KitArt.SpriteChild("Corpse", root.transform, new Vector2(2f, 0.5f), new Vector3(0f, 0.25f, 0f));
            RuntimeAnimatorController corpseController = Controller("HammerGuyCorpse", "fall", "ground");
            // The corpse controller starts at fall and goes to ground when the ground trigger is
            // set.
            corpseController.AddTransition("ground", "ground");
            corpse.gameObject.AddComponent<Animator>().runtimeAnimatorController = corpseController;
            corpse.gameObject.SetActive(false);
            GameObject fall = KitArt.SpriteChild("Fall", root.transform, new Vector2(0.8f, 2f), new Vector3(0f, 1f, 0f)).gameObject;
            fall.SetActive(false);
            GameObject blood = KitArt.SpriteChild("PoolOfBlood", root.transform, new Vector2(1.5f, 0.1f), new Vector3(-0.7f, 0.05f, 0f)).gameObject;
            blood.SetActive(false);
            Kit.Set(guy, "hammer", hammer.gameObject);
            Kit.Set(guy, "corpse", corpse.gameObject);
            Kit.Set(guy, "hammerguyFall", fall);
            Kit.Set(guy, "m_poolOfBlood", blood);
            Kit.Set(guy, "sortingGroup", root.AddComponent<SortingGroup>());
            Kit.Set(guy, "m_audioSource", voice);
            Kit.Set(guy, "m_scream", KitSound.Silent);
            // The art child is not stored on the guy. It only shows his body.
            KitArt.SpriteChild("HammerGuyArt", root.transform, new Vector2(0.8f, 2f), new Vector3(0f, 1f, 0f));
            return guy;
        }

        /// <summary>A trigger of the hammer guy (local to his unscaled front: -x) that reports players and walls (DetectPlayer).</summary>
        static Collider2D HammerGuyTrigger(string name, Transform parent, Vector2 size, Vector2 offset)
        {
            // Every trigger made here uses the same player and wall layer masks. Only its name,
            // size and offset differ, and callers store the returned collider.
            Transform t = KitArt.Child(name, parent);
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = size;
            trigger.offset = offset;
            DetectPlayer detect = t.gameObject.AddComponent<DetectPlayer>();
            Kit.Set(detect, "m_playerLayers", (LayerMask)(1 << Layers.Player));
            Kit.Set(detect, "m_wallLayers", (LayerMask)(1 << Layers.Wall));
            return trigger;
        }
    }
}
