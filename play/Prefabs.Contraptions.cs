// The contraptions among Dungeon 3's trap elements (SegmentConfiguration.m_trapElements; each once a dungeon, with no
// decoration over it): the anvil hanging over a floor (a trigger's TriggerTagEvents tells it, by its persistent call
// SetPlayerPast, that the player came by; from then on it may rip each second, sinks, and its "Anvil rip" clip's event
// AnvilRip drops it with its DamageOnTouch on; on the floor it leaves the anvil item), the punch wall (its
// PunchWallTrigger's persistent call PlayWarnAnim: after the warning the fist comes out of the wall, its DamageOnTouch
// knocking who stands before it; landed on, its arm's PunchWallDestroy breaks it), the suction pipe (a lever under it,
// its event's persistent call TriggerSuction: after the rattle it pulls what stands below up into the pipe) and the
// wind vent (TrapWindArea, manned by a monster on its UseTrapSpot; a TriggerTagEvents sets its PlayerInArea by
// persistent calls, and while it blows the player gets its AreaTrapVelocity). Blank art.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using LuckyTower.Utilities;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>Dungeon 3's contraptions among its trap elements: the anvil, the punch wall, the suction pipe and the wind vent (Dungeon 4, one floor of three rooms, keeps its draws).</summary>
        static void AddContraptions(SegmentConfiguration config, ItemLibrary items)
        {
            // Only the DungeonThree segment gets these four contraptions. Any other segment's
            // configuration comes back unchanged, so this can be called on every segment.
            if (config.Segment != SegmentManager.TowerSegment.DungeonThree) return;
            // The weights are 6, 4.5, 6 and 4.5, adding 21 to the trap elements' total. Among
            // these four, the anvil and the pipe each take 6/21, about 29 percent, and the punch
            // wall and the vent 4.5/21, about 21 percent, before the other trap elements in the
            // list thin them. Only the anvil and the punch wall need the item library.
            config.TrapElements.Add(new WeightedElement<LevelElement>(AnvilElement(items), 6f));
            config.TrapElements.Add(new WeightedElement<LevelElement>(PunchWallElement(items), 4.5f));
            config.TrapElements.Add(new WeightedElement<LevelElement>(SuctionPipeElement(), 6f));
            config.TrapElements.Add(new WeightedElement<LevelElement>(WindVentElement(), 4.5f));
        }

        /// <summary>A PlayAnimationSound with the given number of clip collections, each one silent clip.</summary>
        static PlayAnimationSound AnimationSounds(GameObject on, int collections)
        {
            // ClipCollection is a nonpublic nested type, so it is reached by reflection. If it
            // were public or had another name, GetNestedType would return null and
            // Array.CreateInstance would throw.
            PlayAnimationSound sounds = on.AddComponent<PlayAnimationSound>();
            System.Type collectionType = typeof(PlayAnimationSound).GetNestedType("ClipCollection", System.Reflection.BindingFlags.NonPublic);
            // The array is built with the nested type as its element type, because that type can't
            // be named in this code.
            System.Array array = System.Array.CreateInstance(collectionType, collections);
            for (int i = 0; i < collections; i++)
            {
                object collection = System.Activator.CreateInstance(collectionType);
                // GetField with no binding flags finds only public instance fields, so Clips has
                // to be a public field. Each collection gets its own array holding one silent
                // clip.
                collectionType.GetField("Clips").SetValue(collection, new[] { KitSound.Clip() });
                array.SetValue(collection, i);
            }
            // The anvil asks for four collections and the punch wall for one. Index i of the array
            // is the collection's index on the component.
            Kit.Set(sounds, "m_clipCollection", array);
            return sounds;
        }

        #region Anvil
        /// <summary>How high above the floor the anvil hangs (its bottom).</summary>
        const float c_anvilHeight = 4f;

        /// <summary>
        /// The anvil over the middle of a trap floor: the Anvil on its hanger (animator: "Anvil hanging", and "Anvil rip" on
        /// isRipped, whose clip's event AnvilRip at its end drops it), the anvil itself (its damage trigger, the trigger that
        /// kills the hammer guy, its Damagable, the ground check at its bottom), the dust it raises, and the trigger over the
        /// floor whose TriggerTagEvents (the player's tag) calls SetPlayerPast. The anvil item is left where it lands.
        /// </summary>
        static LevelElement AnvilElement(ItemLibrary items)
        {
            // Both flags are ORed into the one value, so the element carries both.
            LevelElement element = TrapElement("AnvilTrap", SpecialElement.NoDecoration | SpecialElement.UniqueInSegment);
            // The hanger sits c_anvilHeight (4) above the element's origin. The anvil and its dust
            // are the hanger's children and move with it. The ground transforms below are the
            // element's children, so they stay at floor height.
            Transform hanger = KitArt.Child("Anvil", element.transform, new Vector3(0f, c_anvilHeight, 0f));
            // The clip indices used below assume Controller keeps the order of the state names:
            // clip 0 is "Anvil hanging" and clip 1 is "Anvil rip".
            RuntimeAnimatorController controller = Controller("Anvil", "Anvil hanging", "Anvil rip");
            controller.defaultState = "Anvil hanging";
            controller.AddParameter("anvilState", AnimatorControllerParameterType.Int);
            controller.AddParameter("isRipped", AnimatorControllerParameterType.Bool);
            // The only way into "Anvil rip" starts from "Anvil hanging" with isRipped true, so the
            // rip is played from the hanging state alone.
            controller.AddStateTransition("Anvil hanging", "isRipped", true, "Anvil rip", 0);
            // AnvilRip fires 0.25 into the rip clip. Moving this time moves the drop relative to
            // the rip animation.
            controller.animationClips[1].AddEvent(new AnimationEvent { time = 0.25f, functionName = "AnvilRip" });
            // The Animator sits on the hanger, the object the Anvil is added to further down.
            // Unity sends an animation event to the components on the Animator's own GameObject,
            // so AnvilRip reaches the Anvil.
            hanger.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;
            AnimationSounds(hanger.gameObject, 4);
            // The rope is 3 tall and centred 2 above the hanger. It spans 0.5 to 3.5 on the
            // hanger, that is 4.5 to 7.5 above the floor while the anvil hangs.
            KitArt.SpriteChild("Rope", hanger, new Vector2(0.05f, 3f), new Vector3(0f, 2f, 0f));

            Transform anvil = KitArt.Child("AnvilObject", hanger);
            anvil.gameObject.layer = DamagablesLayer;   // where the player's fist strikes
            // The body is a trigger, so it blocks nothing. It is 0.8 tall with offset 0.4, so it
            // spans 0 to 0.8 from the anvil's origin and its bottom sits at that origin (4 above
            // the floor while hanging).
            var body = anvil.gameObject.AddComponent<BoxCollider2D>();
            body.isTrigger = true;
            body.size = new Vector2(1.2f, 0.8f);
            body.offset = new Vector2(0f, 0.4f);
            Damagable damagable = anvil.gameObject.AddComponent<Damagable>();
            // _health is 1.
            Kit.Set(damagable, "_health", 1);
            Kit.Set(damagable, "m_camShake", false);
            KitArt.SpriteChild("AnvilArt", anvil, new Vector2(1.2f, 0.8f), new Vector3(0f, 0.4f, 0f));
            Transform damage = KitArt.Child("Damage", anvil);
            var damageTrigger = damage.gameObject.AddComponent<BoxCollider2D>();
            damageTrigger.isTrigger = true;
            // The damage box covers the anvil's lower 0.6 (0 to 0.6 from its origin), so it is
            // what touches whatever the anvil falls on.
            damageTrigger.size = new Vector2(1.2f, 0.6f);
            damageTrigger.offset = new Vector2(0f, 0.3f);
            DamageOnTouch damageOnTouch = damage.gameObject.AddComponent<DamageOnTouch>();
            damageOnTouch.DamageCaused = (int)Weapon.DamageSteps.Light;
            // 1 << CharacterLayers.Enemy turns the layer number into its mask bit, so enemies are
            // struck as well as the trap targets.
            damageOnTouch.TargetLayerMask = TrapTargets | (1 << CharacterLayers.Enemy);
            Transform killHammerGuy = KitArt.Child("KillHammerGuy", anvil);
            var killTrigger = killHammerGuy.gameObject.AddComponent<BoxCollider2D>();
            killTrigger.isTrigger = true;
            killTrigger.size = new Vector2(1.2f, 0.6f);
            killTrigger.offset = new Vector2(0f, 0.3f);
            // The kill box is the same size as the damage box but starts off. Nothing here enables
            // it; it is handed to the Anvil as m_killHammerguyCollider.
            killTrigger.enabled = false;

            Transform dust = KitArt.Child("AnvilDust", hanger);
            RuntimeAnimatorController dustController = Controller("AnvilDust", "dust_idle", "dust");
            dustController.defaultState = "dust_idle";
            dustController.AddParameter("Dust", AnimatorControllerParameterType.Trigger);
            dustController.AddTransition("Dust", "dust");
            dust.gameObject.AddComponent<Animator>().runtimeAnimatorController = dustController;
            // The dust starts inactive. Its animator goes to the Anvil as m_dustAnimator, and the
            // dust state is entered through the Dust trigger.
            dust.gameObject.SetActive(false);

            // The Anvil shares the hanger with the Animator, so it gets that animator's events.
            Anvil trap = hanger.gameObject.AddComponent<Anvil>();
            trap.OnDismantle = new UnityEvent();
            Kit.Set(trap, "m_damageOnTouch", damageOnTouch);
            Kit.Set(trap, "m_damagable", damagable);
            Kit.Set(trap, "m_anvilObject", anvil.gameObject);
            Kit.Set(trap, "m_dustAnimator", dust.GetComponent<Animator>());
            Kit.Set(trap, "m_killHammerguyCollider", killTrigger);
            // GroundCheck is placed at the anvil's origin, the bottom of its body.
            Kit.Set(trap, "m_groundCheck", KitArt.Child("GroundCheck", anvil));
            Kit.Set(trap, "m_groundTransform", KitArt.Child("AnvilGround", element.transform));
            // AnvilGround and AnvilGroundPoint are the element's children, so they keep their
            // floor-level spot however the hanger moves. The point is 0.3 above the floor.
            Kit.Set(trap, "m_groundPoint", KitArt.Child("AnvilGroundPoint", element.transform, new Vector3(0f, 0.3f, 0f)));
            // The anvil sinks 0.3 over an anticipation of 0.6, then falls over 0.3.
            Kit.Set(trap, "m_sinkDistance", 0.3f);
            Kit.Set(trap, "m_sinkAnticipation", 0.6f);
            Kit.Set(trap, "m_fallDownDuration", 0.3f);
            // The rip values go 40, 70 and 100, rising from state to state and ending at 100.
            Kit.Set(trap, "m_ripProbabilityState01", 40);
            Kit.Set(trap, "m_ripProbabilityState02", 70);
            Kit.Set(trap, "m_ripProbabilityState03", 100);
            // Both curves run straight from (0, 0) to (1, 1), with default tangents at their two
            // keys.
            Kit.Set(trap, "m_sinkCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            Kit.Set(trap, "m_fallDownCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            // The library must hold an item named "Anvil". This is the item left where the anvil
            // lands.
            Kit.Set(trap, "m_anvilItem", items.GetItem("Anvil"));

            // The trigger over the floor around the anvil: the player's coming by sets it off (a persistent call, as the scene wires it).
            Transform past = KitArt.Child("AnvilTrigger", element.transform);
            // The box is 3 wide and 2 tall with offset 1. It spans x from -1.5 to 1.5 about the
            // element's origin (the anvil's centre) and runs from the floor up to 2.
            var pastTrigger = past.gameObject.AddComponent<BoxCollider2D>();
            pastTrigger.isTrigger = true;
            pastTrigger.size = new Vector2(3f, 2f);
            pastTrigger.offset = new Vector2(0f, 1f);
            TriggerTagEvents tagEvents = past.gameObject.AddComponent<TriggerTagEvents>();
            tagEvents.Tags = new List<string> { "Player" };
            // With TriggerOnce set, only the player's first entry calls SetPlayerPast.
            tagEvents.TriggerOnce = true;
            // A persistent listener is stored in the event's serialized data and is saved with the
            // prefab. A listener added at runtime would not be saved.
            UnityEventTools.AddVoidPersistentListener(tagEvents.OnTriggerEnterEvent, trap.SetPlayerPast);
            return element;
        }
        #endregion

        #region Punch wall
        /// <summary>
        /// A wall standing on the far end of a trap floor with a fist in it: the trigger before it (PunchWallTrigger, the
        /// player's layer) warns, and after one to two seconds the fist comes out (its DamageOnTouch knocks who stands
        /// before the wall) and goes back. Now and then the fist holds a weapon from the library.
        /// </summary>
        static LevelElement PunchWallElement(ItemLibrary items)
        {
            // The same two flags as the other contraptions.
            LevelElement element = TrapElement("PunchWallTrap", SpecialElement.NoDecoration | SpecialElement.UniqueInSegment);
            // The wall stands 2.6 to the right of the element's origin. All its parts below are
            // placed relative to it.
            Transform root = KitArt.Child("PunchWall", element.transform, new Vector3(2.6f, 0f, 0f));
            // The wall's collider is solid, not a trigger, and it is on the Ground layer. It is
            // 0.8 wide and 3 tall with offset 1.5, so it rises from the floor to 3.
            var wallBody = root.gameObject.AddComponent<BoxCollider2D>();
            wallBody.size = new Vector2(0.8f, 3f);
            wallBody.offset = new Vector2(0f, 1.5f);
            root.gameObject.layer = Layers.Ground;
            // The wall's SpriteRenderer is kept so that the PunchWall can change its sprite
            // (m_wall, with m_wallHole and m_wallDefault).
            SpriteRenderer wall = KitArt.SpriteChild("WallArt", root, new Vector2(0.8f, 3f), new Vector3(0f, 1.5f, 0f));

            // The clip indices assume the names' order: 0 idle fist, 1 already punched, 2 warn, 3
            // anticipation, 4 punch, 5 retreat.
            RuntimeAnimatorController controller = Controller("PunchWall", "punchWallTrap_idleFist", "punchWallTrap_alreadyPunched", "punchWallTrap_warnFist",
                "punchWallTrap_anticipation", "punchWallTrap_punchFist", "punchWallTrap_retreatFist");
            controller.defaultState = "punchWallTrap_idleFist";
            // The warning opens the hole; the retreat draws the fist's damage in.
            controller.animationClips[2].AddEvent(new AnimationEvent { time = 0.25f, functionName = "SetHoleInWall" });
            // At the very start of the punch, ToggleArmCollider with 1 turns the arm's solid
            // collider on, so the arm out of the wall can be landed on. In these events, 1 means
            // on and 0 means off.
            controller.animationClips[4].AddEvent(new AnimationEvent { time = 0f, functionName = "ToggleArmCollider", intParameter = 1 });
            controller.animationClips[5].AddEvent(new AnimationEvent { time = 0.25f, functionName = "ToggleDamageCollider", intParameter = 0 });
            // Both events fire at 0.25 into the retreat, so the damage box and the arm's collider
            // go off together.
            controller.animationClips[5].AddEvent(new AnimationEvent { time = 0.25f, functionName = "ToggleArmCollider", intParameter = 0 });
            // After the retreat the wall moves on to "punchWallTrap_alreadyPunched", not back to
            // the idle fist.
            controller.AddExitTransition("punchWallTrap_retreatFist", "punchWallTrap_alreadyPunched");
            root.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;

            // The arm sits 1 left of the wall and 1 up. The fist sits 1 further left, 2 left of
            // the wall, which is 0.6 right of the element's origin.
            Transform arm = KitArt.Child("Arm", root, new Vector3(-1f, 1f, 0f));
            RuntimeAnimatorController armController = Controller("PunchWallArm", "punchWallTrapArm_idle", "punchWallTrapArm_hit");
            armController.defaultState = "punchWallTrapArm_idle";
            arm.gameObject.AddComponent<Animator>().runtimeAnimatorController = armController;
            arm.gameObject.layer = Layers.Ground;   // the arm out of the wall can be stood on
            var armCollider = arm.gameObject.AddComponent<BoxCollider2D>();
            // The arm's collider is 2 by 0.5 and solid. It stays off until the punch event turns
            // it on.
            armCollider.size = new Vector2(2f, 0.5f);
            armCollider.enabled = false;
            // Landed on from above, the arm breaks: the wall plays its hit and lets the weapon go.
            PunchWallDestroy destroy = arm.gameObject.AddComponent<PunchWallDestroy>();
            var destroyEvent = new UnityEvent();
            // Only the Player layer counts for landing on the arm.
            Kit.Set(destroy, "m_collisionMask", (LayerMask)(1 << Layers.Player));
            Kit.Set(destroy, "m_destroyPunchWall", destroyEvent);
            Kit.Set(destroy, "m_damageableArmColliderPlayer", armCollider);
            // ArmDamageable is a trigger the same size as the arm, and it starts off. It goes to
            // the PunchWall as m_damageable.
            var damageable = KitArt.Child("ArmDamageable", arm).gameObject.AddComponent<BoxCollider2D>();
            damageable.isTrigger = true;
            damageable.size = new Vector2(2f, 0.5f);
            damageable.enabled = false;
            SpriteRenderer fist = KitArt.SpriteChild("Fist", arm, new Vector2(0.6f, 0.6f), new Vector3(-1f, 0f, 0f));
            // The weapon attachment is 0.2 beyond the fist and 0.3 higher, where a drawn weapon is
            // held.
            Transform attachment = KitArt.Child("WeaponAttachment", arm, new Vector3(-1.2f, 0.3f, 0f));

            // The fist's reach box is 2.2 by 1.6, centred 1.3 left of the wall and 1 up. It covers
            // x from -2.4 to -0.2 from the wall (0.2 to 2.4 from the element's origin) and y from
            // 0.2 to 1.8. It starts off.
            Transform punch = KitArt.Child("FistDamage", root, new Vector3(-1.3f, 1f, 0f));
            var damageCollider = punch.gameObject.AddComponent<BoxCollider2D>();
            damageCollider.isTrigger = true;
            damageCollider.size = new Vector2(2.2f, 1.6f);
            damageCollider.enabled = false;
            DamageOnTouch knock = punch.gameObject.AddComponent<DamageOnTouch>();
            knock.DamageCaused = (int)Weapon.DamageSteps.Light;
            knock.TargetLayerMask = TrapTargets;
            // Besides the damage, a touch applies a knockback force of (6, 4).
            knock.DamageCausedKnockbackForce = new Vector2(6f, 4f);

            // The warning box is 3 by 2, centred 1.8 left of the wall. It spans -3.3 to -0.3 from
            // the wall and 0 to 2 high, so it takes in the whole reach box and more.
            Transform warn = KitArt.Child("PunchTrigger", root, new Vector3(-1.8f, 1f, 0f));
            var punchTrigger = warn.gameObject.AddComponent<BoxCollider2D>();
            punchTrigger.isTrigger = true;
            punchTrigger.size = new Vector2(3f, 2f);
            PunchWallTrigger trigger = warn.gameObject.AddComponent<PunchWallTrigger>();
            // The warning uses TrapTargets, the same mask as the fist's DamageOnTouch.
            Kit.Set(trigger, "m_collisionMask", TrapTargets);
            // The same event instance is stored in the trigger and later given the PlayWarnAnim
            // listener. A listener on any other instance would never be called.
            var triggerEvent = new UnityEvent();
            Kit.Set(trigger, "m_triggerPunchWall", triggerEvent);

            PunchWall trap = root.gameObject.AddComponent<PunchWall>();
            trap.OnDismantle = new UnityEvent();
            UnityEventTools.AddPersistentListener(triggerEvent, trap.PlayWarnAnim);
            // The destroy event calls PlayDestroyAnim and then DropAttachedWeapon, in the order
            // they were added.
            UnityEventTools.AddPersistentListener(destroyEvent, trap.PlayDestroyAnim);
            UnityEventTools.AddPersistentListener(destroyEvent, trap.DropAttachedWeapon);
            var weapons = new List<WeightedElement<GameObject>>();
            // Stick and Bone are each added with no explicit weight. Both must be in the item
            // library.
            foreach (string name in new[] { "Stick", "Bone" }) weapons.Add(new WeightedElement<GameObject>(items.GetItem(name).gameObject));
            Kit.Set(trap, "m_randomWeapon", weapons);
            // m_mostParentObject is the element's own object, the top of this trap.
            Kit.Set(trap, "m_mostParentObject", element.gameObject);
            // Waypoints is an empty child of the wall.
            Kit.Set(trap, "m_wayPoints", KitArt.Child("Waypoints", root).gameObject);
            // Every fist and wall sprite is KitArt.Blank.
            Kit.Set(trap, "m_noWeaponFistSprite", KitArt.Blank);
            Kit.Set(trap, "m_weaponFistSprite", KitArt.Blank);
            Kit.Set(trap, "m_wall", wall);
            Kit.Set(trap, "m_wallHole", KitArt.Blank);
            Kit.Set(trap, "m_wallDefault", KitArt.Blank);
            Kit.Set(trap, "m_damageOnTouch", knock);
            Kit.Set(trap, "m_weaponAttachment", attachment.gameObject);
            Kit.Set(trap, "m_punchWallAnimator", root.GetComponent<Animator>());
            Kit.Set(trap, "m_punchWallArmAnimator", arm.GetComponent<Animator>());
            Kit.Set(trap, "m_damageCollider", damageCollider);
            Kit.Set(trap, "m_damageable", damageable);
            Kit.Set(trap, "m_fist", fist);
            Kit.Set(trap, "m_armCollider", armCollider);
            Kit.Set(trap, "m_punchTriggerCollider", punchTrigger);
            // The wall's single silent clip collection.
            Kit.Set(trap, "m_playAnimationSound", AnimationSounds(root.gameObject, 1));
            return element;
        }
        #endregion

        #region Suction pipe
        /// <summary>How high above the floor the suction pipe's mouth is.</summary>
        const float c_pipeMouth = 3.5f;

        /// <summary>
        /// A pipe coming down from the ceiling over a trap floor: its trigger below the mouth (what stands there is pulled
        /// in), its solid body, the storage that pulled things hang from, the trigger at the top that bites the player
        /// (DamageOnTouch: with teeth left he stays inside until the pipe lets go) and the one that destroys items, and the
        /// lever under it (its event's persistent call TriggerSuction; the pipe resets it).
        /// </summary>
        static LevelElement SuctionPipeElement()
        {
            // The same two flags as the other contraptions.
            LevelElement element = TrapElement("SuctionPipeTrap", SpecialElement.NoDecoration | SpecialElement.UniqueInSegment);
            Transform root = KitArt.Child("SuctionPipe", element.transform);
            // The suction trigger is 1.6 wide and c_pipeMouth (3.5) tall with offset 1.75. It
            // spans the floor up to the mouth and -0.8 to 0.8 across.
            var suctionArea = root.gameObject.AddComponent<BoxCollider2D>();
            suctionArea.isTrigger = true;
            suctionArea.size = new Vector2(1.6f, c_pipeMouth);
            suctionArea.offset = new Vector2(0f, c_pipeMouth / 2f);
            RuntimeAnimatorController controller = Controller("SuctionPipe", "pipe_idle", "pipe_anticipation", "pipe_suction");
            controller.defaultState = "pipe_idle";
            controller.AddParameter("isSuctionAnticipation", AnimatorControllerParameterType.Bool);
            controller.AddParameter("isSuction", AnimatorControllerParameterType.Bool);
            // These transitions name no source state. The return to "pipe_idle" is the only one
            // made with a source, and it starts only from "pipe_suction" when isSuction turns
            // false.
            controller.AddTransition("isSuctionAnticipation", true, "pipe_anticipation", 0);
            controller.AddTransition("isSuction", true, "pipe_suction", 0);
            controller.AddStateTransition("pipe_suction", "isSuction", false, "pipe_idle", 0);
            root.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;

            // The pipe is centred at 4.5 and 2 tall, so its body spans 3.5 to 5.5 and its bottom
            // is the mouth. Its Ground layer and solid collider make it a body others can't pass
            // through.
            Transform pipe = KitArt.Child("Pipe", root, new Vector3(0f, c_pipeMouth + 1f, 0f));
            pipe.gameObject.layer = Layers.Ground;
            var pipeCollider = pipe.gameObject.AddComponent<BoxCollider2D>();
            pipeCollider.size = new Vector2(1.2f, 2f);
            KitArt.SpriteChild("PipeArt", pipe, new Vector2(1.2f, 2f));
            // The storage is 2 above the floor, 1.5 below the mouth, inside the suction column.
            Transform storage = KitArt.Child("ItemStorage", root, new Vector3(0f, c_pipeMouth - 1.5f, 0f));

            // The bite box is centred at 4.0 and 1 tall. It spans 3.5 to 4.5, the lower half of
            // the pipe's body, just above the mouth.
            Transform bite = KitArt.Child("PipeBite", root, new Vector3(0f, c_pipeMouth + 0.5f, 0f));
            var biteTrigger = bite.gameObject.AddComponent<BoxCollider2D>();
            biteTrigger.isTrigger = true;
            biteTrigger.size = new Vector2(1.2f, 1f);
            DamageOnTouch damage = bite.gameObject.AddComponent<DamageOnTouch>();
            damage.DamageCaused = (int)Weapon.DamageSteps.Light;
            damage.TargetLayerMask = TrapTargets;
            // The item-destroying box spans 4.5 to 5.5, the top of the pipe, above the bite.
            // m_ignorePlayer keeps the player out of what it destroys.
            Transform destroy = KitArt.Child("DestroyItems", root, new Vector3(0f, c_pipeMouth + 1.5f, 0f));
            var destroyTrigger = destroy.gameObject.AddComponent<BoxCollider2D>();
            destroyTrigger.isTrigger = true;
            destroyTrigger.size = new Vector2(1.2f, 1f);
            Kit.Set(destroy.gameObject.AddComponent<DestroyItems>(), "m_ignorePlayer", true);

            // The lever stands 0.5 right of the pipe's centre, on the floor. That is inside the
            // suction column's -0.8 to 0.8, so the lever stands where things are pulled.
            Lever lever = LeverObject(root, new Vector3(0.5f, 0f, 0f));   // Prefabs.Traps.cs

            SuctionPipe suction = root.gameObject.AddComponent<SuctionPipe>();
            // A persistent call, as on the other contraptions. The lever's true event starts the
            // suction.
            UnityEventTools.AddPersistentListener(lever.m_triggerTrueEvent, suction.TriggerSuction);
            Kit.Set(suction, "m_itemStorage", storage);
            Kit.Set(suction, "m_pipeCollider", pipeCollider);
            // The pipe pulls the player, items and enemies.
            Kit.Set(suction, "m_collisionMask", (LayerMask)((1 << Layers.Player) | (1 << Layers.Items) | (1 << CharacterLayers.Enemy)));
            Kit.Set(suction, "m_suctionPipeType", SuctionPipe.SuctionPipeType.lever);
            // Anticipation 1, suction 1.5 and rattle 0.5 add up to 3 per pull.
            Kit.Set(suction, "m_suctionDuration", 1.5f);
            Kit.Set(suction, "m_suctionAnticipation", 1f);
            Kit.Set(suction, "m_suctionProgression", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            Kit.Set(suction, "m_rattleAfterSuction", 0.5f);
            Kit.Set(suction, "m_suctionSpeed", 1f);
            return element;
        }
        #endregion

        #region Wind vent
        /// <summary>
        /// A wind vent on the far end of a trap floor, manned by a monster who stands on its UseTrapSpot: while the player is
        /// in the area before it (a TriggerTagEvents sets PlayerInArea) the manned vent blows for two to three seconds, rests
        /// as long, and blows again while he is in its view; its wind area (a trigger over the floor, on only while it blows)
        /// pushes the characters and items in it away from the vent.
        /// </summary>
        static LevelElement WindVentElement()
        {
            // The same two flags as the other contraptions.
            LevelElement element = TrapElement("WindVentTrap", SpecialElement.NoDecoration | SpecialElement.UniqueInSegment);
            // The monster first, so that he is awake when the vent puts him on its spot.
            Character monster = Object.Instantiate(MonsterPrefab(), element.transform);   // Prefabs.Characters.cs
            monster.name = "Monster";
            // The monster starts at (2.4, 0.05). That is the wind root's x plus the UseTrapSpot's
            // 0.05, so he already stands on his spot.
            monster.transform.localPosition = new Vector3(2.4f, 0.05f, 0f);

            Transform root = KitArt.Child("WindArea", element.transform, new Vector3(2.4f, 0f, 0f));
            var area = root.gameObject.AddComponent<BoxCollider2D>();
            area.isTrigger = true;
            // The area is c_elementWidth wide with offset -c_elementWidth/2, so it runs from the
            // vent leftwards across a whole element's width, from the floor up to 2.5. It starts
            // off.
            area.size = new Vector2(c_elementWidth, 2.5f);
            area.offset = new Vector2(-c_elementWidth / 2f, 1.25f);
            area.enabled = false;
            // The AudioSource is handed to the TrapWindArea as m_source, with one silent clip as
            // its wind sounds.
            AudioSource source = root.gameObject.AddComponent<AudioSource>();
            Transform vent = KitArt.Child("Vent", root, new Vector3(0.3f, 0.5f, 0f));
            RuntimeAnimatorController controller = Controller("WindVent", "vent_idle", "vent_blow");
            controller.defaultState = "vent_idle";
            // Active true goes to "vent_blow" and false back to "vent_idle".
            controller.AddParameter("Active", AnimatorControllerParameterType.Bool);
            controller.AddTransition("Active", true, "vent_blow", 0);
            controller.AddTransition("Active", false, "vent_idle", 0);
            vent.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;
            KitArt.SpriteChild("VentArt", vent, new Vector2(0.6f, 1f));

            TrapWindArea wind = root.gameObject.AddComponent<TrapWindArea>();
            wind.OnDismantle = new UnityEvent();
            // The vent doesn't blow at start, and it faces right.
            wind.activateOnStart = false;
            wind.InteractionDirection = FacingDirections.right;
            Kit.Set(wind, "m_ventAnimator", vent.GetComponent<Animator>());
            // The push is (2, 0.2) on items and (3, 0.2) on characters.
            Kit.Set(wind, "m_areaEffectOnItems", new Vector2(2f, 0.2f));
            Kit.Set(wind, "m_areaEffectOnCharacters", new Vector2(3f, 0.2f));
            Kit.Set(wind, "m_parentElement", element);
            Kit.Set(wind, "m_characterLayer", (LayerMask)((1 << Layers.Player) | (1 << CharacterLayers.Enemy)));
            // m_trapLayer is DamagablesLayer, the anvil's layer. ~ inverts the mask, so every
            // layer except player, enemy and items is ignored.
            Kit.Set(wind, "m_trapLayer", (LayerMask)(1 << DamagablesLayer));
            Kit.Set(wind, "m_ignoredLayers", (LayerMask)~((1 << Layers.Player) | (1 << CharacterLayers.Enemy) | (1 << Layers.Items)));
            // The curve gives 1 at 0 and 0.6 at 10. Under AnimationCurve's default clamping,
            // values past 10 keep 0.6.
            Kit.Set(wind, "m_weightModifierOnCharacters", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(10f, 0.6f)));
            // The view distance equals the wind area's width, c_elementWidth.
            Kit.Set(wind, "m_viewDistance", c_elementWidth);
            Kit.Set(wind, "m_enemy", monster);
            Kit.Set(wind, "m_source", source);
            Kit.Set(wind, "m_windSounds", new[] { KitSound.Clip() });

            // The spot is 0.05 above the wind root, where the monster is placed. Its box is 0.6 by
            // 1.5 and rises from there.
            Transform spot = KitArt.Child("UseTrapSpot", root, new Vector3(0f, 0.05f, 0f));
            var spotTrigger = spot.gameObject.AddComponent<BoxCollider2D>();
            spotTrigger.isTrigger = true;
            spotTrigger.size = new Vector2(0.6f, 1.5f);
            spotTrigger.offset = new Vector2(0f, 0.75f);
            UseTrapSpot useSpot = spot.gameObject.AddComponent<UseTrapSpot>();
            Kit.Set(useSpot, "m_trap", wind);
            // Only enemies can man the spot, and a player on it interrupts them.
            Kit.Set(useSpot, "m_targetLayers", (LayerMask)(1 << CharacterLayers.Enemy));
            Kit.Set(useSpot, "m_interruptLayers", (LayerMask)(1 << Layers.Player));
            // One character, and only a monster, is needed to run the vent.
            Kit.Set(useSpot, "m_charactersNeeded", 1);
            Kit.Set(useSpot, "m_possibleCharacterTypes", CharacterTypeMask.Monster);
            // Both the off and on animation states are "idle".
            Kit.Set(useSpot, "m_offAnimationState", "idle");
            Kit.Set(useSpot, "m_onAnimationState", "idle");

            // The view before the vent: the player's coming in and going out set PlayerInArea (persistent calls, as the scene wires them).
            Transform view = KitArt.Child("WindView", element.transform);
            // This box is c_elementWidth wide, centred on the element's origin and 3 tall. The
            // wind area instead runs left from the vent.
            var viewTrigger = view.gameObject.AddComponent<BoxCollider2D>();
            viewTrigger.isTrigger = true;
            viewTrigger.size = new Vector2(c_elementWidth, 3f);
            viewTrigger.offset = new Vector2(0f, 1.5f);
            TriggerTagEvents tagEvents = view.gameObject.AddComponent<TriggerTagEvents>();
            tagEvents.Tags = new List<string> { "Player" };
            // PlayerInArea is a property, and UnityEventTools takes a UnityAction<bool>. So its
            // set accessor is bound to this wind as a delegate, and the persistent call records
            // the wind and that setter.
            var setPlayerInArea = (UnityAction<bool>)System.Delegate.CreateDelegate(typeof(UnityAction<bool>), wind, typeof(TrapWindArea).GetProperty(nameof(TrapWindArea.PlayerInArea)).SetMethod);
            // Without TriggerOnce every entry sets true and every exit sets false, so leaving and
            // coming back works each time.
            UnityEventTools.AddBoolPersistentListener(tagEvents.OnTriggerEnterEvent, setPlayerInArea, true);
            UnityEventTools.AddBoolPersistentListener(tagEvents.OnTriggerExitEvent, setPlayerInArea, false);
            return element;
        }
        #endregion
    }
}
