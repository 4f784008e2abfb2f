// The decoration of Dungeon 3's and 4's rooms (SegmentConfiguration.m_decorationLibrary, a DecorationLibrary): RoomGenerator
// puts a flexible decoration on a room's level element now and then (m_flexibleProbability), drawn from the library's
// regular no-pattern list. Two entries: a trap inlet (a Decoration marked Inlet whose TrapsInletProbaility sets its
// inlets, each a StomperHookInlethide trigger, in the places it draws, and its stompers, hooks and pendulums (Prefabs.Stompers);
// no spikes; not in hubs nor on stairs) and a wall monster (a Decoration marked MonsterWall: MonsterInWall idles and watches out by its animator's states; while it
// watches, the player who passes its MonsterInWallTrigger gets hit, its event calling MonsterInWall.TriggerMonsterInWall
// as the scene wires it; the hit clip's events switch its DamageOnTouch collider on and off; an item or corpse that comes into
// its MonsterInWallGrab trigger it grabs, that trigger's event calling MonsterInWall.TriggerGrabItem, and the grab clips'
// events take it into its hand and into the wall). Blank placeholder art.
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        #region Decoration library
        /// <summary>
        /// Builds both decoration prefabs, fills the dungeon library's regular flexible no-pattern
        /// list with them, and then hands that library and the flexible chance to the segment
        /// config.
        /// </summary>
        static void AddDecorations(SegmentConfiguration config)
        {
            DecorationLibrary library = Kit.Asset<DecorationLibrary>("DungeonDecoration");
            // Both entries use WeightedElement's one-argument constructor, so they get the same
            // default weight, and a flexible decoration is as likely to be the trap inlet as the
            // wall monster.
            Kit.Set(library, "m_regularFlexibleNoPattern", new List<WeightedElement<Decoration>>
            {
                new WeightedElement<Decoration>(TrapInletDecoration()),
                new WeightedElement<Decoration>(MonsterInWallDecoration()),
            });
            // The library's list is filled before the config is pointed at it, so the config never
            // holds an empty library.
            Kit.Set(config, "m_decorationLibrary", library);
            Kit.Set(config, "m_flexibleProbability", 50);
        }
        #endregion

        #region Trap inlet
        /// <summary>Three places for inlets above the element's floor; TrapsInletProbaility sets two or three inlets in them.</summary>
        static Decoration TrapInletDecoration()
        {
            // The Decoration and the TrapsInletProbaility sit on the same root object, so
            // InletTraps gets a matching pair.
            GameObject root = Kit.Prefab("TrapInlet");
            Decoration decoration = root.AddComponent<Decoration>();
            Kit.Set(decoration, "m_inlet", true);
            // This lifts the decoration 4 units above the element's origin; the inlet places below
            // are at y 0 relative to the root, so they end up at that height as well.
            Kit.Set(decoration, "m_decorationOffset", new Vector3(0f, 4f, 0f));
            TrapsInletProbaility inlets = root.AddComponent<TrapsInletProbaility>();
            // Spawned inlets go under the "Elements" child and not beside the InletPos markers, so
            // the markers are never mixed up with what gets placed on them.
            Kit.Set(inlets, "m_instantiatedElements", KitArt.Child("Elements", root.transform).gameObject);
            // The inlet template built by InletObject; the randomiser places copies of it at the
            // places it draws.
            Kit.Set(inlets, "m_inlet", InletObject());
            var places = new List<Transform>();
            // For i = 0, 1, 2 this gives x = -2, 0 and 2: three slots 2 units apart, centred on
            // the root, named InletPos1 to InletPos3.
            for (int i = 0; i < 3; i++) places.Add(KitArt.Child("InletPos" + (i + 1), root.transform, new Vector3(-2f + 2f * i, 0f, 0f)));
            Kit.Set(inlets, "m_inletTransforms", places);
            Kit.Set(inlets, "m_noSpikes", true);
            // Receives the randomiser and the decoration set up above, after m_inletTransforms and
            // m_noSpikes are already assigned.
            InletTraps(inlets, decoration);   // Prefabs.Stompers.cs
            return decoration;
        }

        /// <summary>An inlet in the wall: its trigger keeps a hide-out below it shut (StomperHookInlethide).</summary>
        static GameObject InletObject()
        {
            GameObject inlet = Kit.Prefab("Inlet");
            var trigger = inlet.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            // The box is 1.5 wide, matching the inlet art below, and 4 tall, which is the same as
            // the decoration's 4-unit lift.
            trigger.size = new Vector2(1.5f, 4f);
            // With an offset of -2 and a half-height of 2, the box runs from the inlet's origin
            // down to 4 units below it; under the 4-unit offset, that reaches the element's floor.
            trigger.offset = new Vector2(0f, -2f);
            // StomperHookInlethide shares the object with the trigger collider, so it receives
            // that collider's trigger callbacks.
            inlet.AddComponent<StomperHookInlethide>();
            KitArt.SpriteChild("InletArt", inlet.transform, new Vector2(1.5f, 1f));
            return inlet;
        }
        #endregion

        #region Wall monster
        /// <summary>
        /// The monster in the wall, a child of the decoration (MonsterInWall reads its parent and the element above that): its
        /// animator's states, whose clip events make the player hitable while it watches out and not after, and restart
        /// the idle loop after a hit and take a grabbed item into the wall; its colliders (the trigger over the floor, the grab's
        /// trigger over the same floor, damage and damageable); the hand with the grabbed item's attachment.
        /// </summary>
        static Decoration MonsterInWallDecoration()
        {
            GameObject root = Kit.Prefab("MonsterInWall");
            Decoration decoration = root.AddComponent<Decoration>();
            Kit.Set(decoration, "m_monsterWall", true);

            // The animator, MonsterInWall and all colliders hang on this "Monster" child and not
            // on the root, which holds only the Decoration.
            Transform body = KitArt.Child("Monster", root.transform);
            // The 2 by 3 art is raised by 1.5, half its height, so its bottom edge sits on the
            // body's origin.
            KitArt.SpriteChild("MonsterArt", body, new Vector2(2f, 3f), new Vector3(0f, 1.5f, 0f));
            // The loop below finds clips by these exact state names; renaming a state here without
            // changing the matching string there silently drops that clip's events.
            RuntimeAnimatorController controller = Controller("MonsterInWall", "monsterInWall_idle", "monsterInWall_watchOut", "monsterInWall_watchOut_end",
                "monsterInWall_hit", "monsterInWall_grabItem", "monsterInWall_grabItemIdle", "monsterInWall_grabItemWatch", "monsterInWall_destroy");
            controller.defaultState = "monsterInWall_idle";
            // Animation events call methods by name on components of the Animator's object;
            // MonsterInWall is added to that same body object below, so the function names must
            // match its methods.
            foreach (AnimationClip clip in controller.animationClips)
            {
                // Hitable at the first frame of watch-out and unhitable at the first frame of
                // watch-out-end: the player can only be hit between these two clips.
                if (clip.name == "monsterInWall_watchOut") clip.AddEvent(new AnimationEvent { time = 0f, functionName = "SetPlayerHitable" });
                if (clip.name == "monsterInWall_watchOut_end") clip.AddEvent(new AnimationEvent { time = 0f, functionName = "SetPlayerUnhitable" });
                if (clip.name == "monsterInWall_grabItemIdle" || clip.name == "monsterInWall_grabItemWatch")
                {
                    // The two grab clips get the same three events: the hand offset at once,
                    // DestroyItem at 0.2 s, and the loop restart at the clip's last frame.
                    clip.AddEvent(new AnimationEvent { time = 0f, functionName = "SetGrabHandOffset" });
                    clip.AddEvent(new AnimationEvent { time = 0.2f, functionName = "DestroyItem" });
                    clip.AddEvent(new AnimationEvent { time = clip.length, functionName = "RestartIdleAndWatchLoop" });
                }
                // Only the hit clip goes past this point; every other clip keeps just the events
                // added above.
                if (clip.name != "monsterInWall_hit") continue;
                // Collider on at 0.05 s and off at 0.2 s (intParameter 1, then 0), so the blow
                // hurts for 0.15 s of the clip.
                clip.AddEvent(new AnimationEvent { time = 0.05f, functionName = "ToggleDamageCollider", intParameter = 1 });
                clip.AddEvent(new AnimationEvent { time = 0.2f, functionName = "ToggleDamageCollider", intParameter = 0 });
                clip.AddEvent(new AnimationEvent { time = clip.length, functionName = "RestartIdleAndWatchLoop" });
            }
            // The controller is assigned before MonsterInWall is added, so m_animator points at an
            // animator that is already set up.
            Animator animator = body.gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            MonsterInWall monster = body.gameObject.AddComponent<MonsterInWall>();
            Kit.Set(monster, "m_animator", animator);

            Transform colliders = KitArt.Child("Colliders", body);
            BoxCollider2D trigger = TriggerBox("Trigger", colliders, new Vector2(3f, 2f));
            MonsterInWallTrigger playerTrigger = trigger.gameObject.AddComponent<MonsterInWallTrigger>();
            // A one-bit mask: only the Player layer can set off this trigger.
            Kit.Set(playerTrigger, "m_playerMask", (LayerMask)(1 << Layers.Player));
            var onEnter = new UnityEvent();
            // AddPersistentListener saves the call into the prefab's serialized event, unlike a
            // runtime AddListener; UnityEventTools belongs to the editor, so this builder can only
            // run in the editor.
            UnityEventTools.AddPersistentListener(onEnter, monster.TriggerMonsterInWall);
            Kit.Set(playerTrigger, "m_onTriggerEnter2D", onEnter);
            Kit.Set(monster, "m_triggerCollider", trigger);
            Kit.Set(monster, "m_monsterInWallTrigger", playerTrigger);
            // Items and corpses lying in its reach (the trigger's) it grabs: the grab's event calls MonsterInWall.TriggerGrabItem.
            BoxCollider2D grabCollider = TriggerBox("Grab", colliders, new Vector2(3f, 2f));
            MonsterInWallGrab grab = grabCollider.gameObject.AddComponent<MonsterInWallGrab>();
            // Three layers are ORed into one mask, so items, enemies and NPCs all count as
            // grabbable.
            Kit.Set(grab, "m_itemMask", (LayerMask)((1 << Layers.Items) | (1 << CharacterLayers.Enemy) | (1 << CharacterLayers.NPCs)));
            Kit.Set(grab, "m_boxCollider2D", grabCollider);
            Kit.Set(grab, "m_monsterInWall", monster);
            // A separate UnityEvent instance from onEnter, so the grab and the player trigger each
            // call their own MonsterInWall method.
            var onItem = new UnityEvent();
            UnityEventTools.AddPersistentListener(onItem, monster.TriggerGrabItem);
            Kit.Set(grab, "m_onTriggerEnter2D", onItem);
            Kit.Set(monster, "m_monsterInWallGrab", grab);
            Kit.Set(monster, "m_grabItemCollider", grabCollider);
            // Both boxes are centred at x 0, so the 3.6-wide damage box sticks out 0.3 past each
            // side of the 3-wide trigger.
            BoxCollider2D damageCollider = TriggerBox("Damage", colliders, new Vector2(3.6f, 2f));   // the blow covers the trigger
            DamageOnTouch damage = damageCollider.gameObject.AddComponent<DamageOnTouch>();
            // DamageOnTouch uses the shared TrapTargets mask rather than a mask built here.
            damage.TargetLayerMask = TrapTargets;
            Kit.Set(monster, "m_damageCollider", damageCollider);
            // A 1 by 1 box, which TriggerBox places on y 0 to 1 at the colliders' origin.
            Kit.Set(monster, "m_damageableCollider", TriggerBox("Damageable", colliders, new Vector2(1f, 1f)));
            Kit.Set(monster, "m_colliders", colliders.gameObject);

            // The hand sprite sits 1 unit above the body origin; the item attachment below is its
            // child, so a grabbed item follows the hand.
            Transform hand = KitArt.SpriteChild("Hand", body, new Vector2(1f, 0.5f), new Vector3(0f, 1f, 0f)).transform;
            Kit.Set(monster, "m_hand", hand.gameObject);
            Kit.Set(monster, "m_itemAttachment", KitArt.Child("ItemAttachment", hand).gameObject);
            // The "left" and "right" children share the same position, 1 unit up; only their names
            // and the fields they fill differ.
            Kit.Set(monster, "m_default", KitArt.Child("left", body, new Vector3(0f, 1f, 0f)));
            Kit.Set(monster, "m_flip", KitArt.Child("right", body, new Vector3(0f, 1f, 0f)));
            return decoration;
        }

        /// <summary>
        /// Each box is offset by half its height, so its bottom edge rests on the child's origin;
        /// for example, size (3, 2) gives offset (0, 1), and the box covers y 0 to 2.
        /// </summary>
        static BoxCollider2D TriggerBox(string name, Transform parent, Vector2 size)
        {
            var box = KitArt.Child(name, parent).gameObject.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = size;
            box.offset = new Vector2(0f, size.y / 2f);
            return box;
        }
        #endregion
    }
}
