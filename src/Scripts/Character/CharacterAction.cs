/*
 * Resolves how a hit is absorbed by a character's armor and helmet, and drives the related visuals
 * and movement for characters and companions. CheckDamageOnPlayer lowers armor values and may call
 * DestroyArmor or DestroyHelmet before returning the damage left over. Death colliders,
 * invincibility, attack, fall and jump coroutines run on the character and clear their own handles
 * when they finish. ApplyDamageTexture and ApplyDamageSprite cache dmgTextureLength, which
 * AdjustMaterial then reads. Follow, Stay, WalkAside, FindHammerguySafeSpot and
 * CancelMovementTarget set the shared movement fields in m_character.Stats, and Alva's comment
 * callbacks are subscribed in Follow and removed in Stay.
 */
using UnityEngine;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Video;
using LuckyTower.UI;
using LuckyTower.RoomGeneration;
using System;

using Random = UnityEngine.Random;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterAction
    {
        #region Damage
        /// <summary>
        /// Returns the damage that still reaches health after equipment has absorbed what it can: 0
        /// means fully absorbed, 999 is used as a lethal amount, and any other value is passed on.
        /// Along the way it lowers armor or helmet values and may destroy or unequip them, so
        /// calling it has side effects even when it returns 0.
        /// </summary>
        public int CheckDamageOnPlayer(DamageOnTouch.DamageTypes damageType, int damage, bool damagedByEvelius = false)
        {
            switch (damageType)
            {
                case DamageOnTouch.DamageTypes.None:
                    damage = 0;
                    break;

                case DamageOnTouch.DamageTypes.NudeOnly:
                    // Damage passes only while the character wears the nude armor item and is not
                    // Monster; any worn armor, or being Monster, cancels it completely.
                    if (m_character.Stats.CurrentArmor != m_character.Stats.NudeArmorItem || m_character.CharacterName == LocaDatabase.Characters.Monster)
                    {
                        damage = 0;
                    }
                    break;

                case DamageOnTouch.DamageTypes.Regular:
                    // Body armor takes the whole hit, whatever value it has left. For example,
                    // armor at 1 hit for 3 drops to -2, is destroyed, and 0 damage passes.
                    if (m_character.Stats.CurrentArmor != m_character.Stats.NudeArmorItem)
                    {
                        m_character.Stats.CurrentArmorInstance.CurrentArmorValue -= damage;
                        damage = 0;
                        if (m_character.Stats.CurrentArmorInstance.CurrentArmorValue <= 0)
                        {
                            DestroyArmor();
                        }
                    }
                    else if (m_character.Stats.CurrentHelmet != m_character.Stats.NudeHelmetItem)
                    {
                        // The helmet only partly absorbs, and the excess is computed from the
                        // value before the hit. For example, helmet 2 hit for 3 gives damageDif 1:
                        // the helmet drops to -1, is destroyed, and 1 damage passes. Helmet 3 hit
                        // for 1 gives -2, clamped to 0.
                        var damageDif = damage - m_character.Stats.CurrentHelmetInstance.CurrentArmorValue;
                        m_character.Stats.CurrentHelmetInstance.CurrentArmorValue -= damage;
                        damage = damageDif < 0 ? 0 : damageDif;
                        if (m_character.Stats.CurrentHelmetInstance.CurrentArmorValue <= 0)
                        {
                            DestroyHelmet();
                        }
                        else
                        {
                            // A helmet that survives the hit is still unequipped, so it never
                            // stays on after absorbing a Regular hit.
                            UnequipHelmet();
                        }
                    }
                    break;

                case DamageOnTouch.DamageTypes.TwoHit:
                    // Without real armor, or as Monster, this type is lethal. A pending animator
                    // DamageType of 5 is reset to 0 first.
                    if (m_character.Stats.CurrentArmor == m_character.Stats.NudeArmorItem || m_character.CharacterName == LocaDatabase.Characters.Monster)
                    {
                        if (m_character.Components.Animator.GetAnimatorFloat("DamageType") == 5)
                        {
                            m_character.Components.Animator.SetAnimatorParameter("DamageType", 0f);
                        }
                        damage = 999;
                    }
                    else
                    {
                        // With armor, an animator DamageType of 5 means the TrapGap under the last
                        // damage source grabs the character and the armor loses value normally.
                        // Otherwise the armor breaks outright. In both cases no damage passes.
                        if (m_character.Components.Animator.GetAnimatorFloat("DamageType") == 5)
                        {
                            m_character.Stats.LastDamageReceivedFrom.GetComponentInChildren<TrapGap>().GrabCharacter(m_character);
                            m_character.Stats.CurrentArmorInstance.CurrentArmorValue -= damage;
                            if (m_character.Stats.CurrentArmorInstance.CurrentArmorValue <= 0)
                            {
                                DestroyArmor();
                            }
                            damage = 0;
                        }
                        else
                        {
                            DestroyArmor();
                            damage = 0;
                        }
                    }
                    break;

                case DamageOnTouch.DamageTypes.TwoHitSolid:
                    // Only Wanst in non-nude armor of the Solid type survives this hit. When the
                    // blow comes from Evelius, the armor is destroyed with instantiateArmor false.
                    if (m_character.Stats.CurrentArmor != m_character.Stats.NudeArmorItem && m_character.Stats.CurrentArmor.ArmorType == ArmorItem.ArmorTypes.Solid && m_character.CharacterName == LocaDatabase.Characters.Wanst)
                    {
                        m_character.Stats.CurrentArmorInstance.CurrentArmorValue -= damage;
                        if (m_character.Stats.CurrentArmorInstance.CurrentArmorValue <= 0)
                        {
                            DestroyArmor(!damagedByEvelius);
                        }
                        damage = 0;
                    }
                    else
                    {
                        damage = 999;
                    }
                    break;

                case DamageOnTouch.DamageTypes.TwoHitDrop:
                    // Only Wanst in any non-nude armor survives. When armor breaks from a Spikes
                    // damage animation, a heavy camera shake is added at the character.
                    if (m_character.Stats.CurrentArmor != m_character.Stats.NudeArmorItem && m_character.CharacterName == LocaDatabase.Characters.Wanst)
                    {
                        m_character.Stats.CurrentArmorInstance.CurrentArmorValue -= damage;
                        if (m_character.Stats.CurrentArmorInstance.CurrentArmorValue <= 0)
                        {
                            DestroyArmor();
                            if (m_character.Stats.LastDamageSource.DamageAnimationType == DamageOnTouch.DamageAnimationTypes.Spikes)
                            {
                                CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeHeavyDamage, newPosition: m_character.gameObject);
                            }
                        }
                        damage = 0;
                    }
                    else
                    {
                        damage = 999;
                    }
                    break;

                case DamageOnTouch.DamageTypes.HatsOff:
                    // No helmet means lethal damage. With a helmet, non-players, Monster and Wanst
                    // lose the helmet, while other player characters lose their body armor
                    // instead.
                    if (m_character.Stats.CurrentHelmet == m_character.Stats.NudeHelmetItem)
                    {
                        damage = 999;
                    }
                    else
                    {
                        damage = 0;
                        if ((m_character.Stats.CharacterType != CharacterTypes.Player) || (m_character.CharacterName == LocaDatabase.Characters.Monster && m_character.Stats.CurrentHelmet != m_character.Stats.NudeHelmetItem) || m_character.CharacterName == LocaDatabase.Characters.Wanst)
                        {
                            DestroyHelmet();
                        }
                        else
                        {
                            DestroyArmor(!damagedByEvelius);
                        }
                    }
                    break;

                case DamageOnTouch.DamageTypes.Instakill:
                    damage = 999;
                    break;

                case DamageOnTouch.DamageTypes.TeethOnly:

                    break;

                default: break;
            }

            // Types with no case, and TeethOnly, return the incoming damage unchanged.
            return damage;
        }

        /// <summary>
        /// OnDestroyArmor fires before the HasArmor check, so listeners are notified even when no
        /// armor is worn. The armor's own destroy event receives instantiateArmor. The unequip runs
        /// before the destroy, so LastDroppedItem is read only after UnequipArmor.
        /// </summary>
        public void DestroyArmor(bool instantiateArmor = true)
        {
            OnDestroyArmor?.Invoke(m_character.Stats.ArmorItem);
            if (!m_character.Stats.HasArmor)
            {
                return;
            }
            m_character.Stats.CurrentArmorInstance.OnDestroyEvent?.Invoke(instantiateArmor);

            UnequipArmor();
            UnityEngine.Object.Destroy(m_character.Stats.LastDroppedItem.gameObject);
        }

        /// <summary>
        /// Same order as DestroyArmor: the helmet's destroy event, then the unequip, then
        /// destruction of whatever LastDroppedItem refers to afterwards.
        /// </summary>
        public void DestroyHelmet()
        {
            m_character.Stats.CurrentHelmetInstance.OnDestroyEvent?.Invoke();
            UnequipHelmet();
            UnityEngine.Object.Destroy(m_character.Stats.LastDroppedItem.gameObject);
        }

        #endregion
        #region Collider
        /// <summary>
        /// True only when the object is the current weapon of a member of the player group. An
        /// empty group returns false without iterating.
        /// </summary>
        bool CheckIfCompanionWeapon(GameObject weapon)
        {
            if (Player.CurrentPlayer.Stats.PlayerGroupCount() <= 0)
                return false;

            foreach (Character companions in Player.CurrentPlayer.Stats.GetCurrentPlayerGroup())
            {
                if (companions.Stats.CurrentWeapon != null && companions.Stats.CurrentWeapon.gameObject == weapon)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reshapes the given box collider in place (the same instance is returned) to lie flat.
        /// Width and height are swapped, and the offset is rebuilt from the old offset y and the
        /// character's DeathColliderOffset. Example: size (0.5, 2), offset (0, 1), facing right,
        /// yOffset 0.2, zero DeathColliderOffset gives size (2, 0.5) and offset (-0.5, 0.8).
        /// </summary>
        Collider2D RotateCollider(Collider2D collider, float yOffset, float xOffset = 0.0f, CharacterStats.EnemyTypes enemyType = CharacterStats.EnemyTypes.Monster)
        {
            if (m_character.Stats.CharacterType == CharacterTypes.Enemy)
            {
                switch (enemyType)
                {
                    case CharacterStats.EnemyTypes.Monster:
                        // A Monster enemy is shifted only when it has no potential weapons. Witch,
                        // Wizard and Gambler always get their fixed or collider-based shift.
                        if (m_character.Stats.PotentialWeapons.Count == 0)
                            xOffset = xOffset - 0.75f;
                        break;
                    case CharacterStats.EnemyTypes.Witch:
                        xOffset = xOffset - 0.68f;
                        break;
                    case CharacterStats.EnemyTypes.Wizard:
                        xOffset = xOffset - 0.6f;
                        break;
                    case CharacterStats.EnemyTypes.Gambler:
                        xOffset = xOffset - (m_character.Components.PickupCollider.offset.y / 2);
                        break;
                    default: break;
                }
            }

            BoxCollider2D newCollider = collider as BoxCollider2D;
            Vector2 size = newCollider.size;
            float x = size.x;
            size.x = size.y;
            size.y = x;

            newCollider.size = size;

            Vector2 colliderOffset = newCollider.offset;
            // The new x comes from the old y: the full y when facing left, otherwise minus half of
            // it.
            colliderOffset.x = m_character.Stats.FacingDirection == FacingDirections.Left ? colliderOffset.y : colliderOffset.y / 2 * -1f;

            // x still holds the old width, which is now the height, so half of it lifts the box to
            // sit on the ground before yOffset is subtracted.
            colliderOffset.y = (x / 2) - yOffset;
            colliderOffset.x += m_character.Components.DeathColliderOffset.x + xOffset;
            colliderOffset.y += m_character.Components.DeathColliderOffset.y;

            newCollider.offset = colliderOffset;

            return newCollider;
        }
        #endregion
        #region Invincibility
        /// <summary>
        /// Clears m_invicibilityRoutine when it ends, so a non-null handle means the
        /// invulnerability window is still running.
        /// </summary>
        IEnumerator InvincibleAfterHit(float invincibleDuration)
        {
            m_character.Stats.IsInvulnerable = true;

            yield return new WaitForSeconds(invincibleDuration);

            m_character.Stats.IsInvulnerable = false;
            m_invicibilityRoutine = null;
        }

        /// <summary>
        /// Only clears IsInvulnerable after two seconds; it does not set the flag itself.
        /// </summary>
        IEnumerator InvincibleAfterResurrect()
        {
            yield return new WaitForSeconds(2f);
            m_character.Stats.IsInvulnerable = false;
        }

        /// <summary>
        /// Stops any running attack coroutine through the character that runs it, and always ends
        /// target following, even when no attack is active.
        /// </summary>
        public void StopAttackBehaviour()
        {
            if (m_attackCoroutine != null)
            {
                m_character.StopCoroutine(m_attackCoroutine);
                m_attackCoroutine = null;
            }
            m_character.Stats.FollowTargetCharacter = false;
        }

        /// <summary>
        /// Waits one physics step, then waits until the animator leaves AttackPhase before it stops
        /// following the target and clears its own handle.
        /// </summary>
        IEnumerator AttackBehaviourSupportive()
        {
            yield return new WaitForFixedUpdate();
            yield return new WaitUntil(() => !m_character.Components.Animator.GetAnimationBool("AttackPhase"));
            m_character.Stats.FollowTargetCharacter = false;
            m_attackCoroutine = null;
        }
        #endregion
        #region Fall
        /// <summary>
        /// After a quarter second the body may rotate, and a small torque starts the tip-over.
        /// </summary>
        IEnumerator WaitForUnfreezeRotation()
        {
            yield return new WaitForSeconds(0.25f);
            m_character.Components.Rigidbody.freezeRotation = false;
            m_character.Components.Rigidbody.AddTorque(1);
        }
        #endregion
        #region Jump
        /// <summary>
        /// Starts each jump in turn, then waits until InputAllowed is true again, which
        /// WaitForStopAtTarget sets once a target has been passed. This keeps the jumps strictly
        /// one after another.
        /// </summary>
        IEnumerator DoConsecutiveJumps(Vector2[] targets, float angle)
        {
            int currentIndex = 0;
            while (currentIndex < targets.Length)
            {
                JumpToPoint(targets[currentIndex], angle, true);
                currentIndex++;
                yield return new WaitUntil(() => m_character.Stats.InputAllowed);
            }
        }

        /// <summary>
        /// The direction from start to target decides which side counts as passed, with a 0.1
        /// margin. For example, start.x 0 and target.x 5 wait until the body's x exceeds 5.1. The
        /// body then stops, input returns, and the jump state is cleared.
        /// </summary>
        IEnumerator WaitForStopAtTarget(Vector2 start, Vector2 target)
        {

            yield return new WaitUntil(() =>
            {
                return (((target.x - start.x) > 0 && ((target.x + 0.1f) < m_character.Components.Rigidbody.position.x))
            || ((target.x - start.x) < 0 && ((target.x - 0.1f) > m_character.Components.Rigidbody.position.x)));
            });
            m_character.Components.Rigidbody.velocity = Vector2.zero;
            m_character.Stats.InputAllowed = true;
            m_character.Stats.JumpToCoroutine = null;
            m_character.Stats.JumpToTarget = new Vector2();
        }
        #endregion
        #region HealthAdjustment
        /// <summary>
        /// Reads the frame count from the first body renderer's material. Without a
        /// DamageTextureLength property it does nothing and leaves dmgTextureLength as it was.
        /// </summary>
        public void ApplyDamageTexture()
        {
            if (m_character.Components.ColorReplacer.BodyRenderers[0].material.HasProperty("DamageTextureLength"))
            {
                dmgTextureLength = m_character.Components.ColorReplacer.BodyRenderers[0].material.GetFloat("DamageTextureLength");
            }
            else
                return;

            AdjustMaterial();
        }

        /// <summary>
        /// Maps the health ratio onto damage frames using the cached dmgTextureLength. Example with
        /// length 4: health 1 of 4 rounds to 1, so DamageState becomes 4 - 1 - 1 = 2. Full health
        /// gives -1, because this path does not clamp. Renderers without either property name only
        /// get the blood flag.
        /// </summary>
        public void AdjustMaterial()
        {

            var max = m_character.Stats.MaximumHealth;
            var currentHealth = Mathf.RoundToInt((float)m_character.Stats.Health / (float)max * dmgTextureLength);

            float adjustedHealth = (dmgTextureLength - currentHealth) - 1;

            foreach (Renderer renderer in m_character.Components.ColorReplacer.BodyRenderers)
            {
                if (GameManager.Instance.Blood)
                    renderer.material.SetFloat("_Blood", 1f);
                else
                    renderer.material.SetFloat("_Blood", 0f);
                if (renderer.material.HasProperty("DamageState"))
                {
                    renderer.material.SetFloat("DamageState", adjustedHealth);
                }
                if (renderer.material.HasProperty("_DamageState"))
                {
                    renderer.material.SetFloat("_DamageState", adjustedHealth);
                }
            }
        }

        /// <summary>
        /// Same mapping as AdjustMaterial but clamped to 0 and used as an array index. With length
        /// 4, full health gives index 0 and zero health gives 3. The blood setting picks
        /// DamageTextureBlood or DamageSprites for every DamageTexture renderer.
        /// </summary>
        public void ApplyDamageSprite()
        {
            if (m_character.Components.ColorReplacer.BodyRenderers[0].material.HasProperty("DamageTextureLength"))
            {
                dmgTextureLength = m_character.Components.ColorReplacer.BodyRenderers[0].material.GetFloat("DamageTextureLength");
            }
            else
                return;

            var currentHealth = Mathf.RoundToInt((float)m_character.Stats.Health / (float)m_character.Stats.MaximumHealth * dmgTextureLength);
            float adjustedHealth = Mathf.Max((dmgTextureLength - currentHealth) - 1, 0);

            if (GameManager.Instance.Blood)
            {
                foreach (SpriteRenderer r in m_character.Components.ColorReplacer.DamageTexture)
                {
                    r.sprite = m_character.Components.ColorReplacer.DamageTextureBlood[(int)adjustedHealth];
                }
            }
            else
            {
                foreach (SpriteRenderer r in m_character.Components.ColorReplacer.DamageTexture)
                {
                    r.sprite = m_character.Components.ColorReplacer.DamageSprites[(int)adjustedHealth];
                }
            }
        }
        #endregion

        public bool RejectingGold { get { return m_rejectGold; } set { m_rejectGold = value; } }

        #region MovementBehaviour
        /// <summary>
        /// Switches between the two states, so a following character stays and any other one
        /// follows.
        /// </summary>
        public void ToggleStayFollow()
        {
            if (m_character.Stats.Following == false)
            {
                Follow();
            }
            else
            {
                if (m_character.Stats.Following == true)
                {
                    Stay();
                }
            }
        }

        /// <summary>
        /// Stops following and clears the movement target. The character is reparented to the
        /// current room only while active. A PickedUp walk behaviour is kept. For Alva, the comment
        /// callbacks added in Follow are unsubscribed and nulled, so the next Follow builds fresh
        /// ones.
        /// </summary>
        public void Stay()
        {
            if (m_character.gameObject.activeInHierarchy)
                m_character.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
            m_character.Stats.HasMovementTarget = false;
            m_character.Stats.Following = false;
            m_character.Stats.DistanceModifier = 0f - m_character.Stats.StopFurtherDistance;
            m_character.Components.LayerSetter.Layer = m_character.Stats.CurrentLayer;
            m_character.Components.Collider.sharedMaterial = m_character.Components.StandingMaterial;

            if (m_character.Stats.WalkBehaviour != WalkBehaviours.PickedUp)
                m_character.Stats.WalkBehaviour = WalkBehaviours.Stay;
            ReorderGroup();

            m_character.Components.Animator.SetAnimatorParameter("Idle", true);
            m_character.Components.Animator.SetAnimatorParameter("Walking", false);
            m_character.Components.Animator.SetAnimatorParameter("Jumping", false);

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
        }

        /// <summary>
        /// Same as Stay() except that HasMovementTarget is left untouched and group reordering
        /// happens only when reorder is true.
        /// </summary>
        public void Stay(bool reorder)
        {
            if (m_character.gameObject.activeInHierarchy)
                m_character.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
            m_character.Stats.Following = false;
            m_character.Stats.DistanceModifier = 0f - m_character.Stats.StopFurtherDistance;
            m_character.Components.LayerSetter.Layer = m_character.Stats.CurrentLayer;
            m_character.Components.Collider.sharedMaterial = m_character.Components.StandingMaterial;

            if (m_character.Stats.WalkBehaviour != WalkBehaviours.PickedUp)
                m_character.Stats.WalkBehaviour = WalkBehaviours.Stay;
            if (reorder)
                ReorderGroup();

            m_character.Components.Animator.SetAnimatorParameter("Idle", true);
            m_character.Components.Animator.SetAnimatorParameter("Walking", false);
            m_character.Components.Animator.SetAnimatorParameter("Jumping", false);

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
        }

        /// <summary>
        /// Turns the character into a following companion, unless a wall check defers it.
        /// </summary>
        public void Follow()
        {
            if (m_lonelyTimer != null)
            {
                // The lonely timer is stopped through GameManager.Instance, because Unity stops a
                // coroutine only through the MonoBehaviour that runs it.
                GameManager.Instance.StopCoroutine(m_lonelyTimer);
                m_lonelyTimer = null;
            }
            // The parent is cleared unless the character hangs on the player's weapon attachment.
            if (Player.CurrentPlayer.Components.WeaponAttachment != m_character.transform.parent)
                m_character.transform.SetParent(null);
            // The OR leaves WallLayer unchanged exactly when the AheadLayer bit is already in the
            // wall mask. For example, AheadLayer 8 with WallLayer 256 gives 256, which counts as a
            // wall ahead. A character that has not moved to the wall yet also goes through
            // WaitForNoWall, and the method returns without following.
            if ((1 << m_character.Utilities.AheadLayer | (int)m_character.Components.WallLayer) == (int)m_character.Components.WallLayer || !m_character.Stats.MovedToWall)
            {
                DebugX.Log(string.Format("{0} Waiting for wall {1}", m_character.Stats.CharacterName, m_character.Stats.MovedToWall), DebugX.Team.Braretra);
                m_character.StartCoroutine(WaitForNoWall(3f, m_character.Stats.MovedToWall ? 0 : 1));
                m_character.Stats.MovedToWall = true;
                return;
            }

            if (m_character.CharacterName == LocaDatabase.Characters.Alva)
            {
                // Subscribing only when not already following stops repeated Follow calls from
                // adding duplicate handlers.
                if (!m_character.Stats.Following)
                {
                    m_commentPotionAction = () =>
                    {
                        CommentOnPotion();
                    };
                    m_commentKitchenAction = (x) =>
                    {
                        CommentOnWitchKitchen(x);
                    };
                    Player.CurrentPlayer.Actions.OnPickup += m_commentPotionAction;
                    Player.CurrentPlayer.Actions.OnEnterDoor += m_commentKitchenAction;
                }
            }
            m_character.Stats.Following = true;
            m_character.Stats.WasFollowing = false;

            m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;

            // Takes the distance modifier of the last entry in the following list; Last() throws
            // if that list is empty.
            m_character.Stats.DistanceModifier = Player.CurrentPlayer.Stats.GetFollowingCompanions().Last().Stats.DistanceModifier;

            ReorderGroup();
        }

        /// <summary>
        /// Chooses where to flee from Hammerguy: an x position, a layer and possibly a door to
        /// enter. With depth layers it uses doors, walls or a neighbouring layer; in a flat room it
        /// uses the nearer usable door or a wall. RunFromHammerguy is set first, and WalkAside
        /// checks it to stay out of the way.
        /// </summary>
        public void FindHammerguySafeSpot(float hammerguyPos, int hammerguyLayer)
        {
            int layer = 0;
            float offset = float.PositiveInfinity;
            Door door = null;
            m_character.Stats.RunFromHammerguy = true;

            if (GameManager.Instance.CurrentRoom.DepthLayers > 0)
            {
                // Compares the side Hammerguy is on with the direction toward the next layer.
                if (Mathf.Sign(m_character.transform.position.x - hammerguyPos) != m_character.Utilities.NextLayerDirection(m_character.Stats.CurrentLayer != 0))
                {
                    DebugX.Log(string.Format("Hammerguy is in next layer direction (current layer: {0})", m_character.Stats.CurrentLayer), DebugX.Team.All);
                    if (GameManager.Instance.CurrentRoom.EntranceDoor.OwnLayer == m_character.Stats.CurrentLayer)
                    {
                        offset = GameManager.Instance.CurrentRoom.EntranceDoor.transform.position.x;
                        door = GameManager.Instance.CurrentRoom.EntranceDoor;
                    }
                    else if (GameManager.Instance.CurrentRoom.ExitDoors.Any((a) => a.OwnLayer == m_character.Stats.CurrentLayer))
                    {
                        foreach (Door exitDoor in GameManager.Instance.CurrentRoom.ExitDoors)
                        {
                            // offset starts at positive infinity, so the first exit door always
                            // wins and later ones replace it only when closer in x. The chosen
                            // door's layer becomes the target layer.
                            if (Mathf.Abs(exitDoor.transform.position.x - m_character.transform.position.x) < Mathf.Abs(offset - m_character.transform.position.x))
                            {
                                offset = exitDoor.transform.position.x;
                                layer = exitDoor.OwnLayer;
                                door = exitDoor;
                            }
                        }
                    }
                    else
                    {
                        DebugX.Log(string.Format("No door on layer {0}", m_character.Stats.CurrentLayer), DebugX.Team.All);
                        // On the first or deepest layer there is no further layer to use, so the
                        // target is the wall on the side away from Hammerguy. Otherwise the
                        // character moves one layer deeper at its current x.
                        if (GameManager.Instance.CurrentRoom.DepthLayers == m_character.Stats.CurrentLayer || m_character.Stats.CurrentLayer == 0)
                        {
                            layer = m_character.Stats.CurrentLayer;
                            offset = FindWallOnLayer(Mathf.RoundToInt(Mathf.Sign(hammerguyPos - m_character.transform.position.x)) * -1);
                        }
                        else
                        {
                            layer = m_character.Stats.CurrentLayer + 1;
                            offset = m_character.transform.position.x;
                        }
                    }
                }
                else
                {
                    DebugX.Log("Hammerguy is not in next layer direction", Color.red, DebugX.Team.Braretra);
                    // Moves to the neighbouring layer away from Hammerguy: layer 0 goes to 1, any
                    // other layer goes one lower.
                    layer = m_character.Stats.CurrentLayer == 0 ? m_character.Stats.CurrentLayer + 1 : m_character.Stats.CurrentLayer - 1;
                    offset = m_character.transform.position.x;
                }
            }
            else if (GameManager.Instance.CurrentRoom.ExitDoors.Count > 0)
            {
                // When the entrance lies on Hammerguy's side, the nearest exit door is chosen;
                // otherwise the entrance door is used.
                if (Mathf.Sign(GameManager.Instance.CurrentRoom.EntranceDoor.transform.position.x - m_character.transform.position.x) == Mathf.Sign(hammerguyPos - m_character.transform.position.x))
                {
                    foreach (Door exitDoor in GameManager.Instance.CurrentRoom.ExitDoors)
                    {
                        if (Mathf.Abs(exitDoor.transform.position.x - m_character.transform.position.x) < Mathf.Abs(offset - m_character.transform.position.x))
                        {
                            offset = exitDoor.transform.position.x;
                            door = exitDoor;
                        }
                    }
                }
                else
                {
                    offset = GameManager.Instance.CurrentRoom.EntranceDoor.transform.position.x;
                    door = GameManager.Instance.CurrentRoom.EntranceDoor;
                }
            }
            else
            {
                offset = GameManager.Instance.CurrentRoom.EntranceDoor.transform.position.x;
                door = GameManager.Instance.CurrentRoom.EntranceDoor;
                // With no exits, the entrance is used unless it lies toward Hammerguy, in which
                // case the wall on the far side is the target and no door is entered.
                if (Mathf.Sign(offset - m_character.transform.position.x) == Mathf.Sign(hammerguyPos - m_character.transform.position.x))
                {
                    offset = FindWallOnLayer(Mathf.RoundToInt(Mathf.Sign(hammerguyPos - m_character.transform.position.x)) * -1);
                    door = null;
                }
            }

            // Casts one unit above the character along dir (+1 right, -1 left) against walls and
            // returns the hit x, or the character's own x when nothing is hit.
            float FindWallOnLayer(int dir)
            {
                RaycastHit2D hit = Physics2D.Raycast(m_character.transform.position + Vector3.up, Vector2.right * dir, float.PositiveInfinity, m_character.Components.WallLayer);
                if (hit)
                {
                    return hit.point.x;
                }
                return m_character.transform.position.x;
            }

            // Fleeing uses a fixed speed, replacing any multiplier.
            m_character.Stats.MovementSpeedMultiplier = 1f;
            m_character.Stats.MovementSpeed = 3.5f;

            if (layer != m_character.Stats.CurrentLayer)
            {
                // The stair offset is 4 units against the layer direction: a NextLayerDirection of
                // 1 gives -4. The listener re-targets movement once the layer change happens and
                // is kept in m_hammerGuyLayerChange, the handle needed to remove it again.
                int stairOffset = m_character.Utilities.NextLayerDirection(layer < m_character.Stats.CurrentLayer) * -1 * 4;
                m_hammerGuyLayerChange = () => { ChangeMovementTarget(0, m_character.Stats.TargetLayer, m_character.Stats.TargetAnimation, true, stairOffset); };
                m_character.Stats.LayerChangedEvent.AddListener(m_hammerGuyLayerChange);
            }
            m_character.Stats.DoorToEnter = door;
            // The EnterDoor animation is requested only when a door was chosen.
            MoveTo(offset, layer, WalkBehaviours.MoveToPlayer, false, door != null ? "EnterDoor" : "", false);
        }

        /// <summary>
        /// Walks to the wall on the side facing the player, casting half a unit above the feet. For
        /// a captive character, MovedToWall is set, which Follow checks before following.
        /// </summary>
        public void WalkToWall()
        {
            Vector3 pos = m_character.transform.position;
            pos.y += 0.5f;
            RaycastHit2D hit = Physics2D.Raycast(pos, m_character.transform.position.x < Player.CurrentPlayer.transform.position.x ? Vector2.right : Vector2.left, float.PositiveInfinity, m_character.Components.WallLayer);
            MoveTo(hit.point.x, m_character.Stats.CurrentLayer, WalkBehaviours.MoveToPlayer, false, "", false);
            if (m_character.Stats.Captive)
                m_character.Stats.MovedToWall = true;
        }

        /// <summary>
        /// Same as WalkToWall() with an explicit direction instead of one taken from the player's
        /// side.
        /// </summary>
        public void WalkToWall(bool left)
        {
            Vector3 pos = m_character.transform.position;
            pos.y += 0.5f;
            RaycastHit2D hit = Physics2D.Raycast(pos, left ? Vector2.left : Vector2.right, float.PositiveInfinity, m_character.Components.WallLayer);
            MoveTo(hit.point.x, m_character.Stats.CurrentLayer, WalkBehaviours.MoveToPlayer, false, "", false);
            if (m_character.Stats.Captive)
                m_character.Stats.MovedToWall = true;
        }

        /// <summary>
        /// Steps a companion sideways to make room. It does nothing while the companion is fleeing
        /// Hammerguy.
        /// </summary>
        public void WalkAside(bool left, bool ignoreOtherCompanions = false, float moveDistance = 0f, bool onlyCheckOneDirection = false)
        {
            if (m_character.Stats.RunFromHammerguy)
                return;

            if (!ignoreOtherCompanions)
            {
                List<Character> currentCharacterList = Player.CurrentPlayer.Stats.GetFollowingCompanions();
                bool walkCheckDone = false;
                if (currentCharacterList.Count > 1)
                {
                    // When the next companion in the list already stands on the chosen side, the
                    // direction is flipped. A companion that did not flip and is not first is
                    // given a 1-unit step, which replaces any passed moveDistance.
                    if (currentCharacterList.IndexOf(m_character) < currentCharacterList.Count() - 1)
                    {
                        if (left ? currentCharacterList[currentCharacterList.IndexOf(m_character) + 1].transform.position.x < m_character.transform.position.x : currentCharacterList[currentCharacterList.IndexOf(m_character) + 1].transform.position.x >= m_character.transform.position.x)
                        {
                            left = !left;
                            walkCheckDone = true;
                        }
                    }
                }
                if (!walkCheckDone && currentCharacterList.Count > 1 && currentCharacterList.IndexOf(m_character) != 0)
                    moveDistance = 1f;
            }

            // Two rays, at the feet and one collider height up, each reaching StopDistance plus
            // the collider width, detect walls or waypoints on that side.
            var hit = Physics2D.Raycast(m_character.transform.position, left ? Vector2.left : Vector2.right, m_character.Stats.StopDistance + m_character.Components.PickupCollider.bounds.size.x, m_character.Components.WallLayer + m_character.Components.WaypointLayer);
            var hit2 = Physics2D.Raycast(new Vector2(m_character.transform.position.x, m_character.transform.position.y + m_character.Components.PickupCollider.bounds.size.y), left ? Vector2.left : Vector2.right, m_character.Stats.StopDistance + m_character.Components.PickupCollider.bounds.size.x, m_character.Components.WallLayer + m_character.Components.WaypointLayer);

            if (hit || hit2)
            {
                // A blocked side ends the call when onlyCheckOneDirection is set. Otherwise the
                // opposite side is probed and the direction flips, and the call returns if that
                // side is blocked too.
                if (onlyCheckOneDirection)
                    return;
                hit = Physics2D.Raycast(m_character.transform.position, left ? Vector2.right : Vector2.left, m_character.Stats.StopDistance + m_character.Components.PickupCollider.bounds.size.x, m_character.Components.WallLayer + m_character.Components.WaypointLayer);
                hit2 = Physics2D.Raycast(new Vector2(m_character.transform.position.x, m_character.transform.position.y + m_character.Components.PickupCollider.bounds.size.y), left ? Vector2.right : Vector2.left, m_character.Stats.StopDistance + m_character.Components.PickupCollider.bounds.size.x, m_character.Components.WallLayer + m_character.Components.WaypointLayer);
                left = !left;
            }

            if (hit || hit2)
                return;

            // On stairs going down, the direction is reversed once more after the wall checks.
            if (!hit && !hit2 && m_character.Utilities.OnStairsDownNotUp)
            {
                left = !left;
            }

            if (left)
            {

                // Example: at x 10 with StopDistance 1.5 and moveDistance 0, the target is 8.5;
                // with moveDistance 1 it is 9.
                MoveTo(moveDistance == 0 ? m_character.transform.position.x - m_character.Stats.StopDistance : m_character.transform.position.x - moveDistance, m_character.Stats.CurrentLayer, WalkBehaviours.MoveToPlayer, true, "", true);
            }
            else
            {
                MoveTo(moveDistance == 0 ? m_character.transform.position.x + m_character.Stats.StopDistance : m_character.transform.position.x + moveDistance, m_character.Stats.CurrentLayer, WalkBehaviours.MoveToPlayer, true, "", true);
            }
        }

        /// <summary>
        /// Restores the walk behaviour: MoveToPlayer while following, otherwise LastBehaviour. The
        /// original speed returns, and group members take the player's speed multiplier without
        /// potion. OnTargetReached is cleared, so a cancelled target's callback no longer runs.
        /// Velocity is zeroed and the animator is set back to idle.
        /// </summary>
        public void CancelMovementTarget()
        {
            DebugX.Log($"{m_character.Stats.CharacterName}: walk behaviour set to {m_character.Stats.LastBehaviour} and following {m_character.Stats.Following}", DebugX.Team.Braretra);

            if (m_character.Stats.Following)
                m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
            else
                m_character.Stats.WalkBehaviour = m_character.Stats.LastBehaviour;
            
            m_character.Stats.HasMovementTarget = false;
            m_character.Stats.MovementSpeed = m_character.Stats.OriginalMovementSpeed;
            if (m_character.Stats.InPlayerGroup)
                m_character.Stats.MovementSpeedMultiplier = Player.CurrentPlayer.Stats.MovementSpeedMultiplierWithoutPotion;
            m_character.Utilities.OnTargetReached = null;
            m_character.Utilities.GivingAntiPotion = false;
            if (m_character.Components.Rigidbody != null)
                m_character.Components.Rigidbody.velocity = Vector2.zero;

            m_character.Components.Animator.SetAnimatorParameter("Walking", false);
            m_character.Components.Animator.SetAnimatorParameter("Jumping", false);
            m_character.Components.Animator.SetAnimatorParameter("Idle", true);

            // The debug movement marker exists only with debug keys enabled, so it is removed only
            // then.
            if (GameManager.Instance.EnableDebugKeys)
                m_character.Components.RemoveMarker();
        }
        #endregion
    }
}
