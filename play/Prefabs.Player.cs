// The player prefab (Von Wanst): Player (a Character) with the components its code looks up and the stats that let
// it walk and jump, and the CommandPattern asset that turns Rewired actions into the game's commands; the monster and
// Evelius that he turns into (and back from).
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.Rendering;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>
        /// The player prefab (an asset: GameManager instantiates it at the spawn point), with the players he turns into
        /// (CharacterAction.TransformAction swaps them): the monster and Evelius, who both turn back into him. The monster
        /// is also the GameManager's player for a run that starts as one.
        /// </summary>
        public static Player PlayerPrefab()
        {
            // The outer BuildingAssets scope covers all three bodies; PlayerBody opens its own
            // again inside it.
            using (EngineLoop.BuildingAssets())
            {
                // The three players come from the same PlayerBody and differ only in name and
                // character until the lines below change the monster.
                Player wanst = PlayerBody("VonWanst", LocaDatabase.Characters.Wanst);
                // His body's outline, which his death on the balcony turns off (CharacterAction.Die): off here, where his box collides.
                wanst.Components.Body.gameObject.AddComponent<PolygonCollider2D>().enabled = false;
                // The monster gets the same body, stats and input as the other two; what sets it
                // apart is added after this call.
                Player monster = PlayerBody("MonsterPlayer", LocaDatabase.Characters.Monster);
                MonsterFace(monster);   // Prefabs.Endings.cs: what the monster cave saves of him
                // As a monster among monsters he notices no enemies (none draws him into a fight: the cave's saved monsters).
                Kit.Set(monster.GetComponentInChildren<LuckyTower.Combat.EnemyDetectionRange>(true), "m_detectionLayer", (LayerMask)0);
                Player evelius = PlayerBody("EveliusPlayer", LocaDatabase.Characters.Evelius);
                // Von Wanst holds both targets, one per field; the monster and Evelius each point
                // back at him through m_MonsterTransformTarget, and neither has an Evelius target
                // of its own.
                Kit.Set(wanst.Components, "m_MonsterTransformTarget", monster);
                Kit.Set(wanst.Components, "m_eveliusTransformTarget", evelius);
                Kit.Set(monster.Components, "m_MonsterTransformTarget", wanst);
                Kit.Set(evelius.Components, "m_MonsterTransformTarget", wanst);
                // Only Von Wanst is returned; the monster and Evelius are reached through the
                // fields of his components.
                return wanst;
            }
        }

        /// <summary>A player: Von Wanst, or the monster or Evelius he turns into (the same body in blank art).</summary>
        static Player PlayerBody(string name, LocaDatabase.Characters character)
        {
            using (EngineLoop.BuildingAssets())
            {
                GameObject root = Kit.Prefab(name);
                // The root's layer and tag are set first, before CharacterBody builds the parts
                // under it.
                root.layer = Layers.Player;
                root.tag = "Player";
                // The parts every character has (Prefabs.Characters: CharacterParts), with the player's own in between.
                Player player = CharacterBody<Player>(root, PlayerAnimatorController, null, out CharacterParts parts);
                // The visual children below (effects, hair, tooth holes, underpants, back arms)
                // hang under this animator object; the colliders and hand points hang under the
                // root.
                GameObject animatorObject = parts.AnimatorObject;

                // The talk range: an untagged trigger on the player layer (what DialogueTriggers and TalkCommand look for).
                GameObject talkObject = KitArt.Child("TalkRange", root.transform, new Vector3(0f, 0.8f, 0f)).gameObject;
                talkObject.layer = Layers.Player;
                var talkRange = talkObject.AddComponent<CircleCollider2D>();
                talkRange.isTrigger = true;
                // Radius 1 around a point 0.8 above the root's origin.
                talkRange.radius = 1f;
                // Its core, within his body: a DialogueTrigger lets go of the player when any collider of his layer leaves it (his
                // body too) and takes him up again only when an untagged one comes in, so walked up to again it takes him up.
                var talkCore = talkObject.AddComponent<CircleCollider2D>();
                talkCore.isTrigger = true;
                // Radius 0.3, well inside the 1 unit range, on the same object and layer.
                talkCore.radius = 0.3f;
                // The window floats 2.5 units above the root; InteractionWindowContent fills it
                // further down, and the components keep it as m_interactionWindow.
                InteractionWindow window = KitArt.Child("InteractionWindow", root.transform, new Vector3(0f, 2.5f, 0f)).gameObject.AddComponent<InteractionWindow>();

                CharacterShadowAndTrek(parts);
                PlayerFogOccluders(root, animatorObject);   // Prefabs.Fog.cs

                // The range in which enemies are noticed.
                GameObject detectionObject = KitArt.Child("EnemyDetectionRange", root.transform, new Vector3(0f, 0.8f, 0f)).gameObject;
                var detectionCollider = detectionObject.AddComponent<CircleCollider2D>();
                detectionCollider.isTrigger = true;
                // Enemies are noticed within 4 units of a point 0.8 above the root, four times the
                // talk range.
                detectionCollider.radius = 4f;
                var detection = detectionObject.AddComponent<LuckyTower.Combat.EnemyDetectionRange>();
                Kit.Set(detection, "m_detectionRange", detectionCollider);
                // One bit, the enemy layer; PlayerPrefab later sets the monster's mask to 0 over
                // this value, which only holds because PlayerBody has already run.
                Kit.Set(detection, "m_detectionLayer", (LayerMask)(1 << CharacterLayers.Enemy));   // the monsters (Prefabs.Characters)

                // The loop's strings are both the children's names and the colorReplacer's field
                // names, so renaming one breaks the Kit.Set that follows; m_clearFX keeps its
                // prefix as a child name too.
                ReplaceColor colorReplacer = CharacterColorReplacer(parts);
                // Its effect objects (cleared when the player sits down in the tavern), hidden.
                foreach (string fx in new[] { "m_clearFX", "strengthFX", "speedFX" })
                {
                    GameObject fxObject = KitArt.Child(fx, animatorObject.transform).gameObject;
                    // A particle system with its burst child (the Fast status's speed lines play both).
                    fxObject.AddComponent<ParticleSystem>();
                    // Burst is a child of the effect object, so hiding the effect object hides it
                    // too.
                    KitArt.Child("Burst", fxObject.transform).gameObject.AddComponent<ParticleSystem>();
                    // Deactivated only after both particle systems are added, so the effect starts
                    // hidden with both in place.
                    fxObject.SetActive(false);
                    Kit.Set(colorReplacer, fx, fxObject);
                }
                // An empty array, so the field holds no hit-ground effects.
                Kit.Set(colorReplacer, "m_hitGroundFX", new ParticleSystem[0]);

                CharacterSpeech(parts);
                // The window's content is built against the speech object, so CharacterSpeech has
                // to run first.
                InteractionWindowContent(window, parts.SpeechObject.transform);   // Prefabs.Ui.cs
                // The hair (the barber's and the mirror's cuts show a style from the Hair category).
                Kit.Set(parts.Animator, "m_hairSpriteResolver", KitArt.Child("Hair", animatorObject.transform, new Vector3(0f, 1.7f, 0f)).gameObject.AddComponent<UnityEngine.U2D.Animation.SpriteResolver>());

                // The components object returned here receives every Kit.Set on components that
                // follows.
                CharacterComponents components = SetCharacterComponents(parts);
                // The ragdoll he falls as when he dies (Prefabs.Characters.cs); Die turns his own collider off, so his limp
                // body's collider (on his rigidbody, on his layer) is what keeps the corpse on the floor.
                GameObject limpBody = CharacterRagdoll(player).objetsToTurnOn[0];
                limpBody.layer = Layers.Player;
                limpBody.AddComponent<BoxCollider2D>();
                Kit.Set(components, "m_detectionRange", detection);
                // His hands take up items and characters: a character's grab collider lies on its own layer (Prefabs.Characters).
                Kit.Set(components, "pickUpLayer", (LayerMask)((1 << Layers.Items) | (1 << CharacterLayers.Enemy) | (1 << CharacterLayers.NPCs)));
                // One bit, the hide-out layer.
                Kit.Set(components, "m_hideoutLayer", (LayerMask)(1 << HideOutLayer));   // Prefabs.HideOut.cs
                Kit.Set(components, "m_talkRange", talkRange);
                Kit.Set(components, "m_interactionWindow", window);
                // The mouth's two tooth holes (hidden while entering a door: CharacterAction.EnterDoorAnimation).
                Kit.Set(components, "m_toothHole1", KitArt.SpriteChild("ToothHole1", animatorObject.transform, new Vector2(0.1f, 0.1f), new Vector3(0.1f, 1.4f, 0f)).gameObject);
                // The second tooth hole is 0.1 further forward than the first; both are 0.1 units
                // square and 1.4 up.
                Kit.Set(components, "m_toothHole2", KitArt.SpriteChild("ToothHole2", animatorObject.transform, new Vector2(0.1f, 0.1f), new Vector3(0.2f, 1.4f, 0f)).gameObject);
                // The armour slot, the start of the reach (dropped items are kept out of walls), the hand that holds the
                // second item, the underpants and the shaking signs of a held unequip.
                Kit.Set(components, "m_armorInventory", KitArt.Child("ArmorInventory", root.transform, new Vector3(0f, 0.8f, 0f)));
                // The reach starts 0.3 ahead of the root and the second hand sits 0.3 behind it,
                // both 0.8 up like the talk and detection centres.
                Kit.Set(components, "m_weaponRangeStart", KitArt.Child("WeaponRangeStart", root.transform, new Vector3(0.3f, 0.8f, 0f)));
                Kit.Set(components, "m_secondHand", KitArt.Child("SecondHand", root.transform, new Vector3(-0.3f, 0.8f, 0f)));
                Kit.Set(components, "m_underpants", KitArt.Child("Underpants", animatorObject.transform).gameObject);
                // Three shake indicators: the body's at 1 unit up, the helmet's at 1.8, and the
                // gold's at 1 unit up but 0.3 behind, by the second hand.
                Kit.Set(components, "m_unequipBodyIndicator", KitArt.Child("UnequipBodyIndicator", root.transform, new Vector3(0f, 1f, 0f)).gameObject.AddComponent<ShakeObject>());
                Kit.Set(components, "m_unequipHelmetIndicator", KitArt.Child("UnequipHelmetIndicator", root.transform, new Vector3(0f, 1.8f, 0f)).gameObject.AddComponent<ShakeObject>());
                Kit.Set(components, "m_unequipGoldIndicator", KitArt.Child("UnequipGoldIndicator", root.transform, new Vector3(-0.3f, 1f, 0f)).gameObject.AddComponent<ShakeObject>());
                // The back arm that holds the second item, one per kind of item (bulk, normal, potion): the arm's sprite
                // resolver shows the hand's look, the hand holds the item.
                foreach (string arm in new[] { "bulk", "normal", "potion" })
                {
                    // The field names are built from the kind, e.g. m_bulkBackArm and
                    // m_bulkBackHand, so the three strings must match the component's fields.
                    Transform armObject = KitArt.Child(arm + "BackArm", animatorObject.transform, new Vector3(-0.3f, 0.8f, 0f));
                    armObject.gameObject.AddComponent<UnityEngine.U2D.Animation.SpriteResolver>();
                    // Only the bulk arm starts active; the normal and potion arms start hidden.
                    armObject.gameObject.SetActive(arm == "bulk");
                    Kit.Set(components, "m_" + arm + "BackArm", armObject.gameObject);
                    Kit.Set(components, "m_" + arm + "BackHand", KitArt.Child("Hand", armObject).gameObject);
                }
                // The gold particles get a prefab root of their own rather than a child of the
                // player.
                Kit.Set(components, "m_receiveGoldParticles", Kit.Prefab("ReceiveGoldParticles").AddComponent<ParticleSystem>());
                // The teeth the player spits out when hit (without them a hit costs no tooth and never kills).
                Kit.Set(components, "m_normalTooth", ToothItemPrefab().gameObject);   // Prefabs.SpecialItems: knocked out, it can be put back
                // The broken tooth is a plain falling body from ToothPrefab, not an item like the
                // normal tooth.
                Kit.Set(components, "m_brokenTooth", ToothPrefab("BrokenTooth"));

                // All three players take the same mixer and sound set.
                SetCharacterSounds(parts, "PlayerMixer", "WanstSounds");

                // CommandPatternAsset is called once for each of the three bodies.
                CharacterStats stats = SetCharacterStats(player, CharacterTypes.Player, name, CommandPatternAsset());
                // Three health, 2.5 movement speed and the fist as the weapon for empty hands.
                Kit.Set(stats, "m_health", 3);
                Kit.Set(stats, "m_movementSpeed", 2.5f);
                Kit.Set(stats, "m_standardWeapon", FistPrefab());
                NudeItems(stats);   // Prefabs.Characters.cs
                // Besides the prefab's name, this character value is what tells the three players
                // apart in PlayerBody.
                Kit.Set(player, "m_character", character);
                return player;
            }
        }

        /// <summary>
        /// The player's animator controller, reduced to what the game's code waits on: the EnterDoor trigger, taken
        /// by the transition to the "enterDoor" state (which consumes it, as GameManager.EnterDoorRoutine waits for),
        /// and back to idle once that state has played.
        /// </summary>
        static RuntimeAnimatorController PlayerAnimatorController()
        {
            // The base layer starts in idle; the door, death, slide, bubble and transformBack
            // states all return to it.
            var controller = new RuntimeAnimatorController { name = "VonWanstController", defaultState = "idle" };
            controller.AddClip(new AnimationClip { name = "idle", isLooping = true });
            controller.AddClip(new AnimationClip { name = "enterDoor", length = 0.5f });
            controller.AddParameter("EnterDoor", AnimatorControllerParameterType.Trigger);
            controller.AddTransition("EnterDoor", "enterDoor");
            controller.AddExitTransition("enterDoor", "idle");

            // The arms (layer 2): one-shot states entered while their bool is set; each clip sends the event at which
            // the game's action happens (CharacterAnimator relays it to CharacterAction) and switches its bool off
            // before it ends, then the arms are back at "Nothing", whose clip is the one that a held item's animation sheet
            // replaces by its own (CharacterAnimator.SetAnimationClips: by the clip's name).
            controller.AddClip(new AnimationClip { name = "vW_idle arms", isLooping = true }, state: "Nothing");
            // With a 0.3 s clip, PickUp fires at 0.09 s and Grab is switched off at 0.24 s; Drop
            // and Swapping keep the same times.
            ArmsState(controller, "Grab", "Grab", 0.3f, "PickUp");
            ArmsState(controller, "Drop", "Drop", 0.3f, "DropItem");
            ArmsState(controller, "Swap", "Swapping", 0.3f, "SwapItems");
            // With a potion in a hand the other arm holds it as the potion arm (CharacterAction.SwapItemsAnimation: "SwapType"
            // 1 the front hand's, 2 the back hand's, 3 both).
            PotionArm(controller, "Swap", "SwapType", "Swap", "Swap potion arm", "Swap potion arm back hand", "Swap potion arms");
            // Throw lasts 0.4 s: ActivateDamageArea at 0.12 s, the bool off at 0.32 s.
            ArmsState(controller, "attack", "Throw", 0.4f, "ActivateDamageArea");   // the throw: ThrowCommand lets go of the item 20 % in
            MeleeAttackEvents(controller, c_armsLayer);   // the melee attack plays the same state (Prefabs.Characters)
            // At 0.5 s the first event comes at 0.15 s and the bool goes off at 0.4 s; Eat, Drink,
            // Loot and ToothEquip share these times.
            ArmsState(controller, "eat", "Eat", 0.5f, "Eat");
            ArmsState(controller, "drinkPotion", "Drink", 0.5f, "DrinkPotion");
            ArmsState(controller, "loot", "Loot", 0.5f, "Loot");   // the shake: what the hands hold gives up its loot
            ArmsState(controller, "equipTooth", "ToothEquip", 0.5f, "EquipTooth");   // the held tooth goes into the mouth
            // The coin animation reaches the sack twice: the sack comes into the hand, then goes onto the back (or the
            // coin into it).
            // "UseCoin" is taken as the state starts (a coin goes in only once it is off: CharacterAction.PickupGoldCoin).
            ArmsState(controller, "useCoin", "UseCoin", 0.5f, "PickupGoldCoin", "PickupGoldCoin", "DeactivateCoinPickupPhase");
            // Runs after the useCoin clip is added and before PotionArm copies its events, so the
            // potion-arm variants inherit the early reset. Worked: PickupGoldCoin sits at 0.15 s
            // and 0.25 s and DeactivateCoinPickupPhase at 0.35 s, while ResetBool moves from 0.4 s
            // to 0.05 s, before all of them.
            foreach (AnimationClip clip in controller.animationClips)
                if (clip.name == "useCoin")
                    foreach (AnimationEvent e in clip.events)
                        if (e.functionName == "ResetBool") e.time = 0.05f;
            // Where the coin goes ("PlaceToPutCoin": 0 the sack on the back, 1 the sack in the hand, 2 another sack); 3 and 4
            // are 0 and 2 with a potion in the front hand, held by the potion arm (CharacterAction.PickupGoldCoin).
            PotionArm(controller, "useCoin", "PlaceToPutCoin", "useCoin", "useCoin", "useCoin", "useCoin potion arm", "useCoin potion arm other sack");
            HurtState(controller);   // Prefabs.Characters
            // The magic wand (MagicWandSpecialItem.RangedAttack), after the attack's swing ("MeleeAttack" off): "RangedAttackStart"
            // holds it up, "RangedAttackWait" (set as he starts the spell's line) takes over from it and casts the spell (CastSpell).
            controller.AddClip(new AnimationClip { name = "RangedAttackStart", isLooping = true });
            controller.AddParameter("RangedAttackStart", AnimatorControllerParameterType.Bool);
            controller.AddParameter("RangedAttackWait", AnimatorControllerParameterType.Bool);
            // Both states are entered only while MeleeAttack is off, so neither cuts into the
            // swing.
            controller.AddTransition("RangedAttackStart", true, "MeleeAttack", false, "RangedAttackStart", c_armsLayer);
            controller.AddTransition("RangedAttackWait", true, "MeleeAttack", false, "RangedAttackWait", c_armsLayer);
            var cast = new AnimationClip { name = "RangedAttackWait", length = 0.6f };
            // RangedAttackStart goes off at 0 s as the cast begins, the spell goes at 0.2 s and
            // RangedAttackWait goes off at 0.48 s, 80 % of the 0.6 s clip.
            cast.AddEvent(new AnimationEvent { time = 0f, functionName = "ResetBool", stringParameter = "RangedAttackStart" });
            cast.AddEvent(new AnimationEvent { time = 0.2f, functionName = "CastSpell" });
            cast.AddEvent(new AnimationEvent { time = 0.48f, functionName = "ResetBool", stringParameter = "RangedAttackWait" });
            controller.AddClip(cast);
            // After the cast the arms return to Nothing.
            controller.AddExitTransition("RangedAttackWait", "Nothing");
            // Death (base layer): "Alive" goes off (CharacterAnimator.SetParametersToDeath); at the end of the clip a player with
            // a respawn bottle comes back (Respawn relays CharacterAction.RespawnAction).
            var death = new AnimationClip { name = "death", length = 1f };
            // Respawn fires at 0.9 s of the 1 s clip.
            death.AddEvent(new AnimationEvent { time = 0.9f, functionName = "Respawn" });
            controller.AddClip(death);
            // Alive starts true, so the death transition waits until it is set false.
            controller.AddParameter("Alive", AnimatorControllerParameterType.Bool, true);
            controller.AddTransition("Alive", false, "death", 0);
            // Sliding (a banana peel or goo sets "Sliding"; jumping, doors and picking up wait until it is off): the slide
            // clip switches it off at its end.
            BaseBoolState(controller, "slide", "Sliding");
            // Into a bubble (the endgame's doors: EnterDoorCommand waits until "EnterBubble" is off): its clip switches it off at its end.
            BaseBoolState(controller, "enterBubble", "EnterBubble");
            // Transforming (CharacterAction.Transform sets "Transform"): layer 6 plays "Transform", whose clip swaps the player
            // for his transform target (TransformAction); the new player comes in with "TransformBack" as well and plays
            // "transformBack" on the base layer, which switches both off at its end.
            var transform = new AnimationClip { name = "Transform", length = 1f };
            // TransformAction at 0.8 s of the 1 s clip swaps in the new player before the clip
            // ends.
            transform.AddEvent(new AnimationEvent { time = 0.8f, functionName = "TransformAction" });
            controller.AddClip(transform);
            controller.AddParameter("Transform", AnimatorControllerParameterType.Bool);
            controller.AddParameter("TransformBack", AnimatorControllerParameterType.Bool);
            controller.AddParameter("TransformEvelius", AnimatorControllerParameterType.Bool);
            // Transform plays only while TransformBack is off; the new player arrives with both
            // on, so he takes the base layer's transformBack instead and does not transform again.
            controller.AddTransition("Transform", true, "TransformBack", false, "Transform", c_transformLayer);
            controller.AddExitTransition("Transform", "Nothing");
            var transformBack = new AnimationClip { name = "transformBack", length = 1f };
            // Both bools go off together at 0.9 s, so after transformBack neither the Transform
            // state nor transformBack is entered again.
            transformBack.AddEvent(new AnimationEvent { time = 0.9f, functionName = "ResetBool", stringParameter = "Transform" });
            transformBack.AddEvent(new AnimationEvent { time = 0.9f, functionName = "ResetBool", stringParameter = "TransformBack" });
            controller.AddClip(transformBack);
            controller.AddTransition("Transform", true, "TransformBack", true, "transformBack", 0);
            controller.AddExitTransition("transformBack", "idle");
            return controller;
        }

        /// <summary>
        /// The layer index of the Transform state, apart from the arms' layer 2 and the base layer
        /// 0.
        /// </summary>
        const int c_transformLayer = 6;

        /// <summary>A one-shot state of the base layer, entered while the bool is set; its clip (half a second) switches the
        /// bool off at its end, then back to idle.</summary>
        static void BaseBoolState(RuntimeAnimatorController controller, string state, string parameter)
        {
            var clip = new AnimationClip { name = state, length = 0.5f };
            // ResetBool at 0.45 s, 90 % of the 0.5 s clip.
            clip.AddEvent(new AnimationEvent { time = 0.45f, functionName = "ResetBool", stringParameter = parameter });
            controller.AddClip(clip);
            controller.AddParameter(parameter, AnimatorControllerParameterType.Bool);
            // On layer 0, so these states share the base layer with the door, death and
            // transformBack states.
            controller.AddTransition(parameter, true, state, 0);
            controller.AddExitTransition(state, "idle");
        }

        /// <summary>
        /// The index of the arms layer, passed to every arms transition.
        /// </summary>
        const int c_armsLayer = 2;

        /// <summary>A one-shot state of the arms layer, entered while the bool is set; its clip sends the action events
        /// from 30 % on (one every 20 %) and switches the bool off at 80 %.</summary>
        static void ArmsState(RuntimeAnimatorController controller, string state, string parameter, float length, params string[] events)
        {
            var clip = new AnimationClip { name = state, length = length };
            for (int i = 0; i < events.Length; i++)
                if (events[i] != null) clip.AddEvent(new AnimationEvent { time = length * (0.3f + 0.2f * i), functionName = events[i] });
            clip.AddEvent(new AnimationEvent { time = length * 0.8f, functionName = "ResetBool", stringParameter = parameter });
            controller.AddClip(clip);
            controller.AddParameter(parameter, AnimatorControllerParameterType.Bool);
            // Unlike the base layer's transitions, this overload names no bool value.
            controller.AddTransition(parameter, state, c_armsLayer);
            controller.AddExitTransition(state, "Nothing");
        }

        /// <summary>Makes the arms state a blend tree on the float parameter: at 0, 1, 2... it plays the clip named there, the
        /// state's own clip or, under another name, the same move (its events) with the potion arm.</summary>
        static void PotionArm(RuntimeAnimatorController controller, string state, string parameter, params string[] clips)
        {
            // The state's clip must already be on the controller, so ArmsState has to run first;
            // otherwise own would be null.
            AnimationClip own = System.Array.Find(controller.animationClips, c => c.name == state);
            foreach (string name in clips)
                if (name != state) controller.AddClip(new AnimationClip { name = name, length = own.length, events = own.events });
            controller.AddParameter(parameter, AnimatorControllerParameterType.Float);
            // The blend tree maps the float parameter onto the clips by their place in the list.
            controller.AddBlendTree(state, parameter, clips);
        }

        /// <summary>A tooth knocked out of the mouth: a small body that falls.</summary>
        static GameObject ToothPrefab(string name)
        {
            GameObject tooth = Kit.Prefab(name);
            // A Rigidbody2D with no collider added here, and a 0.1 unit square sprite.
            tooth.AddComponent<Rigidbody2D>();
            KitArt.SpriteChild("Sprite", tooth.transform, new Vector2(0.1f, 0.1f));
            return tooth;
        }

        /// <summary>The player's bare hands: the standard weapon that the player holds when it holds nothing else.</summary>
        static Weapon FistPrefab()
        {
            GameObject root = Kit.Prefab("Fist");
            Weapon fist = root.AddComponent<Weapon>();
            // Two bits: the enemy layer and the damagables layer.
            fist.TargetLayerMask = (1 << CharacterLayers.Enemy) | (1 << DamagablesLayer);   // the monsters (Prefabs.Characters) and the levers (Prefabs.Traps)
            return fist;
        }

        /// <summary>The player's input: walk, jump, jump down and enter doors, by the Rewired actions.</summary>
        public static CommandPattern CommandPatternAsset()
        {
            // The flags and properties below are set on the asset that Kit.Asset returns.
            CommandPattern pattern = Kit.Asset<CommandPattern>("PlayerCommandPattern");
            pattern.CanJump = true;
            pattern.CanJumpDown = true;
            pattern.CanEnterDoor = true;
            // A hold time below 0 fires a command on the frame its key goes down (CharacterUtilities.HandleInput waits
            // while the time held is <= the hold time, so 0 would still ask for a second frame of holding).
            pattern.JumpProperties = new CommandProperties { TimeHoldToActivate = -1f };
            // Jump down and enter door also fire on the frame their key goes down, like jump.
            pattern.JumpDownProperties = new CommandProperties { TimeHoldToActivate = -1f };
            pattern.EnterDoorProperties = new CommandProperties { TimeHoldToActivate = -1f };
            pattern.CanAttack = true;
            // Attack too fires on the frame its key goes down.
            pattern.AttackProperties = new CommandProperties { TimeHoldToActivate = -1f };
            // The item commands: PickUp picks up, drops and (held 0.5 s) takes off gear, Down + PickUp drops, Throw
            // throws, Use equips, eats, drinks and uses, Swap changes hands. Looting is switched on by the game while the
            // hands hold something lootable (CharacterAction.EquipWeapon): then Attack three times quickly loots.
            pattern.CanPickUp = pattern.CanDrop = pattern.CanThrow = pattern.CanEquip = pattern.CanSwapItems = true;
            // Pick up and drop both fire at once, and a hold of 0.5 s on either counts as taking
            // gear off.
            pattern.PickupProperties = new PickupComandProperties { TimeHoldToActivate = -1f, HoldToUnequipTime = 0.5f };
            pattern.DropProperties = new PickupComandProperties { TimeHoldToActivate = -1f, HoldToUnequipTime = 0.5f };
            pattern.ThrowProperties = new CommandProperties { TimeHoldToActivate = -1f };
            pattern.EquipProperties = new CommandProperties { TimeHoldToActivate = -1f };
            pattern.SwapProperties = new CommandProperties { TimeHoldToActivate = -1f };
            // Loot's properties are set here, although switching looting on is left to the game.
            pattern.LootProperties = new CommandProperties { TimeHoldToActivate = -1f };
            // Talk: next to a villager (a DialogueTrigger on the NPCs layer) starts its dialogue; with companions near, talks to them.
            pattern.CanTalk = true;
            // Talk fires on the frame its key goes down as well.
            pattern.TalkProperties = new CommandProperties { TimeHoldToActivate = -1f };
            // The standard key sets that LoadInput falls back to while no input file is saved (going into a head and out).
            pattern.StandardKeyboardPreset = new InputPreset(pattern) { name = "StandardKeyboardPreset", IsKeyboard = true };
            // The controller preset leaves IsKeyboard unset, unlike the keyboard preset.
            pattern.StandardControllerPreset = new InputPreset(pattern) { name = "StandardControllerPreset" };
            return pattern;
        }
    }
}
