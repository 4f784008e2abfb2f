// The critters for Dungeon 3's enemy and trap elements (SegmentConfiguration.m_enemyElements, m_trapElements; Dungeon 4's
// one floor keeps its three rooms for the hive and the powder keg), each an element that holds its critter as a prefab
// nests another (the blob's sizes are in the ItemLibrary too, for a blob that splits or grows from goo):
// - the bat's roost: a bat (BatBehaviour, a FlyingBehaviour) hangs under its roost (its return target); its detection
//   trigger (TriggerTagEvents, the player's tag) wakes it (TriggerEnterExit). Its Animator's clips end in SetState:
//   "wakeUp" and "turn" and "hit" hand it back to Follow, "attack" starts its Dash (its bite, a DamageOnTouch, on while it
//   dashes). Awake, it follows the player and dashes at him; left alone it flies back and hangs ("Hanging").
// - the bees' nest: bees (Prefabs.Hive's BeePrefab) buzz around a wild nest, their return target; the player within a
//   bee's detection trigger is followed and stung (TriggerEnterExit), unless he stands in the nest's BeeGnoreArea (the
//   shade under the ledge beside it), where bees leave him be.
// - the rats' hole: a HoleInWall (with its HoleCheckForFood beside it) lets a rat out now and then (or when food lies
//   before it); the rat (Rat, RatMovement, its RatCheckForFood mouth) comes out ("RatComesOutOfWall", whose clip's end
//   RatDoneExittingWall lets it go), runs about (BaseAnimalMovement: "Jump" runs, "Sit" rests, each clip's end chooses
//   again by StartNewMovement), and goes back into its hole ("RatGoesIntoWall", whose clip's end DestroyGameObject).
// - the blob on its enemy platform, the snail's floor (EnemyTypes.Blob: Character.Init gives it BlobAction and BlobUtilities
//   and reads its size from its name's last digit): it bites the player; killed, it splits (BlobAction.Multiply) into two
//   of the next size, which ItemLibrary.GetCharacter hands out by name ("Blob0" to "Blob2", ItemLibrary.m_characters); the
//   smallest, killed, leaves its goo with eyes (GooWithEyes), out of which a smallest blob grows again; blobs of a size
//   that meet, unhit for a while, merge into one of the next bigger size (BlobUtilities, BlobAction.Reassemble).
// Blank placeholder art, silent clips.
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEditor.Events;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>Dungeon 3's enemy elements also hold the bat's roost, the rats' hole and the blob's platform, its trap elements the bees' nest.</summary>
        static void AddCritters(SegmentConfiguration config)
        {
            // Only Dungeon 3 gets these critters; every other segment's configuration comes back
            // unchanged, and no Dungeon 3 list loses an element it already held.
            if (config.Segment != SegmentManager.TowerSegment.DungeonThree) return;
            // The weights are relative to the entries already in each list. The bat's roost and
            // the rats' hole weigh 1 each among the enemy elements, and the bees' nest weighs 2
            // among the trap elements.
            config.EnemyElements.Add(new WeightedElement<LevelElement>(BatRoostElement(), 1f));
            config.TrapElements.Add(new WeightedElement<LevelElement>(BeeNestElement(), 2f));
            config.EnemyElements.Add(new WeightedElement<LevelElement>(RatHoleElement(), 1f));
            // The blob gets no weighted entry of its own. It is added into the existing element
            // named "SnailPlatform", so that element must already be in the enemy list when this
            // runs, and its weight stays as it was.
            BlobPlatform(config.EnemyElements.Find(e => e.Element.name == "SnailPlatform").Element);
        }

        /// <summary>A detection trigger's TriggerTagEvents, on the player's tag, wired to the critter's TriggerEnterExit (true in, false out).</summary>
        static void DetectPlayer(GameObject detection, UnityEngine.Events.UnityAction<bool> triggerEnterExit)
        {
            // The trigger reacts only to colliders tagged "Player" in its Tags list; any other tag
            // entering or leaving raises neither event.
            TriggerTagEvents events = detection.AddComponent<TriggerTagEvents>();
            events.Tags = new List<string> { "Player" };
            // Persistent listeners are stored with the component, so prefab copies keep them. Each
            // call binds a constant argument: true on enter and false on exit, both to the same
            // method.
            UnityEventTools.AddBoolPersistentListener(events.OnTriggerEnterEvent, triggerEnterExit, true);
            UnityEventTools.AddBoolPersistentListener(events.OnTriggerExitEvent, triggerEnterExit, false);
        }

        #region Bat
        /// <summary>A floor element whose roost, high above it, a bat hangs under.</summary>
        static LevelElement BatRoostElement()
        {
            // The using scope wraps the whole build and ends when the return inside it leaves the
            // block.
            using (EngineLoop.BuildingAssets())
            {
                LevelElement element = Element("BatRoost", false);
                // The roost sits 4 units straight above the element's origin and serves both as
                // the bat's start point and as the place it flies back to.
                Transform roost = KitArt.Child("Roost", element.transform, new Vector3(0f, 4f, 0f));
                // BatPrefab builds a fresh bat body on every call, so each roost element
                // instantiates its own copy rather than sharing one prefab.
                BatBehaviour bat = Object.Instantiate(BatPrefab(), element.transform);
                bat.name = "Bat";
                // Placing the bat on the roost's own local position means it starts hanging at the
                // spot it will later return to.
                bat.transform.localPosition = roost.localPosition;
                bat.ReturnTarget = roost;
                return element;
            }
        }

        /// <summary>
        /// The bat: an item (picked up once dead) with a kinematic body that BatBehaviour flies, its hitbox Damagable
        /// (three hits), its bite (DamageOnTouch on a trigger, on while it dashes), its detection trigger, its dash FX and
        /// its Animator (BatController).
        /// </summary>
        static BatBehaviour BatPrefab() => BatBody(BatController(), true);

        /// <summary>A bat's body with the given Animator controller; one that detects (a roost's) has its detection trigger,
        /// which wakes it, the hunter's (Prefabs.HunterBats.cs) follows the player for good and has none.</summary>
        static BatBehaviour BatBody(RuntimeAnimatorController controller, bool detects)
        {
            PickupItem item = ItemPrefab("Bat", 1, SoundMaterials.VEG_SOLID);
            GameObject root = item.gameObject;
            Rigidbody2D body = root.GetComponent<Rigidbody2D>();
            // The body is kinematic, so gravity and collisions never push it. Only BatBehaviour's
            // own movement moves it.
            body.bodyType = RigidbodyType2D.Kinematic;
            root.GetComponent<Animator>().runtimeAnimatorController = controller;
            Damagable damagable = root.AddComponent<Damagable>();
            // Each Damagable gets its own new, empty events, so no two bat bodies share listeners.
            damagable.DeadEvent = new UnityEngine.Events.UnityEvent();
            damagable.DamageEvent = new UnityEngine.Events.UnityEvent();
            Kit.Set(damagable, "m_damagableType", Damagable.DamagableTypes.Bat);
            Kit.Set(damagable, "m_camShake", false);

            // The bite is a 0.5 by 0.5 trigger centred on the bat. It starts disabled and is
            // handed to BatBehaviour below as its damage collider, so it hurts only when
            // BatBehaviour turns it on.
            Transform bite = KitArt.Child("Bite", root.transform);
            var biteTrigger = bite.gameObject.AddComponent<BoxCollider2D>();
            biteTrigger.isTrigger = true;
            biteTrigger.size = new Vector2(0.5f, 0.5f);
            biteTrigger.enabled = false;
            // One point of damage per touch, while the bat's Damagable takes three hits before the
            // bat dies.
            bite.gameObject.AddComponent<DamageOnTouch>().DamageCaused = 1;
            // Both stay null for a body that does not detect. They are only read inside the same
            // detects checks and in the destroy-on-death choice below, so no null is ever stored
            // in that array.
            Transform detection = null;
            CircleCollider2D detectionTrigger = null;
            if (detects)
            {
                detection = KitArt.Child("Detection", root.transform);
                detection.gameObject.layer = c_ignoreRaycastLayer;   // Prefabs.PowderKeg.cs
                detectionTrigger = detection.gameObject.AddComponent<CircleCollider2D>();
                detectionTrigger.isTrigger = true;
                // A 5 unit wake-up radius against the 2.5 unit attack distance set below: a player
                // 4 units away wakes the bat and is followed, while one 2 units away is dashed at.
                detectionTrigger.radius = 5f;
            }
            // The dash effect object is built inactive and passed to BatBehaviour as m_dashFX.
            GameObject dashFX = KitArt.Child("DashFX", root.transform).gameObject;
            dashFX.SetActive(false);

            BatBehaviour bat = root.AddComponent<BatBehaviour>();
            bat.OnDismantle = new UnityEngine.Events.UnityEvent();
            if (detects)
            {
                // bat.TriggerEnterExit becomes a persistent UnityAction<bool> on the bat component
                // itself. The detection trigger therefore has to exist before the bat behaviour,
                // which is why it was built above.
                DetectPlayer(detection.gameObject, bat.TriggerEnterExit);
                Kit.Set(bat, "m_detectionCollider", detectionTrigger);
            }
            Kit.Set(bat, "m_damageCollider", biteTrigger);
            // A mask with only the player's layer bit set, so only the player counts as the bat's
            // target.
            Kit.Set(bat, "m_targetLayer", (LayerMask)(1 << Layers.Player));
            Kit.Set(bat, "m_attackDistance", 2.5f);
            Kit.Set(bat, "m_followSpeed", 3f);
            Kit.Set(bat, "m_attackSpeed", 8f);
            Kit.Set(bat, "m_magnitudeY", 0.3f);
            // Linear curves over normalised time: acceleration rises from 0.2 to 1 (0.6 halfway),
            // knockback falls from 1 to 0, and the dash curve stays flat at 1.
            Kit.Set(bat, "m_accCurve", AnimationCurve.Linear(0f, 0.2f, 1f, 1f));
            Kit.Set(bat, "m_knockCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
            Kit.Set(bat, "m_dashCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f));
            // On death the bite is removed, and so is the detection object when the body has one.
            Kit.Set(bat, "m_destroyOnDeath", detects ? new[] { bite.gameObject, detection.gameObject } : new[] { bite.gameObject });
            Kit.Set(bat, "m_dashFX", dashFX);
            return bat;
        }

        /// <summary>
        /// The bat's states: "hanging" ("Hanging" and "Reset" lead there), "wakeUp" ("WakeUp"), "fly" ("Idle", "ForceIdle"),
        /// "turn" ("Turn"), "attack" ("Attack", into "dash"), "hit" ("Hit"), "dead" ("Dead"); it starts in startState (a
        /// roost's bat hangs, the hunter's flies). The clips of waking, turning and being hit end in SetState(Follow), the
        /// attack's in SetState(Dash).
        /// </summary>
        static RuntimeAnimatorController BatController(string startState = "hanging")
        {
            // startState must match one of the clip names added below. The roost's bat uses the
            // default "hanging".
            var controller = new RuntimeAnimatorController { name = "BatController", defaultState = startState };
            controller.AddClip(new AnimationClip { name = "hanging", isLooping = true });
            controller.AddClip(new AnimationClip { name = "fly", isLooping = true });
            controller.AddClip(new AnimationClip { name = "dash", isLooping = true });
            controller.AddClip(new AnimationClip { name = "dead", isLooping = true });
            // Three reaction states hand control back to Follow and the attack hands it to Dash.
            // The enum values travel as ints because the animation event carries them in
            // intParameter.
            foreach (var (state, next) in new[] { ("wakeUp", FlyingBehaviour.FlyingState.Follow), ("turn", FlyingBehaviour.FlyingState.Follow), ("hit", FlyingBehaviour.FlyingState.Follow), ("attack", FlyingBehaviour.FlyingState.Dash) })
            {
                var clip = new AnimationClip { name = state, length = 0.3f };
                // The event fires at the clip's very end (0.3 s), so SetState runs exactly once
                // per play, after the whole wake, turn, hit or attack animation.
                clip.AddEvent(new AnimationEvent { time = clip.length, functionName = "SetState", intParameter = (int)next });
                controller.AddClip(clip);
                // Each exit goes to the animation that matches the state just set: attack ends in
                // "dash", the other three in "fly".
                controller.AddExitTransition(state, state == "attack" ? "dash" : "fly");
            }
            // Several triggers can share one target: "Hanging" and "Reset" both lead to "hanging",
            // and "Idle" and "ForceIdle" both lead to "fly".
            foreach (var (trigger, state) in new[] { ("Hanging", "hanging"), ("Reset", "hanging"), ("WakeUp", "wakeUp"), ("Idle", "fly"), ("ForceIdle", "fly"), ("Turn", "turn"), ("Attack", "attack"), ("Hit", "hit"), ("Dead", "dead") })
            {
                // Each trigger parameter is declared before the transition that is conditioned on
                // it.
                controller.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
                controller.AddTransition(trigger, state);
            }
            return controller;
        }
        #endregion

        #region Bees
        /// <summary>A floor element with a wild bees' nest high on its wall, three bees buzzing around it, and the shade of a
        /// ledge at its far end where the bees leave the player be (BeeGnoreArea).</summary>
        static LevelElement BeeNestElement()
        {
            using (EngineLoop.BuildingAssets())
            {
                LevelElement element = Element("BeeNest", false);
                // The nest hangs 1 unit left of the origin and 3.5 up. It is both the sprite and
                // the return target for all three bees.
                Transform nest = KitArt.SpriteChild("Nest", element.transform, new Vector2(0.6f, 0.8f), new Vector3(-1f, 3.5f, 0f)).transform;
                for (int i = 0; i < 3; i++)
                {
                    // BeePrefab builds a new bee body each time round the loop, so the three bees
                    // are copies of three separate prefabs.
                    BeeHaviour bee = Object.Instantiate(BeePrefab(), element.transform);   // Prefabs.Hive.cs
                    bee.name = "Bee";
                    // The offsets spread the bees around the nest. For i = 0, 1 and 2 they are
                    // (-0.4, 0), (0, 0.3) and (0.4, 0), so the middle bee sits a little higher.
                    bee.transform.localPosition = nest.localPosition + new Vector3(0.4f * (i - 1), 0.3f * (i % 2), 0f);
                    bee.ReturnTarget = nest;
                    // This relies on each bee having a direct child named "Detection";
                    // Transform.Find returns null otherwise, and reading .gameObject from it then
                    // throws.
                    DetectPlayer(bee.transform.Find("Detection").gameObject, bee.TriggerEnterExit);
                }
                // The 1.5 by 2 box centred at (2.2, 1) covers x from 1.45 to 2.95 and y from 0 to
                // 2, at the end of the element away from the nest.
                Transform shade = KitArt.Child("Shade", element.transform, new Vector3(2.2f, 1f, 0f));
                shade.gameObject.layer = c_ignoreRaycastLayer;
                var area = shade.gameObject.AddComponent<BoxCollider2D>();
                area.isTrigger = true;
                area.size = new Vector2(1.5f, 2f);
                shade.gameObject.AddComponent<BeeGnoreArea>();
                return element;
            }
        }
        #endregion

        #region Rats
        /// <summary>A floor element with a rats' hole at the foot of its back wall: the HoleInWall (its trigger takes rats back in,
        /// its rat prefab comes out) and, before it, the HoleCheckForFood that tells it of food lying there.</summary>
        static LevelElement RatHoleElement()
        {
            using (EngineLoop.BuildingAssets())
            {
                LevelElement element = Element("RatHole", false);
                // The hole sprite is 0.5 by 0.4 at (-1.5, 0.2).
                Transform hole = KitArt.SpriteChild("Hole", element.transform, new Vector2(0.5f, 0.4f), new Vector3(-1.5f, 0.2f, 0f)).transform;
                hole.gameObject.layer = c_ignoreRaycastLayer;
                var holeTrigger = hole.gameObject.AddComponent<BoxCollider2D>();
                holeTrigger.isTrigger = true;
                // Its trigger is narrower than the sprite, 0.3 wide, so a rat has to reach the
                // hole's middle before the hole takes it back in.
                holeTrigger.size = new Vector2(0.3f, 0.4f);
                HoleInWall holeInWall = hole.gameObject.AddComponent<HoleInWall>();
                // RatPrefab builds a fresh rat each call, so every rats' hole element owns its own
                // rat prefab.
                Kit.Set(holeInWall, "ratPrefab", RatPrefab());
                Kit.Set(holeInWall, "m_randomRatChance", 100f);
                // The food check shares the hole's x. Its 1 by 0.6 box spans x from -2 to -1 and y
                // from 0 to 0.6, covering the floor just before the hole.
                Transform food = KitArt.Child("FoodCheck", element.transform, new Vector3(-1.5f, 0.3f, 0f));
                food.gameObject.layer = c_ignoreRaycastLayer;
                var foodTrigger = food.gameObject.AddComponent<BoxCollider2D>();
                foodTrigger.isTrigger = true;
                foodTrigger.size = new Vector2(1f, 0.6f);
                food.gameObject.AddComponent<HoleCheckForFood>();
                return element;
            }
        }

        /// <summary>
        /// The rat: an item (it can be picked up, and dies thrown at a wall) tagged "Rat", with its Damagable, Rat and
        /// RatMovement (it turns before walls), its mouth (RatCheckForFood, a trigger that bites food) and its Animator (RatController).
        /// </summary>
        static Rat RatPrefab()
        {
            PickupItem item = ItemPrefab("Rat", 1, SoundMaterials.VEG_SOLID);
            GameObject root = item.gameObject;
            // The object carries the "Rat" tag on top of the components that make it a rat.
            root.tag = "Rat";
            root.GetComponent<Animator>().runtimeAnimatorController = RatController();
            // This relies on ItemPrefab giving the item a direct child named "Sprite"; the sorting
            // group makes that child's renderers sort as one unit.
            root.transform.Find("Sprite").gameObject.AddComponent<UnityEngine.Rendering.SortingGroup>();
            Damagable damagable = root.AddComponent<Damagable>();
            damagable.DeadEvent = new UnityEngine.Events.UnityEvent();
            damagable.DamageEvent = new UnityEngine.Events.UnityEvent();
            Kit.Set(damagable, "m_camShake", false);
            Rat rat = root.AddComponent<Rat>();
            RatMovement movement = root.AddComponent<RatMovement>();
            // Movement is wired to the Rat on the same object, and its wall mask holds only the
            // wall layer bit, so it turns only before walls.
            Kit.Set(movement, "m_rat", rat);
            Kit.Set(movement, "m_speed", 3f);
            Kit.Set(movement, "m_wallLayer", (LayerMask)(1 << Layers.Wall));
            // The mouth sits 0.3 ahead of and 0.2 above the rat's origin. Its 0.3 square trigger
            // is where RatCheckForFood bites.
            Transform mouth = KitArt.Child("Mouth", root.transform, new Vector3(0.3f, 0.2f, 0f));
            var mouthTrigger = mouth.gameObject.AddComponent<BoxCollider2D>();
            mouthTrigger.isTrigger = true;
            mouthTrigger.size = new Vector2(0.3f, 0.3f);
            mouth.gameObject.AddComponent<UnityEngine.Rendering.SortingGroup>();
            mouth.gameObject.AddComponent<RatCheckForFood>();
            return rat;
        }

        /// <summary>
        /// The rat's states: "idle" (where it starts), "comeOut" (while "RatComesOutOfWall"; its end RatDoneExittingWall),
        /// "run" ("Jump") and "sit" ("Sit", from idle or running: not while it comes out), each ending in StartNewMovement;
        /// "goIn" ("RatGoesIntoWall" from idle, running, sitting or biting; its end DestroyGameObject), "bite" ("Bite"), "dead" ("Dead").
        /// </summary>
        static RuntimeAnimatorController RatController()
        {
            var controller = new RuntimeAnimatorController { name = "RatController", defaultState = "idle" };
            controller.AddClip(new AnimationClip { name = "idle", isLooping = true });
            controller.AddClip(new AnimationClip { name = "dead", isLooping = true });
            // The bite clip has no events. It plays its 0.3 s and then exits back to idle.
            controller.AddClip(new AnimationClip { name = "bite", length = 0.3f });
            controller.AddExitTransition("bite", "idle");
            var comeOut = new AnimationClip { name = "comeOut", length = 0.5f };
            // RatDoneExittingWall fires at the clip's end (0.5 s), before the exit to idle.
            comeOut.AddEvent(new AnimationEvent { time = comeOut.length, functionName = "RatDoneExittingWall" });
            controller.AddClip(comeOut);
            controller.AddExitTransition("comeOut", "idle");
            // goIn gets no exit transition: its end event destroys the rat, so nothing plays after
            // it.
            var goIn = new AnimationClip { name = "goIn", length = 0.5f };
            goIn.AddEvent(new AnimationEvent { time = goIn.length, functionName = "DestroyGameObject" });
            controller.AddClip(goIn);
            foreach (string state in new[] { "run", "sit" })
            {
                // A run lasts 1.5 s and a sit 1 s. At each clip's end StartNewMovement picks the
                // next move, so the rat keeps choosing again every 1 to 1.5 s.
                var clip = new AnimationClip { name = state, length = state == "run" ? 1.5f : 1f };
                clip.AddEvent(new AnimationEvent { time = clip.length, functionName = "StartNewMovement" });
                controller.AddClip(clip);
                controller.AddExitTransition(state, "idle");
            }
            foreach (string trigger in new[] { "Jump", "Sit", "RatGoesIntoWall", "Bite", "Dead", "drop", "ground" })
                controller.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
            // These three are bools rather than triggers, so they hold their value until set again
            // instead of being consumed by one transition.
            foreach (string flag in new[] { "RatComesOutOfWall", "Dead_Bool", "HeldByPlayer" })
                controller.AddParameter(flag, AnimatorControllerParameterType.Bool);
            // Coming out follows the bool being true (threshold 0) and can start from any state.
            controller.AddTransition("RatComesOutOfWall", true, "comeOut", 0);
            controller.AddTransition("Jump", "run");
            // "Sit" starts only from idle, run and sit, so it can never cut short a rat that is
            // coming out of or going into the wall.
            foreach (string from in new[] { "idle", "run", "sit" }) controller.AddStateTransition(from, "Sit", true, "sit", 0);
            // Into the wall from what it does out of it: its hole, touching it every frame, keeps asking, and goIn plays to its end.
            foreach (string from in new[] { "idle", "run", "sit", "bite" }) controller.AddStateTransition(from, "RatGoesIntoWall", true, "goIn", 0);
            // "Bite" and "Dead" are plain trigger transitions with no source state listed.
            controller.AddTransition("Bite", "bite");
            controller.AddTransition("Dead", "dead");
            return controller;
        }
        #endregion
        #region Blob
        /// <summary>
        /// Built once and kept for the rest of the run. BlobPlatform and BlobPukingPrefab share
        /// these same three prefab objects.
        /// </summary>
        static List<Character> s_blobs;

        /// <summary>
        /// The blobs of every size, "Blob0" (the biggest) to "Blob2" (ItemLibrary.m_characters holds them): an enemy that one hit
        /// kills, with its bite (a melee weapon), where carried items sit (ItemParent, its item renderer), its goo with eyes,
        /// and the states BlobAction and BlobUtilities play: "Jump" (a split's copies jump off), "turn" (CharacterAction.Move turns
        /// it; the clip's end SetFlipDirectionAfterTurn lets it face its new way and move on), "walk", "assemble",
        /// "reassemble_fromGoo", "AddItem" (layer 1) and the "Jumping" flag.
        /// </summary>
        static List<Character> BlobPrefabs()
        {
            // Later calls return the same cached list without building anything, so changes made
            // to the prefabs are seen by every user.
            if (s_blobs != null) return s_blobs;
            using (EngineLoop.BuildingAssets())
            {
                // A single goo prefab serves all three sizes.
                GameObject goo = GooWithEyesPrefab();
                // What the biggest blob takes into its body (BlobAction.AddToLootLog): a bone, a medium item that the first split drops.
                PickupItem bone = PlainItem("Bone", 2, SoundMaterials.WOOD_SOLID_SMALL);
                bone.Size = (int)PickupItem.SizeSteps.Medium;
                s_blobs = new List<Character>();
                // The list index equals the size digit in each name, so [0] is "Blob0", the
                // biggest, and Last() is "Blob2", the smallest.
                for (int size = 0; size <= 2; size++)
                {
                    Enemy blob = CharacterPrefab<Enemy>("Blob" + size, CharacterTypes.Enemy, CharacterLayers.Enemy);
                    CharacterStats stats = blob.Stats;
                    Kit.Set(stats, "m_enemyType", CharacterStats.EnemyTypes.Blob);
                    Kit.Set(stats, "m_health", 1);
                    Kit.Set(stats, "m_danger", 1);
                    Kit.Set(stats, "m_movementSpeed", 1f);
                    Kit.Set(stats, "m_attackDistance", 1f);
                    Kit.Set(stats, "m_stopDistance", 0.9f);
                    Kit.Set(stats, "m_patrolRange", 2f);
                    Kit.Set(stats, "m_resetTime", 5f);
                    // Every size is set to two scales and two copies, matching a split into two
                    // blobs of the next size.
                    Kit.Set(stats, "m_numberOfScales", 2);
                    Kit.Set(stats, "m_numberOfCopies", 2);
                    Kit.Set(stats, "m_assembleDistane", 6f);
                    Kit.Set(stats, "m_assembleLastHitTime", 2f);   // the halves of a split merge once neither was hit for this long
                    Kit.Set(stats, "m_afterCombatIdle", 3f);
                    Kit.Set(stats, "m_maxCarriedItems", 1);
                    // With an item chance of 1 and at most one carried item, the single weighted
                    // entry (the bone) is the item a blob can carry.
                    Kit.Set(stats, "m_itemChance", 1f);
                    Kit.Set(stats, "m_carriedItem", new List<WeightedElement<PickupItem>> { new WeightedElement<PickupItem>(bone) });
                    Kit.Set(stats, "m_minScale", 0.5f);
                    // The scale drops by 0.25 per size: 1, 0.75 and 0.5 for sizes 0, 1 and 2. The
                    // smallest therefore sits exactly at m_minScale (0.5).
                    Kit.Set(stats, "m_scaleValue", 1f - 0.25f * size);
                    // The bite's mask has the player's and the NPCs' layer bits set, so it can
                    // hurt both.
                    Kit.Set(stats, "m_standardWeapon", WeaponPrefab("BlobBite", (1 << Layers.Player) | (1 << CharacterLayers.NPCs)));
                    // The transform uses the same factor as m_scaleValue, so each prefab is drawn
                    // at its size's scale from the start.
                    blob.transform.localScale = Vector3.one * (1f - 0.25f * size);

                    CharacterComponents components = blob.Components;
                    Transform itemParent = KitArt.Child("ItemParent", blob.transform, new Vector3(0f, 0.6f, 0f));
                    SpriteRenderer itemRenderer = KitArt.SpriteChild("ItemRenderer", itemParent, new Vector2(0.4f, 0.4f));
                    // The item renderer starts inactive, and its current sprite is kept as the
                    // "empty" sprite.
                    itemRenderer.gameObject.SetActive(false);
                    Kit.Set(components, "m_itemParent", itemParent);
                    Kit.Set(components, "m_itemRenderers", new List<SpriteRenderer> { itemRenderer });
                    Kit.Set(components, "m_emptySprite", itemRenderer.sprite);
                    Kit.Set(components, "m_gooPrefab", goo);
                    // An empty array rather than null: a blob's kill plays no clip from this list.
                    Kit.Set(components, "m_killClips", new LuckyTower.Sound.AdjustableAudioClip[0]);
                    Kit.Set(components, "m_fx", BlobFX(blob.transform));
                    Kit.Set(blob.GetComponentInChildren<TwoDShadow>(true), "m_fogTargetCorpse", blob.transform);   // no ragdoll: a struck blob's shadow stays under its body

                    // States are added to the controller that CharacterPrefab put on the blob's
                    // Animator. That controller must already hold "idle" and "attack", because the
                    // exits below lead to idle and the First call throws if no clip named "attack"
                    // exists.
                    RuntimeAnimatorController controller = components.Animator.GetComponent<Animator>().runtimeAnimatorController;
                    foreach (string state in new[] { "Jump", "assemble", "reassemble_fromGoo" })
                    {
                        // The split jump, assemble and reassemble-from-goo clips each last 0.5 s
                        // and then exit to idle.
                        controller.AddClip(new AnimationClip { name = state, length = 0.5f });
                        controller.AddExitTransition(state, "idle");
                    }
                    var turn = new AnimationClip { name = "turn", length = 0.3f };
                    // The event fires at 0.25 s of a 0.3 s clip, just before the turn ends, so the
                    // new facing is set before the blob goes back to idle.
                    turn.AddEvent(new AnimationEvent { time = 0.25f, functionName = "SetFlipDirectionAfterTurn" });
                    controller.AddClip(turn);
                    controller.AddExitTransition("turn", "idle");
                    // A bite cuts a turn short (its bool takes the attack state from any state): the bite's end faces it its new way too.
                    controller.animationClips.First(c => c.name == "attack").AddEvent(new AnimationEvent { time = 0.35f, functionName = "SetFlipDirectionAfterTurn" });
                    // Walk loops, and AddItem plays once over 0.3 s.
                    controller.AddClip(new AnimationClip { name = "walk", length = 0.5f, isLooping = true });
                    controller.AddClip(new AnimationClip { name = "AddItem", length = 0.3f });
                    controller.AddParameter("Jumping", AnimatorControllerParameterType.Bool);
                    // The fully built prefab for this size is added to the list, which keeps the
                    // index equal to the size.
                    s_blobs.Add(blob);
                }
                return s_blobs;
            }
        }

        /// <summary>What a drunk goo potion leaves in the drinker's mouth (GooPotion.DrinkPotion): its BlobPukingManager, which
        /// after its delay spits the smallest blob out of the mouth, with its puking effect.</summary>
        static GameObject BlobPukingPrefab()
        {
            // The puking object is a prefab of its own, made separately from the blob prefabs.
            GameObject puking = Kit.Prefab("BlobPukingManager");
            BlobPukingManager manager = puking.AddComponent<BlobPukingManager>();
            // Calling BlobPrefabs here also builds the blob prefabs if nothing has built them yet.
            Kit.Set(manager, "m_smallBlobPrefab", BlobPrefabs().Last().gameObject);   // the smallest
            // The puking effect is a particle system on its own child of the prefab.
            Kit.Set(manager, "m_pukingEffects", KitArt.Child("PukingEffects", puking.transform).gameObject.AddComponent<ParticleSystem>());
            return puking;
        }

        /// <summary>A split's splash (blobFX.PlaySmallFX, on the first copy): its small blobs (a particle system) and the pop
        /// debris it leaves at its FX spot, each a copy of the inactive pop that goes after a moment.</summary>
        static blobFX BlobFX(Transform blob)
        {
            blobFX fx = blob.gameObject.AddComponent<blobFX>();
            // The small blobs' particle system sits on a child of the blob itself, so it moves and
            // scales with that size's body.
            Kit.Set(fx, "m_smallBlobs", KitArt.Child("SmallBlobs", blob).gameObject.AddComponent<ParticleSystem>());
            Transform fxPos = KitArt.Child("FxPos", blob, new Vector3(0f, 0.4f, 0f));
            SpriteRenderer pop = KitArt.SpriteChild("Pop", fxPos, new Vector2(0.3f, 0.3f));
            // Every copy of the pop inherits DestroyAfterTime at 0.5 s, so each debris copy
            // removes itself half a second after it appears.
            Kit.Set(pop.gameObject.AddComponent<DestroyAfterTime>(), "m_timeUntilDestroyed", 0.5f);
            // The pop template itself stays inactive and only serves as the source for copies.
            pop.gameObject.SetActive(false);
            Kit.Set(fx, "m_fxPos", fxPos.gameObject);
            Kit.Set(fx, "m_popFX", pop.gameObject);
            // A single blank sprite fills the pop sprite list.
            Kit.Set(fx, "m_popSprites", new[] { KitArt.Blank });
            return fx;
        }

        /// <summary>Dungeon 3's snail floor is the biggest blob's enemy platform too (EnemyPlatform finds it among its children), so
        /// that the dungeon's rooms are drawn as before: the blob squats beside the snail.</summary>
        static void BlobPlatform(LevelElement element)
        {
            using (EngineLoop.BuildingAssets())
            {
                // The EnemyPlatform component goes on the snail's element itself, beside whatever
                // that element already holds.
                element.gameObject.AddComponent<EnemyPlatform>();
                // Index 0 is the biggest blob, so the platform always starts with a full-size
                // blob, whose splits produce the smaller ones.
                Character blob = Object.Instantiate(BlobPrefabs()[0], element.transform);
                blob.name = "Blob0";
                // The blob is placed 2.5 units left of the element's origin and 0.05 up, just
                // above its floor.
                blob.transform.localPosition = new Vector3(-2.5f, 0.05f, 0f);
            }
        }

        /// <summary>The goo a smallest blob leaves: a body that falls to the floor, whose GooWithEyes grows a smallest blob out of it after a while.</summary>
        static GameObject GooWithEyesPrefab()
        {
            // The goo is built from the same GooBody helper the item prefabs use, at 0.5, with
            // GooWithEyes added to it.
            GameObject goo = GooBody("GooWithEyes", 0.5f);   // Prefabs.Items.cs
            goo.AddComponent<GooWithEyes>();
            return goo;
        }
        #endregion
    }
}
