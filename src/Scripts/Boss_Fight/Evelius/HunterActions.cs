/*
 * Keeps the hunter boss's combat bookkeeping: a shield held as the health of a child Damagable,
 * the real health behind it, stuns, eating items and the player's armor, potion effects, and
 * death. SetupActions must run first, since every other method reads the stored hunter. It wires
 * the Damagable's damage event to GetDamaged and its dead event to GetStunned. A hit on an
 * unstunned hunter only drains the shield and knocks it back. Once the shield empties, the hunter
 * is stunned and loses m_stunDamage of health, and later hits while stunned come straight off
 * Health. The Health setter derives the stage, the damage sprites and an animator value, and calls
 * Die at zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LuckyTower.CharacterSystem;

using UnityEngine;

using Color = UnityEngine.Color;

namespace LuckyTower.Evelius
{
    [Serializable]
    public class HunterActions
    {
        /// <summary>
        /// Every item eaten during a dash, in the order it was eaten.
        /// </summary>
        private List<PickupItem> m_eatenItems = new List<PickupItem>();

        /// <summary>
        /// Every status passed to AddPotionEffect is appended here, None included, and only
        /// Transform entries are ever removed, at the end of WaitForTransformBack. Its Contains
        /// check therefore tells whether a transformation is already running.
        /// </summary>
        private List<Status> m_currentStatus = new List<Status>();

        /// <summary>
        /// Layer given to the Damagable while stunned; DAMAGABLES_LAYER is used while the shield is
        /// up, see SetDamagableToState.
        /// </summary>
        private static int ENEMY_LAYER = 13;

        private static int DAMAGABLES_LAYER = 26;

        [SerializeField] private float m_speedStandStillThreshold = 0.05f;

        private EveliusHunter m_hunter;

        [SerializeField] private int m_startHealth;
        /// <summary>
        /// Damage taken so far; Health is derived as m_startHealth minus this, so setting Health
        /// only changes this field.
        /// </summary>
        [SerializeField, ReadOnly] private int m_currentDamage;

        /// <summary>
        /// Shield capacity: the Damagable's health at setup and whenever the shield state is
        /// restored.
        /// </summary>
        [SerializeField] private int m_shieldValue;
        [SerializeField] private float m_shieldResetTime;
        /// <summary>
        /// When the shield left after a hit is at or below this, the low-shield renderers turn red
        /// until a stun, hiding, death or shield reset sets them white again.
        /// </summary>
        [SerializeField] private int m_lowShieldIndex;

        /// <summary>
        /// Health lost each time the shield breaks and the hunter is stunned.
        /// </summary>
        [SerializeField] private int m_stunDamage;

        /// <summary>
        /// Cap for m_weight; EatCollidingItem keeps the weight one below it.
        /// </summary>
        [SerializeField] private int m_maxWeight;

        [SerializeField] private int m_stunSelfDamage;

        [SerializeField] private Damagable m_damagable;
        [SerializeField] private PickupItem m_pickupItem;
        [SerializeField] private Collider2D m_getUpPushbackArea;
        [SerializeField] private Collider2D m_transformPushbackArea;
        [SerializeField] private PickupItem m_transformStool;

        [Header("Graphics")]
        [SerializeField] private SpriteRenderer[] m_bodyRenderers;
        [SerializeField] private SpriteRenderer[] m_damageTextures;
        [SerializeField] private Sprite[] m_damageTextureSprites;
        [SerializeField] private Transform m_biteArmorPosition;

        [SerializeField] private List<GameObject> m_objectsToDisableOnHiding;

        [SerializeField] private List<SpriteRenderer> m_renderersLowShield;

        [SerializeField] private List<SpriteRenderer> m_renderersDeath;

        private float m_currentShieldReset;
        private Coroutine m_shieldResetRoutine;

        public Action OnDeath;

        private int m_weight;

        private float m_transformDuration;
        private GameObject m_stoolObject;

        /// <summary>
        /// Reading subtracts the accumulated damage from the start health. Setting stores the
        /// matching damage, then refreshes the damage sprites, the animator's StagePercent and the
        /// current stage.
        /// </summary>
        public int Health
        {
            get
            {
                return m_startHealth - m_currentDamage;
            }

            set
            {
                m_currentDamage = m_startHealth - value;
                DebugX.Log($"Set Evelius Health to {value} in state {m_hunter.State} being pickupable {m_pickupItem.EnablePickup}", DebugX.Team.Braretra);

                var healthPercent = (float)(m_startHealth - m_currentDamage) / (float)m_startHealth;
                ApplyDamageTexture();
                // StagePercent is the damaged fraction, so it rises from 0 toward 1 as health
                // drops.
                m_hunter.Animator.SetFloat("StagePercent", 1 - healthPercent);

                // Example with 100 start health: 70 gives 0.7 and StageOne, 50 gives StageTwo, 20
                // gives StageThree; the checks are strict, so a value exactly on a boundary falls
                // to the later stage.
                if (healthPercent > 0.67f)
                {
                    m_hunter.CurrentStage = EveliusHunter.HunterStage.StageOne;
                }
                else if (healthPercent > 0.33f)
                {
                    m_hunter.CurrentStage = EveliusHunter.HunterStage.StageTwo;
                }
                else
                {
                    m_hunter.CurrentStage = EveliusHunter.HunterStage.StageThree;
                }

                // Checked after the stage update, so a killing blow still sets StageThree before
                // Die runs.
                if (value <= 0)
                {
                    Die();
                }
            }
        }

        public int ShieldValue { get => m_shieldValue; set => m_shieldValue = value; }

        public int Weight { get => m_weight; set => m_weight = value; }
        public int MaxWeight { get => m_maxWeight; }

        public int MaxHealth { get => m_startHealth; }

        public bool HitPlayer { get; set; } = false;

        public Damagable Damagable { get => m_damagable; }
        [SerializeField] private LayerMask m_stairLayer;
        [SerializeField] private LayerMask m_platformLayer;
        private bool m_falling;

        public bool Falling { get => m_falling; set => m_falling = value; }

        /// <summary>
        /// When the Damagable or PickupItem is not assigned, the first one found in the hunter's
        /// children is used. The pickup callback ignores the picking character and only forwards to
        /// PickUp.
        /// </summary>
        public void SetupActions(EveliusHunter hunter)
        {
            m_hunter = hunter;

            if (m_damagable == null)
                m_damagable = m_hunter.GetComponentInChildren<Damagable>();

            if (m_pickupItem == null)
                m_pickupItem = m_hunter.GetComponentInChildren<PickupItem>();

            // The Damagable's health acts as the shield, so hits drain it before Health is
            // touched.
            m_damagable.Health = m_shieldValue;

            m_damagable.DamageEvent.AddListener(GetDamaged);

            m_damagable.DeadEvent.AddListener(GetStunned);

            m_pickupItem.OnPickupEvent += (c) => PickUp();
        }

        /// <summary>
        /// Runs on every Damagable hit. While stunned, the hit's amount comes off Health. Otherwise
        /// the hit only drains the shield and switches to Knockback, and hits during a Dash or an
        /// ongoing Knockback are ignored. Either way, the body material's _DamageState is refreshed
        /// from the current health.
        /// </summary>
        public void GetDamaged()
        {
            // Body shader scale: the health share times seven, rounded; 30 of 100 health gives
            // 2.1, so 2, and full health gives 7.
            int steps = 7;

            if (m_hunter.Movement.Stunned)
            {
                // A dizzy hunter that cannot be picked up takes no damage.
                if (m_hunter.State == FlyingBehaviour.FlyingState.Dizzy && !m_pickupItem.EnablePickup)
                    return;

                m_hunter.Movement.PlayAnimation(
                    EveliusAnimations.ev_flying_stunned_hurt.ToString(),
                    0f);

                Health = Health - m_damagable.LastDamageAmount;
            }
            else
            {
                if (m_hunter.State == FlyingBehaviour.FlyingState.Dash ||
                    m_hunter.State == FlyingBehaviour.FlyingState.Knockback ||
                    ((m_hunter.State == FlyingBehaviour.FlyingState.Dizzy) && !m_pickupItem.EnablePickup))
                    return;

                // Compares the shield left after this hit with m_lowShieldIndex.
                if (m_damagable.Health <= m_lowShieldIndex)
                {
                    foreach (var item in m_renderersLowShield)
                    {
                        item.color = Color.red;
                    }
                }

                m_hunter.State = FlyingBehaviour.FlyingState.Knockback;
            }

            int value = Mathf.RoundToInt(((float)Health / (float)m_startHealth) * steps);

            // Uses the hunter's own body renderers, not this class's m_bodyRenderers.
            foreach (SpriteRenderer bodySprite in m_hunter.m_bodyRenderers)
            {
                bodySprite.material.SetFloat("_DamageState", value);
            }
        }

        /// <summary>
        /// Handles the Damagable's dead event and the Kill and Damage potions. Outside a stun and a
        /// dash, it clears the red tint, stops any shield reset, stuns the hunter, switches to the
        /// stunned Damagable state and takes m_stunDamage off Health. During a dash the break is
        /// undone by re-enabling the Damagable with the last hit's amount; an already stunned
        /// hunter is left as it is.
        /// </summary>
        public void GetStunned()
        {
            if (!m_hunter.Movement.Stunned && m_hunter.State != FlyingBehaviour.FlyingState.Dash)
            {
                foreach (var item in m_renderersLowShield)
                {
                    item.color = Color.white;
                }

                if (m_shieldResetRoutine != null)
                {
                    m_hunter.StopCoroutine(m_shieldResetRoutine);
                    m_shieldResetRoutine = null;
                }

                m_hunter.Movement.Stun();

                // Makes the hunter pickupable and refills the Damagable to 1000 on the enemy layer
                // for the stun.
                SetDamagableToState(true);

                Health = Health - m_stunDamage;
            }
            else
            {
                if (m_hunter.State == FlyingBehaviour.FlyingState.Dash)
                {
                    m_damagable.ReenableDamagable(m_damagable.LastDamageAmount);
                }
            }
        }

        /// <summary>
        /// Used while the hunter is turned into a stool. It hides the listed objects, disables the
        /// hunter component, stops the shield timer, clears the tint and restores the shield state,
        /// so the hunter comes back with m_shieldValue shield.
        /// </summary>
        public void DeactivateAndHide()
        {
            foreach (GameObject obj in m_objectsToDisableOnHiding)
            {
                obj.SetActive(false);
            }

            m_hunter.enabled = false;

            if (m_shieldResetRoutine != null)
            {
                m_hunter.StopCoroutine(m_shieldResetRoutine);
                m_shieldResetRoutine = null;
            }

            foreach (var item in m_renderersLowShield)
            {
                item.color = Color.white;
            }

            SetDamagableToState(false);
        }
        /// <summary>
        /// Reverses only the hiding and the component switch; the shield state and tint stay as
        /// DeactivateAndHide left them.
        /// </summary>
        public void ActivateAndShow()
        {
            foreach (GameObject obj in m_objectsToDisableOnHiding)
            {
                obj.SetActive(true);
            }

            m_hunter.enabled = true;
        }

        /// <summary>
        /// The get-up pushback area stays enabled until ResetGetUpPushback, which runs from the
        /// GetUpEnd animation event and from Die.
        /// </summary>
        public void DoGetUpPushback()
        {
            m_getUpPushbackArea.enabled = true;
        }

        public void ResetGetUpPushback()
        {
            m_getUpPushbackArea.enabled = false;
        }

        /// <summary>
        /// Called from the TransformEnd animation event.
        /// </summary>
        public void ResetTransformPushback()
        {
            m_transformPushbackArea.enabled = false;
        }

        /// <summary>
        /// The Biting flag allows one item per bite, so a second collision before the bite is reset
        /// is ignored. The bite animation only restarts during a dash.
        /// </summary>
        public void EatCollidingItem(PickupItem item)
        {
            if (m_hunter.Movement.Biting)
                return;

            m_hunter.Movement.Biting = true;

            if (m_hunter.State == FlyingBehaviour.FlyingState.Dash)
            {
                m_hunter.Movement.PlayAnimation(
                    EveliusAnimations.ev_flying_attack_bite.ToString(),
                    0f);
            }

            DebugX.Log($"Eating {item.ItemName} from dash", DebugX.Team.Braretra);

            m_eatenItems.Add(item);
            m_weight += item.Weight;

            // Weight is held one below the cap: with a cap of 10, weight 8 plus an item of 5 gives
            // 9.
            if (m_weight >= m_maxWeight)
                m_weight = m_maxWeight - 1;

            GameObject.Destroy(item.gameObject);
        }

        /// <summary>
        /// Runs from the ReleasePlayerEat animation event after GrabPlayer. It turns the player's
        /// armor into destroyed pieces held in the mouth, removes the armor, then frees the player
        /// and throws them clear. Without equipped armor it returns at once, so a repeated event
        /// does nothing.
        /// </summary>
        public void Eat()
        {
            var armor = m_hunter.CurrentPlayer.Stats.ArmorItem;

            if (armor == null)
            {
                DebugX.Log("TRIED EATING AGAIN. If this message get's thrown and Evelius is not stuck at a wall... Good!", DebugX.Team.All);
                return;
            }

            // Each destroyed-armor prefab is spawned at the player's armor slot in the current
            // room, then pinned, frozen and flipped, to the bite point until DropDestroyedArmor
            // releases it. The armor variable is reused to hold the spawned piece.
            foreach (var destroyedArmor in m_hunter.CurrentPlayer.Stats.CurrentArmor.DestroyedArmors)
            {
                var obj = GameObject.Instantiate(destroyedArmor, m_hunter.CurrentPlayer.Components.ArmorInventory.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                if (obj.TryGetComponent(out armor))
                {
                    armor.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
                    armor.Rigidbody.velocity = Vector3.zero;
                    armor.transform.SetParent(m_biteArmorPosition);
                    armor.transform.localPosition = Vector3.right * 0.21f + Vector3.up * 0.23f;
                    armor.transform.localRotation = Quaternion.Euler(0, 0, 180);
                }
            }

            if (m_hunter.CurrentPlayer.Stats.CurrentArmorInstance)
            {
                m_hunter.CurrentPlayer.Stats.CurrentArmorInstance.OnDestroyEvent?.Invoke(false);
            }

            // UnequipArmor runs before LastDroppedItem is read and destroyed.
            m_hunter.CurrentPlayer.Actions.UnequipArmor();

            GameObject.Destroy(m_hunter.CurrentPlayer.Stats.LastDroppedItem.gameObject);

            m_hunter.CurrentPlayer.Components.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
            m_hunter.CurrentPlayer.transform.rotation = Quaternion.identity;
            m_hunter.CurrentPlayer.Stats.InputAllowed = true;
            m_hunter.CurrentPlayer.Stats.GrabbedByEvelius = false;
            m_hunter.CurrentPlayer.transform.SetParent(null);
            // The throw is 10 up and 2 sideways, or 3 after a wall hit, against the last attack's
            // x direction; an attack toward positive x with no wall hit gives (-2, 10).
            m_hunter.CurrentPlayer.Actions.AddForce(Vector2.up * 10 + Vector2.left * (m_hunter.Movement.WallHit ? 3 : 2) * Mathf.Sign(m_hunter.Movement.LastAttackDir.x));
            m_hunter.Movement.WallHit = false;
        }

        /// <summary>
        /// Walks the children from last to first, because each SetParent removes a child from the
        /// bite point and would shift the indexes of a forward loop. Every child needs a
        /// Rigidbody2D.
        /// </summary>
        public void DropDestroyedArmor()
        {
            for (int i = m_biteArmorPosition.childCount - 1; i > -1; i--)
            {
                m_biteArmorPosition.GetChild(i).GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
                m_biteArmorPosition.GetChild(i).transform.SetParent(GameManager.Instance.CurrentRoom.transform);
            }
        }

        /// <summary>
        /// Acts only during a dash after HitPlayer was set. It freezes the player as a kinematic
        /// child of the bite point, 0.1 right and 0.65 down, with input stopped; Eat reverses each
        /// of these changes.
        /// </summary>
        public void GrabPlayer()
        {
            if (m_hunter.State != FlyingBehaviour.FlyingState.Dash || !HitPlayer)
                return;

            m_hunter.Movement.Biting = true;
            m_hunter.Movement.AteArmor = true;

            m_hunter.Movement.PlayAnimation(
                EveliusAnimations.ev_flying_attack_bite_armor.ToString(),
                0f);

            m_hunter.CurrentPlayer.Stats.GrabbedByEvelius = true;
            m_hunter.CurrentPlayer.Utilities.StopInputImmediately();
            m_hunter.CurrentPlayer.Components.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
            m_hunter.CurrentPlayer.transform.SetParent(m_biteArmorPosition);
            m_hunter.CurrentPlayer.transform.localRotation = Quaternion.Euler(0, 0, 0);
            m_hunter.CurrentPlayer.transform.localPosition = Vector3.down * 0.65f + Vector3.right * 0.1f;
        }

        /// <summary>
        /// Applies a potion's status and records it. Transform adds four seconds per potion. Only
        /// the first one, when no transformation is running, hides the hunter, spawns a stool
        /// pickup and starts the timer. A second potion then extends the total to eight seconds,
        /// because the timer rereads the duration every frame. Anti ends a running transform and
        /// stun and sets the follow values to 1 and 3.
        /// </summary>
        public void AddPotionEffect(Status status)
        {
            switch (status)
            {
                case Status.Transform:
                    m_transformDuration += 4f;

                    if (!m_currentStatus.Contains(status))
                    {
                        m_hunter.StartCoroutine(WaitForTransformBack());
                        DeactivateAndHide();
                        m_stoolObject = GameObject.Instantiate(m_transformStool.gameObject, m_hunter.transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                    }

                    break;
                case Status.Kill:
                    // Kill and Damage both go through the shield break, so neither does anything
                    // during a stun or a dash.
                    GetStunned();
                    break;
                case Status.Damage:
                    GetStunned();
                    break;
                case Status.Drunk:
                    m_hunter.Movement.Drunk = true;
                    break;
                case Status.Fast:
                    m_hunter.Movement.MaxTargetDistance = 2f;
                    m_hunter.Movement.FollowSpeed = 5f;
                    break;
                case Status.Anti:
                    m_transformDuration = 0;
                    if (m_hunter.Movement.Stunned)
                        m_hunter.Movement.CurrentStunDuration = 0;
                    m_hunter.Movement.MaxTargetDistance = 1f;
                    m_hunter.Movement.FollowSpeed = 3f;
                    m_hunter.Movement.Drunk = false;
                    break;
                case Status.None:
                default:
                    break;
            }

            m_currentStatus.Add(status);
        }

        /// <summary>
        /// The class switches between two modes. A stunned hunter can be picked up, and its
        /// Damagable holds 1000 while hits feed GetDamaged's stunned branch. The shield mode
        /// refills m_shieldValue and turns pickup off.
        /// </summary>
        public void SetDamagableToState(bool stunned)
        {
            if (stunned)
            {
                m_pickupItem.EnablePickup = true;
                m_damagable.ReenableDamagable(1000);
                m_damagable.gameObject.layer = ENEMY_LAYER;
            }
            else
            {
                m_pickupItem.EnablePickup = false;
                m_damagable.ReenableDamagable(m_shieldValue);
                m_damagable.gameObject.layer = DAMAGABLES_LAYER;
            }
        }

        /// <summary>
        /// Reached from the Health setter at zero or below. It forces a stun, clears the tint and
        /// the pushback, and removes both Damagable listeners so no later hit reruns GetDamaged or
        /// GetStunned. It then plays the death clip and drops the inventory. Only the hunter
        /// component and the Damagable object are destroyed, so the body object remains. The static
        /// flags, the achievement and OnDeath report the death last.
        /// </summary>
        public void Die()
        {
            if (!m_hunter.Movement.Stunned)
                m_hunter.Movement.Stun();

            foreach (var item in m_renderersLowShield)
            {
                item.color = Color.white;
            }

            m_hunter.Rigidbody.bodyType = RigidbodyType2D.Dynamic;

            m_hunter.Actions.ResetGetUpPushback();

            m_damagable.DamageEvent.RemoveAllListeners();
            m_damagable.DeadEvent.RemoveAllListeners();
            
            m_hunter.Movement.PlayAnimation(
                EveliusAnimations.ev_flying_dead.ToString(),
                0f);

            m_hunter.GetComponent<CharacterSystem.DropItem>().DropInventory();

            EveliusHunter.OnTheHunt = false;
            GameObject.Destroy(m_damagable.gameObject);
            GameObject.Destroy(m_hunter);
            EveliusHunter.HunterDead = true;
            AchievementManager.Instance.TrackEveliusDeath();
            OnDeath?.Invoke();
        }

        /// <summary>
        /// At the end of the death animation, the corpse becomes a pickup with its indicator, and
        /// its weapon deals no damage.
        /// </summary>
        public void DeathEnd()
        {
            m_pickupItem.EnablePickup = true;
            m_pickupItem.DisablePickupIndicator = false;
            m_pickupItem.ItemWeapon.CanHurt = false;
        }

        /// <summary>
        /// On pickup, the carried hunter's hold time is set to its current stun duration.
        /// </summary>
        public void PickUp()
        {
            m_pickupItem.ItemWeapon.HoldTime = m_hunter.Movement.CurrentStunDuration;
        }

        /// <summary>
        /// Takes m_stunSelfDamage straight off the shield.
        /// </summary>
        private void SelfDamage()
        {
            m_damagable.Health -= m_stunSelfDamage;
        }

        /// <summary>
        /// Counts m_shieldResetTime down by frame time, then clears the tint and restores shield
        /// mode. Clearing the handle at the end lets the stop checks elsewhere skip a finished
        /// routine.
        /// </summary>
        private IEnumerator WaitForShieldReset()
        {
            m_currentShieldReset = m_shieldResetTime;

            while (m_currentShieldReset > 0)
            {
                m_currentShieldReset -= Time.deltaTime;
                yield return null;
            }

            foreach (var item in m_renderersLowShield)
            {
                item.color = Color.white;
            }

            SetDamagableToState(false);

            m_shieldResetRoutine = null;
        }

        /// <summary>
        /// The loop compares against m_transformDuration every frame, so further Transform potions
        /// extend it, and Anti, which zeroes it, ends it on the next frame. The coroutine then
        /// waits until player input is allowed again.
        /// </summary>
        private IEnumerator WaitForTransformBack()
        {
            for (float duration = 0; duration < m_transformDuration; duration += Time.deltaTime)
            {
                yield return null;
            }

            yield return new WaitUntil(() => m_hunter.CurrentPlayer.Stats.InputAllowed);

            // If the stool still exists and is active, it is taken out of the player's hands, the
            // hunter reappears at its position and, unless stunned, turns Dizzy and ends its stun.
            // If the stool is gone, the whole hunter object is destroyed after its listeners are
            // removed.
            if (m_stoolObject != null && m_stoolObject.activeInHierarchy)
            {
                if (m_hunter.CurrentPlayer.Stats.CurrentWeapon != null && m_hunter.CurrentPlayer.Stats.CurrentWeapon.gameObject == m_stoolObject)
                {
                    m_hunter.CurrentPlayer.Actions.EquipWeapon(null);
                }
                else if (m_hunter.CurrentPlayer.Stats.ItemInSecondHand != null && m_hunter.CurrentPlayer.Stats.ItemInSecondHand.gameObject == m_stoolObject)
                {
                    m_hunter.CurrentPlayer.Actions.DropItemInBackHand(true);
                }

                m_hunter.transform.position = m_stoolObject.transform.position;
                GameObject.Destroy(m_stoolObject);

                ActivateAndShow();

                if (!m_hunter.Movement.Stunned)
                {
                    m_hunter.State = FlyingBehaviour.FlyingState.Dizzy;
                    m_hunter.Movement.EndStun();
                }
            }
            else
            {
                m_damagable.DamageEvent.RemoveAllListeners();
                m_damagable.DeadEvent.RemoveAllListeners();

                GameObject.Destroy(m_hunter.gameObject);
            }

            // Reset so the next Transform potion starts again from four seconds and passes the
            // Contains check.
            m_transformDuration = 0f;
            m_currentStatus.RemoveAll(s => s == Status.Transform);
        }

        /// <summary>
        /// Picks one damage sprite for all damage renderers. The two subtractions net to the damage
        /// share in sixths, rounded, plus one, capped at 6. No damage gives 1, half damage gives 3
        /// + 1 = 4, and full damage gives 7, capped to 6. The sprite array needs at least seven
        /// entries.
        /// </summary>
        public void ApplyDamageTexture()
        {
            int steps = 6;
            int maxIndex = m_startHealth;
            int index = Mathf.RoundToInt(((float)m_currentDamage / (float)maxIndex) * steps);

            int textureIndex = steps - index - 1;

            textureIndex = steps - textureIndex;

            if (textureIndex >= 7)
            {
                textureIndex = 6;
            }

            foreach (var item in m_damageTextures)
            {
                item.sprite = m_damageTextureSprites[textureIndex];
            }
        }
    }
}
