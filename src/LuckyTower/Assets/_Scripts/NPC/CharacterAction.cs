/*
 * Runs an NPC's scripted behaviour: it sets and changes movement targets, pauses and resumes
 * following the player, turns a companion hostile, manages player-group membership, handles gold
 * going in and out, and plays door-traversal coroutines. Most methods share state through
 * m_character.Stats (target position and layer, walk behaviour, gold count, loyalty, entered door
 * ids), which other per-frame movement and animation code then reads. Several flows run as
 * coroutines started on the character or on GameManager and finish through events such as
 * OnTargetReached, OnDestroy and OnPickup. MoveTo must set an active target before
 * ChangeMovementTarget can change it, and EnterRoom records a door id that WaitForNPCEnterDoor
 * later consumes.
 */
using DG.Tweening;
using LuckyTower.Combat;
using LuckyTower.LevelLayers;
using LuckyTower.RoomGeneration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Try to keep all other functions in this class private or protected
    /// </summary>
    public partial class CharacterAction
    {
        #region Public Methods
        /// <summary>
        /// Rewrites the target of a movement that MoveTo already started. It does not touch
        /// HasMovementTarget or WalkBehaviour, so the walk behaviour chosen by MoveTo stays in
        /// force. The waitForHammerguy flag marks a call coming from the m_hammerGuyLayerChange
        /// listener; that listener is removed whether or not a target was active, so it fires at
        /// most once.
        /// </summary>
        public void ChangeMovementTarget(float target, int layer, string animation, bool waitForHammerguy = false, float offsetTargetFromCurrentPos = 0)
        {
            // With no active target the new values would never be read. For the listener path the
            // call just unsubscribes and returns quietly; any other caller gets an error log.
            if (!m_character.Stats.HasMovementTarget)
            {
                if (waitForHammerguy)
                    m_character.Stats.LayerChangedEvent.RemoveListener(m_hammerGuyLayerChange);
                else
                    DebugX.LogError("You were trying to change the movement target of " + m_character.name + ", while there was no active movement target, the values will not take effect");

                return;
            }

            // A nonzero offset overrides the target argument and is measured from the current x.
            // For example, a character at x = 4 with offset -2 gets target 2 and the passed target
            // is ignored. An offset of exactly 0 means the absolute target is used.
            if (offsetTargetFromCurrentPos == 0)
                m_character.Stats.TargetPosition = target;
            else
                m_character.Stats.TargetPosition = m_character.transform.position.x + offsetTargetFromCurrentPos;

            m_character.Stats.TargetLayer = layer;
            m_character.Stats.TargetAnimation = animation;

            if (waitForHammerguy)
            {
                DebugX.Log("set target to pos: " + m_character.Stats.TargetPosition + " (" + offsetTargetFromCurrentPos + ") layer: " + m_character.Stats.TargetLayer + ", evaded hammerguy successfully", DebugX.Team.Braretra);
                m_character.Stats.LayerChangedEvent.RemoveListener(m_hammerGuyLayerChange);
            }

            // The debug marker is refreshed so it shows the new target rather than the one MoveTo
            // placed.
            if (GameManager.Instance.EnableDebugKeys)
                m_character.Components.SetMarker();
        }

        /// <summary>
        /// Wait for the player to catch up to this character
        /// </summary>
        public Action WaitForPlayerUntil(Transform waitAtPosition = null)
        {
            // The follow state is captured before Stay() runs, so the restore action puts back the
            // state from before the wait and not the state Stay leaves behind.
            bool wasFollowing = m_character.Stats.Following;

            Action waitEndAction = null;
            // The variable is declared as null first so the lambda can refer to itself. Invoking
            // the returned action resumes Follow() if the character was following and otherwise
            // calls Stay() again.
            waitEndAction = delegate
            {
                if (wasFollowing)
                    Follow();
                else
                    Stay();
                OnDestroy -= delegate { waitEndAction(); };
            };
            // Subscribing to OnDestroy makes the restore also run when that event fires, even if
            // the caller never invokes the returned action.
            OnDestroy += delegate { waitEndAction(); };

            Stay();

            // The optional wait point is always on the character's current layer, so only its x
            // position is used.
            if (waitAtPosition != null)
                MoveTo(waitAtPosition.position.x, m_character.Stats.CurrentLayer, WalkBehaviours.MoveToPlayer);

            // WaitingForPlayer is only raised when the character was following before the wait; a
            // character that was already staying just stays.
            if (wasFollowing)
                m_character.Stats.WaitingForPlayer = true;

            return waitEndAction;
        }

        /// <summary>
        /// Wait for the player to catch up to this character
        /// </summary>
        public void WaitForPlayerUntil<T>(ref Action<T> untilAction, Func<T> invokePredicate = null, Transform waitAtPosition = null)
        {
            // Does the same as the non-generic overload, but instead of returning the restore
            // action it subscribes that action to the caller's delegate through the ref parameter.
            // The caller's own event then ends the wait, and its T argument is ignored by the
            // restore.
            bool wasFollowing = m_character.Stats.Following;

            Action<T> waitEndAction = null;
            waitEndAction = delegate (T t)
            {
                if (wasFollowing)
                    Follow();
                else
                    Stay();
                OnDestroy -= delegate { waitEndAction(default); };
            };
            // When OnDestroy fires, the restore is invoked with default(T) because there is no
            // real event payload at that point.
            OnDestroy += delegate { waitEndAction(default); };

            Stay();

            if (waitAtPosition != null)
                MoveTo(waitAtPosition.position.x, m_character.Stats.CurrentLayer, WalkBehaviours.MoveToPlayer);

            if (wasFollowing)
                m_character.Stats.WaitingForPlayer = true;

            // Because untilAction is passed by ref, the += changes the caller's field or variable
            // itself and not a copy of it.
            untilAction += waitEndAction;
        }

        /// <summary>
        /// Character gets evil and loses his/her loyality 
        /// </summary>
        public void TurnEvil(bool onStart = false)
        {
            // Leaving the player group comes first, so the companion list is reordered and any
            // comment handlers are removed before the character becomes an enemy. The GameObject
            // layer set next and the PickupItem layer set below use the same value and must be
            // kept in step.
            RemoveFromPlayerGroup();

            m_character.gameObject.layer = 13;

            // The !Evil guard means the weapon is retargeted and the drop and pickup handlers are
            // added only on the first switch to evil, so calling TurnEvil again does not stack
            // duplicate closures on OnDrop and OnPickup.
            if (m_character.Stats.CurrentWeapon != null && !m_character.Stats.Evil)
            {
                // The original mask is captured before SetTargetLayer overwrites it. Dropping the
                // weapon later gives the dropped item that mask back, and picking a weapon up
                // again points it at WeaponLayer.
                LayerMask originalLayerMask = m_character.Stats.CurrentWeapon.TargetLayerMask;
                m_character.Stats.CurrentWeapon.SetTargetLayer(m_character.Components.WeaponLayer);
                Action<PickupItem> evilDropClosure = (x => x.ItemWeapon.SetTargetLayer(originalLayerMask));
                Action evilPickupClosure = (() =>
                {
                    m_character.Stats.CurrentWeapon.SetTargetLayer(m_character.Components.WeaponLayer);
                });
                m_character.Actions.OnDrop += evilDropClosure;
                m_character.Actions.OnPickup += evilPickupClosure;
            }

            // Hostility forces a fixed speed of 2.0, removes invulnerability and clears every stat
            // multiplier the companion had gathered.
            m_character.Stats.Evil = true;
            m_character.Stats.MovementSpeed = 2.0f;
            m_character.Stats.IsInvulnerable = false;
            m_character.Stats.RemoveAllMultipliers();
            m_character.GetComponent<PickupItem>().Layer = 13;

            // If the player is wielding this character as a weapon, or the character is in the
            // PickedUp walk state, the player's hands are freed at once so the player does not
            // keep carrying a hostile.
            if (Player.CurrentPlayer.Stats.CurrentWeapon == m_character.GetComponent<Weapon>() || m_character.Stats.WalkBehaviour == WalkBehaviours.PickedUp)
            {
                Player.CurrentPlayer.Actions.SetWeaponFreeImmediately();
            }

            // Registering with CombatManager and reparenting under the current room ties the new
            // enemy to this room instead of to whatever parent it had as a companion.
            CombatManager.AddEnemy(m_character);
            m_character.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
            // When the turn happens at start, input is blocked for 3 seconds; after that input is
            // allowed again and the character is set to MoveToPlayer.
            if (onStart)
            {
                m_character.Stats.InputAllowed = false;
                m_character.StartCoroutine(UtilityFunctions.Wait(3f, () => { DebugX.Log("allowing evil wanst input again " + m_character.Stats.InputAllowed); m_character.Stats.InputAllowed = true; m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer; }));
            }
        }

        /// <summary>
        /// Adds character to Players characternames and companions, add color circle, basically makes him/her stop following 
        /// </summary>
        public void AddToPlayerGroup()
        {
            // Registers the character with the player's group and switches it to MoveToPlayer so
            // it heads toward the player.
            Player.CurrentPlayer.Stats.AddNPCToPlayerGroup(m_character, true);
            m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
        }

        /// <summary>
        /// Removes the character from the Players list, after that the character will be set to patrol
        /// </summary>
        public void RemoveFromPlayerGroup()
        {
            // For this one named character, the potion and kitchen comment handlers are
            // unsubscribed from the player's events and then nulled. A new subscription therefore
            // starts clean, and a departed character cannot comment again.
            if (m_character.CharacterName == LocaDatabase.Characters.Alva)
            {
                if (Player.CurrentPlayer)
                {
                    Player.CurrentPlayer.Actions.OnPickup -= m_commentPotionAction;
                    Player.CurrentPlayer.Actions.OnEnterDoor -= m_commentKitchenAction;
                }
                m_commentPotionAction = null;
                m_commentKitchenAction = null;
            }
            Player.CurrentPlayer.Stats.RemoveNPCFromPlayerGroup(m_character);
            // A character that is currently picked up keeps that state; only free characters are
            // sent back to Patrol.
            if (m_character.Stats.WalkBehaviour != WalkBehaviours.PickedUp)
                m_character.Stats.WalkBehaviour = WalkBehaviours.Patrol;

            // Reordering runs only when at least one group member is left to reorder.
            if (Player.CurrentPlayer.Stats.PlayerGroupCount() > 0)
            {
                ReorderGroup();
            }
        }

        /// <summary>
        /// Used only in HUB rooms. It freezes the player, sends this character to the first exit
        /// door that has a trigger owner, and starts a 10-second fallback in case the door is never
        /// reached. First() throws if no exit door has a trigger owner, so one must exist when this
        /// is called in a HUB.
        /// </summary>
        public void WalkToCorrectDoor()
        {
            if (!GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.HUB))
                return;

            Player.CurrentPlayer.Stats.AllowMovement = false;
            var doorList = GameManager.Instance.CurrentRoom.ExitDoors.OfType<Door>().ToList();
            Door currentDoor = (doorList.First(x => x.HasTriggerOwner())).GetComponent<Door>();
            MoveTo(currentDoor.transform.position.x, currentDoor.OwnLayer, WalkBehaviours.MoveToPlayer);
            // The player is walked to the door too only when more than 1.5 units away from it.
            // DelayedMoveTo holds the player until this character has gone ahead.
            if (Mathf.Abs(Player.CurrentPlayer.transform.position.x - currentDoor.transform.position.x) > 1.5f)
            {
                Player.CurrentPlayer.StartCoroutine(Player.CurrentPlayer.Actions.DelayedMoveTo(currentDoor.transform.position.x, currentDoor.OwnLayer, m_character));
            }
            // If the door is not reached within 10 seconds, the companion's dialogue trigger is
            // cancelled, a fixed fallback line plays and the player may move again.
            Coroutine fallback = m_character.StartCoroutine(UtilityFunctions.Wait(10, () =>
            {
                m_character.Components.DialogueTrigger.CancelThis();
                Player.CurrentPlayer.Components.DialogueManager.StartCoroutine(
                    Player.CurrentPlayer.Components.DialogueManager.PlayDialogueRoutine(null, m_character.Components.AudioComponents, new string[] { "wanst_sobu_correctdoor_sceptical_bummed_4_1" }));
                Player.CurrentPlayer.Stats.AllowMovement = true;
            }));
            // Reaching the door stops the fallback and starts the door dialogue. Setting
            // OnTargetReached to null afterwards clears every subscriber, this handler included,
            // so it runs only once.
            m_character.Utilities.OnTargetReached += delegate {
                m_character.StopCoroutine(fallback);
                (m_character.Components.DialogueTrigger as CompanionDialogueTrigger).WaitAtDoorDialogue(m_character);
                m_character.Utilities.OnTargetReached = null;
            };
        }

        /// <summary>
        /// Enter the door, if the player has no filled hammer, he checks if the player actually entered the door, so he follows
        /// </summary>
        public void EnterRoom(GameObject doorObject)
        {
            // Nothing happens while the player is holding this character as a weapon. Otherwise
            // the door's instance id is recorded and WaitForNPCEnterDoor later checks for it and
            // removes it.
            if (Player.CurrentPlayer.Stats.CurrentWeapon != m_character.GetComponent<Weapon>())
            {
                m_character.Stats.EnteredDoors.Add(doorObject.GetInstanceID());

                m_character.StartCoroutine(WaitForNPCEnterDoor(doorObject.transform.position.x, LayerManager.GetOwnLayerWithPosition(doorObject), doorObject));
            }
        }

        /// <summary>
        /// Gives gold
        /// </summary>
        public void AddGold(bool addedBySelf = false)
        {
            // While the rejection window is open, gold from the player is refused and the coin is
            // thrown back out; addedBySelf skips the refusal. The refusal also disables TakeGold
            // for one second through TakeGoldCooldown.
            if (m_rejectGold && !addedBySelf)
            {
                string[] dialogKeysRejectGold = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                                                $"{m_character.CharacterName}_rejectgold_{m_character.Stats.GetLoyalityLevel()}");
                GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(null, m_character.Components.AudioComponents,
                                                                                    dialogKeysRejectGold, false, false, false, true);
                Debug.Log(m_character.name + " says something negative since he/she rejects gold at the moment");

                // The throw direction is a random blend between (2·dir, 4) and (dir, 4), where dir
                // is the player's last horizontal direction. For example, dir = 1 and a random
                // value of 0.5 give (1.5, 4): always 4 upward and between one and two times dir
                // sideways.
                m_dropForceDirection = Vector2.Lerp(new Vector2(Player.CurrentPlayer.Utilities.LastDirection.x * 2f, 4f),
                                                    new Vector2(Player.CurrentPlayer.Utilities.LastDirection.x, 4f), UnityEngine.Random.value);
                m_character.Stats.TakeGold = false;
                m_character.StartCoroutine(TakeGoldCooldown());
                // The coin starts with the character's velocity. The impulse is the direction
                // times the coin's mass, so the change in velocity equals the direction vector
                // whatever the mass. Spin is a random 0.5 to 1 share of MaxItemDropRotationForce.
                m_coin = GameObject.Instantiate(m_character.Components.GoldCoin, m_character.transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform).GetComponent<Rigidbody2D>();
                m_coin.velocity = m_character.Components.Rigidbody.velocity;
                m_coin.AddForce(m_dropForceDirection * m_coin.mass, ForceMode2D.Impulse);
                m_coin.AddTorque(UnityEngine.Random.Range(0.5f, 1.0f) * m_character.Components.MaxItemDropRotationForce * m_coin.mass);
            }
            else
            {
                // StartGold holds the current coin count. When it reaches MaxGold the give-gold
                // area is switched off so no more coins can be offered; RemoveGold switches it on
                // again.
                m_character.Stats.StartGold++;
                if (m_character.Stats.StartGold >= m_character.Stats.MaxGold)
                    m_character.Components.GiveGoldArea.gameObject.SetActive(false);
                m_character.Components.Animator.ChangeGoldSackSprite(m_character.Stats.StartGold);
                m_character.Sounds.PlaySound(SoundEffects.AddGold);
                OnReceiveGold?.Invoke();
                string[] dialogKeysTakeGold = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                                                $"{m_character.CharacterName}_takegold_{m_character.Stats.GetLoyalityLevel()}");
                GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(null, m_character.Components.AudioComponents,
                                                                                    dialogKeysTakeGold, false, false, false, true);

                if (m_character.Components.ReceiveGoldParticles != null)
                    GameObject.Instantiate(m_character.Components.ReceiveGoldParticles, (Vector2)m_character.transform.position + m_character.Components.HelmetParticlesOffset, Quaternion.identity, m_character.transform);

                // Gold raises loyalty by one for every third accepted coin, and only while loyalty
                // is below MaxLoyalityFromGold. The counter goes 0 → 1 → 2, and on the third coin
                // 2 + 1 == 3 raises loyalty and resets the counter. At the cap the counter stops
                // advancing.
                if (m_character.Stats.Loyality < m_character.Stats.MaxLoyalityFromGold)
                {
                    if (m_addCoinCount + 1 == 3)
                    {
                        m_character.Stats.Loyality++;
                        m_addCoinCount = 0;
                    }
                    else
                        m_addCoinCount++;
                }

            }
        }

        /// <summary>
        /// Removes gold, throws the coin
        /// </summary>
        public void RemoveGold(bool looted)
        {
            // Being looted while alive costs one loyalty point. That happens before the
            // empty-purse check, so the penalty applies even with no gold. Falling below
            // RejectGoldAtLoyality opens a rejection window that closes after RejectGoldDuration.
            if (looted && m_character.Stats.Health > 0)
            {
                m_character.Stats.Loyality--;
                if (m_character.Stats.Loyality < m_character.Stats.RejectGoldAtLoyality)
                {
                    m_rejectGold = true;
                    m_character.StartCoroutine(RejectGold());
                }
                // No looted line plays at the Postal loyalty level; the loyalty loss still
                // happens.
                if (m_character.Stats.GetLoyalityLevel() != CharacterStats.LoyalityLevel.Postal)
                {
                    string[] dialogKeysLooted = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                                                $"{m_character.CharacterName}_looted_{m_character.Stats.GetLoyalityLevel()}");
                    GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(null, m_character.Components.AudioComponents,
                                                                                        dialogKeysLooted, false, false, false, true);
                }
                Debug.Log(m_character.name + " says something negative since he/she was looted");
            }

            if (m_character.Stats.StartGold <= 0)
                return;

            m_character.Stats.StartGold--;
            // Below the maximum again, so the give-gold area is shown once more if AddGold had
            // hidden it.
            if (!m_character.Components.GiveGoldArea.gameObject.activeSelf)
                m_character.Components.GiveGoldArea.gameObject.SetActive(true);
            m_character.Components.Animator.ChangeGoldSackSprite(m_character.Stats.StartGold);

            m_dropForceDirection = Vector2.Lerp(new Vector2(Player.CurrentPlayer.Utilities.LastDirection.x * 2f, 4f),
                                                new Vector2(Player.CurrentPlayer.Utilities.LastDirection.x, 4f), UnityEngine.Random.value);
            // Only a living character gets the one-second TakeGold cooldown; a dead one still
            // drops the coin.
            if (m_character.Stats.Health > 0)
            {
                m_character.Stats.TakeGold = false;
                m_character.StartCoroutine(TakeGoldCooldown());
            }
            m_coin = GameObject.Instantiate(m_character.Components.GoldCoin, m_character.transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform).GetComponent<Rigidbody2D>();
            m_coin.velocity = m_character.Components.Rigidbody.velocity;
            m_coin.AddForce(m_dropForceDirection * m_coin.mass, ForceMode2D.Impulse);
            m_coin.AddTorque(UnityEngine.Random.Range(0.5f, 1.0f) * m_character.Components.MaxItemDropRotationForce * m_coin.mass);
        }

        /// <summary>
        /// Drops multiple coins, goes through the gold counter and removes gold
        /// </summary>
        public void DropAllGold(bool looted)
        {
            // A living character loses its coins one RemoveGold call at a time, so with looted set
            // every coin carries its own loyalty penalty. For example, three coins looted lower
            // loyalty by 3 and may open the rejection window.
            if (m_character.Stats.Health > 0)
            {
                while (m_character.Stats.StartGold > 0)
                    RemoveGold(looted);
            }
            else // dead dudes / no longer tracked for removing gold
            {
                // Dead characters skip RemoveGold and its loyalty and dialogue logic. They just
                // spawn one coin per remaining gold with the same random throw.
                for (int i = m_character.Stats.StartGold; i > 0; i--)
                {
                    m_dropForceDirection = Vector2.Lerp(new Vector2(Player.CurrentPlayer.Utilities.LastDirection.x * 2f, 4f),
                                                    new Vector2(Player.CurrentPlayer.Utilities.LastDirection.x, 4f), UnityEngine.Random.value);
                    if (m_character.Stats.Health > 0)
                    {
                        m_character.Stats.TakeGold = false;
                        if (m_character.gameObject.activeSelf)
                            m_character.StartCoroutine(TakeGoldCooldown());
                    }
                    // m_dropInPlayerRoom picks the parent of the coins: the player's current room,
                    // or the room object the dead character sits under.
                    m_coin = GameObject.Instantiate(m_character.Components.GoldCoin, m_character.transform.position, Quaternion.identity, m_dropInPlayerRoom ? GameManager.Instance.CurrentRoom.transform : m_character.transform.parent).GetComponent<Rigidbody2D>();
                    m_coin.velocity = m_character.Components.Rigidbody.velocity;
                    m_coin.AddForce(m_dropForceDirection * m_coin.mass, ForceMode2D.Impulse);
                    m_coin.AddTorque(UnityEngine.Random.Range(0.5f, 1.0f) * m_character.Components.MaxItemDropRotationForce * m_coin.mass);
                }

                // The count and the sack sprite are reset once after the loop instead of once per
                // coin.
                m_character.Stats.StartGold = 0;
                m_character.Components.Animator.ChangeGoldSackSprite(m_character.Stats.StartGold);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Speaks only while the player holds a potion. The dialogue key combines this character's
        /// name, the held item's name and the current loyalty level, and the current dialogue is
        /// reset when the line ends.
        /// </summary>
        private void CommentOnPotion()
        {
            if (Player.CurrentPlayer.Stats.CurrentWeaponType != WeaponType.Potion)
                return;

            string[] comment_potion = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                    $"{m_character.CharacterName}_comment_{Player.CurrentPlayer.Stats.CurrentWeapon.Item.ItemName}_{m_character.Stats.GetLoyalityLevel()}");
            GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(() => GameManager.Instance.Player.Components.DialogueManager.ResetCurrentDialogue(), m_character.Components.AudioComponents, comment_potion);
        }

        /// <summary>
        /// Speaks at most once per character. The flag is set only when PlayDialogue reports that
        /// the line started, so a refused line is tried again at the next door into a Cauldron
        /// room.
        /// </summary>
        private void CommentOnWitchKitchen(Door target)
        {
            if (m_witchKitchenComment)
                return;
            if (target.TargetDoor != null && target.TargetRoom.RoomType.HasFlag(RoomType.Cauldron))
            {
                string[] comment = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                    $"{m_character.CharacterName}_enter_kitchen_{m_character.Stats.GetLoyalityLevel()}");
                if (GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(() => GameManager.Instance.Player.Components.DialogueManager.ResetCurrentDialogue(), m_character.Components.AudioComponents, comment))
                    m_witchKitchenComment = true;
            }
        }

        /// <summary>
        /// The exact type check means subclasses of RecipeTalk get no comment. The key includes the
        /// recipe type and the loyalty level.
        /// </summary>
        public void CommentOnDialogueTrigger(DialogueTrigger trigger)
        {
            if (trigger.GetType() == typeof(RecipeTalk))
            {
                string[] comment = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                    $"{m_character.CharacterName}_comment_recipe_{(trigger as RecipeTalk).RecipeType}_{m_character.Stats.GetLoyalityLevel()}");
                GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(() => GameManager.Instance.Player.Components.DialogueManager.ResetCurrentDialogue(), m_character.Components.AudioComponents, comment);
            }
        }

        /// <summary>
        /// Sorts the following companions by loyalty, lowest first, and stores that order back
        /// before assigning distance modifiers along the list.
        /// </summary>
        private void ReorderGroup()
        {
            if (Player.CurrentPlayer == null)
                return;

            Player.CurrentPlayer.Stats.SetCompanions(Player.CurrentPlayer.Stats.GetFollowingCompanions().OrderBy(i => i.Stats.Loyality).ToList());
            for (int char_i = 0; char_i < Player.CurrentPlayer.Stats.GetFollowingCompanions().Count; char_i++)
            {
                Character temp = Player.CurrentPlayer.Stats.GetFollowingCompanions()[char_i];

                // Every companion first gets its own negative StopFurtherDistance, and each one
                // after the first then copies its predecessor's value. For example, stop distances
                // 1, 2 and 3 end up as -1, -1 and -1.
                temp.Stats.DistanceModifier = -temp.Stats.StopFurtherDistance;
                if (char_i - 1 >= 0)
                {
                    temp.Stats.DistanceModifier = Player.CurrentPlayer.Stats.GetFollowingCompanions()[char_i - 1].Stats.DistanceModifier;
                }
            }
        }

        /// <summary>
        /// Checks if character is landing on the ground, to continue walking or for dizzyness - The gilded's boundarycollider are exactly on the edge so this reliably can block the character from knowing if there is ground below
        /// </summary>
        /// <param name="minTime">Min wait time until wall can actually be detected</param>
        /// <param name="maxWaitTime">Max wait time until checking when exiting</param>
        private IEnumerator WaitForNoWall(float maxWaitTime, float minTime = 0f)
        {
            // Polls once per frame, always yielding before the first check, for at most
            // maxWaitTime seconds. Only after minTime has passed does it test for ground ahead. If
            // the window runs out without a match it ends without calling Follow().
            float time = Time.time;
            while (time + maxWaitTime > Time.time)
            {
                yield return null;
                // OR-ing the ahead layer's bit into the wall mask changes the mask only when that
                // bit is not already in it. For example, mask 0b0100 with ahead layer 2 stays
                // 0b0100, so it is still a wall. With ahead layer 0 it becomes 0b0101, so it is
                // not a wall and the character follows.
                if ((Time.time >= time + minTime) && ((1 << m_character.Utilities.AheadLayer | (int)m_character.Components.WallLayer) != (int)m_character.Components.WallLayer))
                {
                    Follow();
                    break;
                }
            }
        }

        /// <summary>
        /// NPC Enter door, gets the size and the duration of the clip
        /// </summary>
        private IEnumerator EnterDoorAction(Door door, float duration)
        {
            // Walks a character into a door with a tween, then takes it out of the room. The enemy
            // branch also plays the run sound and calls Rejoin; the companion branch does neither.
            // Both branches turn off physics and the collider and make the character invulnerable
            // while the tween runs, then restore scale, facing and defaults afterwards.
            if (door == null)
                yield break;

            if (m_character.Stats.CharacterType == CharacterTypes.Enemy)
            {
                FacingDirections originalDirHolder = m_character.Stats.FacingDirection;
                // The character faces the door owner, chosen by comparing its x position with the
                // character's.
                m_character.Stats.FacingDirection = door.DoorOwner.transform.position.x < m_character.transform.position.x ? FacingDirections.Left : FacingDirections.Right;
                door.EnemiesRunningThrough.Add(this);
                m_character.Components.Rigidbody.simulated = false;
                m_character.Components.Collider.enabled = false;
                m_character.Stats.IsInvulnerable = true;
                Vector3 originalScale = m_character.Components.FlipPosition.localScale;
                m_character.Components.Animator.StopDelayedMovementAnimations = true;
                m_character.Components.Animator.SetAnimatorParameter("Moving", 0f);
                // The helmet's sprite mask is switched off during the squash; it is switched on
                // again at the end whether or not a helmet is worn.
                if (m_character.Stats.HasHelmet)
                {
                    m_character.Components.SpriteMask.enabled = false;
                }

                Sequence seq = DOTween.Sequence();
                if (door.CanEnterDoor())
                {
                    // Scales are (0, 1.2, 0.5) at the midpoint and (0, 0.8, 0.1) at the end, both
                    // zero on x. The move goes slightly past the door first: with the door at x =
                    // 10 and the character at 8, the midpoint is 10 + 2/10 = 10.2. Each half lasts
                    // duration / 2.
                    Vector3 middleDoorScale = Vector3.forward * 0.5f + Vector3.up * 1.2f;
                    Vector3 middlePoint = door.transform.position + (door.transform.position - m_character.transform.position) / 10f; // small offset from door pos to make enemy not go straight into the door
                    Vector3 endDoorScale = Vector3.forward * 0.1f + Vector3.up * 0.8f;
                    Vector3 endPoint = door.transform.position;
                    seq.Append(m_character.transform.DOMove(middlePoint, duration / 2f).SetEase(Ease.Linear));
                    seq.Join(m_character.Components.FlipPosition.DOScale(middleDoorScale, duration / 2f).SetEase(Ease.Linear));
                    seq.Append(m_character.transform.DOMove(endPoint, duration / 2f).SetEase(Ease.Linear));
                    seq.Join(m_character.Components.FlipPosition.DOScale(endDoorScale, duration / 2f).SetEase(Ease.Linear));
                    seq.Pause();
                }
                else
                {
                    Vector3 endPoint = door.transform.position;
                    seq.Append(m_character.transform.DOMove(endPoint, duration / 1.2f).SetEase(Ease.Linear));
                    // Without a usable door the character moves to the door in duration / 1.2, and
                    // the shrink to zero scale starts at 10 % of that time. For example, duration
                    // 1.2 means a 1-second move with the shrink starting at 0.1 s.
                    seq.Insert(duration / 1.2f * 0.1f, m_character.Components.FlipPosition.DOScale(Vector3.zero, duration).SetEase(AnimationCurve.Linear(0, 1, 1, 0))).Pause();
                }
                // The sequence is built paused and played one frame later, together with the
                // door's open animation. The cleanup after the wait assumes the tween has finished
                // by then.
                yield return null;
                seq.Play();
                door.Animate();
                yield return new WaitForSeconds(duration);
                door.EnemiesRunningThrough.Remove(this);
                m_character.Sounds.PlaySound(SoundEffects.Run);
                DestroyEnemy();
                door.Animate(true);
                // Stored velocity is reapplied only when a restore was requested and the stored
                // speed is nonzero; the request is then consumed.
                if (m_character.Utilities.RestoreVelocity && m_character.Utilities.LinearSpeed != Vector2.zero)
                {
                    m_character.Components.Rigidbody.velocity = m_character.Utilities.LinearSpeed;
                    m_character.Utilities.RestoreVelocity = false;
                }

                // Passive, pickup-enabled items under the character are scheduled for destruction
                // after another duration seconds.
                foreach (PickupItem childItem in UtilityFunctions.GetComponentsInChildrenNoAlloc<PickupItem>(m_character.gameObject, true))
                {
                    if (childItem != null && childItem.EnablePickup && childItem.PassiveItem)
                        GameObject.Destroy(childItem.gameObject, duration);
                }

                m_character.Components.FlipPosition.localScale = originalScale;
                m_character.Utilities.ResetValuesToDefaults();
                m_character.Stats.IsInvulnerable = false;
                m_character.Stats.FacingDirection = originalDirHolder;
                m_character.Components.SpriteMask.enabled = true;

                GameManager.Instance.CurrentRoom.RemoveCharacter(m_character);
                DebugX.Log("removed " + m_character.CharacterName + " from room", DebugX.Team.Braretra, m_character.gameObject);

                m_character.Rejoin();
            }
            else
            {
                // Companion branch: the same squash-and-move sequence and cleanup as for enemies,
                // but without the run sound and without calling Rejoin afterwards.
                FacingDirections originalDirHolder = m_character.Stats.FacingDirection;
                m_character.Stats.FacingDirection = door.DoorOwner.transform.position.x < m_character.transform.position.x ? FacingDirections.Left : FacingDirections.Right;
                door.CompanionsRunningThrough.Add(this);
                this.m_character.Components.Rigidbody.simulated = false;
                this.m_character.Components.Collider.enabled = false;
                this.m_character.Stats.IsInvulnerable = true;
                Vector3 originalScale = this.m_character.Components.FlipPosition.localScale;
                this.m_character.Components.Animator.StopDelayedMovementAnimations = true;
                this.m_character.Components.Animator.SetAnimatorParameter("Moving", 0f);
                if (m_character.Stats.HasHelmet)
                {
                    m_character.Components.SpriteMask.enabled = false;
                }

                Sequence seq = DOTween.Sequence();
                if (door.CanEnterDoor())
                {
                    Vector3 middleDoorScale = Vector3.forward * 0.5f + Vector3.up * 1.2f;
                    Vector3 middlePoint = door.transform.position + (door.transform.position - m_character.transform.position) / 10f; // small offset from door pos to make enemy not go straight into the door
                    Vector3 endDoorScale = Vector3.forward * 0.1f + Vector3.up * 0.8f;
                    Vector3 endPoint = door.transform.position;
                    seq.Append(m_character.transform.DOMove(middlePoint, duration / 2f).SetEase(Ease.Linear));
                    seq.Join(m_character.Components.FlipPosition.DOScale(middleDoorScale, duration / 2f).SetEase(Ease.Linear));
                    seq.Append(m_character.transform.DOMove(endPoint, duration / 2f).SetEase(Ease.Linear));
                    seq.Join(m_character.Components.FlipPosition.DOScale(endDoorScale, duration / 2f).SetEase(Ease.Linear));
                    seq.Pause();
                }
                else
                {
                    Vector3 endPoint = door.transform.position;
                    seq.Append(m_character.transform.DOMove(endPoint, duration / 1.2f).SetEase(Ease.Linear));
                    seq.Insert(duration / 1.2f * 0.1f, m_character.Components.FlipPosition.DOScale(Vector3.zero, duration).SetEase(AnimationCurve.Linear(0, 1, 1, 0))).Pause();
                }
                yield return null;
                seq.Play();
                door.Animate();
                yield return new WaitForSeconds(duration);
                door.CompanionsRunningThrough.Remove(this);
                // DestroyEnemy only unregisters from CombatManager, so a companion that had been
                // registered as an enemy is dropped from combat too.
                DestroyEnemy();

                door.Animate(true);
                if (m_character.Utilities.RestoreVelocity && m_character.Utilities.LinearSpeed != Vector2.zero)
                {
                    m_character.Components.Rigidbody.velocity = m_character.Utilities.LinearSpeed;
                    m_character.Utilities.RestoreVelocity = false;
                }
                this.m_character.Components.FlipPosition.localScale = originalScale;
                this.m_character.Utilities.ResetValuesToDefaults();
                this.m_character.Stats.IsInvulnerable = false;
                this.m_character.Stats.FacingDirection = originalDirHolder;
                m_character.Components.SpriteMask.enabled = true;

                GameManager.Instance.CurrentRoom.RemoveCharacter(m_character);
                DebugX.Log("removed " + m_character.CharacterName + " from room", DebugX.Team.Braretra, m_character.gameObject);
            }
        }

        /// <summary>
        /// Does not destroy any object; it removes the character from CombatManager's enemy set,
        /// and only if it is there.
        /// </summary>
        private void DestroyEnemy()
        {
            if (CombatManager.ContainsEnemy(m_character)) CombatManager.RemoveEnemy(m_character);
        }

        /// <summary>
        /// Plays the fake door's animation and a forced line keyed by character name and door type.
        /// It then gives the player movement back and resets the current dialogue before finishing
        /// one frame later.
        /// </summary>
        private IEnumerator FakeDoorAction(TrapFakeDoor fakeDoor)
        {
            fakeDoor.PlayAnimation();
            string dialogueKey = $"{m_character.CharacterName}_{fakeDoor.DoorType}";
            string[] dialogKeys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(dialogueKey);
            GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(() =>
                GameManager.Instance.Player.Components.DialogueManager.ResetCurrentDialogue(),
                m_character.Components.AudioComponents, dialogKeys, force: true);
            Player.CurrentPlayer.Stats.AllowMovement = true;
            GameManager.Instance.Player.Components.DialogueManager.ResetCurrentDialogue();
            yield return null;
        }

        /// <summary>
        /// Moves the character away from the player to its stop distance
        /// </summary>
        public void MoveToTalkDistance()
        {
            // Acts only when the character is closer to the player than StopDistance. It moves to
            // StopDistance on the side the player is facing, on the player's layer, with
            // WaitForPlayer behaviour. For example, a player at x = 5 facing left with
            // StopDistance 2 sends the character to x = 3.
            if (Mathf.Abs(m_character.transform.position.x - Player.CurrentPlayer.transform.position.x) < m_character.Stats.StopDistance)
            {
                if (Player.CurrentPlayer.Stats.ViewDirection.x < 0f)
                    MoveTo(Player.CurrentPlayer.transform.position.x - m_character.Stats.StopDistance, LayerManager.CurrentPlayerLayer, WalkBehaviours.WaitForPlayer);
                else
                    MoveTo(Player.CurrentPlayer.transform.position.x + m_character.Stats.StopDistance, LayerManager.CurrentPlayerLayer, WalkBehaviours.WaitForPlayer);
            }
        }

        /// <summary>
        /// Moves the character to position
        /// </summary>
        public void MoveTo(float x, int layer, WalkBehaviours playerRelatedWalkbehaviour = WalkBehaviours.MoveToPlayer, bool ignoreLayer = false, string targetAnimation = "", bool backwards = false)
        {
            // An existing target is cancelled before the new fields are written, so that target's
            // cleanup runs first. HasMovementTarget set here is what ChangeMovementTarget later
            // requires.
            if (m_character.Stats.HasMovementTarget)
                CancelMovementTarget();
            m_character.Stats.TargetAnimation = targetAnimation;
            m_character.Stats.HasMovementTarget = true;
            m_character.Stats.WalkBehaviour = playerRelatedWalkbehaviour;
            m_character.Stats.IgnoreMovementTargetLayer = ignoreLayer;
            m_character.Stats.TargetPosition = x;
            m_character.Stats.TargetLayer = layer;
            // A trap waypoint of type WaitForLeaveArea is dropped when a new target is given, so
            // it cannot hold the character in place.
            if (m_character.Stats.TrapEnterWaypoint != null && m_character.Stats.TrapEnterWaypoint.WaypointType == Waypoint.WaypointTypes.WaitForLeaveArea)
                m_character.Stats.TrapEnterWaypoint = null;
            // Walking backwards sets the animator flag and flips CurrentFacingDirection against
            // FacingDirection, so the character moves while facing the other way.
            if (backwards)
            {
                m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", true);
                m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection == FacingDirections.Left ? FacingDirections.Right : FacingDirections.Left;
            }
            else
            {
                m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
            }
            if (GameManager.Instance.EnableDebugKeys)
            {
                m_character.Components.SetMarker();
                // In debug mode every call adds another marker-removal handler to OnTargetReached.
                m_character.Utilities.OnTargetReached += delegate { m_character.Components.RemoveMarker(); };
            }
        }
        /// <summary>
        /// Shorthand overload that keeps the character on its current layer.
        /// </summary>
        public void MoveTo(float x, WalkBehaviours moveToPlayer = WalkBehaviours.MoveToPlayer) => MoveTo(x, m_character.Stats.CurrentLayer, moveToPlayer);

        /// <summary>
        /// If the player picked up a door and this character is following the player, this method waits until the player passed through this NPCs position
        /// </summary>
        public IEnumerator DelayedMoveTo(float x, int layer, Character companion)
        {
            // Runs on the mover, for example the player as called from WalkToCorrectDoor, with the
            // companion as reference. The mover's position is read once, and the loop waits until
            // the mover is at least walkStartDist farther from x than the companion.
            float playerPos = m_character.transform.position.x;
            float walkStartDist = 1.5f;
            float doorStopDist = 1f;
            // With x = 10 and the mover at 7 (distance 3), a companion at 9 (distance 1) gives 3 <
            // 2.5, which is false, so the mover goes at once. A companion at 6 (distance 4) holds
            // the mover until it is within 1.5 of the door.
            while (Mathf.Abs(playerPos - x) < Mathf.Abs(companion.transform.position.x - x) + walkStartDist)
            {
                yield return null;
            }
            // The target stops doorStopDist short on the mover's side of the door: mover at 7 and
            // door at 10 give 9.
            float doorMovementTarget = x > playerPos ? x - doorStopDist : x + doorStopDist;
            MoveTo(doorMovementTarget, layer);
        }

        /// <summary>
        /// Wait one frame for body to go through door and then start moving again
        /// </summary>
        private IEnumerator WaitForNPCEnterDoor(float doorPosition, int doorLayer, GameObject doorObject)
        {
            // Waits a second, reactivates and animates the door, starts the portal effect and
            // disables falling. It then polls for up to 2.2 seconds for this door's id in
            // EnteredDoors before playing the exit animation and deciding how to resume walking.
            yield return new WaitForSeconds(1f);
            if (!doorObject.activeSelf)
                doorObject.SetActive(true);
            doorObject.GetComponent<Door>()?.Animate(); // animate door
            m_character.Components.PortalEffectStart?.Invoke();
            m_character.Components.Animator.ResetTriggerWithName("Portal");
            m_character.Components.Animator.SetAnimatorParameter("Portal", true);
            m_character.Stats.CanFall = false;
            yield return null;
            bool goToPlayer = false;
            float timeOut = Time.time + 2.2f;
            Player.CurrentPlayer.Stats.AllowMovement = true;

            while (!goToPlayer && Time.time < timeOut)
            {
                // When no door ids are pending and the player is more than 3 units from this door,
                // the wait is dropped at once and goToPlayer stays false.
                if (m_character.Stats.EnteredDoors.Count == 0)
                {
                    if (Mathf.Abs(Player.CurrentPlayer.transform.position.x - doorPosition) > 3f)
                    {
                        timeOut = 0;
                        break;
                    }
                }
                // A match removes this door's id, so a later entry of the same door must be
                // recorded again by EnterRoom. An empty list also counts as a match.
                if (m_character.Stats.EnteredDoors.Contains(doorObject.GetInstanceID()) || m_character.Stats.EnteredDoors.Count == 0)
                {
                    goToPlayer = true;
                    m_character.Stats.EnteredDoors.Remove(doorObject.GetInstanceID());
                }
                yield return null;
            }

            doorObject.GetComponent<Door>()?.Animate(true); // animate door back
            m_character.Components.PortalEffectEnd?.Invoke();
            m_character.Components.Animator.ResetTriggerWithName("Enter");
            m_character.Components.Animator.SetAnimatorParameter("Enter", true);
            yield return null;
            // Portal is cleared a frame after Enter is set, so the animator sees the Enter trigger
            // before the portal state ends.
            m_character.Components.Animator.ResetTriggerWithName("Portal");
            m_character.Components.Animator.SetAnimatorParameter("Portal", false);
            if (goToPlayer)
            {
                // If the character is still not on the door's layer after one more second, it
                // keeps waiting for at most 2.1 seconds. The wait ends when the layer is reached
                // or the character's movement direction no longer matches its side of that layer's
                // position.
                if (doorLayer != m_character.Utilities.AheadLayer)
                {
                    yield return new WaitForSeconds(1f);
                    if (doorLayer != m_character.Utilities.AheadLayer)
                    {
                        float timeCacheOverallTimeout = Time.time;
                        while (doorLayer != m_character.Utilities.AheadLayer && m_character.Utilities.MovingLeft != m_character.transform.position.x < LayerManager.GetPositionOfLayer(doorLayer))
                        {
                            if (Time.time > 2.1f + timeCacheOverallTimeout)
                                break;
                            yield return null;
                        }
                    }

                }
                // Both sides of this distance check end in the same walk settings and differ only
                // in the log line, and the path without goToPlayer ends the same way too.
                if (Mathf.Abs(doorPosition - Player.CurrentPlayer.transform.position.x) < 1.5f) // start moving if character is close to player, otherwise wait
                {
                    m_character.Stats.WalkBehaviour = WalkBehaviours.WalkToPlayer;
                    m_character.Stats.WalkAccordingToDistance = true;
                    DebugX.Log("Walking slower to " + Player.CurrentPlayer.Utilities.TargetFollowerPosition + " " + m_character.Stats.CurrentMovingSpeed, DebugX.Team.Valrazo);
                }
                else
                {
                    m_character.Stats.WalkBehaviour = WalkBehaviours.WalkToPlayer;
                    m_character.Stats.WalkAccordingToDistance = true;
                }
            }
            else
            {
                m_character.Stats.WalkBehaviour = WalkBehaviours.WalkToPlayer;
                m_character.Stats.WalkAccordingToDistance = true;
            }
        }

        /// <summary>
        /// Closes the rejection window after RejectGoldDuration. RemoveGold can start several of
        /// these, and the first one to finish clears the flag.
        /// </summary>
        private IEnumerator RejectGold()
        {
            yield return new WaitForSeconds(m_character.Stats.RejectGoldDuration);
            m_rejectGold = false;
        }

        /// <summary>
        /// Lets the character accept gold again one second after dropping or refusing a coin.
        /// </summary>
        private IEnumerator TakeGoldCooldown()
        {
            yield return new WaitForSeconds(1f);
            m_character.Stats.TakeGold = true;
        }

        public void CheckingGold(bool checking) => m_character.Components.Animator.SetAnimatorParameter("CheckingGold", checking);

        #endregion
        #region Lonely

        /// <summary>
        /// Starts the loneliness countdown only when none is running. It runs on GameManager, so it
        /// does not depend on this character's GameObject staying active.
        /// </summary>
        public void PlayerLeft()
        {
            if (m_lonelyTimer == null)
                m_lonelyTimer = GameManager.Instance.StartCoroutine(LeaveCompanionAlone());
        }

        /// <summary>
        /// Each round counts deltaTime up to m_lonelyTimeThreshold. If loyalty is still above
        /// m_deepestLonelyDrop, it loses one point and another round starts while the drop count
        /// stays below m_maxLonelyDrop. For example, with a maximum of 3 there are at most three
        /// drops, and the count is not reset here.
        /// </summary>
        private IEnumerator LeaveCompanionAlone()
        {
            m_lonelyDuration = 0f;
            while (m_lonelyDuration < m_lonelyTimeThreshold)
            {
                m_lonelyDuration += Time.deltaTime;
                yield return null;
            }
            m_lonelyTimer = null;

            if (m_character.Stats.Loyality > m_deepestLonelyDrop)
            {
                m_character.Stats.Loyality--;
                m_lonelyDropCount++;

                if (m_lonelyDropCount < m_maxLonelyDrop)
                    m_lonelyTimer = GameManager.Instance.StartCoroutine(LeaveCompanionAlone());
            }
        }

        #endregion

        #region Helmet Stuff

        /// <summary>
        /// Only for a character wearing a helmet. The helmet is moved to the room, made a hidden,
        /// kinematic, pickup-enabled loot item, and set to follow the hat sprite's position once
        /// the death animation is more than 90 % done or in the dead state.
        /// </summary>
        public void EnableHelmetPickup()
        {
            if (m_character.Stats.HasHelmet)
            {
                PickupItem helmet = m_character.Stats.CurrentHelmetInstance.GetComponent<PickupItem>();
                helmet.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
                UtilityFunctions.WaitUntil(() => m_character.Components.Animator.GetAnimationStateProgress("death") > 0.9f || m_character.Components.Animator.IsAnimationState("dead"), delegate
                {
                    helmet.transform.position = m_character.Components.Animator.HatSpriteResolver.transform.position;
                });
                helmet.gameObject.layer = LayerMask.NameToLayer("Items");
                helmet.Rigidbody.simulated = true;
                helmet.Collider.enabled = true;
                helmet.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
                helmet.EnablePickup = true;
                helmet.DroppedAsLoot = true;
                helmet.EnableItemPush = false;
                Action<Character> pickupEvent = null;
                // On pickup the helmet becomes visible and pushable, and the character switches to
                // its nude helmet item and animation and drops ownership of the instance. The
                // handler then unsubscribes itself, so it runs once.
                pickupEvent += delegate (Character c)
                {
                    helmet.Renderer.enabled = true;
                    helmet.EnableItemPush = true;
                    m_character.Stats.HairCovered = false;
                    m_character.Stats.CurrentHelmet = m_character.Stats.NudeHelmetItem;
                    m_character.Stats.CurrentHelmetInstance.Owner = null;
                    m_character.Stats.CurrentHelmetInstance = null;
                    m_character.Components.Animator.SwitchHelmetAnimation(m_character.Stats.NudeHelmetItem);
                    helmet.OnPickupEvent -= pickupEvent;
                };
                helmet.OnPickupEvent += pickupEvent;
                helmet.Renderer.enabled = false;
                helmet.gameObject.SetActive(true);
            }
        }

        #endregion Helmet Stuff

        /// <summary>
        /// A living enemy that is not yet registered is added to CombatManager when hit; the false
        /// argument differs from the call TurnEvil makes.
        /// </summary>
        public virtual void GetHitReaction()
        {
            if (!m_character.Stats.Dead && m_character.Stats.CharacterType == CharacterTypes.Enemy && !CombatManager.ContainsEnemy(m_character))
                CombatManager.AddEnemy(m_character, false);
        }
    }
}
