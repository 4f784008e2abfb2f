/*
 * Runs a character's death-and-rebirth sequence through a respawn bottle, revives a character
 * whose health is exactly zero, and decides what an incoming hit does. SetRespawnEvents picks the
 * respawn trigger: a bottle landing, a call to RespawnAction, or both. Every path ends in
 * RespawnPlayer, which starts RespawnRoutine on GameManager, so removing the player's components
 * partway through does not stop it. RespawnRoutine tears down the dead player, parks the party,
 * moves the camera and current room to the bottle, spawns a fresh player and restores the group.
 * GetDamaged filters a hit through shields, hiding, companion evasion and immunities before it
 * applies teeth or health loss, invincibility and retargeting. The methods share the state
 * respawnBool, lastFrame, respawned, m_safetyRoutine, RespawnAction, PostRespawnAction and
 * m_damagingCharacter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FogSystems;
using LuckyTower.Combat;
using LuckyTower.Items;
using LuckyTower.LevelLayers;
using LuckyTower.Potions;
using LuckyTower.RoomGeneration;
using LuckyTower.UI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterAction
    {
        #region Respawn

        /// <summary>
        /// Chooses how the respawn is triggered from whether the bottle is already on the ground.
        /// An airborne bottle arms a two-step gate shared by the landing listener and
        /// RespawnAction. A grounded bottle lets RespawnAction respawn at once, with no gate and no
        /// safety timer.
        /// </summary>
        public void SetRespawnEvents(RespawnSettings respawnSettings)
        {
            // Precondition: the bottle object must hold a SpecialItem somewhere in its hierarchy,
            // because OnGround is read from it straight away.
            SpecialItem respawnBottle = respawnSettings.RespawnBottle.GetComponentInChildren<SpecialItem>();

            if (!respawnBottle.OnGround)
            {
                DebugX.Log($"setting respawn room to {GameManager.Instance.CurrentRoom}",
                    DebugX.Team.All);
                // RespawnRoutine later reads the respawn room from
                // GameManager.Instance.RespawnSettings, not from its parameter, so assigning the
                // settings here is what lets it switch to this room.
                respawnSettings.SetRespawnRoom(GameManager.Instance.CurrentRoom);
                GameManager.Instance.RespawnSettings = respawnSettings;
                // Safety timer: unless something stops it within m_deathSafetyTime, it shows the
                // death UI and stops the music. RespawnRoutine stops it as soon as a respawn gets
                // past its guard, so the timer only fires when no respawn ever begins.
                m_safetyRoutine =
                    GameManager.Instance.StartCoroutine(
                        UtilityFunctions.Wait(m_deathSafetyTime, () =>
                        {
                            GameManager.Instance.ShowDeathUI();
                            AudioManager.Instance.StopMusic();
                        }));
                // The landing listener and RespawnAction share respawnBool. Whichever runs first
                // while it is false only sets it, and the second one triggers the respawn. The
                // ground path passes false for resetRespawn and the action path passes true.
                respawnBottle.HitGroundEvent.AddListener(() =>
                {
                    if (!respawnBool)
                    {
                        respawnBool = true;
                        lastFrame = Time.frameCount;
                    }
                    else
                    {
                        // A second landing event in the same frame as the first one does not count
                        // as the second step. Only a landing on a later frame, or one arriving
                        // after RespawnAction set the flag, respawns.
                        if (lastFrame != Time.frameCount)
                        {
                            RespawnPlayer(respawnSettings, false);
                            // RemoveAllListeners clears every listener on the event, not only this
                            // one, so the landing cannot trigger another respawn.
                            respawnBottle.HitGroundEvent.RemoveAllListeners();
                        }
                    }
                });
                // Invoked from outside this file. Its first call may only set the flag, and a
                // later call or the landing then completes the respawn.
                RespawnAction = () =>
                {
                    if (!respawnBool)
                    {
                        respawnBool = true;
                    }
                    else
                    {
                        RespawnPlayer(respawnSettings);
                    }
                };
            }
            else
            {
                // A bottle already on the ground needs no landing, so the fog is cleared at once
                // and the next RespawnAction call respawns directly.
                DebugX.Log("bottle is grounded", DebugX.Team.All);
                if (FogSystem.Instance)
                {
                    FogSystem.Instance.RemoveFog();
                }

                RespawnAction = () =>
                {
                    RespawnPlayer(respawnSettings);
                };
            }
        }
        
        

        /// <summary>
        /// Runs the routine on GameManager rather than on the character, so its lifetime does not
        /// depend on the player object that the routine tears down.
        /// </summary>
        private void RespawnPlayer(RespawnSettings respawnSettings, bool resetRespawn = true)
        {
            GameManager.Instance.StartCoroutine(RespawnRoutine(respawnSettings, resetRespawn));
        }

        /// <summary>
        /// Runs a timed sequence built mostly on real-time waits, so the pauses are not affected by
        /// Time.timeScale. It takes at least about four seconds plus a few frames, and it can end
        /// early in a game-over state if the bottle disappears.
        /// </summary>
        private IEnumerator RespawnRoutine(RespawnSettings respawnSettings, bool resetRespawn = true)
        {
            DebugX.Log(
                $"respawning {respawned} || {respawnSettings.RespawnBottle == null} --> return, player == null? {GameManager.Instance.Player == null}",
                DebugX.Team.All);
            // The first call that gets past this check sets respawned, so a second trigger, for
            // example from both the landing listener and RespawnAction, stops here. A bottle that
            // is already gone also ends the routine silently.
            if (respawned || respawnSettings.RespawnBottle == null)
            {
                yield break;
            }

            respawned = true;
            // Stops the pending death-UI timer so the game-over screen cannot appear in the middle
            // of the respawn.
            if (m_safetyRoutine != null)
            {
                GameManager.Instance.StopCoroutine(m_safetyRoutine);
            }

            List<Character> playerGroup = new List<Character>();

            // The room is captured before it may be switched below. Comparing it with RespawnRoom
            // later decides the transition fog, the fog initialization, the fog rectangle and
            // whether the party rejoins.
            RoomGeneration.Room deathRoom = GameManager.Instance.CurrentRoom;
            if (UberFogSystem.Instance)
            {

                // The occluder on the current corpse object is turned off. If the respawn happens
                // in another room, the transition fog is shown and faded toward that occluder's
                // position.
                if(UberFogSystem.Instance.currentWanstCorpse != null)
                {

                    var occluder = UberFogSystem.Instance.currentWanstCorpse.GetComponentInChildren<UberFogOccluder>();

                    if (occluder)
                    {
                        occluder.TurnOff();

                        if (deathRoom != respawnSettings.RespawnRoom)
                        {
                            UberFogSystem.Instance.ShowTransitionFog();
                            UberFogSystem.Instance.FadeFogIntoObject(occluder.transform);
                        }

                    }

                }

                UberFogSystem.Instance.playerOccluder.TurnOff();
            }

            if (GameManager.Instance.Player != null)
            {
                // When ReparentRespawn is set, the dying player's object is moved under the
                // current room before its components are removed.
                if (GameManager.Instance.ReparentRespawn)
                {
                    GameManager.Instance.Player.gameObject.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
                }

                // The group is read before the player component is destroyed, because it is taken
                // from that component's stats.
                playerGroup.AddRange(GameManager.Instance.Player.Stats.GetCurrentPlayerGroup());
                // Destroy on a component removes only that component, at the end of the frame, so
                // the GameObject itself is left in the scene.
                UnityEngine.Object.Destroy(GameManager.Instance.Player.gameObject.GetComponent<DialogueManager>());
                UnityEngine.Object.Destroy(GameManager.Instance.Player.gameObject.GetComponent<CharacterAudioComponents>());
                GameObject.Destroy(GameManager.Instance.Player);
            }
            
            if (playerGroup.Count > 0)
            {
                foreach (Character c in playerGroup)
                {
                    // Followers are flagged with WasFollowing before they are told to stay, so
                    // that after a same-room respawn only they resume following.
                    if (c.Stats.Following)
                    {
                        c.Stats.WasFollowing = true;
                    }
                    c.Actions.Stay();
                    Debug.Log($"{c} is set to stay in room {c.transform.parent}");
                }

                // DeathRoom is recorded only when there was a party to leave behind.
                GameManager.Instance.DeathRoom = deathRoom;
            }

            

            yield return new WaitForSecondsRealtime(2f);

            // Our wanst is not there anymore, show game over screen
            if (respawnSettings.RespawnBottle == null)
            {
                // The bottle may be destroyed during the two-second pause. Unity's null check also
                // catches destroyed objects, and that case ends in game over.
                GameManager.Instance.ShowDeathUI();
                AudioManager.Instance.StopMusic();
                yield break;
            }

            if (UberFogSystem.Instance)
            {
                UberFogSystem.Instance.RespawnBottleOccurs();
 
                UberFogOccluder occluder1 = respawnSettings.RespawnBottle.transform.GetComponentInChildren<UberFogOccluder>();
                if (occluder1)
                {

                    // The camera's visible rectangle comes from its orthographic size. For
                    // example, size 5 and aspect 16/9 give a height of 10 and a width of about
                    // 17.8.
                    Camera camera = CameraManager.Instance.MainCamera;
                    float cameraWidth = camera.aspect * camera.orthographicSize * 2;
                    float cameraHeight = camera.orthographicSize * 2;

                    // The box is centred on the camera and has infinite depth, so only the x and y
                    // overlap with the bottle's sprite matters.
                    Bounds cameraBounds = new Bounds(camera.transform.position, new Vector3(cameraWidth, cameraHeight, Mathf.Infinity));

                    // A bottle outside the view only gets a plain TurnOn. A visible bottle uses
                    // TurnOn(true, true) and then waits 0.25 seconds in real time.
                    if (!occluder1._spriteRenderer.bounds.Intersects(cameraBounds))
                    {
                        
                        DebugX.Log("Respawn bottle is not in View!", DebugX.Team.All);
                        occluder1.TurnOn();
                       
                    } else
                    {

                        DebugX.Log("Respawn bottle is in View!", DebugX.Team.All);
                        occluder1.TurnOn(true, true);

                        yield return new WaitForSecondsRealtime(0.25f);

                    }

                }
            }

            DebugX.Log($"changing room on respawn? current: {GameManager.Instance.CurrentRoom}, respawn: {GameManager.Instance.RespawnSettings.RespawnRoom}, in hand: {GameManager.Instance.RespawnSettings.RespawnHand}", DebugX.Team.All);
            // The room switches only when a respawn room is set, it differs from the current room,
            // and RespawnHand is false. PreviousRoom must be stored before CurrentRoom is
            // overwritten, because ExitRoom is then called on the old room.
            if (GameManager.Instance.RespawnSettings.RespawnRoom != null &&
                GameManager.Instance.CurrentRoom != GameManager.Instance.RespawnSettings.RespawnRoom)
            {
                if (!GameManager.Instance.RespawnSettings.RespawnHand)
                {
                    GameManager.Instance.PreviousRoom = GameManager.Instance.CurrentRoom;
                    GameManager.Instance.CurrentRoom = GameManager.Instance.RespawnSettings.RespawnRoom;
                    GameManager.Instance.PreviousRoom.ExitRoom();
                }
            }

            // EnterRoom and FinishedRoom run even when the room did not change.
            GameManager.Instance.CurrentRoom.EnterRoom();
            LayerManager.FinishedRoom(GameManager.Instance.CurrentRoom.DepthLayers);

            // Move camera back to wanst
            CameraManager.Instance.VirtualCamera.Follow = respawnSettings.RespawnBottle.transform;
            // The camera and its stored follow target are both pointed at the bottle, and the
            // confiner is set to the room that may have just changed.
            CameraManager.Instance.cinemachineCameraValues.FollowTarget = respawnSettings.RespawnBottle.transform;
            CameraManager.Instance.SetConfinerCollider(GameManager.Instance.CurrentRoom.CompositeCollider);

            // A one-frame wait before the fog is rebuilt for a new room and the bottle is checked
            // again.
            yield return null;

            if (deathRoom != respawnSettings.RespawnRoom && UberFogSystem.Instance)
            {
                // The fog is only rebuilt from the respawn room's bounds after moving rooms. A
                // same-room respawn uses the fog rectangle below instead.
                UberFogSystem.Instance.InitializeFog(respawnSettings.RespawnRoom.CompositeCollider.bounds);
            }

            // Our wanst is not there anymore, show game over screen
            if (respawnSettings.RespawnBottle == null || !respawnSettings.RespawnBottle.activeInHierarchy)
            {
                // This check also treats an inactive bottle as gone. It is the last chance for a
                // game over before the new player spawns.
                GameManager.Instance.ShowDeathUI();
                AudioManager.Instance.StopMusic();
                yield break;
            }

            // Jiggle the respawn bottle
            respawnSettings.RespawnBottle.GetComponentInParent<Animator>().SetTrigger("RespawnJiggle");

            // A two-second real-time pause after the jiggle trigger and before the player is
            // spawned.
            yield return new WaitForSecondsRealtime(2f);


            // The new player appears at the bottle's position, and resetRespawn is passed straight
            // through to SpawnPlayer.
            GameManager.Instance.SpawnPlayer(respawnSettings.RespawnBottle.transform.position, false, resetRespawn);

            // For a same-room respawn, the fog covers the room collider with 5 units added to its
            // height, and position is its bottom-left corner. For a room at (10, 0) with offset
            // (0, 2) and size (20, 8), fogSize is (20, 13) and position is (0, -4.5).
            if (deathRoom == respawnSettings.RespawnRoom)
            {
                Vector2 fogSize =
                    new Vector2(GameManager.Instance.CurrentRoom.RoomCollider.size.x,
                        GameManager.Instance.CurrentRoom.RoomCollider.size.y + 5);
                Vector3 position =
                    new Vector3(GameManager.Instance.CurrentRoom.transform.position.x +
                                GameManager.Instance.CurrentRoom.RoomCollider.offset.x - fogSize.x / 2,
                        GameManager.Instance.CurrentRoom.transform.position.y +
                        GameManager.Instance.CurrentRoom.RoomCollider.offset.y - fogSize.y / 2, 0);
                if (FogSystem.Instance)
                {
                    FogSystem.Instance.EnableFog(fogSize, position);
                }
            }
            if (UberFogSystem.Instance)
            {
                // A one-frame wait before the new player's occluder enters the room.
                yield return null;
                UberFogSystem.Instance.playerOccluder.EnterNewRoom();
            }

            if (FogSystem.Instance)
            {
                FogSystem.Instance.FogNewPlayer();
            }

            // The party rejoins only after a same-room respawn. Their layers are recomputed from
            // their positions, and only those flagged WasFollowing follow again. After a room
            // change they stay where they were.
            if (playerGroup.Count > 0 && deathRoom == respawnSettings.RespawnRoom)
            {
                foreach (Character c in playerGroup)
                {
                    LayerManager.MoveToLayer(c.gameObject, LayerManager.GetOwnLayerWithPosition(c.gameObject));
                    if(c.Stats.WasFollowing)
                        c.Actions.Follow();
                }
            }
            // The new player always receives the whole old group, whether or not its members
            // rejoined above.
            GameManager.Instance.Player.Stats.SetCurrentPlayerGroup(playerGroup);

            // The bottle is consumed only after the new player exists, because the spawn position
            // was read from it.
            GameObject.Destroy(respawnSettings.RespawnBottle);

            AchievementManager.Instance.TrackRebirth();

            // The post-respawn hook runs once, and then both delegates are cleared so a later
            // death cannot re-run closures that captured these settings.
            PostRespawnAction?.Invoke();
            RespawnAction = null;
            PostRespawnAction = null;

            if (UberFogSystem.Instance)
            {
                // Unlike the earlier pauses, this one uses scaled time, so it depends on
                // Time.timeScale before the transition fog is hidden.
                yield return new WaitForSeconds(UberFogSystem.Instance.roomTransitionTime);
                UberFogSystem.Instance.HideTransitionFog();
            }

        }

        #endregion

        #region Resurrection

        /// <summary>
        /// Does nothing unless health is exactly 0. It restores collision and physics, full health
        /// and CurrentDamage, input and the Alive animator flag. It sets IsInvulnerable and then
        /// starts InvincibleAfterResurrect on the character.
        /// </summary>
        public void Resurrect()
        {
            if (m_character.Stats.Health != 0) return;

            UIManager.Instance.HideGameOverScreen();

            m_character.Components.Collider.enabled = true;
            m_character.Components.Rigidbody.bodyType = RigidbodyType2D.Dynamic;

            m_character.Stats.IsInvulnerable = true;

            m_character.Stats.Health = m_character.Stats.MaximumHealth;
            m_character.Stats.CurrentDamage = m_character.Stats.MaximumHealth;

            m_character.Stats.InputAllowed = true;
            m_character.Components.Animator.SetAnimatorParameter("Alive", true);
            m_character.StartCoroutine(InvincibleAfterResurrect());
        }

        #endregion

        #region Health Management

        /// <summary>
        /// Returns false when the hit is absorbed without any health step: blocked by the shield,
        /// evaded by a companion, or a Kill potion hitting a blob. Otherwise it returns true,
        /// including for zero damage and for an invulnerable character, so true does not mean
        /// health was lost.
        /// </summary>
        public bool GetDamaged(int damage, float invincibleDuration,
            DamageOnTouch.DamageTypes damageType,
            DamageOnTouch.DamageAnimationTypes damageAnimationType,
            GameObject damagingObject = null, bool playAnimation = true)
        {
            // reduce shield if right side is damaged and not a gap
            // make sure that not knockdowns also count as a gap, since ur defenseless
            if (damagingObject != null && m_character.Stats.CurrentShield != null &&
                damageAnimationType == DamageOnTouch.DamageAnimationTypes.Regular
                && (m_character.transform.localScale.x > 0f && damagingObject.transform.position.x > m_character.transform.position.x // triggered on right
                    || m_character.transform.localScale.x < 0f && damagingObject.transform.position.x < m_character.transform.position.x)) // triggered on left
            {
                // The shield blocks only Regular hits from a known object on the side the
                // character faces. For example, with localScale.x 1, the character at x 3 and the
                // attacker at x 5, the shield's Value drops by the damage and health is untouched.
                m_character.Stats.CurrentShield.Value -= damage;
                CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeLightDamage, 0, 0, 0, m_character.gameObject);
                return false;
            }

            // stop hiding when getting damaged, if the player is hiding in a hideout item
            if (m_character.Stats.CharacterType == CharacterTypes.Player && m_character.Stats.Hidden)
            {
                {
                    // Being hit always ends a player's hiding. Each kind of hiding is undone its
                    // own way, and a player hidden in the level gets detection, a dynamic body and
                    // their tint back.
                    if (m_character.Stats.HiddenBehindItem)
                    {
                        m_character.Stats.CurrentWeapon.GetComponentInChildren<HideoutSpecialItem>().UnHide(m_character);
                    }
                    else if (m_character.Stats.HiddenInHideout)
                    {

                        m_character.Stats.CurrentHideOut.UnHide();
                    }
                    else if (m_character.Stats.HiddenInLevel)
                    {

                        m_character.Components.DetectionRange.DetectionRangeEnabled(true);
                        m_character.Stats.HiddenInLevel = false;

                        m_character.Components.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                        m_character.Components.Animator.TintPlayer();

                    }

                }
            }

            // avoid not allowing a player to jump through spikes, pendulums, but blob acid. This will be in the else statement
            if (m_character.Stats.CharacterType == CharacterTypes.Companion && !m_character.StatusEffects.CurrentStatus.Contains(Status.Drunk)
                && damageType != DamageOnTouch.DamageTypes.Instakill
                && ((damagingObject != null && damagingObject.GetComponent<Weapon>() == null) || damagingObject == null))
            {
                // A sober companion jumps away from any non-instakill hit whose source is null or
                // has no Weapon, such as a trap, and takes no damage.
                DebugX.Log(m_character.Stats.CharacterName + " evading trap", DebugX.Team.All, damagingObject);
                m_character.Actions.Jump();
                return false;
            }

            if (m_character.Stats.CharacterType == CharacterTypes.Enemy &&
                m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Blob &&
                damagingObject != null && damagingObject.TryGetComponent(out PuzzlePotion puzzlePotion) &&
                puzzlePotion.PotionStatusEffect == Status.Kill)
            {
                // A blob enemy ignores a puzzle potion whose effect is Kill.
                return false;
            }

            // The main damage path runs only for a vulnerable character and positive damage. The
            // else-if at the end handles every call with zero or negative damage.
            if (!m_character.Stats.IsInvulnerable && damage > 0)
            {
                if (damageAnimationType == DamageOnTouch.DamageAnimationTypes.Destruction)
                {
                    // A Destruction hit sets health to 0 and destroys the whole object without
                    // calling Die.
                    m_character.Stats.Health = 0;
                    GameObject.Destroy(m_character.gameObject);
                    return true;
                }
                else
                {
                    // Set the damage animation type                
                    m_character.Components.Animator.SetAnimatorParameter("DamageType", (float)damageAnimationType);

                    // Stop player in tracks
                    m_character.Stats.InputAllowed = false;

                    // Set the last thing that damaged the player
                    if (damagingObject == null) m_character.Stats.LastDamageReceivedFrom = null;
                    else m_character.Stats.LastDamageReceivedFrom = damagingObject;

                    // Stop weapon if applicable
                    if (m_character.Stats.CurrentWeapon != null 
                        && (m_character.Stats.CurrentWeapon.WeaponState == Weapon.WeaponStates.WeaponStart || m_character.Stats.CurrentWeapon.WeaponState == Weapon.WeaponStates.WeaponUse))
                    {
                        // An attack that is starting or in use is interrupted so the hit cancels
                        // it.
                        m_character.Stats.CurrentWeapon.Interrupt();
                        m_character.Components.Animator.DeactivateAttackBool();
                    }

                    if (m_character.Stats.CharacterType == CharacterTypes.Player && !m_character.Stats.IsInvulnerable)
                    {
                        // The player's damage is first adjusted by CheckDamageOnPlayer, and the
                        // result is used for the teeth and Monster checks below.
                        damage = CheckDamageOnPlayer(damageType, damage, false);

                        // Stop shake if it's a gap
                        if (m_character.Stats.LastDamageSource != null)
                        {
                            // Heavy shake is skipped only when LastDamageSource exists and was a
                            // Gap, a different field from LastDamageReceivedFrom set above.
                            if (m_character.Stats.LastDamageSource.DamageAnimationType != DamageOnTouch.DamageAnimationTypes.Gap)
                            {
                                CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeHeavyDamage, 0, 0, 0, m_character.gameObject);
                            }
                        }
                        else CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeHeavyDamage, 0, 0, 0, m_character.gameObject);

                        // Handle armor if hit by enemy
                        if (m_character.CharacterName == LocaDatabase.Characters.Wanst)
                        {
                            // For Wanst, teeth act as the hit pool instead of health. With a
                            // normal tooth at 1 hit and a gold one at 2, the pool is 3: damage 4
                            // kills, and damage 3 is spent on the teeth.
                            if (damage > m_character.Stats.TeethInventory.Select(a => a.CurrentHits).Sum())
                            {
                                m_character.Stats.Health = 0;
                                if (playAnimation)
                                {
                                    m_character.Components.Animator.SetAnimatorParameter("Damaged", true);
                                }
                                Die();
                                return true;
                            }

                            // Each point of damage is applied to one tooth. The list is re-sorted
                            // every time because a tooth may have been removed or worn down.
                            for (int i = 0; i < damage; i++)
                            {
                                GameObject prefab = null;
                                // Ordering by descending negative MaxHits is the same as ascending
                                // MaxHits, so the weakest tooth takes the hit. MaxHits 1, 3, 2
                                // become 1, 2, 3.
                                m_character.Stats.TeethInventory = m_character.Stats.TeethInventory.OrderByDescending(a => -a.MaxHits).ToList();
                                switch (m_character.Stats.TeethInventory[0].Color)
                                {
                                    case WanstTooth.ToothColor.Normal:
                                        // A normal tooth is always lost on one hit. Random.value
                                        // above the survive chance drops the broken prefab, so a
                                        // chance of 0.3 breaks it about 70% of the time.
                                        if (Random.value > m_character.Stats.NormalToothSurviveChance)
                                        {
                                            prefab = m_character.Components.BrokenTooth;
                                        }
                                        else
                                        {
                                            prefab = m_character.Components.NormalTooth;
                                        }
                                        break;
                                    case WanstTooth.ToothColor.Gold:
                                        // Gold and diamond teeth lose one CurrentHit per point and
                                        // leave only when it reaches 0. Before that, prefab stays
                                        // null and the tooth stays in the inventory.
                                        if (--m_character.Stats.TeethInventory[0].CurrentHits <= 0)
                                        {
                                            if (Random.value > m_character.Stats.GoldToothSurviveChance)
                                            {
                                                prefab = m_character.Components.BrokenToothGold;
                                            }
                                            else
                                            {
                                                prefab = m_character.Components.GoldTooth;
                                            }
                                        }
                                        break;
                                    case WanstTooth.ToothColor.Diamond:
                                        if (--m_character.Stats.TeethInventory[0].CurrentHits <= 0)
                                        {
                                            if (Random.value > m_character.Stats.DiamondToothSurviveChance)
                                            {
                                                prefab = m_character.Components.BrokenToothDiamond;
                                            }
                                            else
                                            {
                                                prefab = m_character.Components.DiamondTooth;
                                            }
                                        }
                                        break;
                                }


                                // A non-null prefab means the front tooth leaves the inventory and
                                // is dropped as an item into the current room.
                                if (prefab != null)
                                {
                                    ThrowItem = false;
                                    var item = GameObject.Instantiate(prefab, m_character.Components.ArmorInventory.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                                    var itemRB = item.GetComponent<Rigidbody2D>();

                                    // The push points along the facing direction and upward.
                                    // Multiplying by the item's mass makes the motion the same
                                    // whatever the item weighs.
                                    itemRB.AddForce(new Vector2(m_character.transform.localScale.x, 2) * m_character.Components.ItemDropForce * itemRB.mass);
                                    itemRB.AddTorque(Random.Range(0.5f, 1f) * m_character.Components.MaxItemDropRotationForce * itemRB.mass);

                                    m_character.Stats.TeethInventory.RemoveAt(0);

                                    // Called after the removal so it sees the reduced inventory.
                                    m_character.Stats.ColorInTeeth();

                                    // On a balcony, the dropped item's material takes the
                                    // balcony's projection amount when the material has that
                                    // property.
                                    if(GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony)
                                    {
                                        float projectionAmount = SegmentManager.Instance.Balcony.GetComponent<BalconyGenerator>().ProjectionAmount;

                                        if(item.GetComponent<PickupItem>() != null)
                                        {
                                            SpriteRenderer renderer = item.GetComponent<PickupItem>().Renderer;

                                            if(renderer != null && renderer.material.HasProperty("Balcony_Projection_Amount"))
                                            {
                                                renderer.material.SetFloat("Balcony_Projection_Amount", projectionAmount);
                                            }
                                        }
                                    }
                                }
                            }
                            // DamageType is reset once every tooth hit has been processed. Wanst's
                            // health is never reduced below, because his loss is in his teeth.
                            m_character.Components.Animator.SetAnimatorParameter("DamageType", 0);
                        }
                        else if (m_character.CharacterName == LocaDatabase.Characters.Monster)
                        {
                            // The Monster dies when the damage reaches its current health. A
                            // smaller hit is taken from health further down.
                            if (damage >= m_character.Stats.Health)
                            {
                                m_character.Stats.Health = 0;
                                if (playAnimation)
                                {
                                    m_character.Components.Animator.SetAnimatorParameter("Damaged", true);
                                }
                                Die();
                                return true;
                            }
                        }
                    }

                    // Get character that got damaged, so if player -> look at damaging object and store character
                    if (damagingObject != null && damagingObject.TryGetComponent<Weapon>(out var damagingWeapon)
                                               && damagingWeapon.Owner != null)
                    {
                        // The attacker is only known when the hit came from a Weapon with an
                        // owner. It stays set until the end of the non-player branch below.
                        m_damagingCharacter = damagingWeapon.Owner;
                    }

                    // Set character stats for damage taken
                    if (m_character.Stats.CharacterType != CharacterTypes.Player)
                    {
                        // A companion that is not in combat takes no damage from pendulum or spike
                        // traps unless it is drunk. The check uses exact types, so subclasses of
                        // those traps do not match.
                        if (m_character.Stats.CharacterType == CharacterTypes.Companion
                            && damagingObject != null && !CombatManager.ContainsCompanion(m_character))
                        {
                            var damagingTrap = damagingObject.GetComponentInParent<Trap>();
                            if (!m_character.StatusEffects.CurrentStatus.Contains(Status.Drunk) && damagingTrap != null && (
                                    damagingTrap.GetType() == typeof(LuckyTower.Traps.TrapPendulum) ||
                                    damagingTrap.GetType() == typeof(LuckyTower.Traps.TrapSpike)))
                            {
                                damage = 0;
                            }
                            else
                            {
                                if (m_character.Stats.NudeArmorItem != null && m_character.Stats.HasArmor
                                    || m_character.Stats.NudeHelmetItem != null && m_character.Stats.HasHelmet)
                                {
                                    damage = CheckDamageOnPlayer(damageType, damage);
                                }
                            }
                        }
                        else if (m_character.Stats.NudeArmorItem != null && m_character.Stats.HasArmor
                                 || m_character.Stats.NudeHelmetItem != null && m_character.Stats.HasHelmet)
                        {
                            // Armored non-players have their damage reduced, and a hit reduced to
                            // 0 fires HealthLost.
                            damage = CheckDamageOnPlayer(damageType, damage);
                            if (damage == 0)
                            {
                                m_character.Stats.HealthLost?.Invoke();
                            }
                        }

                        // CurrentDamage is reduced by the final damage after all of these
                        // reductions.
                        m_character.Stats.CurrentDamage -= damage;
                    }

                    // Start invincibility routine
                    if (m_character.Stats.Health > damage || m_character.Stats.CharacterType == CharacterTypes.Player)
                    {
                        // Health is compared before it is reduced below. Invincibility and the hit
                        // animation play only for a hit that does not kill, or always for the
                        // player: Health 3 with damage 3 skips them.
                        m_invicibilityRoutine = m_character.StartCoroutine(InvincibleAfterHit(invincibleDuration));

                        if (playAnimation)
                        {
                            if (m_character.Stats.CharacterType == CharacterTypes.Enemy && !m_character.Stats.Evil)
                            {
                                m_character.Components.Animator.SetAnimatorTrigger("DamageReceived");
                            }
                            m_character.Components.Animator.SetAnimatorParameter("Damaged", true);
                        }
                    }

                    // Add companion behind forcefield to combat manager, so damaging character can attack another enemy
                    if (m_character.Stats.CharacterType == CharacterTypes.Companion && !CombatManager.ContainsCompanion(m_character) && m_damagingCharacter != null)
                    {
                        // A companion attacked by an identified weapon owner is added to combat.
                        CombatManager.AddCompanion(m_character);
                    }

                    // Actual damage taken
                    if (m_character.CharacterName != LocaDatabase.Characters.Wanst && m_character.CharacterName != LocaDatabase.Characters.Monkey)
                    {
                        // Wanst and Monkey are excluded from direct health loss. Gambler and Witch
                        // show damage through sprites and every other character through a texture.
                        m_character.Stats.Health -= damage;

                        if (m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Gambler || m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Witch)
                        {
                            ApplyDamageSprite();
                        }
                        else
                        {
                            ApplyDamageTexture();
                        }
                    }

                    // Count hits towards a push unless the player dealt them
                    if (m_character.Stats.CharacterType != CharacterTypes.Player)
                    {
                        // Hits from anyone other than the current player, or from an unknown
                        // source, count toward the push threshold.
                        if (m_damagingCharacter == null || m_damagingCharacter != Player.CurrentPlayer)
                        {
                            m_character.Stats.CurrentNumberOfHitsBeforePush++;
                        }

                        //Let the npcs get hit back, depending on their size
                        m_character.Actions.GetHitReaction();

                        // Unset waypoints so NPCs don't get glitched
                        if (CombatManager.ContainsEnemy(m_character)
                            || CombatManager.ContainsCompanion(m_character))
                        {
                            if (m_character.Stats.Waypoints != null)
                            {
                                m_character.Stats.ClearWaypoints(false);
                            }

                            // Reset attack, because enemy could still be on cooldown, while already hit by player, so needs to set boolean to false else NPC can't attack
                            m_character.Utilities.ResetAttackCooldown();

                            // An enemy hit by a non-player character it is not already targeting
                            // retargets that attacker. The attacker then switches to this enemy
                            // unless its own current target is targeting it back, in which case
                            // this enemy drops the new target.
                            if (m_character.Stats.CharacterType == CharacterTypes.Enemy
                                && m_damagingCharacter != null
                                && m_character.Stats.TargetCharacter != m_damagingCharacter
                                && (m_damagingCharacter.Stats.CharacterType != CharacterTypes.Player
                                    || m_character.Stats.TargetCharacter == null) && m_damagingCharacter.Stats.CharacterType != CharacterTypes.Player)
                            {
                                if (m_character.Stats.TargetCharacter == null)
                                {
                                    m_character.Stats.FollowTargetCharacter = true;
                                }

                                m_character.Stats.TargetCharacter = m_damagingCharacter;

                                if (m_damagingCharacter.Stats.TargetCharacter != m_character)
                                {
                                    if (m_damagingCharacter.Stats.TargetCharacter != null &&
                                        m_damagingCharacter.Stats.TargetCharacter.Stats.Health ==
                                        m_damagingCharacter.Stats.TargetCharacter.Stats.MaximumHealth)
                                    {
                                        // The attacker's previous target is released only if it is
                                        // still at full health, so a wounded opponent keeps
                                        // fighting.
                                        m_damagingCharacter.Stats.TargetCharacter.Stats.FollowTargetCharacter = false;
                                        m_damagingCharacter.Stats.TargetCharacter.Stats.TargetCharacter = null;
                                    }


                                    if (m_damagingCharacter.Stats.TargetCharacter == null ||
                                        m_damagingCharacter.Stats.TargetCharacter.Stats.TargetCharacter !=
                                        m_damagingCharacter)
                                    {
                                        DebugX.Log($"set target of the damaging character new", DebugX.Team.Braretra);
                                        m_damagingCharacter.Stats.TargetCharacter = m_character;
                                    }
                                    else
                                    {
                                        DebugX.Log($"dont change target of this character", DebugX.Team.Braretra);
                                        m_character.Stats.FollowTargetCharacter = false;
                                        m_character.Stats.TargetCharacter = null;
                                    }
                                }

                                DebugX.Log(
                                    "set target of " + m_character.Stats.CharacterName
                                                     + " to " +
                                                     (m_character.Stats.TargetCharacter?.Stats.CharacterName ??
                                                      "null") + " and target of " +
                                                     m_damagingCharacter.Stats.CharacterName
                                                     + " to " +
                                                     (m_damagingCharacter.Stats.TargetCharacter?.Stats
                                                         .CharacterName ?? "null"), Color.yellow,
                                    DebugX.Team.Braretra, m_character);
                            }
                        }

                        // In Monster state enemies can target the monster
                        else if (m_character.Stats.CharacterType == CharacterTypes.Enemy &&
                                 Player.CurrentPlayer.CharacterName == LocaDatabase.Characters.Monster)
                        {
                            // While the current player is the Monster, an enemy that is not in
                            // combat joins it when hit.
                            CombatManager.AddEnemy(m_character, true);
                        }

                        // The recorded attacker is cleared so the next hit starts fresh.
                        m_damagingCharacter = null;
                    }
                }
            }
            // if invulnerable still invoke the invincibility routine
            else if (damage <= 0)
            {
                // Reached whenever damage is zero or negative. It still starts the invincibility
                // window and interrupts an active attack, but it applies no damage.
                m_invicibilityRoutine = m_character.StartCoroutine(InvincibleAfterHit(invincibleDuration));
                if (m_character.Stats.CurrentWeapon != null
                    && (m_character.Stats.CurrentWeapon.WeaponState == Weapon.WeaponStates.WeaponStart ||
                        m_character.Stats.CurrentWeapon.WeaponState == Weapon.WeaponStates.WeaponUse))
                {
                    m_character.Stats.CurrentWeapon.Interrupt();
                    m_character.Components.Animator.DeactivateAttackBool();
                }
            }

            return true;
        }

        #endregion
    }
}
