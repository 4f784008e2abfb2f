/*
 * Holds per-character helpers: moving companions to the player on a layer change, the village
 * arrival cutscene, gold sack dialogue keys, the lift animation for the pickup indicator, dialogue
 * look timing, delayed health refill, removing and spawning coins, and a snapshot of the
 * character's inventory. Every method works through m_character. The pickup, look and temporary
 * weapon fields are shared with other parts of this partial class. The companion cutscene chains
 * two dialogues with short pauses and then calls SavePermanentItems, which stores a
 * GetPlayerInventory snapshot taken after each companion has received its rewards.
 */
using LuckyTower.Combat;
using LuckyTower.Items;
using LuckyTower.LevelLayers;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterUtilities
    {
        /// <summary>
        /// Places companions at the player's position on targetLayer. With
        /// teleportWaitingCompanions, the current player group is placed at once. Otherwise a
        /// snapshot of the following companions is used, and when timeOffset &gt; 0 each qualifying
        /// companion appears after a growing delay. Example: initialWait 0.5 and timeOffset 0.3
        /// give delays of 0.8, 1.1 and 1.4 s.
        /// </summary>
        public void TeleportCompanionsToPlayer(ElementDirection direciton, int targetLayer, bool teleportWaitingCompanions = false, float timeOffset = 0, float initialWait = 0)
        {
            // With an empty group the method leaves combat registration untouched.
            if (m_character.Stats.GetCurrentPlayerGroup().Count == 0) return;

            // Runs for both branches before any companion is moved.
            CombatManager.RemoveAllCompanions();

            // Vector2 is a struct, so the delayed callbacks below also use the player's position
            // at call time, not where the player stands when they fire.
            Vector2 positionOffset = m_character.transform.position;
            float accumulatedTimeOffset = initialWait;
            if (teleportWaitingCompanions)
            {
                foreach (Character companion in m_character.Stats.GetCurrentPlayerGroup())
                {
                    companion.Components.Animator.StopFadeToBlack();
                    // Set on every companion in the group, including the ones the next check
                    // skips.
                    companion.Stats.JustEnteredDoor = true;
                    // Skips companions without input and the companion whose Weapon component is
                    // the player's current weapon.
                    if (companion.Stats.InputAllowed && m_character.Stats.CurrentWeapon != companion.GetComponent<Weapon>()) 
                    {
                        // Resolves Any only once: NextLayerDirection() == 1 gives Right, anything
                        // else gives Left, and later iterations see the resolved value.
                        if (direciton == ElementDirection.Any) direciton = NextLayerDirection() == 1 ? ElementDirection.Right : ElementDirection.Left;
                        
                        companion.transform.position = positionOffset;
                        companion.gameObject.SetActive(true);
                        companion.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                        companion.Components.LayerSetter.Layer = targetLayer;

                        companion.Stats.IsInvulnerable = false;

                        // Re-applies the "NPCs" sorting layer and keeps the companion's existing
                        // sorting order.
                        companion.Utilities.AssignSortingLayer(companion.GetComponent<PickupItem>().SortingGroup, "NPCs", companion.GetComponent<PickupItem>().SortingGroup.sortingOrder);
                        companion.Actions.OnEnterDoor?.Invoke(null);
                    }
                }
            }
            else
            {
                // Iterates a copy, so the loop walks a fixed set even if the following collection
                // changes during OnEnterDoor or the layer moves.
                foreach (Character npc in new List<Character>(m_character.Stats.GetFollowingCompanions()))
                {
                    npc.Stats.JustEnteredDoor = true;

                    if (npc.Stats.InputAllowed && (m_character.Stats.CurrentWeapon != npc.GetComponent<Weapon>()))
                    {
                        if (direciton == ElementDirection.Any) direciton = NextLayerDirection() == 1 ? ElementDirection.Right : ElementDirection.Left;

                        // A zero or negative timeOffset places the companion immediately. A
                        // positive one only adds to the delay and leaves the object where it is
                        // until the callback runs.
                        if(timeOffset <= 0)
                        {
                            npc.transform.position = positionOffset;
                            npc.gameObject.SetActive(true);
                            npc.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                        }
                        else
                        {
                            accumulatedTimeOffset += timeOffset;
                        }
                        // The layer is assigned right away in both cases, so a delayed companion
                        // is already on targetLayer when it appears.
                        npc.Components.LayerSetter.Layer = targetLayer;
                        LayerManager.MoveToLayer(npc.gameObject, targetLayer);

                        npc.Stats.IsInvulnerable = false;

                        npc.Utilities.AssignSortingLayer(npc.GetComponent<PickupItem>().SortingGroup, "NPCs", npc.GetComponent<PickupItem>().SortingGroup.sortingOrder);
                        npc.Actions.OnEnterDoor?.Invoke(null);

                        if (timeOffset > 0)
                        {
                            DebugX.Log($"{Time.time}: {npc.Stats.CharacterName} should show up after {accumulatedTimeOffset} seconds");
                            // Started on GameManager.Instance rather than on the companion. The
                            // companion's GameObject may be inactive until this callback activates
                            // it, and Unity cannot run a coroutine on an inactive object.
                            GameManager.Instance.StartCoroutine(UtilityFunctions.Wait(accumulatedTimeOffset, () =>
                            {
                               
                                DebugX.Log($"{Time.time}: moving {npc.Stats.CharacterName} to {positionOffset}");
                                npc.transform.position = positionOffset;
                                npc.gameObject.SetActive(true);
                                npc.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                                // Input stays off, and velocity and direction are zeroed, until
                                // IsGrounded reports true, so the companion does not act while it
                                // is still falling into place.
                                npc.Stats.InputAllowed = false;
                                npc.Components.Rigidbody.velocity = Vector2.zero;
                                npc.Stats.Direction = Vector2.zero;
                                UtilityFunctions.WaitUntil(() => { return npc.Utilities.IsGrounded(); }, () => 
                                { 
                                    npc.Stats.InputAllowed = true; 
                                });
                            }));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Clears TrackCompanionAction before stopping the coroutine, so the look timer cannot fire
        /// its callback. The handle is then set to null so that repeated calls do nothing.
        /// </summary>
        public void StopLookAtRoutine()
        {
            if(lookAtCharacterTimer != null)
            {
                TrackCompanionAction = null;
                m_character.StopCoroutine(lookAtCharacterTimer);
                lookAtCharacterTimer = null;
            }
        }

        /// <summary>
        /// The confiner, the music and the lamp shutdown apply to every character. The dialogue
        /// cutscene runs only for Wanst, and it picks the group version when any companion is on
        /// screen.
        /// </summary>
        public void VillageCutScene()
        {
            CameraManager.Instance.SetConfinerCollider(GameManager.Instance.CurrentRoom.CompositeCollider);

            AudioManager.Instance.PlayMusic(AudioManager.MusicTypes.VillageOutside);

            // Checks the main hand first. Short-circuit evaluation means a lamp found there wins,
            // and the second hand is searched only if the main hand has none.
            if((m_character.Stats.HasWeapon && UtilityFunctions.TryGetComponentInChildren(m_character.Stats.CurrentWeapon.gameObject, out MagicLampSpecialItem lamp)) 
                || (m_character.Stats.HasSecondItem && UtilityFunctions.TryGetComponentInChildren(m_character.Stats.ItemInSecondHand.gameObject, out lamp)))
            {
                lamp.Usable = false;
                lamp.DisableLamp();
            }

            if (m_character.CharacterName != LocaDatabase.Characters.Wanst)
                return;

            if(m_character.Stats.GetOnScreenPlayerGroup().Count > 0)
            {
                m_character.StartCoroutine(CompanionVillageCutsceneRoutine());
            }
            else
            {
                m_character.StartCoroutine(SoloVillageCutsceneRoutine());
            }
        }

        /// <summary>
        /// Locks movement and shows the cutscene camera size while a random set of escape lines
        /// plays. OnDialogueFinish runs when the dialogue ends and restores movement, the camera,
        /// the village doors and the saved village data.
        /// </summary>
        IEnumerator SoloVillageCutsceneRoutine()
        {
            m_character.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Other;
            m_character.Stats.AllowMovement = false;

            CameraManager.Instance.SetCutSceneCamSize();

            System.Action OnDialogueFinish = () =>
            {
                m_character.Stats.AllowMovement = true;
                m_character.Components.DialogueManager.StopAllAudio();
                // A positive room override wins. Example: OverrideCamSize 0 falls back to
                // RegularCamSize, which the camera reaches over 1 second.
                var camSize = GameManager.Instance.CurrentRoom.OverrideCamSize > 0.0f ? GameManager.Instance.CurrentRoom.OverrideCamSize : CameraManager.Instance.RegularCamSize;
                CameraManager.Instance.LerpCamSize(camSize, 1.0f);

                VillageManager.Instance.ConnectDoors();
                DataManager.Instance.VillageData.Save();

                m_character.Components.DialogueManager.StopAllAudio();
                m_character.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.None;
            };
            
            string name = GameManager.Instance.Player.CharacterName.ToString();
            // The dialogue key comes from the Player's name, for example "<name>_escapetower", and
            // not from m_character.
            string[] lines = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(name + "_escapetower");

            yield return m_character.StartCoroutine(m_character.Components.DialogueManager.PlayDialogueRoutine(OnDialogueFinish, m_character.Components.AudioComponents, lines));
        }

        /// <summary>
        /// Plays the same escape dialogue and finish callback as the solo version. It then waits
        /// 0.25 s, locks the player and releases the companions, plays the group dialogue, waits
        /// another 0.25 s, and finally runs DisableOutline.
        /// </summary>
        IEnumerator CompanionVillageCutsceneRoutine()
        {
            m_character.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Other;
            m_character.Stats.AllowMovement = false;

            CameraManager.Instance.SetCutSceneCamSize();

            System.Action OnDialogueFinish = () =>
            {
                m_character.Stats.AllowMovement = true;
                m_character.Components.DialogueManager.StopAllAudio();
                var camSize = GameManager.Instance.CurrentRoom.OverrideCamSize > 0.0f ? GameManager.Instance.CurrentRoom.OverrideCamSize : CameraManager.Instance.RegularCamSize;
                CameraManager.Instance.LerpCamSize(camSize, 1.0f);

                VillageManager.Instance.ConnectDoors();
                DataManager.Instance.VillageData.Save();

                m_character.Components.DialogueManager.StopAllAudio();
                m_character.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.None;
            };

            // For each companion on screen: releases it into the open play area, grants its
            // character-specific bonus, resets stats and the start usable for everyone but Armin,
            // registers it for combat, and spawns gold particles above it.
            System.Action OnCompanionsWalk = () =>
            {
                foreach (Character npc in m_character.Stats.GetOnScreenPlayerGroup())
                {
                    npc.Stats.AllowMovement = true;
                    npc.Stats.WalkBehaviour = WalkBehaviours.OpenPlayArea;
                    npc.Stats.InputAllowed = false;
                    npc.Utilities.AssignSortingLayer(npc.GetComponent<PickupItem>().SortingGroup, "NPCs", npc.GetComponent<PickupItem>().SortingGroup.sortingOrder);
                    // Input returns only once the companion is grounded, the same pattern as in
                    // the teleport callback.
                    UtilityFunctions.WaitUntil(() => { return npc.Utilities.IsGrounded(); }, () =>
                    {
                        npc.Stats.InputAllowed = true;
                    }, npc);

                    // Each named companion gets one reward. Hugo gets 500 gold, plus 10 spawned
                    // coins if PlayerData records at least 3 solo wins for him.
                    switch (npc.CharacterName)
                    {
                        case LocaDatabase.Characters.Matty:
                            npc.Stats.SetCharacterPerkState(Perks.FlyingDart, true);
                            break;
                        case LocaDatabase.Characters.Janina:
                            npc.Stats.SetCharacterPerkState(Perks.GoldenArmGolden, true);
                            break;
                        case LocaDatabase.Characters.Frida:
                            npc.Stats.SetCharacterPerkState(Perks.BannerSupportGoldChance, true);
                            break;
                        case LocaDatabase.Characters.Bojjo:
                            npc.Stats.SetCharacterPerkState(Perks.SuperBomb, true);
                            break;
                        case LocaDatabase.Characters.Snorkel:
                            npc.Stats.SetCharacterPerkState(Perks.OnFullHealthDodgeHits, true);
                            break;
                        case LocaDatabase.Characters.Luggi:
                            npc.Stats.SetCharacterPerkState(Perks.SpearKill10Ammo, true);
                            break;
                        case LocaDatabase.Characters.Hugo:
                            npc.Utilities.ChangeStats(500);
                            if (DataManager.Instance.PlayerData.TimesCharacterWonSolo.TryGetValue(npc.CharacterNameString, out int result))
                            {
                                if(result >= 3)
                                {
                                    // SpawnCoins launches the coins from the Player's position
                                    // toward Hugo, 0.01 s apart, so the last one leaves about 0.09
                                    // s after the first.
                                    npc.Utilities.SpawnCoins(10, npc.transform.position, 0.01f);
                                }
                            }
                            break;
                    }

                    // Armin is excluded from the reset and from the new usable; DisableOutline
                    // handles him separately.
                    if (npc.CharacterName != LocaDatabase.Characters.Armin)
                    {
                        npc.Utilities.ResetGlobalBonus();
                        npc.Utilities.SetMaxHealth(npc.Stats.MaximumHealth);
                        npc.Utilities.RefillHealthImmediately();
                        npc.Stats.Level = 30;
                        npc.StatusEffects.WeirdStatus.ResetFlag();//reset the thing were nisk spawns
                        // Creates the companion's start usable, or the default Special usable when
                        // the start usable cannot be found.
                        UsableDatabase.GetUsableOrReturnDefault(npc.Stats.StartUsable, Enums.UsableType.Special).CreateUsable(npc,  true, false);
                        if (npc.CharacterName == LocaDatabase.Characters.Rasmus)
                        {
                            npc.TryGetComponent(out RasmusSpecialUsable usable);
                            // The Rasmus component is optional, so the chance is set only when
                            // TryGetComponent found it.
                            if(usable != null)
                                usable.AddItemChance = 0.66f;
                        }
                    }

                    // The offset places the particles above and slightly right of the companion.
                    // The copy destroys itself after 6 seconds.
                    Vector3 offset = new Vector3(0.25f, 1.25f, 0f);
                    CombatManager.RegisterCompanion(npc);

                    GameObject particleInstance = GameObject.Instantiate(m_character.Components.ReceiveGoldParticles.gameObject, npc.transform.position + offset, Quaternion.identity);
                    GameObject.Destroy(particleInstance, 6.0f);
                }
            };

            // Runs after the group dialogue. It raises the village's invincible-character maximum
            // and removes the outline from every companion on screen. Armin is unlocked and
            // switched to his solo exit, while the others save their inventory and pick new
            // dialogue. It then raises the companion event, finishes the rescue objective and
            // saves.
            System.Action DisableOutline = ()  =>
            {
                DataManager.Instance.VillageData.IncreaseMaximumInvincibleCharacters();
                foreach (Character npc in m_character.Stats.GetOnScreenPlayerGroup())
                {
                    npc.Components.OutlineSprite.enabled = false;
                    npc.Components.OutlineSprite.material.SetInt(Outline.EnableOutline, 0);
                    if (npc.CharacterName == LocaDatabase.Characters.Armin)
                    {
                        npc.Components.Lock.SetActive(false);
                        npc.Components.PassivePlayerCollider.enabled = false;
                        npc.Components.SoloExitRoutine.enabled = true;
                        npc.Components.CursorOverride.SetActive(true);
                    }
                    else
                    {
                        // A companion that cannot trade items does not show the Thanks dialogue
                        // child.
                        if (!npc.AbleToTradeItems())
                            npc.Components.DialogueManager.SetChildObject(Dialogues.Thanks, false);

                        // The snapshot is taken here, after the perks, gold and usables granted in
                        // OnCompanionsWalk.
                        npc.Utilities.SavePermanentItems();
                        npc.Components.DialogueManager.CheckRandomDialogue();
                    }
                }

                CombatManager.OnPlayerGetsCompanion?.Invoke();
                ObjectivesManager.OnObjectiveFinished(ObjectivesManager.ObjectiveType.RescueCompanions);
                DataManager.Instance.VillageData.Save();

                m_character.Components.DialogueManager.StopAllAudio();
            };

            string name = GameManager.Instance.Player.CharacterName.ToString();
            string[] lines = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(name + "_escapetower");
            // The second set of lines uses the "_escapetower_group" suffix of the same name.
            string[] lines2 = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(name + "_escapetower_group");

            // Yielding on the nested coroutine waits until the first dialogue ends. By then
            // OnDialogueFinish has already restored the player's movement.
            yield return m_character.StartCoroutine(m_character.Components.DialogueManager.PlayDialogueRoutine(OnDialogueFinish, m_character.Components.AudioComponents, lines));

            //wait a little, so that the player dosnt just stand there before the others enter the room
            float time = 0f;
            // Counts frame time until at least 0.25 s has passed; the exact pause depends on frame
            // length.
            while (time < 0.25f)
            {
                time += Time.deltaTime;

                yield return null;
            }

            // Locks the player again after the unlock in OnDialogueFinish, then releases the
            // companions.
            m_character.Stats.AllowMovement = false;
            OnCompanionsWalk?.Invoke();

            // Passes default, a null Action, so nothing extra runs when the group dialogue ends.
            yield return m_character.StartCoroutine(m_character.Components.DialogueManager.PlayDialogueRoutine(default, m_character.Components.AudioComponents, lines2));   
                
            //wait until companions are actually leaving
            time = 0f;
            while (time < 0.25f)
            {
                time += Time.deltaTime;

                yield return null;
            }

            DisableOutline?.Invoke();
        }

        /// <summary>
        /// Builds a dialogue key from the sack's gold. At 20 or more the roll stays 100 and the
        /// result is always "full". Below 20, Random.Range(0, 101) draws 0 to 100, and a roll under
        /// 20 (20 of 101 values) gives "generic". Otherwise 0 gives "empty", 1 to 10 gives "low"
        /// and 11 to 19 gives "rich". Example: 5 gold and a roll of 57 give "goldsack_low".
        /// </summary>
        public string GetGoldsackKey(GoldSack goldSack)
        {
            string goldSackKeyWord = "goldsack_";
            int gold = goldSack.CurrentGold;
            int randomNum = 100;
            if(gold < 20)
            {
                randomNum = Random.Range(0, 101);
            }

            if (randomNum < 20)
            {
                goldSackKeyWord += "generic";
            }
            else if (gold == 0)
            {
                goldSackKeyWord += "empty";
            }
            else if (gold < 11)
            {
                goldSackKeyWord += "low";
            }
            else if (gold < 20)
            {
                goldSackKeyWord += "rich";
            }
            else
            {
                goldSackKeyWord += "full";
            }

            return goldSackKeyWord;
        }

        /// <summary>
        /// Chooses one of three cases for the item in ItemToPickUp. Items whose indicator must not
        /// show wait one frame and then clear the handle. Items without an outline are made
        /// kinematic and lifted over m_waitForPickupIndicatorTime seconds, with the lift capped at
        /// the top of the pickup range box. Outlined items play their outline animation and then
        /// show the outline object.
        /// </summary>
        private IEnumerator WaitForPickupIndicator()
        {
            //stop indicator from displaying for various cases
            //use lastItem, because ItemToPickup might have changed already in some cases
            if (m_character.Stats.ItemToPickUp.GetComponent<Weapon>().IsAlive ||
            m_character.Stats.ItemToPickUp.DroppedByPlayer ||
            m_character.Stats.ItemToPickUp.Rigidbody.bodyType == RigidbodyType2D.Static ||
            m_character.Stats.ItemToPickUp.Rigidbody.bodyType == RigidbodyType2D.Kinematic ||
            m_character.Stats.ItemToPickUp.DroppedAsLoot ||
            m_character.Stats.ItemToPickUp.DisableIndicatorDuringAnimation ||
            m_character.Stats.ItemToPickUp.DisablePickupIndicator)
            {
                // Only this branch clears waitForPickupIndicator, which allows a new indicator
                // routine to start.
                yield return null;
                waitForPickupIndicator = null;
            }
            else if (!m_character.Stats.ItemToPickUp.ShowOutline)
            {
                if (lastItem.GetComponent<Enemy>() != null)
                {
                    lastItem.GetComponent<Enemy>().Components.Shadow.SetStatic();
                }
                if (lastItem.GetComponent<NPC>() != null)
                {
                    lastItem.GetComponent<NPC>().Components.Shadow.SetStatic();
                }
                // Waits until the vertical speed is at most 0.1, so the item has settled before it
                // turns kinematic.
                if (Mathf.Abs(lastItem.Rigidbody.velocity.y) > 0.1f)
                {
                    yield return new WaitUntil(() => Mathf.Abs(lastItem.Rigidbody.velocity.y) <= 0.1f);
                }

                if (!lastItem.IgnoreVelocityResetOnKinematic)
                {
                    lastItem.Rigidbody.velocity = Vector2.zero;
                }
                lastItem.Rigidbody.freezeRotation = true;
                // Once kinematic, physics no longer pulls the item back down while the lerp moves
                // it.
                lastItem.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
                lastItem.Rigidbody.freezeRotation = false;

                // Stores the current layer and order on the item before it may be switched to
                // BeforePlayer. The SortingGroup is used when one exists, otherwise the Renderer.
                lastItem.RenderLayer = (lastItem.SortingGroup != null ? lastItem.SortingGroup.sortingLayerName : lastItem.Renderer.sortingLayerName);
                lastItem.RenderOrder = (lastItem.SortingGroup != null ? lastItem.SortingGroup.sortingOrder : lastItem.Renderer.sortingOrder);

                if (lastItem.AllowRenderLayerChangeOnPickupIndicator)
                {
                    // int.MinValue puts the item behind everything else on the BeforePlayer layer.
                    lastItem.AssignSortingLayer("BeforePlayer", int.MinValue);
                }

                Vector2 liftedPos = m_character.Stats.ItemToPickUp.transform.position;
                Vector2 startPos = liftedPos;
                // The cap checks below compare the sprite's visual center, not its pivot, against
                // the top of the pickup range.
                Vector2 centerOffset = (Vector2)m_character.Stats.ItemToPickUp.Renderer.GetSpriteWorldCenter() - liftedPos;

                liftedPos.y += m_character.Stats.PickupIndicatorHeight;

                // Top = PickupRange y + box size.y. If the lift would carry the center above the
                // top while it starts below, the target is clamped so the center sits exactly at
                // the top. Example: top 3, start center 2, height 1.5 gives a center of 3.5,
                // clamped to 3. An item that already starts above the top is not lifted.
                if (liftedPos.y + centerOffset.y > m_character.Components.PickupRange.transform.position.y + ((BoxCollider2D)m_character.Components.PickupRange).size.y &&
                    startPos.y + centerOffset.y < m_character.Components.PickupRange.transform.position.y + ((BoxCollider2D)m_character.Components.PickupRange).size.y)
                {
                    liftedPos.y = m_character.Components.PickupRange.transform.position.y + ((BoxCollider2D)m_character.Components.PickupRange).size.y - centerOffset.y;
                }
                else if (startPos.y + centerOffset.y > m_character.Components.PickupRange.transform.position.y + ((BoxCollider2D)m_character.Components.PickupRange).size.y)
                {
                    liftedPos.y = startPos.y;
                }

                // A nonzero stored LiftedYPosition replaces the computed target.
                if (lastItem.LiftedYPosition != 0)
                {
                    liftedPos.y = lastItem.LiftedYPosition;
                }

                float t = 0;

                bool playedParticles = false;
                while (t < 1f)
                {
                    // Unity's null check ends the lift if the item is destroyed mid-animation.
                    if (lastItem == null)
                    {
                        break;
                    }
                    // Re-evaluated every frame because the pickup range moves with the character.
                    // The second branch raises the target back to the top when the range has moved
                    // up but the full lift would still reach it.
                    if (liftedPos.y + centerOffset.y > m_character.Components.PickupRange.transform.position.y + ((BoxCollider2D)m_character.Components.PickupRange).size.y &&
                        startPos.y + centerOffset.y < m_character.Components.PickupRange.transform.position.y + ((BoxCollider2D)m_character.Components.PickupRange).size.y)
                    {
                        liftedPos.y = m_character.Components.PickupRange.transform.position.y + ((BoxCollider2D)m_character.Components.PickupRange).size.y - centerOffset.y;
                    }
                    else if (liftedPos.y + centerOffset.y < m_character.Components.PickupRange.transform.position.y + ((BoxCollider2D)m_character.Components.PickupRange).size.y &&
                             startPos.y + m_character.Stats.PickupIndicatorHeight + centerOffset.y >= m_character.Components.PickupRange.transform.position.y + ((BoxCollider2D)m_character.Components.PickupRange).size.y)
                    {
                        liftedPos.y = m_character.Components.PickupRange.transform.position.y + ((BoxCollider2D)m_character.Components.PickupRange).size.y - centerOffset.y;
                    }

                    // targetPos is used only for the debug lines; the item gets the same lerp
                    // value below.
                    Vector2 targetPos = Vector2.Lerp(startPos, liftedPos, t);

                    Debug.DrawLine(targetPos - Vector2.up, targetPos + Vector2.up, Color.yellow);
                    Debug.DrawLine(targetPos - Vector2.right, targetPos + Vector2.right, Color.yellow);
                    Debug.DrawLine(liftedPos - Vector2.up, liftedPos + Vector2.up, Color.magenta);
                    Debug.DrawLine(liftedPos - Vector2.right, liftedPos + Vector2.right, Color.magenta);

                    lastItem.transform.position = Vector2.Lerp(startPos, liftedPos, t);

                    // The particles spawn once, when the lift is three quarters done.
                    if (!playedParticles && t >= 0.75f)
                    {
                        ParticleSystem particles = Object.Instantiate(m_character.Components.ReceiveGoldParticles, lastItem.ImpactFxTarget.position, Quaternion.identity);
                        // Scales the particles by item size, from 0.4 for Tiny to 1.3 for
                        // UltraCrazyMegaBig. Any other size leaves the scale unchanged.
                        switch ((PickupItem.SizeSteps)lastItem.Size)
                        {
                            case PickupItem.SizeSteps.Tiny:
                                particles.transform.localScale *= 0.4f;
                                break;
                            case PickupItem.SizeSteps.Small:
                                particles.transform.localScale *= 0.6f;
                                break;
                            case PickupItem.SizeSteps.Medium:
                                particles.transform.localScale *= 0.8f;
                                break;
                            case PickupItem.SizeSteps.Big:
                                particles.transform.localScale *= 1.0f;
                                break;
                            case PickupItem.SizeSteps.SuperBig:
                                particles.transform.localScale *= 1.2f;
                                break;
                            case PickupItem.SizeSteps.UltraCrazyMegaBig:
                                particles.transform.localScale *= 1.3f;
                                break;
                        }
                        playedParticles = true;
                    }

                    // Dividing by m_waitForPickupIndicatorTime makes the lift last that many
                    // seconds. Example: 0.2 s at 60 fps takes about 12 frames.
                    t += Time.deltaTime / m_waitForPickupIndicatorTime;
                    yield return null;
                }

                if (lastItem != null)
                {
                    // Snaps to the exact target, since the last frame may stop with t just short
                    // of 1.
                    lastItem.transform.position = liftedPos;
                    Debug.DrawLine(liftedPos - Vector2.up, liftedPos + Vector2.up, Color.red, 1f);
                    Debug.DrawLine(liftedPos - Vector2.right, liftedPos + Vector2.right, Color.red, 1f);

                    // Listeners receive the final lifted height.
                    lastItem.OnSelectEvent?.Invoke(liftedPos.y);
                    if (liftedPos.y - startPos.y < m_waitForPickupIndicatorTime)
                    {
                        lastItem.LiftedYPosition = 0;
                    }
                }
            }
            else
            {
                if (lastItem.OutlineAnimation != string.Empty)
                {
                    lastItem.Animator.SetBool(lastItem.OutlineAnimation, true);
                }

                yield return new WaitForSeconds(m_waitForPickupIndicatorTime);
                // ItemToPickUp is checked again after the wait because it may have changed or been
                // cleared.
                if (m_character.Stats.ItemToPickUp != null && m_character.Stats.ItemToPickUp.OutlineObject != null)
                {
                    m_character.Stats.ItemToPickUp.OutlineObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Counts frame time until it exceeds TimeToCloseDialogue, then runs TrackCompanionAction
        /// and clears TalkToCharacter. StopLookAtRoutine can cancel it before then. Because the
        /// yield comes first, the first frame adds no time.
        /// </summary>
        IEnumerator CheckCharacterLookTime()
        {
            lookAtCharacterTime = 0f;
            while (lookAtCharacterTime <= m_character.Stats.TimeToCloseDialogue)
            {
                yield return null;
                lookAtCharacterTime += Time.deltaTime;
            }

            TrackCompanionAction?.Invoke();
            TalkToCharacter = null;
        }

        /// <summary>
        /// Waits until combat ends and then for HealthRegenerationTime. The refill still happens if
        /// combat starts again during that second wait.
        /// </summary>
        private IEnumerator RefillHealth()
        {
            yield return new WaitUntil(() => !CombatManager.InCombat);
            yield return new WaitForSeconds(m_character.Stats.HealthRegenerationTime);
            RefillHealthImmediately();
        }

        /// <summary>
        /// Removes gold in a fixed order: a loose coin in the main hand (it counts as 1) or the
        /// main-hand sack, then the second hand the same way, then the carried gold sack. Example:
        /// removing 5 with a coin in hand, a 3-gold second-hand sack and a 10-gold carried sack
        /// takes 1 + 3 + 1. A request larger than CurrentGoldCount removes nothing.
        /// </summary>
        public void RemoveCoins(int amount)
        {
            if (amount > m_character.Stats.CurrentGoldCount())
            {
                DebugX.LogWarning("NOT ENOUGH COINS! Be sure to check Character.Stats.CurrentGoldCount before removing coins!");
                return;
            }

            int removeAmount = amount;

            if (m_character.Stats.HasWeapon)
            {
                if (m_character.Stats.CurrentWeapon.CompareTag("Coin") && removeAmount > 0)
                {
                    var weapon = m_character.Stats.CurrentWeapon;
                    // The coin is unequipped before it is destroyed, so Stats no longer refers to
                    // it.
                    m_character.Actions.EquipWeapon(null, false, true);
                    Object.Destroy(weapon.gameObject);
                    removeAmount -= 1;
                }
                else if (m_character.Stats.CurrentWeapon.TryGetComponent(out GoldSack mainGoldSack) && removeAmount > 0)
                {
                    // Never takes more than the sack holds; the rest carries on to the next
                    // source.
                    int mainRemoveAmount = Mathf.Min(mainGoldSack.CurrentGold, removeAmount);
                    mainGoldSack.RemoveCoin(mainRemoveAmount);
                    removeAmount -= mainRemoveAmount;
                }
            }

            if (m_character.Stats.HasSecondItem && removeAmount > 0)
            {
                if (m_character.Stats.ItemInSecondHand.CompareTag("Coin"))
                {
                    var item = m_character.Stats.ItemInSecondHand;
                    m_character.Actions.DropItemInBackHand();
                    Object.Destroy(item.gameObject);
                    removeAmount -= 1;
                }
                else if (m_character.Stats.ItemInSecondHand.TryGetComponent(out GoldSack secondGoldSack) && removeAmount > 0)
                {
                    int secondRemoveAmount = Mathf.Min(secondGoldSack.CurrentGold, removeAmount);
                    secondGoldSack.RemoveCoin(secondRemoveAmount);
                    removeAmount -= secondRemoveAmount;
                }
            }

            if (m_character.Stats.CurrentGoldSack && removeAmount > 0)
            {
                int remove = Mathf.Min(m_character.Stats.CurrentGoldSack.CurrentGold, removeAmount);
                 m_character.Stats.CurrentGoldSack.RemoveCoin(remove);
                // Refreshes the sack sprite to match the new gold count.
                m_character.Components.Animator.ChangeGoldSackSprite(m_character.Stats.CurrentGoldSack.CurrentGold);
            }
        }

        /// <summary>
        /// When a duration is given, it replaces delay with duration / amount. Coin i spawns after
        /// delay * i. Example: 10 coins over 2 s spawn 0.2 s apart, the last at 1.8 s.
        /// </summary>
        public void SpawnCoins(int amount, Vector3 target, float delay, float duration = -1)
        {
            if(duration != -1)
            {
                delay = duration / amount;
            }
            void Spawn()
            {
                // Coins always come from 0.5 above the Player, not from m_character, and become
                // children of the current room.
                var coin = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem("GoldCoin"), GameManager.Instance.Player.transform.position + (Vector3.up * 0.5f), Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                coin.DisablePickupIndicator = true;
                coin.EnablePickup = false;
                coin.Renderer.sortingLayerName = "BeforePlayer";
                // The distance is clamped to 1–3 and mapped to 0–1, and the launch angle lerps
                // from 85° to 45°. Example: a distance of 2 gives 0.5, so 65°.
                float clampedDistanceRatio = ((Mathf.Clamp(UtilityFunctions.GetDistance((Vector2)GameManager.Instance.Player.transform.position, (Vector2)target), 1.0f, 3.0f)) - 1.0f) / 2f;
                float lerpAngle = Mathf.Lerp(85f, 45f, clampedDistanceRatio);

                coin.GravityCollider.excludeLayers = LayerMask.NameToLayer("Everything");
                coin.Rigidbody.velocity = GameManager.Instance.Player.Utilities.CheckVelocityToPosition(coin.transform.position, target, lerpAngle);
                coin.Rigidbody.AddTorque(10f);
            }

            for (int i = 0; i < amount; i++)
            {
                // The spawn coroutines run on m_character, so deactivating it stops the coins
                // still waiting to spawn.
                m_character.StartCoroutine(UtilityFunctions.Wait(delay * i, Spawn));
            }

        }

        /// <summary>
        /// When set, GetPlayerInventory records these items in place of the live main-hand and
        /// second-hand items.
        /// </summary>
        public PickupItem WeaponFrontTemp { get => m_weaponFrontTemp; set => m_weaponFrontTemp = value; }
        public PickupItem WeaponBackTemp { get => m_weaponBackTemp; set => m_weaponBackTemp = value; }
        public WalkBehaviours OverridingWalkOrders { get; set; }
        public bool RestoreVelocity { get; set; }
        public Vector2 LinearSpeed { get; set; }
        public bool MovingLeft => LastDirection.x < 0;
        public float TargetFollowerPosition => m_character.transform.position.x;
        /// <summary>
        /// Set only by SavePermanentItems.
        /// </summary>
        public PlayerInventory PermanentItems { get; private set; }

        /// <summary>
        /// Looks up random dialogue keys of the form "&lt;CharacterName&gt;_&lt;suffix&gt;".
        /// </summary>
        public string[] AdditionalDialogueEntries(Character character, string suffix) => GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{character.CharacterName}_{suffix}");
        public void SetMaxHealth(int maxHealth) => m_character.Stats.MaximumHealth = maxHealth;
        public void ResetGlobalBonus() => m_character.Stats.RemoveAllMultipliers();
        public void ChangeStats(int gold) => m_character.Stats.Gold += gold;
        public void SavePermanentItems() => PermanentItems = GetPlayerInventory();

        public void ResetValuesToDefaults()
        {
            m_character.Components.Rigidbody.simulated = true;
            m_character.Components.Collider.enabled = true;
            m_character.Components.Animator.StopDelayedMovementAnimations = false;
        }

        /// <summary>
        /// Fills one ItemData per slot. Empty slots keep a fresh ItemData. Value holds the armor
        /// value, the sack's gold or 1/0 for a usable lamp, and BonusValue holds a hive's bee
        /// count. Item status enums are stored as ints.
        /// </summary>
        public PlayerInventory GetPlayerInventory()
        {
            DebugX.Log("Get Player Inventory");
            ItemData mainData = new ItemData();
            ItemData secondData = new ItemData();
            ItemData armorData = new ItemData();
            ItemData helmetData = new ItemData();

            var preferredHairStyle = 0;
            bool goldsAck = false;
            int goldAmount = 0;
            List<WanstTooth> teeth;
            List<int> currentStatus = new List<int>();

            if (m_character.Stats.HasWeapon || m_weaponFrontTemp != null)
            {
                // A temporary front weapon takes precedence over the equipped one.
                PickupItem mainItem = m_weaponFrontTemp == null ? m_character.Stats.WeaponItem : m_weaponFrontTemp;
                DebugX.Log("Getting Main: " + mainItem.ItemName);
                mainData.ID = mainItem.ItemID;
                if (mainItem.TryGetComponent(out Armor mainArmor))
                {
                    mainData.Value = mainArmor.CurrentArmorValue;
                }
                else if (mainItem.TryGetComponent(out Helmet mainHelmet))
                {
                    mainData.Value = mainHelmet.CurrentArmorValue;
                }
                else if(mainItem.TryGetComponent(out GoldSack goldSack))
                {
                    mainData.Value = goldSack.CurrentGold;
                }
                else if(mainItem.TryGetComponent(out MagicLampSpecialItem mainLamp))
                {
                    mainData.Value = mainLamp.Usable ? 1 : 0;
                }

                // The bee count is recorded alongside any Value set above, because this check is
                // separate from the else-if chain.
                if (mainItem.GetComponentInChildren<HiveSpecialItem>() != null)
                {
                    mainData.BonusValue = mainItem.GetComponentInChildren<HiveSpecialItem>().BeeCount;
                }
                mainData.PriceTag = mainItem.HasPriceTag;
                mainData.Status = new List<int>();
                foreach (var status in mainItem.ItemWeapon.CurrentStatus)
                {
                    mainData.Status.Add((int)status);
                }
            }

            if (m_character.Stats.ItemInSecondHand != null || m_weaponBackTemp != null)
            {
                PickupItem secondItem = m_weaponBackTemp == null ? m_character.Stats.ItemInSecondHand : m_weaponBackTemp;
                DebugX.Log("Getting Second: " + secondItem.ItemName);
                secondData.ID = secondItem.ItemID;
                if (secondItem.TryGetComponent(out Armor mainArmor))
                {
                    secondData.Value = mainArmor.CurrentArmorValue;
                }
                else if (secondItem.TryGetComponent(out Helmet mainHelmet))
                {
                    secondData.Value = mainHelmet.CurrentArmorValue;
                }
                else if (secondItem.TryGetComponent(out GoldSack goldSack))
                {
                    secondData.Value = goldSack.CurrentGold;
                }
                else if (secondItem.TryGetComponent(out MagicLampSpecialItem secondLamp))
                {
                    secondData.Value = secondLamp.Usable ? 1 : 0;
                }

                if (secondItem.GetComponentInChildren<HiveSpecialItem>() != null)
                {
                    secondData.BonusValue = secondItem.GetComponentInChildren<HiveSpecialItem>().BeeCount;
                }
                secondData.PriceTag = secondItem.HasPriceTag;
                secondData.Status = new List<int>();
                foreach (var status in secondItem.ItemWeapon.CurrentStatus)
                {
                    secondData.Status.Add((int)status);
                }
            }
            if (m_character.Stats.HasArmor)
            {
               
                armorData.ID = m_character.Stats.ArmorItem.ItemID;
                // The armor value is read from the live armor instance rather than from the item.
                armorData.Value = m_character.Stats.CurrentArmorInstance.CurrentArmorValue;
                DebugX.Log("Getting Armor: " + m_character.Stats.ArmorItem.ItemName);

                armorData.PriceTag = m_character.Stats.ArmorItem.HasPriceTag;
                armorData.Status = new List<int>();
                foreach (var status in m_character.Stats.ArmorItem.ItemWeapon.CurrentStatus)
                {
                    armorData.Status.Add((int)status);
                }
            }

            if (m_character.Stats.HasHelmet)
            {
                helmetData.ID = m_character.Stats.HelmetItem.ItemID;
                helmetData.Value = m_character.Stats.CurrentHelmetInstance.CurrentArmorValue;
                DebugX.Log("Getting Helmet: " + m_character.Stats.HelmetItem.ItemName);

                helmetData.PriceTag = m_character.Stats.HelmetItem.HasPriceTag;
                helmetData.Status = new List<int>();
                foreach (var status in m_character.Stats.HelmetItem.ItemWeapon.CurrentStatus)
                {
                    helmetData.Status.Add((int)status);
                }

                if (m_character.Stats.HelmetItem.GetComponentInChildren<HiveSpecialItem>() != null)
                {
                    helmetData.BonusValue = m_character.Stats.HelmetItem.GetComponentInChildren<HiveSpecialItem>().BeeCount;
                }
            }

            // The carried gold sack is stored as a flag plus its gold, not as an ItemData.
            if (m_character.Stats.CurrentGoldSack != null)
            {
                goldsAck = true;
                goldAmount = m_character.Stats.CurrentGoldSack.CurrentGold;
            }
            preferredHairStyle = m_character.Stats.PreferredHairStyle;
            teeth = m_character.Stats.TeethInventory;

            // Only Drunk, Weird, Gold, Poisoned, Fast and Strong are kept, and only when their
            // duration is 0; every other status is dropped.
            foreach (var status in m_character.StatusEffects.CurrentStatus)
            {
                switch (status)
                {
                    case Status.Drunk:
                        if(m_character.StatusEffects.DrunkStatus.duration == 0)
                            currentStatus.Add((int)status);
                        break;
                    case Status.Weird:
                        if (m_character.StatusEffects.WeirdStatus.duration == 0)
                            currentStatus.Add((int)status);
                        break;
                    case Status.Gold:
                        if (m_character.StatusEffects.GoldStatus.duration == 0)
                            currentStatus.Add((int)status);
                        break;
                    case Status.Poisoned:
                        if (m_character.StatusEffects.PoisonStatus.duration == 0)
                            currentStatus.Add((int)status);
                        break;
                    case Status.Fast:
                        if (m_character.StatusEffects.FastStatus.duration == 0)
                            currentStatus.Add((int)status);
                        break;
                    case Status.Strong:
                        if (m_character.StatusEffects.StrongStatus.duration == 0)
                            currentStatus.Add((int)status);
                        break;
                }
            }

            PlayerInventory playerInventory = new PlayerInventory() { MainData = mainData, SecondData = secondData, ArmorData = armorData, HelmetData = helmetData, HairStyle = preferredHairStyle, GoldSack = goldsAck, Gold = goldAmount, Teeth = teeth, Status = currentStatus};
            return playerInventory;
        }
    }
}
