// The gambler and his room: Dungeon 2's second unique room (UniqueRoomTypes.Gambler; RoomGenerator puts it behind a door
// of a hub). His gamble zone (PuzzleMonsterGamble on the object of his Animator, which sends it the clip events) holds
// the weighted step where the wager goes (GamblerWeightedStep: the heavier the wager, the better the prize he puts on
// the table), the chair before his table, the three cups with the tooth under one of them, his three prizes on their
// podiums behind blinds (GamblePrize, drawn from the PrizeConfig), his bone on the table, the tally marks, and his
// dialogue (GamblerDialogue: talked to with a wager on the step, he plays the cups; the player points at a cup with the
// three options). His Animator shuffles the cups (SwitchCups), shows the cup picked (CountTallyMarks) and ends the game
// (GamblerLooseFinal: TrackCupWin, the prize on the table is the player's; GamblerWinFinal: the wager is gone). Taking a
// prize or his bone unasked makes him angry: he becomes a Gambler enemy (PotentialMonster) and fights. Blank art.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>
        /// The other parts of the zone are placed from this x: the gambler at 3.5, the podiums at
        /// 5, 6.5 and 8, the chair at 0.5, the wager step at -2 and the lever at 9.5, all in the
        /// zone's own space.
        /// </summary>
        const float c_gamblerTableX = 2f;

        /// <summary>The gambler's room: the unique room's floor with its entrance on the left, a stick to wager by the door and the gamble zone.</summary>
        static Room GamblerRoom(ItemLibrary items)
        {
            // The using scope is disposed when the method returns, which happens only after the
            // whole room is built.
            using (EngineLoop.BuildingAssets())
            {
                Room room = UniqueRoom("GamblerRoom", UniqueRoomTypes.Gambler, -7f, true, out Transform elements);
                // The stick lies at x -5 in the elements' space, 0.1 above the floor.
                Object.Instantiate(items.GetItem("Stick"), new Vector3(-5f, 0.1f, 0f), Quaternion.identity, elements);
                GambleZone(elements, items);
                return room;
            }
        }

        /// <summary>The gamble zone: a level element (where PotentialMonster puts the gambler who attacks) with the gambler's Animator and PuzzleMonsterGamble.</summary>
        static void GambleZone(Transform elements, ItemLibrary items)
        {
            GameObject root = KitArt.Child("GambleZone", elements).gameObject;
            root.AddComponent<LevelElement>();
            // The Animator, PuzzleMonsterGamble and the later Prize/PrizeMarker children all hang
            // on this one object: Unity delivers animation events to the components on the
            // Animator's object, and clip curve paths are resolved from it.
            root.AddComponent<Animator>().runtimeAnimatorController = GamblerController();
            PuzzleMonsterGamble puzzle = root.AddComponent<PuzzleMonsterGamble>();
            // Three thresholds, the same count as the three prizes, podiums and blinds built
            // below.
            puzzle.weigthThreshholds = new[] { (float)PickupItem.WeightSteps.Light, (float)PickupItem.WeightSteps.Heavy, (float)PickupItem.WeightSteps.SuperHeavy };
            // The chained assignment gives all three switch counts the same value, 4.
            puzzle.numCupSwitches = puzzle.numCupSwitches2 = puzzle.numCupSwitches3 = 4;

            // The gambler behind his table, his heads, stool and what PotentialMonster turns him into.
            Transform gamblerObject = KitArt.Child("Gambler", root.transform, new Vector3(c_gamblerTableX + 1.5f, 0f, 0f));
            GamblerBehavior gambler = gamblerObject.gameObject.AddComponent<GamblerBehavior>();
            gambler.GamblerHeadRegular = KitArt.SpriteChild("HeadRegular", gamblerObject, new Vector2(0.8f, 0.8f), new Vector3(0f, 2f, 0f)).gameObject;
            gambler.GamblerHeadShocked = KitArt.SpriteChild("HeadShocked", gamblerObject, new Vector2(0.8f, 0.8f), new Vector3(0f, 2f, 0f)).gameObject;
            // The shocked head starts hidden, leaving the regular head shown.
            gambler.GamblerHeadShocked.SetActive(false);
            gambler.GamblerStool = KitArt.SpriteChild("Stool", gamblerObject, new Vector2(0.8f, 0.6f), new Vector3(0f, 0.3f, 0f)).gameObject;
            // Of the two stools, the real one starts hidden and the fake one shown.
            gambler.GamblerStool.SetActive(false);
            gambler.GamblerStoolFake = KitArt.SpriteChild("StoolFake", gamblerObject, new Vector2(0.8f, 0.6f), new Vector3(0f, 0.3f, 0f)).gameObject;
            PotentialMonster potential = KitArt.Child("PotentialMonster", gamblerObject).gameObject.AddComponent<PotentialMonster>();
            // A fresh enemy prefab is built for each gamble zone.
            Kit.Set(potential, "monsterPrefab", GamblerEnemyPrefab().gameObject);
            KitArt.SpriteChild("Figure", gamblerObject, new Vector2(1f, 2f), new Vector3(0f, 1f, 0.2f));

            // The table: cups (the tooth the fourth child), the bone, the tally marks and the card game's parts.
            Transform table = KitArt.Child("Table", root.transform, new Vector3(c_gamblerTableX, 0f, 0f));
            KitArt.SpriteChild("TableArt", table, new Vector2(2f, 0.8f), new Vector3(0f, 0.4f, 0.2f));
            Transform cups = KitArt.Child("Cups", table, new Vector3(0f, 0.8f, 0f));
            // The cups stand at x -0.6, 0 and 0.6 (i = 0, 1, 2), 0.2 above the Cups object.
            for (int i = 0; i < 3; i++) KitArt.SpriteChild("Cup" + i, cups, new Vector2(0.3f, 0.4f), new Vector3(-0.6f + 0.6f * i, 0.2f, 0f));
            // At x -0.6 the tooth starts under Cup0.
            KitArt.SpriteChild("Tooth", cups, new Vector2(0.1f, 0.1f), new Vector3(-0.6f, 0.05f, 0f));
            Kit.Set(gambler, "cups", cups.gameObject);
            // Instantiate with a parent takes this as a world position: the table's world position
            // plus (0.8, 0.8), which is the same height as the cups.
            Kit.Set(gambler, "m_bone", Object.Instantiate(items.GetItem("Bone"), table.position + new Vector3(0.8f, 0.8f, 0f), Quaternion.identity, table));
            gambler.gamblerMarks = TallyMarks("GamblerMarks", table, 0.8f);
            // The two rows mirror each other: the gambler's marks at x 0.8, the player's at -0.8,
            // both 1.8 up.
            gambler.playerMarks = TallyMarks("PlayerMarks", table, -0.8f);
            Kit.Set(gambler, "m_firstToOneMarks", Inactive(KitArt.Child("FirstToOne", table, new Vector3(0f, 1.8f, 0f))));
            Kit.Set(gambler, "m_firstToTwoMarks", Inactive(KitArt.Child("FirstToTwo", table, new Vector3(0f, 1.8f, 0f))));
            // The three first-to markers share one spot, 1.8 above the table, and all start
            // hidden.
            Kit.Set(gambler, "m_firstToThreeMarks", Inactive(KitArt.Child("FirstToThree", table, new Vector3(0f, 1.8f, 0f))));
            gambler.cardMenu = Inactive(KitArt.Child("CardMenu", table, new Vector3(0f, 2.5f, 0f)));
            Kit.Set(gambler, "gamblerCards", KitArt.SpriteChild("GamblerCards", table, new Vector2(0.3f, 0.4f), new Vector3(0.5f, 1.2f, 0f)));
            // Three card sprites, all the same blank art.
            Kit.Set(gambler, "cardSprites", new[] { KitArt.Blank, KitArt.Blank, KitArt.Blank });

            // The prizes on their podiums (the Animator moves each one's marker to the table and back) and the blinds before them.
            var config = Kit.Asset<PrizeConfig>("GamblerPrizes");
            Kit.Set(config, "m_easyPrize", Weighted(items.GetItem("Apple")));
            Kit.Set(config, "m_mediumPrize", Weighted(items.GetItem("Shield")));
            // Easy, medium and hard prizes are the apple, the shield and the gold sack.
            Kit.Set(config, "m_hardPrize", Weighted(items.GetItem("GoldSack01")));
            Kit.Set(gambler, "prizeConfiguration", config);
            for (int i = 0; i < 3; i++)
            {
                // Podium x is 2 + 3 + 1.5·i: 5, 6.5 and 8. GamblerController repeats this formula
                // for the prize clips, so both must change together.
                Vector3 podium = new Vector3(c_gamblerTableX + 3f + 1.5f * i, 1f, 0f);
                Transform marker = KitArt.Child("PrizeMarker" + i, root.transform, podium);
                // Marker and prize start on the same spot; the names PrizeMarker{i} and Prize{i},
                // as direct children of the Animator's object, are the paths PrizeClip's curves
                // drive.
                Transform prize = KitArt.Child("Prize" + i, root.transform, podium);
                // gambler.prizes and gambler.closes must already hold at least three slots.
                gambler.prizes[i] = prize.gameObject.AddComponent<GamblePrize>();
                Kit.Set(gambler.prizes[i], "positionMarkerObject", marker.gameObject);
                // The podium art sits 0.1 below the spot (y 0.9) and 0.1 deeper in z.
                KitArt.SpriteChild("Podium" + i, root.transform, new Vector2(1f, 0.2f), podium - new Vector3(0f, 0.1f, -0.1f));
                // The blind is centred 0.5 above the spot (y 1.5) and 0.1 nearer in z, 1.2 square
                // so it covers the prize, and starts hidden.
                gambler.closes[i] = Inactive(KitArt.SpriteChild("Blind" + i, root.transform, new Vector2(1.2f, 1.2f), podium + new Vector3(0f, 0.5f, -0.1f)));
            }

            // The weighted step for the wager, before the chair.
            Transform stepObject = KitArt.Child("WagerStep", root.transform, new Vector3(c_gamblerTableX - 4f, 0f, 0f));
            var stepTrigger = stepObject.gameObject.AddComponent<BoxCollider2D>();
            stepTrigger.isTrigger = true;
            stepTrigger.size = new Vector2(1.6f, 0.8f);
            // With size 0.8 and offset 0.4 the trigger spans y 0 to 0.8 above the step, and x -2.8
            // to -1.2 in the zone.
            stepTrigger.offset = new Vector2(0f, 0.4f);
            GamblerWeightedStep step = stepObject.gameObject.AddComponent<GamblerWeightedStep>();   // and its Animator
            step.wagerInputParent = KitArt.Child("Wagers", stepObject).gameObject;
            KitArt.SpriteChild("StepArt", stepObject, new Vector2(1.6f, 0.1f), new Vector3(0f, 0.05f, 0f));
            gambler.step = step;
            Kit.Set(gambler, "m_lever", LeverObject(root.transform, new Vector3(c_gamblerTableX + 7.5f, 0f, 0f)));   // Prefabs.Traps.cs

            // His dialogue: a talk area around the table, his voice, the chair and where companions wait.
            GameObject talkObject = KitArt.Child("GamblerDialogue", root.transform, new Vector3(c_gamblerTableX, 0f, 0f)).gameObject;
            // The talk area, 4 by 3 and raised 1.5, covers x 0 to 4 and y 0 to 3 of the zone,
            // which takes in the chair at x 0.5.
            TalkArea(talkObject, new Vector2(4f, 3f), new Vector2(0f, 1.5f));
            GamblerDialogue dialogue = talkObject.AddComponent<GamblerDialogue>();
            // Kit.Set is used here as a value and yields the options object it set, which then
            // becomes m_dialogueOptions.
            Kit.Set(dialogue, "m_dialogueOptions", Kit.Set(new DialoguePriorityOptions(), "m_type", DialoguePriorityOptions.TriggerTypes.Gambler));
            Kit.Set(dialogue, "m_audioComponents", NpcVoice(gamblerObject));
            Kit.Set(dialogue, "m_offset", new Vector2(0f, 2.4f));
            Kit.Set(dialogue, "m_autoTrigger", true);
            Kit.Set(dialogue, "m_gambler", gambler);
            Kit.Set(dialogue, "m_triggerPlate", step);
            Kit.Set(dialogue, "m_chairPosition", KitArt.Child("Chair", root.transform, new Vector3(c_gamblerTableX - 1.5f, 0f, 0f)).gameObject);
            // The companion spots lie at x -6 and -5 in the zone, on the entrance side, away from
            // the table.
            Kit.Set(dialogue, "m_companionPositions", new List<Transform> { KitArt.Child("CompanionSpot0", root.transform, new Vector3(-6f, 0f, 0f)), KitArt.Child("CompanionSpot1", root.transform, new Vector3(-5f, 0f, 0f)) });
            Kit.Set(dialogue, "m_cupFX", KitArt.Child("CupFx", root.transform).gameObject.AddComponent<ParticleSystem>());
        }

        /// <summary>
        /// Hides the component's object and hands back that object, for fields that hold
        /// GameObjects.
        /// </summary>
        static GameObject Inactive(Component c) { c.gameObject.SetActive(false); return c.gameObject; }

        /// <summary>A row of tally marks: its Animator counts the rounds won ("win").</summary>
        static Animator TallyMarks(string name, Transform table, float x)
        {
            // The marks stand 1.8 above the table, on the same height as the first-to markers.
            Animator marks = KitArt.SpriteChild(name, table, new Vector2(0.5f, 0.3f), new Vector3(x, 1.8f, 0f)).gameObject.AddComponent<Animator>();
            marks.runtimeAnimatorController = Controller(name, "marks_idle");
            return marks;
        }

        /// <summary>
        /// The gambler's Animator. Idle, he puts a prize from its podium on the table (PuttingOnTableItemNumber) or back
        /// (RemovingItemNumber), the prize following its marker. The bet started (startBet), he shuffles the cups (SwitchCups)
        /// until the round is over, waits for the player's pick (PlayerCupChoice) and lifts that cup (CountTallyMarks); then the
        /// final (gamblerLooseFinal: GamblerLooseFinal; gamblerWinFinal: GamblerWinFinal, DestroyItems) or the next shuffle.
        /// Angry (GamblerAngry) he attacks (GamblerAttack). The cups' own moves on layer 1.
        /// </summary>
        static RuntimeAnimatorController GamblerController()
        {
            RuntimeAnimatorController controller = Controller("Gambler", "gambler_idle", "gambler_waitForPick", "gambler_roundEnd", "cups_idle", "cups_switchRight", "cups_switchLeft", "cups_switchOutside");
            // The default state is set by name, so it must be one of the states created just
            // above.
            controller.defaultState = "gambler_idle";
            foreach (string flag in new[] { "startBet", "roundOver", "gamblerLooseFinal", "gamblerWinFinal" }) controller.AddParameter(flag, AnimatorControllerParameterType.Bool);
            // The shuffle loops every 0.5 s with SwitchCups at 0.25, so one swap call per loop for
            // as long as the shuffle runs.
            AnimationClip shuffle = Clip("gambler_switchCups", 0.5f, ("SwitchCups", 0.25f));
            shuffle.isLooping = true;
            controller.AddClip(shuffle);
            controller.AddClip(Clip("gambler_looseFinal", 1f, ("GamblerLooseFinal", 0.5f)));
            // The win final calls GamblerWinFinal halfway through, then DestroyItems at 0.9 s,
            // just before the clip ends.
            controller.AddClip(Clip("gambler_winFinal", 1f, ("GamblerWinFinal", 0.5f), ("DestroyItems", 0.9f)));
            controller.AddClip(Clip("gambler_angry", 0.5f, ("GamblerAttack", 0.4f)));
            for (int i = 0; i < 3; i++)
            {
                // onTable (2, 0.8) is the Cups object's position in the zone (table at x 2, cups
                // 0.8 up), so a prize brought out lands where the cups stand.
                Vector3 podium = new Vector3(c_gamblerTableX + 3f + 1.5f * i, 1f, 0f), onTable = new Vector3(c_gamblerTableX, 0.8f, 0f);
                controller.AddClip(PrizeClip("gambler_putPrize" + i, i, podium, onTable, "DonePutting"));
                controller.AddClip(PrizeClip("gambler_removePrize" + i, i, onTable, podium, "DoneRemoving"));
                controller.AddStateTransition("gambler_idle", "RemovingItemNumber", i, "gambler_removePrize" + i, 0);
                // Both idle transitions key on an int: a value of i plays the clip for prize i, so
                // values 0 to 2 are the only ones with a target.
                controller.AddStateTransition("gambler_idle", "PuttingOnTableItemNumber", i, "gambler_putPrize" + i, 0);
                controller.AddExitTransition("gambler_putPrize" + i, "gambler_idle");
                controller.AddExitTransition("gambler_removePrize" + i, "gambler_idle");
                controller.AddClip(Clip("gambler_lift" + i, 1f, ("CountTallyMarks", 0.9f)));
                // The player's pick, 0 to 2, chooses which cup's lift clip plays; each calls
                // CountTallyMarks at 0.9 s and then moves on to the round's end.
                controller.AddStateTransition("gambler_waitForPick", "PlayerCupChoice", i, "gambler_lift" + i, 0);
                controller.AddExitTransition("gambler_lift" + i, "gambler_roundEnd");
            }
            controller.AddStateTransition("gambler_idle", "startBet", true, "gambler_switchCups", 0, "roundOver", false);
            controller.AddStateTransition("gambler_switchCups", "roundOver", true, "gambler_waitForPick", 0);
            controller.AddStateTransition("gambler_roundEnd", "gamblerLooseFinal", true, "gambler_looseFinal", 0);
            controller.AddStateTransition("gambler_roundEnd", "gamblerWinFinal", true, "gambler_winFinal", 0);
            // From a round's end a new shuffle starts only once roundOver has been set back to
            // false; otherwise one of the finals must fire.
            controller.AddStateTransition("gambler_roundEnd", "startBet", true, "gambler_switchCups", 0, "roundOver", false);
            // Unlike the state transitions above, this call names no source state.
            controller.AddTransition("GamblerAngry", "gambler_angry", 0);
            controller.AddTransition("SwitchRight", "cups_switchRight", 1);
            controller.AddTransition("SwitchLeft", "cups_switchLeft", 1);
            controller.AddTransition("SwitchOutsideCups", "cups_switchOutside", 1);
            // Every cup move on layer 1 returns to cups_idle when it ends.
            foreach (string move in new[] { "cups_switchRight", "cups_switchLeft", "cups_switchOutside" }) controller.AddExitTransition(move, "cups_idle");
            return controller;
        }

        /// <summary>A clip of the length with events (by their function names) at the times given.</summary>
        static AnimationClip Clip(string name, float length, params (string function, float time)[] events)
        {
            var clip = new AnimationClip { name = name, length = length };
            // Event times are in seconds into the clip; with no events given, the clip is bare,
            // with just its name and length.
            foreach (var e in events) clip.AddEvent(new AnimationEvent { functionName = e.function, time = e.time });
            return clip;
        }

        /// <summary>A prize carried from one place to another: its GamblePrize follows its marker (moving), which the clip moves; the event at the end.</summary>
        static AnimationClip PrizeClip(string name, int prize, Vector3 from, Vector3 to, string doneEvent)
        {
            AnimationClip clip = Clip(name, 1f, (doneEvent, 1f));
            // The marker moves over the first 0.8 s and holds its place for the last 0.2 s before
            // the done event at 1 s.
            clip.SetCurve("PrizeMarker" + prize, typeof(Transform), "m_LocalPosition.x", AnimationCurve.Linear(0f, from.x, 0.8f, to.x));
            clip.SetCurve("PrizeMarker" + prize, typeof(Transform), "m_LocalPosition.y", AnimationCurve.Linear(0f, from.y, 0.8f, to.y));
            // The curve stays at 1 for the whole clip, so GamblePrize's moving is held on while
            // its marker travels.
            clip.SetCurve("Prize" + prize, typeof(GamblePrize), "moving", AnimationCurve.Linear(0f, 1f, 1f, 1f));
            return clip;
        }

        /// <summary>
        /// The gambler who attacks: an Enemy of the type Gambler (Gambler: GamblerAction pushes back, GamblerUtilities attacks)
        /// with his push-back area. His GamblerAnimator adds the attack's length to his cooldown; his attack clip starts it
        /// (StartAttack), and hit, he jumps back ("PushCycle") in the shield state, whose clip pushes (StartPushBack).
        /// </summary>
        static Character GamblerEnemyPrefab()
        {
            Gambler gambler = CharacterPrefab<Gambler>("Gambler", CharacterTypes.Enemy, CharacterLayers.Enemy, typeof(GamblerAnimator));
            Kit.Set(gambler.Components.Animator, "m_attackAnimationName", "attack");
            RuntimeAnimatorController controller = gambler.Components.Animator.GetComponent<Animator>().runtimeAnimatorController;
            foreach (AnimationClip clip in controller.animationClips)
                if (clip.name == "attack") clip.AddEvent(new AnimationEvent { time = 0f, functionName = "StartAttack" });
            controller.AddClip(Clip("shield", 0.5f, ("StartPushBack", 0.1f)));
            controller.AddParameter("PushCycle", AnimatorControllerParameterType.Trigger);
            controller.AddParameter("Push", AnimatorControllerParameterType.Bool);
            // PushCycle plays the shield clip, whose StartPushBack fires at 0.1 s; the shield then
            // goes back to idle.
            controller.AddTransition("PushCycle", "shield", 0);
            controller.AddExitTransition("shield", "idle");
            CharacterStats stats = gambler.Stats;
            Kit.Set(stats, "m_pushCamShake", CameraShake("GamblerPush"));
            Kit.Set(stats, "m_jumpBackAngle", 60f);
            Kit.Set(stats, "m_standardPushback", new Vector2(6f, 3f));
            Kit.Set(stats, "m_blockedPushback", new Vector2(3f, 2f));
            Kit.Set(stats, "m_enemyType", CharacterStats.EnemyTypes.Gambler);
            Kit.Set(stats, "m_health", 3);
            Kit.Set(stats, "m_danger", 2);
            Kit.Set(stats, "m_movementSpeed", 1.5f);
            Kit.Set(stats, "m_attackDistance", 1f);
            Kit.Set(stats, "m_stopDistance", 0.9f);
            // The fists hit the player and NPC layers, each layer's bit set in the mask by a
            // shift.
            Kit.Set(stats, "m_standardWeapon", WeaponPrefab("GamblerFists", (1 << Layers.Player) | (1 << CharacterLayers.NPCs)));
            Kit.Set(gambler, "m_character", LocaDatabase.Characters.Monster);
            CharacterRagdoll(gambler);
            Transform push = KitArt.Child("PushKnockbackArea", gambler.transform, new Vector3(0f, 0.8f, 0f));
            var pushArea = push.gameObject.AddComponent<BoxCollider2D>();
            pushArea.isTrigger = true;
            pushArea.size = new Vector2(1.2f, 1.6f);
            // The push area starts disabled, so it touches nothing until something switches it on.
            pushArea.enabled = false;
            DamageOnTouch pushDamage = push.gameObject.AddComponent<DamageOnTouch>();
            // The push damage takes the same targets as the fists.
            pushDamage.TargetLayerMask = (1 << Layers.Player) | (1 << CharacterLayers.NPCs);
            Kit.Set(gambler.Components, "m_pushBackKnockbackArea", pushArea);
            return gambler;
        }
    }
}
