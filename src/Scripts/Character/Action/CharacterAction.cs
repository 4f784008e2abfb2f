/*
 * Handles a character eating its held food, drinking potions, turning into other forms, sending
 * companions after stunned hunters, and wiggling free of a held weapon. Several actions run in two
 * steps that share fields. StartDrinkPotionAnimation stores m_potionToDrink, and DrinkPotion later
 * uses it and clears it. For the player, Transform stores m_currentTransformTarget and starts the
 * animation; TransformAction later builds the new player object from that target. Eat compares
 * against m_objectToEat and tracks its follow-up coroutine in Stats.WaitForSwap, while
 * m_wiggleFree holds the running WeaponWiggleFree coroutine so SetWeaponFreeImmediately can cancel
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LuckyTower.Combat;
using LuckyTower.Evelius;
using LuckyTower.Items;
using LuckyTower.LevelLayers;
using LuckyTower.Potions;
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterAction
    {
        #region Eating
        /// <summary>
        /// Eats only when m_objectToEat is still the equipped weapon, so a call after the food was
        /// dropped or swapped does nothing. It unequips the food, plays a food-type one-liner,
        /// destroys the food unless it is Hard, and then schedules the item swap for when the eat
        /// animation ends.
        /// </summary>
        public void Eat()
        {
            if (m_objectToEat != m_character.Stats.CurrentWeapon.GameObject)
                return;

            // ThrowItem is cleared first so the EquipWeapon(null, ...) call on the next line runs
            // with it false.
            m_character.Actions.ThrowItem = false;
            m_character.Actions.EquipWeapon(null, false, false);
            OnEat?.Invoke();
            // The held object is expected to carry a NutritiousSpecialItem in its children; its
            // Type and StatusOnItem decide the dialogue and whether the object survives.
            var nutritiousItem = m_objectToEat.GetComponentInChildren<NutritiousSpecialItem>();

            // The dialogue key is "eat_" followed by the enum name, so a FoodType member named X
            // gives "eat_X"; None plays no one-liner.
            if (nutritiousItem.Type != NutritiousSpecialItem.FoodType.None)
            {
                m_character.Components.DialogueManager.PlayActionOneliner(
                    "eat_" + nutritiousItem.Type,
                    30);
            }

            // Hard items stay in the scene after eating; every other status removes the object.
            if (nutritiousItem.StatusOnItem != NutritiousSpecialItem.NutritiousItemStatus.Hard)
                GameObject.Destroy(m_objectToEat);

            // Only one swap coroutine is kept in Stats.WaitForSwap, so a pending one is stopped
            // before the new one replaces it.
            if (m_character.Stats.WaitForSwap != null)
                m_character.StopCoroutine(m_character.Stats.WaitForSwap);

            m_character.Stats.WaitForSwap = m_character.StartCoroutine(WaitForEat());
        }

        /// <summary>
        /// Polls each frame until the animator's "Eat" bool goes false, then runs
        /// SwapItemsAnimation and clears the shared handle so Eat sees no pending swap.
        /// </summary>
        private IEnumerator WaitForEat()
        {
            yield return new WaitUntil(() => !m_character.Components.Animator.GetAnimationBool("Eat"));
            SwapItemsAnimation();
            m_character.Stats.WaitForSwap = null;
        }
        #endregion
        #region Interactions / Statuses
        /// <summary>
        /// Starts drinking only for a non-null potion with liquid, and only when no drink animation
        /// is already playing. This keeps m_potionToDrink from being replaced mid-drink; the
        /// rejected cases leave all state unchanged.
        /// </summary>
        public void StartDrinkPotionAnimation(PuzzlePotion potion)
        {
            if (potion == null || m_character.Components.Animator.GetAnimationBool("Drink"))
                return;

            if (potion.LiquidInBottle == null)
            {
                return;
            }

            // Kept for DrinkPotion, which runs later and reads this field instead of taking a
            // parameter.
            m_potionToDrink = potion;

            m_character.Components.Animator.SetAnimatorParameter("Drink", true);
        }

        /// <summary>
        /// Uses the potion stored by StartDrinkPotionAnimation, so it must follow a successful
        /// start. EquipOther stays true across the unequip and pickup calls and is reset at the
        /// end. The potion's DrinkPotion returns the item to hand back, which is picked up at once.
        /// </summary>
        public void DrinkPotion()
        {
            OnDrink?.Invoke();
            EquipOther = true;
            EquipWeapon(null, false);
            PickupItem itemToDrop = m_potionToDrink.DrinkPotion(m_character);
            PickUp(itemToDrop, false);

            // A bottle that breaks on drinking is unequipped again with a random drop vector and
            // marked as thrown. It is also flagged as player-dropped loot with pickup disabled, so
            // BreakFromFall treats it as falling and it cannot be picked back up.
            if (m_potionToDrink.BreakOnDrink)
            {
                ThrowItem = false;
                AddRandomDropVector = true;
                EquipWeapon(null, false);
                itemToDrop.GetComponent<BreakFromFall>().Thrown = true;
                itemToDrop.DroppedByPlayer = true;
                itemToDrop.DroppedAsLoot = true;
                itemToDrop.EnablePickup = false;
            }

            // Clearing the potion means each drink needs a new StartDrinkPotionAnimation call.
            m_potionToDrink = null;
            EquipOther = false;
        }


        /// <summary>
        /// Takes one of two paths. A player turning into anything but an Object only starts the
        /// transform animation, stores the target and becomes invulnerable; TransformAction does
        /// the actual swap later. Every other case spawns a replacement object right away. For the
        /// player that object takes over the camera and a death screen follows; for other
        /// characters it replaces them and the original is destroyed.
        /// </summary>
        public void Transform(TransformTo target)
        {
            if (m_character.Stats.CharacterType == CharacterTypes.Player && target != TransformTo.Object)
            {
                // "TransformEvelius" is true only for the Evelius target and tells the animator
                // which transform to play; "Drink" is reset in the same step.
                m_character.Components.Animator.SetAnimatorParameter("TransformEvelius",
                    target == TransformTo.Evelius);
                m_character.Components.Animator.SetAnimatorParameter("Transform", true);
                m_character.Components.Animator.SetAnimatorParameter("Drink", false);
                m_currentTransformTarget = target;
                m_character.Stats.IsInvulnerable = true;
            }
            else
            {
                // With no candidate objects the call returns before any change, even when
                // TransformBackCharacter is set.
                if (m_character.StatusEffects.TransformToObjects.Count == 0)
                    return;
                GameObject objectToTransformTo = null;

                // A Companion target restores the stored original character when one exists.
                // Otherwise a random candidate is used: Random.Range with ints excludes the upper
                // bound, so 3 candidates give index 0, 1 or 2.
                if (target == TransformTo.Companion &&
                    m_character.StatusEffects.TransformBackCharacter != null)
                {
                    objectToTransformTo = m_character.StatusEffects.TransformBackCharacter;
                }
                else
                {
                    objectToTransformTo = m_character.StatusEffects
                        .TransformToObjects[UnityEngine.Random.Range(0,
                            m_character.StatusEffects.TransformToObjects.Count)];

                }

                AchievementManager.Instance.TrackTransformation(m_character.Stats.CharacterType, objectToTransformTo);

                Vector3 spawnPos = m_character.transform.position;
                // A prefab without a Character component counts as an environment object and is
                // spawned tilted 85 degrees on z; all spawns appear one unit above the character.
                bool isEnvironmentObject = objectToTransformTo.GetComponent<Character>() == null;
                spawnPos.y += 1;
                objectToTransformTo =
                    GameObject.Instantiate(objectToTransformTo, spawnPos, isEnvironmentObject ? Quaternion.Euler(0, 0, 85) : Quaternion.identity);

                // The optional ClearEffect particles are parented to the new object so they follow
                // it.
                if (m_character.Components.ColorReplacer.ClearEffect != null)
                {
                    var newBones = GameObject.Instantiate(m_character.Components.ColorReplacer.ClearEffect);
                    newBones.GetComponent<ParticleSystem>().Play();
                    newBones.transform.parent = objectToTransformTo.transform;
                    newBones.transform.position = objectToTransformTo.transform.position;
                }

                LayerManager.MoveToLayer(objectToTransformTo,
                    LayerManager.GetOwnLayerWithPosition(objectToTransformTo));

                // Hiding the animator object and stopping input makes the original character
                // vanish and go still; only the non-player path below destroys it.
                m_character.Components.Animator.gameObject.SetActive(false);
                m_character.Utilities.StopInputImmediately();
                // The player has no body to continue with, so the camera follows the spawned
                // object. The death screen coroutine runs on GameManager rather than on the
                // character. Objects with ITransformReaction within 5 units are told the player
                // became an Object.
                if (m_character.Stats.CharacterType == CharacterTypes.Player)
                {
                    CameraManager.Instance.VirtualCamera.Follow = objectToTransformTo.transform;
                    CameraManager.Instance.cinemachineCameraValues.FollowTarget = objectToTransformTo.transform;
                    GameManager.Instance.StartCoroutine(DramaticWaitUntilDeath());

                    Collider2D[] colliders = Physics2D.OverlapCircleAll(
                        m_character.transform.position,
                        5);
                    foreach (Collider2D collider in colliders)
                    {
                        ITransformReaction transformReactingObject =
                            collider.gameObject.GetComponent<ITransformReaction>();
                        if (transformReactingObject != null)
                            transformReactingObject.TransformReaction(TransformTo.Object);
                    }
                }
                else
                {
                    // Non-companions and randomized companions shed armor, helmet and weapon
                    // before being destroyed. A held weapon stops locking movement, aims at the
                    // current player's weapon target layers and is flagged as loot before it is
                    // released.
                    if (m_character.Stats.CharacterType != CharacterTypes.Companion ||
                        m_character.Stats.IsRandoCompanion)
                    {
                        if (m_character.Stats.NudeArmorItem != null && m_character.Stats.HasArmor)
                            m_character.Actions.UnequipArmor();

                        if (m_character.Stats.NudeHelmetItem != null && m_character.Stats.HasHelmet)
                            m_character.Actions.UnequipHelmet();

                        if (m_character.Stats.CurrentWeapon != null && m_character.Stats.CurrentWeaponType != WeaponType.None)
                        {
                            m_character.Stats.CurrentWeapon.PreventAllMovementWhileInUse = false;
                            m_character.Stats.CurrentWeapon.SetTargetLayer(Player.CurrentPlayer.Stats.CurrentWeapon.TargetLayerMask);
                            m_character.Stats.CurrentWeapon.Item.DroppedAsLoot = true;
                        }

                        m_character.Actions.EquipWeapon(null);
                    }

                    // Parenting to the current room ties the spawned object's lifetime to that
                    // room.
                    objectToTransformTo.transform.SetParent(GameManager.Instance.CurrentRoom.transform);

                    if (objectToTransformTo.TryGetComponent(out Character monsterCharacter))
                    {
                        // A companion turning into a monster stores its library prefab on the
                        // monster, so a later Companion-target transform can bring it back. A copy
                        // of its randomizer data is stored as well.
                        if (m_character.Stats.CharacterType == CharacterTypes.Companion)
                        {
                            monsterCharacter.StatusEffects.TransformBackCharacter = GameManager.Instance.ItemLibrary.GetCharacter(m_character.Stats.CharacterName).gameObject;

                            CompanionRandomizer monsterRando = m_character.gameObject.GetComponentInChildren<CompanionRandomizer>(true);
                            if (monsterRando != null)
                                monsterCharacter.StatusEffects.TransformBackRandoData = new CompanionRandomizer.RandoData(monsterRando.RandoDataInstance);
                        }


                        // When the character being replaced carries stored randomizer data, that
                        // data is applied to the spawned character's randomizer so a restored
                        // companion looks as it did before.
                        CompanionRandomizer rando = objectToTransformTo.gameObject.GetComponentInChildren<CompanionRandomizer>();
                        if (rando != null && m_character.StatusEffects.TransformBackRandoData != null)
                        {
                            rando.RandoDataInstance = m_character.StatusEffects.TransformBackRandoData;
                            rando.ApplyRandoDataInstance();
                        }

                        // A restored randomized companion comes back without gear. Each unequip
                        // sets LastDroppedItem, so each destroy must follow its own unequip before
                        // the next one overwrites it.
                        if (target == TransformTo.Companion && monsterCharacter.Stats.IsRandoCompanion)
                        {
                            if (monsterCharacter.Stats.HasWeapon)
                            {
                                monsterCharacter.Actions.EquipWeapon(null);

                                GameObject.Destroy(monsterCharacter.Stats.LastDroppedItem.gameObject);
                            }


                            if (monsterCharacter.Stats.HasArmor)
                            {
                                monsterCharacter.Actions.UnequipArmor();
                                GameObject.Destroy(monsterCharacter.Stats.LastDroppedItem.gameObject);
                            }

                            if (monsterCharacter.Stats.HasHelmet)
                            {
                                monsterCharacter.Actions.UnequipHelmet();
                                GameObject.Destroy(monsterCharacter.Stats.LastDroppedItem.gameObject);
                            }

                        }

                        // The key has the form "<name>_transformback_<loyalty>", for example name
                        // N with loyalty level L gives "N_transformback_L". It plays through the
                        // player's dialogue manager using the restored character's audio.
                        if (target == TransformTo.Companion)
                        {
                            CharacterStats.LoyalityLevel loyalityLevel = monsterCharacter.Stats.GetLoyalityLevel();
                            string[] transformBackDialogue = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{monsterCharacter.CharacterName}_transformback_{loyalityLevel}", int.MaxValue, false, null);

                            if (transformBackDialogue != null && transformBackDialogue.Length > 0)
                            {
                                GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(null, monsterCharacter.Components.AudioComponents, transformBackDialogue);
                            }
                        }
                    }

                    // Runs for every non-player case, including when the spawned object is not a
                    // Character.
                    GameObject.Destroy(m_character.gameObject);
                }
            }
        }

        /// <summary>
        /// Called after Transform stored a player target; builds the new player object for Monster,
        /// VonWanst or Evelius. Each branch spawns the prefab at the old position and copies state
        /// across. It then hands GameManager.Instance.Player and the camera to the new object and
        /// destroys the old one. Other targets only raise OnTransform.
        /// </summary>
        public void TransformAction()
        {
            Player.CurrentPlayer.Components.DialogueManager.StopAllAudio();
            switch (m_currentTransformTarget)
            {
                case TransformTo.Monster:
                    Player.CurrentPlayer.Components.Animator.ClearStandardAnimationClips();
                    // Cursed Man will stop following, so the monsters wont attack him
                    Character cursedMan = null;
                    // A random on-screen follower is picked before the group is cleared, so it can
                    // still comment on the transform at the end.
                    if (Player.CurrentPlayer.Stats.GetOnScreenPlayerGroup().Count > 0)
                    {
                        cursedMan = Player.CurrentPlayer.Stats.GetOnScreenPlayerGroup()[
                            UnityEngine.Random.Range(0, Player.CurrentPlayer.Stats.GetOnScreenPlayerGroup().Count)];
                    }

                    // Each follower stores whether it was following before being told to stay, so
                    // the earlier state can be read later.
                    foreach (Character character in m_character.Stats.GetCurrentPlayerGroup())
                    {
                        character.Stats.WasFollowing = character.Stats.Following;
                        character.Actions.Stay(false);
                    }

                    Player.CurrentPlayer.Stats.ClearPlayerGroup();
                    // The old player is deactivated before the spawn. Unity defers Destroy to the
                    // end of the frame, so m_character can still be read after the Destroy call
                    // below.
                    Player.CurrentPlayer.gameObject.SetActive(false);
                    Player newMonster = GameObject
                        .Instantiate(m_character.Components.MonsterTransformTarget, m_character.transform.position, Quaternion.identity)
                        .GetComponent<Player>();
                    newMonster.gameObject.transform.localScale = m_character.transform.localScale;
                    // The new monster gets the same Transform status time that was left on the old
                    // player.
                    newMonster.StatusEffects.SetStatus(Status.Transform, m_character.StatusEffects.TransformStatus.remainingTime);
                    newMonster.Components.Animator.TransformToColor = m_character.StatusEffects.TransformTargetTransformToColor;
                    newMonster.Stats.PreferredHairStyle = m_character.Stats.PreferredHairStyle;
                    newMonster.Stats.TeethInventory = m_character.Stats.TeethInventory;
                    newMonster.Stats.SegmentID = m_character.Stats.SegmentID;
                    newMonster.Stats.SegmentType = m_character.Stats.SegmentType;

                    AchievementManager.Instance.TrackTransformation(m_character.Stats.CharacterType, newMonster.gameObject);
                    GameManager.Instance.Player = newMonster;
                    GameObject.Destroy(m_character.gameObject);

                    CameraManager.Instance.VirtualCamera.Follow = newMonster.Components.CameraFocusPoint;
                    CameraManager.Instance.cinemachineCameraValues.FollowTarget = newMonster.Components.CameraFocusPoint;

                    if (m_character.StatusEffects.TransformStatus.remainingTime > 0)
                    {
                        newMonster.Components.Animator.StartTransformColorFade(m_character.StatusEffects.TransformStatus.remainingTime);
                    }

                    newMonster.Components.Animator.SetAnimatorParameter("TransformBack", true);
                    newMonster.Components.Animator.SetAnimatorParameter("Transform", true);
                    // Animator layer 6 is muted until the "Transform" state returns to Idle and is
                    // then restored to full weight.
                    newMonster.Components.Animator.SetLayerWeight(6, 0);
                    UtilityFunctions.WaitUntil(() => newMonster.Components.Animator.GetAnimationState("Transform") == AnimationState.Idle,
                        () => newMonster.Components.Animator.SetLayerWeight(6, 1f));

                    LayerManager.CurrentPlayerLayer = LayerManager.GetOwnLayerWithPosition(newMonster.gameObject);

                    // Nearby colliders are collected around the old position and notified after
                    // the new player is initialized.
                    Collider2D[] transformColliders = Physics2D.OverlapCircleAll(
                        m_character.transform.position,
                        5);

                    if (FogSystems.FogSystem.Instance)
                    {
                        FogSystems.FogSystem.Instance.FogNewPlayer();
                    }

                    newMonster.Initialize();
                    newMonster.Stats.HasHair = false;
                    newMonster.Stats.IsInvulnerable = true;
                    foreach (Collider2D collider in transformColliders)
                    {
                        ITransformReaction transformReactingObject =
                            collider.gameObject.GetComponent<ITransformReaction>();
                        if (transformReactingObject != null)
                            transformReactingObject.TransformReaction(TransformTo.Monster);
                    }

                    if (cursedMan != null)
                    {
                        CharacterStats.LoyalityLevel loyalityLevel = cursedMan.Stats.GetLoyalityLevel();
                        // Key form "<name>_wanst_transform_monster_<loyalty>", built from the
                        // chosen follower's name and loyalty level.
                        string[] transformDialogue =
                            GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{cursedMan.CharacterName}_wanst_transform_monster_{loyalityLevel}", int.MaxValue, false,
                                null);
                        newMonster.Components.DialogueManager.PlayDialogue(null, cursedMan.Components.AudioComponents,
                            transformDialogue);
                    }

                    break;
                // Turning back into VonWanst clears enemies but leaves the follower group as it
                // is. Apart from teeth, the only status carried over is poison, and only when it
                // is active. Hair is set from the preferred style with random hair turned off.
                case TransformTo.VonWanst:
                    CombatManager.ClearEnemies();
                    Player.CurrentPlayer.Components.Animator.ClearStandardAnimationClips();
                    Player.CurrentPlayer.gameObject.SetActive(false);
                    Player newWanst = GameObject
                        .Instantiate(m_character.Components.MonsterTransformTarget, m_character.transform.position, Quaternion.identity)
                        .GetComponent<Player>();
                    newWanst.gameObject.transform.localScale = m_character.transform.localScale;
                    newWanst.Stats.UseRandomHair = false;
                    newWanst.Components.Animator.SetHairStyle(m_character.Stats.PreferredHairStyle, false);

                    // Poison carries over with its remaining time; no other status is copied in
                    // this branch.
                    if (m_character.StatusEffects.CurrentStatus.Contains(Status.Poisoned))
                        newWanst.StatusEffects.AddStatusEffect(Status.Poisoned,
                            m_character.StatusEffects.PoisonStatus.remainingTime);

                    GameManager.Instance.Player = newWanst;
                    GameObject.Destroy(m_character.gameObject);

                    CameraManager.Instance.VirtualCamera.Follow = newWanst.Components.CameraFocusPoint;
                    CameraManager.Instance.cinemachineCameraValues.FollowTarget = newWanst.Components.CameraFocusPoint;

                    newWanst.Components.Animator.SetAnimatorParameter("TransformBack", true);
                    newWanst.Components.Animator.SetAnimatorParameter("Transform", true);
                    newWanst.Components.Animator.SetLayerWeight(6, 0);
                    UtilityFunctions.WaitUntil(() => newWanst.Components.Animator.GetAnimationState("Transform") == AnimationState.Idle,
                        () => newWanst.Components.Animator.SetLayerWeight(6, 1f));
                    newWanst.StartCoroutine(newWanst.StatusEffects.PlayTransformBackVoiceline());
                    LayerManager.CurrentPlayerLayer = LayerManager.GetOwnLayerWithPosition(newWanst.gameObject);
                    Collider2D[] transformCollidersWanst = Physics2D.OverlapCircleAll(
                        m_character.transform.position,
                        5);

                    if (FogSystems.FogSystem.Instance)
                    {
                        FogSystems.FogSystem.Instance.FogNewPlayer();
                    }

                    newWanst.Stats.HasHair = true;
                    newWanst.Initialize();
                    // Teeth are copied after Initialize, and ColorInTeeth then runs on the copied
                    // inventory.
                    newWanst.Stats.TeethInventory = m_character.Stats.TeethInventory;
                    newWanst.Stats.ColorInTeeth();
                    newWanst.Stats.IsInvulnerable = true;
                    AchievementManager.Instance.TrackTransformation(m_character.Stats.CharacterType, newWanst.gameObject);

                    foreach (Collider2D collider in transformCollidersWanst)
                    {
                        ITransformReaction transformReactingObject =
                            collider.gameObject.GetComponent<ITransformReaction>();
                        if (transformReactingObject != null)
                            transformReactingObject.TransformReaction(TransformTo.VonWanst);
                    }

                    break;
                // Mirrors the Monster branch but uses the Evelius prefab and Evelius status time.
                // It also clears enemies, and followers are told to stay without storing
                // WasFollowing. Nearby reactors are notified with Monster.
                case TransformTo.Evelius:
                    CombatManager.ClearEnemies();
                    Player.CurrentPlayer.Components.Animator.ClearStandardAnimationClips();
                    // Cursed Man will stop following, so the monsters wont attack him
                    Character cursedMonster = null;
                    if (Player.CurrentPlayer.Stats.GetOnScreenPlayerGroup().Count > 0)
                    {
                        cursedMonster = Player.CurrentPlayer.Stats.GetOnScreenPlayerGroup()[
                            UnityEngine.Random.Range(0, Player.CurrentPlayer.Stats.GetOnScreenPlayerGroup().Count)];
                    }

                    foreach (Character character in m_character.Stats.GetCurrentPlayerGroup())
                    {
                        character.Actions.Stay(false);
                    }

                    Player.CurrentPlayer.Stats.ClearPlayerGroup();
                    Player.CurrentPlayer.gameObject.SetActive(false);
                    Player newMonsterEvelius = GameObject
                        .Instantiate(m_character.Components.EveliusTransformTarget, m_character.transform.position, Quaternion.identity)
                        .GetComponent<Player>();
                    newMonsterEvelius.gameObject.transform.localScale = m_character.transform.localScale;
                    // The Evelius status keeps the time left on the old player's Evelius status.
                    newMonsterEvelius.StatusEffects.SetStatus(Status.Evelius, m_character.StatusEffects.EveliusStatus.remainingTime);
                    newMonsterEvelius.Components.Animator.TransformToColor = m_character.StatusEffects.TransformTargetTransformToColor;
                    newMonsterEvelius.Stats.PreferredHairStyle = m_character.Stats.PreferredHairStyle;
                    newMonsterEvelius.Stats.TeethInventory = m_character.Stats.TeethInventory;
                    newMonsterEvelius.Stats.SegmentID = m_character.Stats.SegmentID;
                    newMonsterEvelius.Stats.SegmentType = m_character.Stats.SegmentType;

                    AchievementManager.Instance.TrackTransformation(m_character.Stats.CharacterType, newMonsterEvelius.gameObject);
                    GameManager.Instance.Player = newMonsterEvelius;
                    GameObject.Destroy(m_character.gameObject);

                    CameraManager.Instance.VirtualCamera.Follow = newMonsterEvelius.Components.CameraFocusPoint;
                    CameraManager.Instance.cinemachineCameraValues.FollowTarget = newMonsterEvelius.Components.CameraFocusPoint;

                    if (m_character.StatusEffects.TransformStatus.remainingTime > 0)
                    {
                        newMonsterEvelius.Components.Animator.StartTransformColorFade(m_character.StatusEffects.TransformStatus.remainingTime);
                    }

                    newMonsterEvelius.Components.Animator.SetAnimatorParameter("TransformBack", true);
                    newMonsterEvelius.Components.Animator.SetAnimatorParameter("Transform", true);
                    newMonsterEvelius.Components.Animator.SetLayerWeight(6, 0);
                    UtilityFunctions.WaitUntil(() => newMonsterEvelius.Components.Animator.GetAnimationState("Transform") == AnimationState.Idle,
                        () => newMonsterEvelius.Components.Animator.SetLayerWeight(6, 1f));

                    LayerManager.CurrentPlayerLayer = LayerManager.GetOwnLayerWithPosition(newMonsterEvelius.gameObject);

                    Collider2D[] transformCollidersEvelius = Physics2D.OverlapCircleAll(
                        m_character.transform.position,
                        5);

                    if (FogSystems.FogSystem.Instance)
                    {
                        FogSystems.FogSystem.Instance.FogNewPlayer();
                    }

                    newMonsterEvelius.Stats.HasHair = false;

                    foreach (Collider2D collider in transformCollidersEvelius)
                    {
                        ITransformReaction transformReactingObject =
                            collider.gameObject.GetComponent<ITransformReaction>();
                        if (transformReactingObject != null)
                            transformReactingObject.TransformReaction(TransformTo.Monster);
                    }

                    if (cursedMonster != null)
                    {
                        CharacterStats.LoyalityLevel loyalityLevel = cursedMonster.Stats.GetLoyalityLevel();
                        string[] transformDialogue =
                            GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{cursedMonster.CharacterName}_wanst_transform_monster_{loyalityLevel}", int.MaxValue, false,
                                null);
                        newMonsterEvelius.Components.DialogueManager.PlayDialogue(null, cursedMonster.Components.AudioComponents,
                            transformDialogue);
                    }

                    break;
            }

            // Raised for every target, including those the switch does not handle.
            OnTransform?.Invoke();
        }
        #endregion
        #region Weapons
        /// <summary>
        /// Same end result as WeaponWiggleFree without the waiting: it cancels any running wiggle,
        /// applies the weapon's release damage with 0.5, then unequips.
        /// </summary>
        public void SetWeaponFreeImmediately()
        {
            if (m_wiggleFree != null)
            {
                m_character.StopCoroutine(m_wiggleFree);
                m_wiggleFree = null;
            }

            GetDamaged(m_character.Stats.CurrentWeapon.DamageOnRelease, 0.5f,
                m_character.Stats.CurrentWeapon.DamageType,
                m_character.Stats.CurrentWeapon.DamageAnimationType, m_character.gameObject, true);
            EquipWeapon(null);
        }

        /// <summary>
        /// Sends each following companion toward this stunned hunter unless its current target is
        /// no farther in layers and strictly closer in x. Example: a companion at x 0 with its
        /// target at x 3 on the same layer keeps that target against a new hunter at x 5, but
        /// switches to one at x 2. A retargeted companion doubles its speed and moves to the
        /// hunter's x on the hunter's layer.
        /// </summary>
        public void HunterIsStunned(EveliusHunter hunter)
        {
            // The hunter's layer is refreshed from its position first, because the distance test
            // and MoveTo both read it.
            hunter.LevelLayer = LayerManager.GetOwnLayerWithPosition(hunter.gameObject);
            foreach (Character character in m_character.Stats.GetFollowingCompanions())
            {
                if (character.Stats.TargetHunter != null
                    && Mathf.Abs(character.Stats.TargetHunter.LevelLayer - character.Stats.CurrentLayer)
                    <= Mathf.Abs(hunter.LevelLayer - character.Stats.CurrentLayer)
                    && Mathf.Abs(character.Stats.TargetHunter.transform.position.x - character.transform.position.x)
                    < Mathf.Abs(hunter.transform.position.x - character.transform.position.x))
                    continue;

                character.Stats.TargetHunter = hunter;
                character.Stats.MovementSpeed *= 2;
                character.Actions.MoveTo(hunter.transform.position.x, hunter.LevelLayer, WalkBehaviours.MoveToPlayer);
            }
        }

        /// <summary>
        /// Releases only the companions chasing this hunter. They stop moving, and
        /// OriginalMovementSpeed undoes the doubling applied in HunterIsStunned.
        /// </summary>
        public void HunterIsActive(EveliusHunter hunter)
        {
            foreach (Character character in m_character.Stats.GetFollowingCompanions())
            {
                if (character.Stats.TargetHunter != hunter)
                    continue;
                character.Stats.TargetHunter = null;
                character.Stats.HasMovementTarget = false;
                character.Stats.MovementSpeed = character.Stats.OriginalMovementSpeed;
            }
        }

        private void TurnOnEnemyDetectionRangeLayer(Character c)
        {
            // Detection is set to enemy and NPC layers combined; the passed character is not read.
            m_character.Components.DetectionRange.DetectionLayer = m_character.Components.EnemyLayer + m_character.Components.NPCLayer;
        }
        #endregion
        #region Misc
        /// <summary>
        /// Waits 6 seconds so the transformation can play out, then opens the death screen with
        /// arguments 1 and true.
        /// </summary>
        private IEnumerator DramaticWaitUntilDeath()
        {
            yield return new WaitForSeconds(6);
            GameManager.Instance.ShowDeathUI(1, true);
        }

        /// <summary>
        /// Holds a grabbed weapon for its HoldTime, then frees the character with release damage
        /// and drops the weapon from whichever hand now has it. Held enemy or NPC characters are
        /// frozen in PickedUp movement while held. Evelius weapons skip the wait for WeaponIdle,
        /// and a held EveliusHunter has its stun ended after the drop.
        /// </summary>
        private IEnumerator WeaponWiggleFree(Weapon weaponToWiggleFree)
        {
            //get which hand it is in (value changes after one frame)
            bool dropFromBackhand = false;

            // Two fixed steps pass before the hand check, giving the equipped-weapon value time to
            // change.
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();

            // suspend enemy movement but Hubert
            if (m_character.Stats.CurrentWeaponType == WeaponType.Enemy ||
                m_character.Stats.CurrentWeaponType == WeaponType.NPC)
            {
                m_character.Stats.CurrentWeapon.GetComponent<Character>().Stats.WalkBehaviour =
                    WalkBehaviours.PickedUp;
            }

            yield return new WaitForSeconds(weaponToWiggleFree.HoldTime);

            if (m_character.Stats.CurrentWeaponType != WeaponType.Evelius)
            {
                yield return new WaitUntil(() => weaponToWiggleFree.WeaponState == Weapon.WeaponStates.WeaponIdle);
            }

            // If the equipped weapon is no longer this one, the weapon is taken to be in the back
            // hand.
            if (m_character.Stats.CurrentWeapon == weaponToWiggleFree)
            {
                Debug.Log("weapon to wiggle free in front hand");
                dropFromBackhand = false;
            }
            else
            {
                Debug.Log("weapon to wiggle free in back hand");
                dropFromBackhand = true;
            }

            GetDamaged(weaponToWiggleFree.DamageOnRelease, 0.5f, weaponToWiggleFree.DamageType,
                weaponToWiggleFree.DamageAnimationType, m_character.gameObject, true);

            // The handle is cleared before dropping, so afterwards SetWeaponFreeImmediately finds
            // no wiggle running.
            m_wiggleFree = null;
            if (dropFromBackhand)
                DropItemInBackHand();
            else
                EquipWeapon(null);

            if (weaponToWiggleFree.CompareTag("EveliusHunter"))
            {
                weaponToWiggleFree.GetComponent<EveliusHunter>().Movement.EndStun();
            }
        }
        #endregion

        /// <summary>
        /// Animation state name kept as a static string.
        /// </summary>
        private static string s_resetToothHoleAnimation = "toothhole_02_idle";

        /// <summary>
        /// Adds a rise time, sqrt(2·|y|/g), to a fall time over a distance of |y|·riseTime/2,
        /// ignoring the sign of y. With g 10 and y 5: rise is sqrt(1) = 1, the distance is 2.5, the
        /// fall is sqrt(0.5) ≈ 0.71, so the total is about 1.71.
        /// </summary>
        internal static float GetJumpTime(Vector2 force)
        {
            float acceleration = Mathf.Abs(Physics2D.gravity.y);
            float riseTime = Mathf.Sqrt((2 * Mathf.Abs(force.y)) / acceleration);

            float riseDistance = Mathf.Abs(force.y) * riseTime / 2;
            float fallTime = Mathf.Sqrt(2 * riseDistance / acceleration);

            return riseTime + fallTime;
        }

        private void StopPlayerAnimator()
        {
            // Restarts the dialogue manager's idle routine, passing true.
            m_character.Components.DialogueManager.RestartIdleRoutine(true);
        }

        /// <summary>
        /// Sums Toughness, Health and weapon damage cut to 0 to 7. The float damage is cast to int
        /// first, which truncates. Example: toughness 3, health 4 and damage 9.6 give 9, clamped to
        /// 7, for a total of 14.
        /// </summary>
        private int CalculateToughness()
        {
            int toughness = m_character.Stats.Toughness;
            toughness += m_character.Stats.Health;
            if (m_character.Stats.HasWeapon)
                toughness += Mathf.Clamp((int)m_character.Stats.CurrentWeapon.DamageCaused, 0, 7);

            return toughness;
        }

        private bool IsCharacterActiveInScene()
        {
            // activeInHierarchy is false when any parent object is inactive.
            return m_character == null || m_character.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Starts the reset only when the animator's x scale is not 1; otherwise it just logs.
        /// </summary>
        private void ResetCompanionScale()
        {
            if (m_character != null && m_character.Components.Animator.transform.localScale.x != 1)
            {
                m_character.StartCoroutine(ResetCompanionScaleCoroutine());
            }
            else
            {
                DebugX.Log("companion scale already reset", DebugX.Team.Braretra);
            }
        }

        /// <summary>
        /// Waits one frame, ends the door-entry animation on layer 2, then has Unity store the
        /// animator's current values as its defaults.
        /// </summary>
        private IEnumerator ResetCompanionScaleCoroutine()
        {
            yield return null;
            m_character.Components.Animator.SetAnimatorParameter("EnterDoorEnd", true);
            m_character.Components.Animator.PlayAnimationState("hubert_enter door_END", 2);
            m_character.Components.Animator.AnimatorComponent.WriteDefaultValues();
        }
    }
}
