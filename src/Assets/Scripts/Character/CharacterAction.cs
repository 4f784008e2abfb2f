/*
 * Kills a character in one pass and tidies up after it. Die first runs a few visual fixes that
 * repeat on every call, then stops early once Stats.Dead is set, so the rest runs only once. That
 * rest zeroes health and stops input, then lets the body fall by ragdoll or by an impulse, ends
 * all status effects and lays down or swaps the colliders. It then branches. Other characters
 * leave combat and drop their gear as loot, and companions also leave the player group and drop
 * gold. For the player, audio is stopped, death lines are chained from nearby companions or evil
 * enemies, combat state is reset, items are dropped and, without respawn, the death UI is shown.
 * GetLastDamageSourceTranslationString supplies the killer key for every commenting line after the
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cinemachine;
using LuckyTower.Combat;
using LuckyTower.Items;
using LuckyTower.LevelLayers;
using LuckyTower.Potions;
using LuckyTower.RoomGeneration;
using Random = UnityEngine.Random;
using LuckyTower.Village;

//for shorter code:
using CSt = LuckyTower.CharacterSystem.CharacterStats;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterAction
    {
        /// <summary>
        /// Everything before the Stats.Dead guard runs on every call, including repeated ones.
        /// OnDeath fires before Dead is set, so its listeners still see a living character.
        /// DeadEvent fires only after health, input and physics have been reset.
        /// </summary>
        public void Die()
        {
            //for death animation on Wanst while standing on balcony
            if (GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony && m_character.CharacterName == LocaDatabase.Characters.Wanst)
            {
                // Only the first PolygonCollider2D found among the children is disabled, and only
                // for Wanst in a Balcony room. It runs before the Dead guard, so repeated calls
                // just disable it again.
                m_character.gameObject.GetComponentInChildren<PolygonCollider2D>().enabled = false;
            }

            //destroy fog target object on character
            if (m_character.Stats.CharacterType == CharacterTypes.Player && m_character.CharacterName == LocaDatabase.Characters.Monster && m_character.Components.FogTargetStairs != null)
            {
                // Only the player-controlled Monster loses this object. The null check lets later
                // calls skip it once Unity reports the destroyed object as null.
                GameObject.Destroy(m_character.Components.FogTargetStairs.gameObject);
            }

            // Runs before the Dead guard, so effects are removed even if Die is called again on a
            // body that is already dead.
            m_character.Components.Animator.RemoveFXonDeath();

            //cancel ease effect on camera if C1 (naturally drunk witch) dies
            if (m_character.StatusEffects.CurrentStatus.Contains(Status.Drunk) && (Player.VonWansts[0].CharacterName == LocaDatabase.Characters.Wanst || Player.VonWansts[0].CharacterName == LocaDatabase.Characters.Monster))
            {
                // The second half of the condition looks at the first entry of Player.VonWansts,
                // not at this character. Any drunk character therefore eases the camera out
                // whenever that entry is Wanst or Monster.
                m_character.StatusEffects.EaseOutCamera();
            }

            // Guard: everything below runs at most once while Stats.Dead stays true.
            if (m_character.Stats.Dead)
            {
                return;
            }

            OnDeath?.Invoke();

            m_character.Stats.Dead = true;

            // Mimics turn from enemy into items on death, which then fall to the ground
            if (m_character.Stats.CharacterType == CharacterTypes.Enemy && !m_character.Stats.InitializedEquipment) m_character.InitializeEquipment(0f);

            // Negative health left by overkill, such as -3, is set to 0 here. Only a health of
            // exactly 0 skips the write.
            if (m_character.Stats.Health != 0) m_character.Stats.Health = 0;
            m_character.Utilities.StopInputImmediately();
            // A DamageType value of 1 or more cancels the current velocity. Lower values keep the
            // momentum from the killing blow.
            if (m_character.Components.Animator.GetAnimatorFloat("DamageType") >= 1) m_character.Components.Rigidbody.velocity = Vector2.zero;
            m_character.Components.Rigidbody.sharedMaterial = m_character.Components.StandingMaterial;
            // A Collider2D with no material of its own falls back to its Rigidbody2D's material,
            // so clearing it leaves only the standing material in effect.
            m_character.Components.Collider.sharedMaterial = null; //death/climbing shouldn't be impacted by friction
            // Stops the ease-out coroutine this class may have started, so it cannot keep changing
            // the body after death.
            if (m_easeOutRoutine != null) m_character.StopCoroutine(m_easeOutRoutine);
            // Zero drag keeps the knockback impulses applied below from being damped.
            m_character.Components.Rigidbody.drag = 0;
            m_character.Stats.DeadEvent?.Invoke();

            if (m_character.gameObject.GetComponentInChildren<AudioTrigger>() != null)
            {
                // True only for Companion characters; all other types get the normal death sound.
                bool companionDeathSound = m_character.Stats.CharacterType == CharacterTypes.Companion ? true : false;
                m_character.gameObject.GetComponentInChildren<AudioTrigger>().ObjectDies(companionDeathSound);
            }

            //set state to death
            m_character.Components.Animator.SetParametersToDeath();

            //trigger death animation
            if (m_character.Components.Animator.ragdoll != null)
            {
                Ragdoll ragdoll = m_character.Components.Animator.ragdoll;
                // The animator float is floored before the cast, so for example 2.7 selects the
                // enum value 2.
                DamageOnTouch.DamageAnimationTypes damType = (DamageOnTouch.DamageAnimationTypes)Mathf.FloorToInt(m_character.Components.Animator.GetAnimatorFloat("DamageType"));

                // Spike and plunger deaths skip the ragdoll, so the body stays at the trap instead
                // of being knocked away.
                if (damType != DamageOnTouch.DamageAnimationTypes.Spikes && damType != DamageOnTouch.DamageAnimationTypes.Plunger && damType != DamageOnTouch.DamageAnimationTypes.PlungerMetal)
                {
                    ragdoll.EnableRagdoll();
                    ragdoll.DeathKnockBack();
                    ragdoll.TryAndFindPickupItem();
                }
            }
            else
            {
                DebugX.LogWarning($"Character {m_character.name} is missing Ragdoll Component Reference in its CharacterAnimator! Can't activate Ragdoll");

                // Fallback without a ragdoll: non-player bodies get a physics impulse, while the
                // player keeps its current motion.
                if (m_character.Stats.CharacterType != CharacterTypes.Player)//everyone but the player
                {
                    // Removing all constraints lets the body rotate and tumble under the torque
                    // below.
                    m_character.Components.Rigidbody.constraints = RigidbodyConstraints2D.None;

                    //Wanst only barely gets a last knockback on lightning death. For all companions in danger, increase knockback
                    if(m_character.Stats.LastKnockback == Vector2.zero) m_character.Stats.LastKnockback = GameManager.Instance.CombatSettings.LightKnockbackStrength;
                    m_character.Stats.LastKnockback += GameManager.Instance.CombatSettings.DeathKnockbackMod;
                    // Velocity is cleared so the impulse alone decides the fall. Multiplying by
                    // mass makes the change in velocity equal the knockback vector whatever the
                    // body's mass.
                    m_character.Components.Rigidbody.velocity = Vector2.zero;
                    m_character.Components.Rigidbody.AddForce(m_character.Stats.LastKnockback * m_character.Components.Rigidbody.mass, ForceMode2D.Impulse);
                    // The torque is ±5. Its sign is the sign of localScale.x times +1 when facing
                    // right or -1 otherwise. For example, a scale of -1 while facing right gives
                    // -5.
                    m_character.Components.Rigidbody.AddTorque(5 * Mathf.Sign(m_character.transform.localScale.x) * (m_character.Stats.FacingDirection == FacingDirections.right ? 1 : -1));
                }
            }
            
            // The value is changed through a local and then assigned back through the property, so
            // the change is stored. Afterwards the dead character can no longer be poisoned.
            PotionEffectBools tempPotionBool = m_character.StatusEffects.PotionEffects;
            tempPotionBool.CanBePoisoned = false;
            m_character.StatusEffects.PotionEffects = tempPotionBool;
            if (m_character.StatusEffects.CurrentStatus.Contains(Status.Poisoned)) m_character.StatusEffects.StopPoison(true);
            // The colour fade is left running only while the Transform status is active.
            if (!m_character.StatusEffects.CurrentStatus.Contains(Status.Transform)) m_character.Components.Animator.StopColorFade();
            foreach (Status status in m_character.StatusEffects.CurrentStatus) m_character.StatusEffects.StopStatusCoroutine(status);

            //rearange collider (e.g. lay it down horizontally) 
            if (m_character.Components.Collider != null && m_character.Components.DeathCollider == null)//if there is no DeathCollider
            {
                // Colliders of non-player bodies are rotated to lie down. Inside this branch the
                // character is never the player, so 0.18f is the offset passed.
                if(m_character.Stats.CharacterType != CharacterTypes.Player)//Wanst player jumps on remaining colliders and pushes bodies around, so remove that
                {
                    m_character.Components.Collider = RotateCollider(m_character.Components.Collider, m_character.Stats.CharacterType == CharacterTypes.Player ? -0.05f : 0.18f);
                }
                //for Wanst, just set collider to off, so Wanst doesn't bump into his body on jump
                else if (m_character.Stats.CharacterType == CharacterTypes.Player && m_character.Components.Collider != null)
                {
                    // The player's collider is disabled only when respawn is off. With respawn on,
                    // the collider stays active.
                    if(!GameManager.Instance.RespawnSettings.Respawn)m_character.Components.Collider.enabled = false;
                }

                //patch item colliders if there are any
                if (m_character.GetComponent<PickupItem>() != null)
                {
                    // Re-grounds a carried item against the collider that was just rotated.
                    m_character.GetComponent<PickupItem>().ReDoGroundActions();
                }
            }
            else if (m_character.Components.Collider != null && m_character.Components.DeathCollider != null)
            {
                // When a dedicated DeathCollider exists, the normal collider is disabled so only
                // the death shape touches the ground.
                m_character.Components.Collider.enabled = false;

                Vector2 transform = m_character.Components.DeathCollider.gameObject.transform.position;

                //set DeathCollider position to ground, but character should land slightly higher (see DeathColliderOffset)
                transform.x += m_character.Components.DeathColliderOffset.x;
                // Example: a DeathCollider at (2, 1) with DeathColliderOffset (0, 0.1) is moved to
                // (2, 1.1).
                transform.y += m_character.Components.DeathColliderOffset.y;
                m_character.Components.DeathCollider.enabled = true;
                m_character.Components.DeathCollider.gameObject.transform.position = transform;

                //check if the character happens to have an item on him
                if (m_character.GetComponent<PickupItem>() != null)
                {
                    // The gravity collider is swapped before ReDoGroundActions, so grounding is
                    // measured against the death collider and not the disabled one.
                    m_character.GetComponent<PickupItem>().GravityCollider = m_character.Components.DeathCollider;//swap out collider for gravity
                    m_character.GetComponent<PickupItem>().ReDoGroundActions();//set to ground but with new deathcollider as reference
                }

                //same for patrol box node and patrol box area, remove, so no gizmos are drawn when this gameobject is deactivated
                if (m_character.GetType() == typeof(Gambler) || (m_character.GetType() == typeof(PatrolingEnemy) && (m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Guard)))
                {
                    // Only Gamblers and PatrolingEnemy guards lose their PushKnockbackArea. It is
                    // disabled first and then destroyed.
                    m_character.Components.PushKnockbackArea.enabled = false;
                    MonoBehaviour.Destroy(m_character.Components.PushKnockbackArea);
                }
            }

            //can't pick up item as a dead man
            if (m_character.Components.PickupCollider != null) m_character.Components.PickupCollider.offset += m_character.Components.DeathPickupColliderOffset;

            //track death for achievements
            AchievementManager.Instance.TrackDeath(m_character, null, m_character.Stats.LastDamageSource);

            // bye bye enemies
            if (m_character.Stats.CharacterType != CharacterTypes.Player)
            {
                // Non-player bodies shed their speed and strength effects. The player keeps these
                // here.
                m_character.Components.Animator.RemoveSpeedFX();
                m_character.Components.ColorReplacer.RemoveStrengthFX();

                m_character.gameObject.TryGetComponent(out Enemy enemy);
                // Marks the platform the enemy belonged to as cleared.
                if (enemy != null && enemy.Platform != null) enemy.Platform.Cleared = true;

                // Both casts require the waypoint and pickup colliders to be BoxCollider2D. The
                // waypoint collider copies the offset that was already shifted by
                // DeathPickupColliderOffset above.
                if (m_character.Components.WaypointCollider != null)
                {
                    //make waypointcollider similar to pickupcollider for dead's
                    m_character.Components.WaypointCollider.offset = m_character.Components.PickupCollider.offset;
                    (m_character.Components.WaypointCollider as BoxCollider2D).size = (m_character.Components.PickupCollider as BoxCollider2D).size;
                }
                
                var currentWeapon = m_character.GetComponent<Weapon>();
                if (currentWeapon)
                {
                    // The dead wielder's weapon is marked not alive and unable to hurt, so it
                    // deals no further damage.
                    currentWeapon.IsAlive = false;
                    currentWeapon.CanHurt = false;

                    //fix weapon direction on death
                    var currentHight = currentWeapon.WeaponRangeHight;
                    currentWeapon.WeaponRangeHight = currentWeapon.WeaponLength;
                    currentWeapon.WeaponLength = currentHight;

                    var attacPos = currentWeapon.WeaponRangeStart.localPosition;
                    // Shifts the start of the attack range by 0.685 along local x to match the
                    // lying pose.
                    attacPos.x += 0.685f;
                    currentWeapon.WeaponRangeStart.localPosition = attacPos;

                    // StopDamage runs before Initialization, so the weapon is rebuilt from the
                    // swapped size and the moved start point.
                    currentWeapon.StopDamage();
                    currentWeapon.Initialization();
                }

                var pickup = m_character.GetComponent<PickupItem>();
                if (pickup)
                {
                    // The body as a pickup goes to the Interactables layer at order 930. A
                    // SortingGroup takes precedence over a single renderer.
                    pickup.RenderLayer = "Interactables";
                    pickup.RenderOrder = 930;

                    if (pickup.SortingGroup != null)
                    {
                        pickup.SortingGroup.sortingLayerName = "Interactables";
                        pickup.SortingGroup.sortingOrder = 930;
                    }
                    else if (pickup.Renderer)
                    {
                        pickup.Renderer.sortingLayerName = "Interactables";
                        pickup.Renderer.sortingOrder = 930;
                    }

                    //mark dead enemy in case he drops a weapon
                    pickup.DroppedAsLoot = true;

                    // Only a DamageType of exactly 1 moves the body to the Traps layer and negates
                    // its order, for example 930 becomes -930. Its pickup indicator is also hidden
                    // while the animation runs.
                    if(m_character.Components.Animator.GetAnimatorFloat("DamageType") == 1)
                    {
                        pickup.DisableIndicatorDuringAnimation = true;
                        if (pickup.SortingGroup != null)
                        {
                            pickup.SortingGroup.sortingLayerName = "Traps";
                            pickup.SortingGroup.sortingOrder *= -1;
                        }
                        else if (pickup.Renderer)
                        {
                            pickup.Renderer.sortingLayerName = "Traps";
                            pickup.Renderer.sortingOrder *= -1;
                        }
                    }
                }

                // Removing the character from the combat manager's lists keeps dead characters out
                // of fight counts.
                if (CombatManager.ContainsEnemy(m_character))
                {
                    CombatManager.RemoveEnemy(m_character);
                }
                
                if (CombatManager.ContainsCompanion(m_character))
                {
                    //recalculate count regardless of cleared enemies count
                    CombatManager.RemoveCompanion(m_character);
                }

                // Disabled so it stops adjusting this body's layering. GetComponent assumes the
                // component exists.
                m_character.GetComponent<ObjectLayerSet>().enabled = false;

                if (m_character.Stats.Waypoints != null) m_character.Stats.ClearWaypoints(false);

                // Untagged, so lookups by tag no longer find the dead character.
                m_character.gameObject.tag = "Untagged";

                //new walkbehaviour because the enemy will be set to standby, but dead enemies can't move
                m_character.Stats.WalkBehaviour = WalkBehaviours.Dead;
                m_character.Stats.TargetCharacter = null;
                m_character.Stats.FollowTargetCharacter = false;
                m_character.Stats.HasMovementTarget = false;
                m_character.Utilities.OnTargetReached = null;

                //kill(deactivate) companion
                if (m_character.Stats.CharacterType == CharacterTypes.Companion || m_character.Stats.Evil)
                {
                    DebugX.Log("companion (" + m_character.Stats.CharacterName + ") died! Noooooo");
                    
                    // Removes the character from the current player's group before it is told to
                    // stay.
                    Player.CurrentPlayer.Stats.RemoveNPCFromPlayerGroup(m_character);

                    Stay();
                    
                    if (m_character.Stats.CurrentWeapon != null && m_character.Stats.CurrentWeaponType != WeaponType.None)
                    {
                        m_character.Stats.CurrentWeapon.PreventAllMovementWhileInUse = false;
                        // Subtracting the NPC layer value removes that bit only when the mask
                        // contains it. For example, 0b1100 - 0b0100 = 0b1000. The dropped weapon
                        // can then hit what the player's weapon hits, apart from NPCs when the
                        // player is Monster.
                        m_character.Stats.CurrentWeapon.SetTargetLayer(Player.CurrentPlayer.Stats.CurrentWeapon.TargetLayerMask - (Player.CurrentPlayer.CharacterName == LocaDatabase.Characters.Monster ? (int)Player.CurrentPlayer.Components.NPCLayer : 0));
                        m_character.Stats.CurrentWeapon.Item.DroppedAsLoot = true;
                    }

                    // When the companion is parented somewhere other than the current room,
                    // m_dropInPlayerRoom is cleared.
                    if (m_character.transform.parent != GameManager.Instance.CurrentRoom.transform)
                    {
                        m_dropInPlayerRoom = false;//for cool gif in wiki page
                    }
                    else m_character.transform.SetParent(GameManager.Instance.CurrentRoom.transform);

                    //stop update string routine
                    m_character.Utilities.HandleHealth();

                    //stop fade to black, NPC is just not there anymore
                    m_character.Components.Animator.StopFadeToBlack();

                    //remove weapon
                    if(m_character.Stats.CurrentWeapon != null) EquipWeapon();

                    //spawn shining goldsack
                    if(m_character.Stats.IsRandoCompanion)
                    {
                        // Rando companions drop a new Goldsack01 at their armor inventory
                        // position, parented to the current room. The sack carries StartGold - 1
                        // coins, for example 9 for a StartGold of 10.
                        GoldSack sack = GameObject.Instantiate<PickupItem>(GameManager.Instance.ItemLibrary.GetItem("Goldsack01"), m_character.Components.ArmorInventory.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform).GetComponent<GoldSack>();
                        sack.SetCoins(m_character.Stats.StartGold - 1);
                        // The impulse points along (localScale.x, 2) and is scaled by
                        // ItemDropForce and the sack's mass. The spin is a random 0.5 to 1 factor,
                        // turning against the character's facing sign.
                        sack.Rigidbody.AddForce(new Vector2(m_character.transform.localScale.x, 2) * m_character.Components.ItemDropForce * sack.Rigidbody.mass, ForceMode2D.Impulse);
                        sack.Rigidbody.AddTorque(Random.Range(.5f, 1f) * m_character.Components.MaxItemDropRotationForce * sack.Rigidbody.mass * sack.RotationMultiplier * Mathf.Sign(m_character.transform.localScale.x) * -1f);
                        // Hides the gold sack drawn on the body, since a real sack has now been
                        // spawned.
                        m_character.Components.Animator.GoldsackGraphicsObject.SetActive(false);
                    }
                    //or normal gold sack
                    else DropAllGold(false);

                    //dialogue line for NPC death
                    if (m_character.gameObject.GetComponentInChildren<CompanionDialogueTrigger>() != null)
                    {
                        // TalkOver is set before the death dialogue starts. The keys come from
                        // "<CharacterName>_death".
                        m_character.Components.AudioComponents.TalkOver = true;
                        m_character.StartCoroutine((m_character.Components.DialogueTrigger as CompanionDialogueTrigger).DialogueManager.PlayDialogueRoutine(null, m_character.Components.AudioComponents, GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(string.Format("{0}_death", m_character.CharacterName))));
                    }
                }
                else
                {
                    if (m_character.Stats.LastDamageReceivedFrom != null)
                    {
                        // The kill oneliner plays only when the last damage came from the player's
                        // current weapon object. Any other source plays nothing here.
                        if (m_character.Stats.LastDamageReceivedFrom != Player.CurrentPlayer.Stats.CurrentWeapon.gameObject)
                        {
                            if(CheckIfCompanionWeapon(m_character.Stats.LastDamageReceivedFrom))
                            {
                            }
                        }
                        else if(m_character.Stats.LastDamageReceivedFrom == Player.CurrentPlayer.Stats.CurrentWeapon.gameObject)
                        {
                            GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Kill, m_character.gameObject);
                        }
                    }

                    //every witch has a weapon, even if she's using the ranged attack with her crystal ball
                    if (m_character.Stats.CharacterType == CharacterTypes.Enemy && m_character.Stats.EnemyType == CSt.EnemyTypes.Witch && m_character.Stats.RangedWitch)
                    {
                        // A ranged witch's weapon is looked up under PotionAttachement. If it
                        // differs from CurrentWeapon it replaces it, so the drop below uses it.
                        if (UtilityFunctions.TryGetComponentInChildren<Weapon>(m_character.Components.PotionAttachement.gameObject, out Weapon witchWeapon) && m_character.Stats.CurrentWeapon != witchWeapon)
                        {
                            DebugX.LogError($"Hey, why was that witch using {m_character.Stats.CurrentWeapon?.name ?? "nothing"} as a weapon? Setting {witchWeapon.Item.ItemName} instead", DebugX.Team.All, m_character.Stats.CurrentWeapon);
                            m_character.Stats.CurrentWeapon = witchWeapon;
                        }
                        else DebugX.Log($"Witch setting current weapon from {m_character.Stats.CurrentWeapon?.name ?? "no weapon"} to nothing, which is f*cking outraging", DebugX.Team.Braretra);
                    }

                    if (m_character.Stats.HasWeapon)
                    {
                        // HasWeapon without a CurrentWeapon is only logged, and nothing is
                        // dropped.
                        if (m_character.Stats.CurrentWeapon == null) DebugX.LogError($"{m_character.Stats.CharacterName} has a weapon ({m_character.Stats.CurrentWeaponType}) but no current weapon is set. Something went wrong with the initialization");
                        else
                        {
                            m_character.Stats.CurrentWeapon.PreventAllMovementWhileInUse = false;
                            // The dropped weapon takes the player's weapon target mask, so it hits
                            // what the player's weapon hits.
                            m_character.Stats.CurrentWeapon.SetTargetLayer(Player.CurrentPlayer.Stats.CurrentWeapon.TargetLayerMask);

                            if (m_character.Stats.CurrentWeaponType == WeaponType.Potion && m_character.Stats.CurrentWeapon.TryGetComponent<PuzzlePotion>(out var potion))
                            {
                                // Only potions that already target something are retargeted. A
                                // Damage potion also gains the pickup layer, unless the Wall layer
                                // is already in its mask.
                                if (potion.TargetMask.value != 0)
                                {
                                    potion.TargetMask = Player.CurrentPlayer.Stats.CurrentWeapon.TargetLayerMask;
                                    if (potion.PotionStatusEffect == Status.Damage && !UtilityFunctions.LayerInMask(potion.TargetMask, (int)PickUpLayers.Wall)) potion.TargetMask += (int)m_character.Components.PickUpLayer;
                                }
                            }

                            // These drop flags are set before EquipWeapon, which is called with no
                            // item and leaves LastDroppedItem set.
                            m_character.Actions.ThrowItem = false;
                            m_character.Actions.AddRandomDropVector = true;
                            EquipWeapon();

                            if (!m_character.gameObject.activeInHierarchy)
                            {
                                // Children of an inactive object are inactive too, so the dropped
                                // item is moved up to the character's parent to stay visible.
                                m_character.Stats.LastDroppedItem.transform.SetParent(m_character.transform.parent);
                            }
                        }
                    }


                    // Blobs multiply and return here. This skips the reparenting below and the
                    // unfreeze coroutine at the end of Die.
                    if(m_character.Stats.EnemyType == CSt.EnemyTypes.Blob)
                    {
                        ((BlobAction)m_character.Actions).Multiply();

                        return;
                    }

                    // Active bodies are moved into the current room's hierarchy, while inactive
                    // ones only clear m_dropInPlayerRoom.
                    if (m_character.gameObject.activeInHierarchy)
                    {
                        m_character.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
                    }
                    else
                    {
                        m_dropInPlayerRoom = false;//for cool gif in wiki page
                    }                    
                }
            }
            else
            {
                // Everything in this block depends on the player having a DialogueManager. Without
                // one, no effects or death lines are played.
                if(m_character.Components.DialogueManager != null)
                {
                    // Filled below and run either when Wanst's own death line ends or straight
                    // away.
                    Action onDeathLineEnded = null;
                    if (m_character.Stats.LastDamageSource != null)
                    {
                        switch (m_character.Stats.LastDamageSource.DamageAnimationType)
                        {
                            case DamageOnTouch.DamageAnimationTypes.Spikes:
                                // Enables the SortingGroup and sets it by hand, because
                                // ObjectLayerSet is disabled for the dead.
                                m_character.GetComponent<ObjectLayerSet>().SortingGroup.enabled = true;
                                var automatic = m_character.GetComponent<ObjectLayerSet>();
                                automatic.SortingGroup.sortingLayerName = "Traps";
                                //can't use ObjectLayerSet, because it will be disabled when the character is dead
                                //do the check manually what sorting group order is required for death on spike traps
                                automatic.SortingGroup.sortingOrder = -10;
                                CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeSuperHeavyDamage, 0f, 0f, 0f, m_character.gameObject);
                                break;
                            case DamageOnTouch.DamageAnimationTypes.Gap:
                                // A Gap death assumes LastDamageReceivedFrom is set. The effects
                                // play only if a GapDeathEffects sits in its children.
                                GapDeathEffects gapDeathEffects = m_character.Stats.LastDamageReceivedFrom.GetComponentInChildren<GapDeathEffects>();
                                if (gapDeathEffects != null)
                                {
                                    gapDeathEffects.PlayGapDeathEffects();
                                }
                                break;
                            default:
                                CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeSuperHeavyDamage, 0f, 0f, 0f, m_character.gameObject);
                                break;
                        }
                    }
                    
                    // Stops audio, the idle routine and any hint before the death lines below are
                    // scheduled.
                    m_character.Components.DialogueManager.StopAllAudio();
                    m_character.Components.DialogueManager.EndIdleRoutine();
                    LuckyTower.UI.HintManager.Instance.CancelCurrentHint();

                    //These death lines need to be played after a delay. Before that, all other audio must be ended (by calling StopAllAudio, which happens just a few lines above)                   

                    //char1 loses and companions are around to comment
                    if (m_character.CharacterName == LocaDatabase.Characters.Wanst && m_character.Stats.GetOnScreenPlayerGroup().Count > 0 || m_character.CharacterName == LocaDatabase.Characters.Monster && CombatManager.EnemiesCount() > 0 && m_character.Stats.GetCurrentFightEnemies().Any(c => c.Stats.Evil))
                    {
                        //see if there are 2 companions to respond to wanst death. Include character, so everyone who dies only has to be accounted for once
                        List<Character> charactersToComment = new List<Character>();
                        
                        if (m_character.CharacterName == LocaDatabase.Characters.Wanst)
                        {
                            // One commenter per character name. Any two rando companions count as
                            // duplicates, so at most one rando comments.
                            foreach (Character rand in m_character.Stats.GetOnScreenPlayerGroup())//kek. Get random companion in playerGroup
                            {
                                //if rand is not null and doesn't already exist in charactersToComment add him to the list
                                if (rand != null && !charactersToComment.Any(c => c.CharacterName == rand.CharacterName || (c.Stats.IsRandoCompanion && rand.Stats.IsRandoCompanion)))
                                {
                                    charactersToComment.Add(rand);
                                }
                            }
                        }
                        else if (m_character.CharacterName == LocaDatabase.Characters.Monster)//Monster 2 lines and wanst 2 lines
                        {
                            // The Monster's commenters are the evil enemies in the current fight,
                            // with the same duplicate rule.
                            foreach (Character rand in CombatManager.GetEnemies())
                            {
                                //if rand is not null and doesn't already exist in charactersToComment add him to the list
                                if (rand != null && rand.Stats.Evil && !charactersToComment.Any(c => c.CharacterName == rand.CharacterName || (c.Stats.IsRandoCompanion && rand.Stats.IsRandoCompanion)))
                                {
                                    charactersToComment.Add(rand);
                                }
                            }
                        }

                        //determine killer translation key
                        var killedBy = "trap";

                        // The first key names the killer only if it is the last entry in the list,
                        // the one who speaks first. A weapon's owner is checked before a Character
                        // on the source, and any other killer becomes "enemy". Without a source it
                        // stays "trap".
                        if(m_character.Stats.LastDamageReceivedFrom != null)
                        {
                            if (m_character.Stats.LastDamageReceivedFrom.TryGetComponent<Weapon>(out var weapon) && weapon.Owner != null && weapon.Owner == charactersToComment[^1])
                            {
                                killedBy = weapon.Owner.CharacterName.ToString();
                            }
                            else if (m_character.Stats.LastDamageReceivedFrom.TryGetComponent<Character>(out var character) && character == charactersToComment[^1])
                            {
                                killedBy = character.CharacterName.ToString();
                            }
                            else
                            {
                                killedBy = "enemy";
                            }
                        }

                        // The key has the form "<name>_wanst_died_<killedBy>_<mood>", where mood
                        // is the speaker's loyalty level.
                        var mood = charactersToComment[^1].Stats.GetLoyalityLevel();

                        var keys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(string.Format("{0}_wanst_died_{1}_{2}", charactersToComment[^1].CharacterName, killedBy, mood));

                        // Lines play from the end of the list to the start. With [A, B], B speaks
                        // first at index 1 and A follows at index 0.
                        int index = charactersToComment.Count - 1;

                        Action stopDeathLine = () =>
                        {
                            GameManager.Instance.Player.Components.DialogueManager.StopAllAudio();
                        };

                        //since we don't know if one or two lines are currently active, so can determine when to move to the next line
                        //we'll just ask again after every sentence. Therefore do the selecting here and give it as parameter to the DialogueManager
                        Action followingCharacter = null;
                        // Each call moves to the next speaker and rebuilds the keys. From this
                        // point the killer key comes from GetLastDamageSourceTranslationString,
                        // which names only companions.
                        followingCharacter = () => {
                            index--;

                            mood = charactersToComment[index].Stats.GetLoyalityLevel();
                            killedBy = GetLastDamageSourceTranslationString(m_character);
                            keys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(string.Format("{0}_wanst_died_{1}_{2}", charactersToComment[index].CharacterName, killedBy, mood));
                        };
                        // The first line is forced, so it plays even though all audio was just
                        // stopped.
                        GameManager.Instance.Player.Components.DialogueManager.DayLogueTarget = charactersToComment[index].gameObject;
                        GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(null, charactersToComment[index].Components.AudioComponents, keys, force: true);
                        // While index > 0 the chain waits TimeToNextAudio, plays the next line and
                        // calls itself again. With three speakers, index 2 speaks, then 1 and 0
                        // each after a delay. At index 0 the player's idle routine restarts.
                        onDeathLineEnded = () =>
                        {
                            if(index > 0) GameManager.Instance.Player.StartCoroutine(CoroutineX.Delayed(() =>
                            {
                                followingCharacter();
                                GameManager.Instance.Player.Components.DialogueManager.DayLogueTarget = charactersToComment[index].gameObject;
                                GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(null, charactersToComment[index].Components.AudioComponents, keys, force: true);
                                onDeathLineEnded();
                            }, GameManager.Instance.Player.Components.AudioComponents.TimeToNextAudio));
                            else m_character.Components.DialogueManager.RestartIdleRoutine(true);
                        };
                    }
                    //else if a sword or projectile killed the player, make him disappear
                    else if (m_character.Stats.LastDamageSource != null)
                    {
                        // Only when no one comments do Destruction and Gap deaths remove the
                        // player object, after 0.1 seconds.
                        if (m_character.Stats.LastDamageSource.DamageAnimationType == DamageOnTouch.DamageAnimationTypes.Destruction || (m_character.Stats.LastDamageSource.DamageAnimationType == DamageOnTouch.DamageAnimationTypes.Gap))//use character instead of wanst, in case of future random
                        {
                            GameObject.Destroy(m_character.gameObject, 0.1f);
                        }
                    }

                    // With no commenters, the callback only restarts the idle routine.
                    if(onDeathLineEnded == null)
                    {
                        onDeathLineEnded = () =>
                        {
                            m_character.Components.DialogueManager.RestartIdleRoutine(true);
                        };
                    }

                    m_character.Components.Animator.DeactivateSalsa();
                    DebugX.Log($"playing death line ({m_character.Utilities.AllowDeathLine} && Wanst && not Destruction) or invoking companion lines", DebugX.Team.Braretra);
                    if (m_character.Utilities.AllowDeathLine)
                    {
                        // Wanst says a death line unless he was destroyed. onDeathLineEnded is
                        // passed along as the action for when that line finishes.
                        if (m_character.CharacterName == LocaDatabase.Characters.Wanst && (m_character.Stats.LastDamageSource != null && m_character.Stats.LastDamageSource.DamageAnimationType != DamageOnTouch.DamageAnimationTypes.Destruction || m_character.Stats.LastDamageSource == null))
                        {
                            m_character.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Death, m_character.Stats.LastDamageReceivedFrom, targetAction: onDeathLineEnded, force: true);
                        }
                        else
                        {
                            onDeathLineEnded?.Invoke();//might cause a bug when NPC counter will end lines of other NPCs
                        }
                    }
                    else
                    {
                        // Without a death line, the chain or the idle restart starts straight
                        // away.
                        onDeathLineEnded?.Invoke();
                    }
                }

                //reset machineries for arena (because I don't know how to disconnect all the characters from their doors and machineries)
                CombatManager.FightBigBand = false;
                CombatManager.ClearEnemies();
                CombatManager.RemoveAllCompanions();

                //if all is lost keep companions around as the cold silence grips the room
                if (!GameManager.Instance.RespawnSettings.Respawn)
                {
                    // The group is copied before it is iterated, since RemoveFromPlayerGroup
                    // changes it during the loop.
                    List<Character> followingCompanions = new List<Character>(m_character.Stats.GetFollowingCompanions());//create copy, because PlayerGroup will change if player is loser
                    foreach (Character loyalFriends in followingCompanions)
                    {
                        //use action so all cleanup like particles and ObjectLayerSet is done as well
                        loyalFriends.Actions.RemoveFromPlayerGroup();
                        loyalFriends.Actions.Stay();
                        // The target is the player's x plus StopDistance times the sign of (player
                        // x - companion x). With the player at 10, a companion at 7 and
                        // StopDistance 2, the target is 12.
                        loyalFriends.Actions.MoveTo(m_character.transform.position.x + loyalFriends.Stats.StopDistance * Mathf.Sign(m_character.transform.position.x - loyalFriends.transform.position.x), LayerManager.CurrentPlayerLayer, WalkBehaviours.Wait, false, "", false);//kick back
                    }
                }

                //drop remaining weapons
                m_character.Components.DetectionRange.DetectionRangeEnabled(false);

                // Requires a current weapon. The random drop vector follows that weapon's
                // AddForceOnDrop setting.
                if (m_character.Stats.CurrentWeapon.GetComponent<PickupItem>() != null) m_character.Actions.AddRandomDropVector = m_character.Stats.CurrentWeapon.GetComponent<PickupItem>().AddForceOnDrop;//important for bug bag 10851, when item throw breaks, but for direction this way

                //replace audio data if in respawn mode
                if (GameManager.Instance.RespawnSettings.Respawn && !respawned)
                {
                    // Respawn events are set only in respawn mode and only when respawned is
                    // false.
                    SetRespawnEvents(GameManager.Instance.RespawnSettings);
                }

                // The +2 drop force applies only to these drops and is removed afterwards, so
                // ItemDropForce ends unchanged.
                m_character.Components.ItemDropForce += 2;//make drop force higher for player group and character, so items fly closer
                EquipWeapon();
                // Equipping nothing, swapping hands and equipping nothing again clears both hands,
                // and any gold sack is unequipped last.
                m_character.Actions.SwapItemsInHand(true);
                EquipWeapon();
                if (m_character.Stats.CurrentGoldSack != null) m_character.Actions.UnequipGoldSack();
                m_character.Components.ItemDropForce -= 2;


                if (m_character.CharacterName == LocaDatabase.Characters.Wanst)
                {
                    //disable toothholes on death (until the animation is at the state when teeth grow out of the holes again)              
                    m_character.Components.ToothHole1.SetActive(false);
                    // Both tooth holes are hidden on death, for Wanst only.
                    m_character.Components.ToothHole2.SetActive(false);
                }

                //cancel respawn
                if (!GameManager.Instance.RespawnSettings.Respawn)
                {
                    // Without respawn, the camera stops following and music stops. The death UI's
                    // second argument is true in the Master scene or when the saved village end
                    // screen isn't Funeral, and the file is read on every such death.
                    CameraManager.Instance.VirtualCamera.Follow = null;
                    GameManager.Instance.ShowDeathUI(1f, GameManager.Instance.SceneName == GameData.SceneName.Master || FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).EndScreen != VillageManager.EndScreenType.Funeral);
                    AudioManager.Instance.StopMusic();
                }
            }

            if(m_character.gameObject.activeInHierarchy)
            {
                // StartCoroutine needs an active GameObject, so inactive bodies skip unfreezing
                // their rotation.
                m_character.StartCoroutine(WaitForUnfreezeRotation());
            }
        }

        /// <summary>
        /// Returns "trap" when there is no source. The killer is a weapon's owner when the source
        /// is a weapon with an owner, and otherwise a Character on the source. Only companions are
        /// named; every other killer, or none, gives "enemy". For example, a sword owned by a
        /// companion returns that companion's name.
        /// </summary>
        private string GetLastDamageSourceTranslationString(Character victim)
        {
            GameObject source = victim.Stats.LastDamageReceivedFrom;
            if (source == null) return "trap";
            Character killer = source.TryGetComponent<Weapon>(out var weapon) && weapon.Owner != null ? weapon.Owner : source.GetComponent<Character>();
            return killer != null && killer.Stats.CharacterType == CharacterTypes.Companion ? killer.CharacterName.ToString() : "enemy";
        }
    }
}
