// The nuisances of Dungeon 3's rooms (the other dungeons keep their rooms as they are):
// - the trash window (a trap element): a window high on the wall whose idle clip rolls, by its event DecideIfTrash, whether
//   someone throws trash out; its throw clip's events take a piece of trash from the window (InstantiateTrash, the int
//   saying to which side) and throw it (ThrowTrash), and the trash's DamageOnTouch hits who it falls on; goo on its floor;
// - the conveyor belt (a trap element): the element itself carries the ConveyorBeltManager, the ConveyorBeltMovement on
//   its kinematic body, and a ConveyorBeltDetection over its floor, which makes the hero walk faster along the belt and
//   slower against it;
// - the goo on the floors of the ledges and trash windows: GooOnFloorActiveProbability, which RoomGenerator rolls with the
//   segment's m_gooChance, leaves its slow (sticky) or its fast (slippery) goo, each a GooOnFloorTrigger that sets the
//   hero's speed and jump on it (and a GooOnFloor, whose slow and slip nothing calls);
// - the monster in the gap (a trap element): a gap whose sleeping monster's back bridges it; stepped on, its
//   MonsterInGapTrigger (an event wired to MonsterInGap.WakeUpMonster, as the scene wires it) wakes it, it screams (a
//   honk to what hears it), and its clips take it down into the pit (and who stands on it) and up again. Blank art.
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        #region Configuration
        /// <summary>Each weighs 3 against the stompers' 3 and 2; the goo lies on half the floors that hold it.</summary>
        const float c_nuisanceWeight = 3f;
        const float c_gooChance = 0.5f;

        static void AddGoo(SegmentConfiguration config)
        {
            config.TrapElements.Add(new WeightedElement<LevelElement>(TrashWindowElement(), c_nuisanceWeight));
            config.TrapElements.Add(new WeightedElement<LevelElement>(ConveyorBeltElement(), c_nuisanceWeight));
            config.TrapElements.Add(new WeightedElement<LevelElement>(MonsterInGapElement(), c_nuisanceWeight));
            // Each call appends the three trap elements again and adds one more Goo child to every
            // ledge, so calling it twice on one configuration doubles both.
            Kit.Set(config, "m_gooChance", c_gooChance);
            foreach (WeightedElement<LevelElement> regular in config.RegularElements)
                if (regular.Element.name == "Ledge") GooPatches(regular.Element.transform);
        }
        #endregion

        #region Trash window
        /// <summary>A floor under a window 2.8 up, whose animator idles (rolling for trash each loop) and throws.</summary>
        static LevelElement TrashWindowElement()
        {
            LevelElement element = TrapElement("TrashWindowTrap", SpecialElement.NoInlet);   // the window takes the wall
            GooPatches(element.transform);
            // The window hangs 2.8 above the floor and 0.5 deeper in z.
            Transform t = KitArt.Child("TrashWindow", element.transform, new Vector3(0f, 2.8f, 0.5f));
            KitArt.SpriteChild("WindowArt", t, new Vector2(1.2f, 1.2f));
            var idle = new AnimationClip { name = "trashwindow_idle", length = 0.5f, isLooping = true, wrapMode = WrapMode.Loop };
            // The idle loops every 0.5 s with DecideIfTrash at its end, so there is one roll for
            // trash per loop.
            idle.AddEvent(new AnimationEvent { time = 0.5f, functionName = "DecideIfTrash" });
            var throwClip = new AnimationClip { name = "trashwindow_throw", length = 0.6f };
            throwClip.AddEvent(new AnimationEvent { time = 0.1f, functionName = "InstantiateTrash", intParameter = 0 });
            // The trash is made at 0.1 s and thrown at 0.4 s, both within the 0.6 s clip.
            throwClip.AddEvent(new AnimationEvent { time = 0.4f, functionName = "ThrowTrash" });
            var controller = new RuntimeAnimatorController { name = "TrashWindow", defaultState = "trashwindow_idle" };
            controller.AddClip(idle);
            controller.AddClip(throwClip);
            controller.AddParameter("ThrowTrash", AnimatorControllerParameterType.Trigger);
            // The ThrowTrash trigger starts a throw, and the exit transition then returns to idle.
            controller.AddTransition("ThrowTrash", "trashwindow_throw");
            controller.AddExitTransition("trashwindow_throw", "trashwindow_idle");
            // Animator and TrapTrashWindow share the object, so the clips' events reach the
            // window's methods.
            t.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;
            TrapTrashWindow window = t.gameObject.AddComponent<TrapTrashWindow>();
            // The trash appears 0.5 below the window's centre, i.e. 2.3 above the floor.
            Kit.Set(window, "m_trashSpawnPos", KitArt.Child("TrashSpawn", t, new Vector3(0f, -0.5f, 0f)));
            Kit.Set(window, "m_trashprefabs", new[] { TrashPrefab() });
            Kit.Set(window, "m_spawnTrashProbability", new Vector2(0.4f, 0.6f));
            return element;
        }

        /// <summary>A piece of trash: a body that falls and lands, its damage trigger (with the CollisionCheck whose collider the
        /// window switches off a moment) and its force, given when it is thrown; it goes four seconds after it came out.</summary>
        static GameObject TrashPrefab()
        {
            GameObject root = Kit.Prefab("Trash");
            root.AddComponent<Rigidbody2D>();
            root.AddComponent<BoxCollider2D>().size = new Vector2(0.4f, 0.4f);
            AddForceOnEnable force = root.AddComponent<AddForceOnEnable>();
            // The force is not given when the trash is enabled but only when it is thrown; four
            // seconds after it comes out, the trash is destroyed.
            Kit.Set(force, "m_activateOnEnable", false);
            Kit.Set(force, "m_force", new Vector2(0.5f, 0.5f));
            Kit.Set(force, "m_destroyTime", 4f);
            KitArt.SpriteChild("TrashArt", root.transform, new Vector2(0.4f, 0.4f));
            Transform damageObject = KitArt.Child("Damage", root.transform);
            var trigger = damageObject.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(0.5f, 0.5f);
            damageObject.gameObject.AddComponent<CollisionCheck>();
            DamageOnTouch damage = damageObject.gameObject.AddComponent<DamageOnTouch>();
            // Thrown trash deals light damage with a knockback of (2, 2) to the trap targets.
            damage.DamageCaused = (int)Weapon.DamageSteps.Light;
            damage.DamageCausedKnockbackForce = new Vector2(2f, 2f);
            damage.TargetLayerMask = TrapTargets;
            return root;
        }
        #endregion

        #region Conveyor belt
        /// <summary>A floor that is a conveyor belt: the element's kinematic body moves under what lies on it, and the detection
        /// over the floor hands the characters that step on to the element's manager.</summary>
        static LevelElement ConveyorBeltElement()
        {
            LevelElement element = TrapElement("ConveyorBeltTrap");
            GameObject root = element.gameObject;
            // A kinematic body is moved by script, not by gravity or collisions.
            root.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            ConveyorBeltMovement belt = root.AddComponent<ConveyorBeltMovement>();
            // Only the player layer counts as a character on the belt; items are handled by their
            // own mask.
            Kit.Set(belt, "m_characterMask", (LayerMask)(1 << Layers.Player));
            Kit.Set(belt, "m_itemMask", (LayerMask)(1 << Layers.Items));
            Kit.Set(belt, "m_levelElement", element);
            root.AddComponent<ConveyorBeltManager>();
            // This needs the trap element to have a child named Floor, and the ConveyorBelt tag
            // must exist in the project's tags.
            root.transform.Find("Floor").gameObject.tag = "ConveyorBelt";
            Transform t = KitArt.Child("BeltDetection", root.transform);
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            // The detection stops 0.25 short of each edge of the element and rises 0.4 from the
            // floor.
            trigger.size = new Vector2(c_elementWidth - 0.5f, 0.4f);
            trigger.offset = new Vector2(0f, 0.2f);
            t.gameObject.AddComponent<ConveyorBeltDetection>();
            return element;
        }
        #endregion

        #region Goo
        /// <summary>The goo on an element's floor: RoomGenerator rolls it, and it leaves one of its two kinds or none.</summary>
        static void GooPatches(Transform parent)
        {
            Transform t = KitArt.Child("Goo", parent);
            GooOnFloorActiveProbability goo = t.gameObject.AddComponent<GooOnFloorActiveProbability>();
            // Both patches are built here and start active; they differ only in their kind, floor
            // dust, speed and jump.
            Kit.Set(goo, "m_slowGoo", GooTrigger("SlowGoo", t, GooOnFloor.GooType.Slow, FloorTypes.StickyGoo, 1.5f, 5.5f));
            Kit.Set(goo, "m_speedGoo", GooTrigger("SpeedGoo", t, GooOnFloor.GooType.Speed, FloorTypes.SlipperyGoo, 3.5f, 7f));
        }

        /// <summary>A patch of goo on the floor: the hero's speed and jump on it, the floor's dust in and outside it.</summary>
        static GameObject GooTrigger(string name, Transform parent, GooOnFloor.GooType type, FloorTypes floor, float speed, float jump)
        {
            // With the patch 0.2 below its parent and the trigger's 0.6 height offset by 0.3, the
            // trigger covers y -0.2 to 0.4 around the floor.
            Transform t = KitArt.Child(name, parent, new Vector3(0f, -0.2f, 0f));
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(3f, 0.6f);
            trigger.offset = new Vector2(0f, 0.3f);
            GooOnFloorTrigger goo = t.gameObject.AddComponent<GooOnFloorTrigger>();
            // Only the player layer triggers the goo.
            Kit.Set(goo, "m_collisionMask", (LayerMask)(1 << Layers.Player));
            Kit.Set(goo, "m_gooSlowMovementSpeed", speed);
            // Both kinds write their values into these same two fields: 1.5 and 5.5 for the sticky
            // goo, 3.5 and 7 for the slippery one.
            Kit.Set(goo, "m_gooSlowJumpForce", jump);
            Kit.Set(goo, "m_floorInType", floor);
            GooOnFloor onFloor = t.gameObject.AddComponent<GooOnFloor>();
            Kit.Set(onFloor, "m_gooType", type);
            Kit.Set(onFloor, "m_triggerCollider", trigger);
            // The GooOnFloor points at the collider and trigger component on its own object.
            Kit.Set(onFloor, "m_gooOnFloorTrigger", goo);
            // The art lies 0.25 up in the patch, 0.05 above the parent's floor.
            KitArt.SpriteChild(name + "Art", t, new Vector2(3f, 0.1f), new Vector3(0f, 0.25f, 0f));
            return t.gameObject;
        }
        #endregion

        #region Monster in the gap
        /// <summary>A gap (its pit hurts, as the gap trap's) whose monster sleeps in it, its back level with the floors.</summary>
        static LevelElement MonsterInGapElement()
        {
            LevelElement element = GapShell("MonsterInGapTrap");   // Prefabs.Bridges.cs
            // The bitwise OR adds NoInlet and keeps whatever flags GapShell set.
            element.SpecialElement |= SpecialElement.NoInlet;   // nothing hangs over the monster's gap
            Transform t = KitArt.Child("MonsterInGap", element.transform, new Vector3(0f, -0.5f, 0f));
            var down = new AnimationClip { name = "monsterInGap_moveDown", length = 0.5f };
            // An empty path animates the Animator's own object: down from y -0.5 to -3.5, three
            // units in 0.5 s; the up clip reverses it.
            down.SetCurve("", typeof(Transform), "m_LocalPosition.y", AnimationCurve.Linear(0f, -0.5f, 0.5f, -3.5f));
            var up = new AnimationClip { name = "monsterInGap_moveUp", length = 0.5f };
            up.SetCurve("", typeof(Transform), "m_LocalPosition.y", AnimationCurve.Linear(0f, -3.5f, 0.5f, -0.5f));
            var asleep = new AnimationClip { name = "monsterInGap_fallasleep", length = 0.5f };
            // ResetMonster fires at the end of falling asleep.
            asleep.AddEvent(new AnimationEvent { time = 0.5f, functionName = "ResetMonster" });
            var controller = new RuntimeAnimatorController { name = "MonsterInGap", defaultState = "monsterInGap_sleep" };
            controller.AddClip(new AnimationClip { name = "monsterInGap_sleep", length = 1f, isLooping = true });
            controller.AddClip(new AnimationClip { name = "monsterInGap_wakeup", length = 0.5f });
            controller.AddClip(down);
            controller.AddClip(up);
            controller.AddClip(asleep);
            controller.AddExitTransition("monsterInGap_moveUp", "monsterInGap_fallasleep");
            // The only chain built here runs from moving up, through falling asleep, back to
            // sleep.
            controller.AddExitTransition("monsterInGap_fallasleep", "monsterInGap_sleep");
            Animator animator = t.gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            MonsterInGap monster = t.gameObject.AddComponent<MonsterInGap>();
            Kit.Set(monster, "m_monsterInGapAnim", animator);
            // The monster waits 0.5 s before moving down.
            Kit.Set(monster, "m_waitTillMonsterMoveDown", 0.5f);

            // Its back: ground the hero walks onto, which wakes it.
            Transform back = KitArt.Child("Back", t);
            // On the ground layer, the back is something the hero can stand on.
            back.gameObject.layer = Layers.Ground;
            // The box is c_bridgeGap wide and 1 tall, centred on the monster at y -0.5, so it
            // spans -1 to 0 and its top meets the floors.
            back.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(c_bridgeGap, 1f);
            MonsterInGapTrigger trigger = back.gameObject.AddComponent<MonsterInGapTrigger>();
            // Only the player layer wakes the monster.
            Kit.Set(trigger, "m_collisionMask", (LayerMask)(1 << Layers.Player));
            var wake = new UnityEvent();
            // A persistent listener is stored with the prefab, so the call survives saving;
            // UnityEventTools is an editor API, so this only runs in the editor.
            UnityEventTools.AddPersistentListener(wake, monster.WakeUpMonster);
            Kit.Set(trigger, "m_triggerMonsterInGap", wake);
            // The art is as wide as the gap and the back's collider.
            KitArt.SpriteChild("MonsterArt", t, new Vector2(c_bridgeGap, 1f));
            return element;
        }
        #endregion
    }
}
