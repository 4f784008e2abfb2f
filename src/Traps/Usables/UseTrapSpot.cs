/*
 * Binds one character at a time to a trap spot. A character entering the trigger goes to
 * AddToTrap, which checks layer, type mask, combat state and a chance roll. It then snaps the
 * character onto the spot, activates the trap and hooks damage and pickup events. Leaving, taking
 * damage, being picked up, or Wanst entering on an interrupt layer releases the character through
 * RemoveFromTrap, which undoes those hooks.
 */
using System;
using LuckyTower.Combat;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    public class UseTrapSpot : MonoBehaviour
    {
        [SerializeField] private Trap m_trap;
        [SerializeField] private LayerMask m_targetLayers;
        [SerializeField] private LayerMask m_interruptLayers;
        [SerializeField] private int m_charactersNeeded;

        /// <summary>
        /// None disables the spot; Everything skips the per-type checks in AddToTrap.
        /// </summary>
        [SerializeField] private CharacterTypeMask m_possibleCharacterTypes;

        [Header("Animation")]
        [SerializeField] private bool m_useIdleBlendTree;
        [SerializeField] private int m_offBlendTreeIndex;
        [SerializeField] private int m_onBlendTreeIndex;
        [SerializeField] private string m_offAnimationState;
        [SerializeField] private string m_onAnimationState;

        /// <summary>
        /// Chance from 0 to 1 that a qualifying character takes the spot. At 1 the roll never
        /// exceeds it; at 0.25 about one in four are taken.
        /// </summary>
        [SerializeField] private float m_useChance = 1;

        private Character m_characterInThisSpot = null;

        public bool SpotManned
        {
            get => m_characterInThisSpot != null;
        }
        public Trap Trap { get => m_trap; }

        private Action<Character> m_removeFromSpotAction;

        private void Start()
        {
            if (m_trap != null) m_trap.TrapSpot = this;

            // Kept in a field so RemoveFromTrap can unsubscribe this exact delegate, which a new
            // lambda would not match. A pickup releases with damaged false and the default
            // addToCombat true.
            m_removeFromSpotAction = (Character x) => RemoveFromTrap(false);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Wanst entering on an interrupt layer while the spot is manned frees the occupant and
            // sends it to combat with other flags. Any other character goes to AddToTrap, which
            // does its own layer check.
            if (UtilityFunctions.LayerInMask(m_interruptLayers, collision.gameObject.layer) &&
                SpotManned && collision.TryGetComponent(out Character t_others) &&
                t_others.Stats.CharacterType == CharacterTypes.Player &&
                t_others.CharacterName == LocaDatabase.Characters.Wanst)
            {
                // Saved because RemoveFromTrap clears m_characterInThisSpot.
                Character t_enemy = m_characterInThisSpot;
                RemoveFromTrap(false, false);

                CombatManager.AddEnemy(t_enemy, true, false);
            }

            else if (collision.TryGetComponent(out Character t_character)) AddToTrap(t_character);
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (!UtilityFunctions.LayerInMask(m_targetLayers, collision.gameObject.layer)) return;
            // Only the bound character's exit counts, and not while either object is inactive in
            // the hierarchy.
            if (SpotManned && collision.TryGetComponent(out Character t_character) && t_character == m_characterInThisSpot && gameObject.activeInHierarchy && t_character.gameObject.activeInHierarchy) RemoveFromTrap();
        }

        /// <summary>
        /// HealthLost listener. At 0 health the character is freed without joining combat;
        /// otherwise damaged is true, so its idle animation is not restored.
        /// </summary>
        private void RemoveWithDamage()
        {
            if (m_characterInThisSpot.Stats.Health == 0) RemoveFromTrap(false, false);
            else RemoveFromTrap(true);
        }

        public void AddToTrap(Character c)
        {
            if (!UtilityFunctions.LayerInMask(m_targetLayers, c.gameObject.layer)) return;

            if (m_possibleCharacterTypes == CharacterTypeMask.None) return;

            // The spot must be free, and the character alive and not already listed by
            // CombatManager.ContainsEnemy.
            if (m_characterInThisSpot == null && !c.Stats.Dead && !CombatManager.ContainsEnemy(c))
            {
                // Check CharacterType. Return if this trap isnt for the given Character
                if (m_possibleCharacterTypes != CharacterTypeMask.Everything)
                {
                    switch (c.Stats.CharacterType)
                    {
                        case CharacterTypes.Player:
                            if (!m_possibleCharacterTypes.HasFlag(CharacterTypeMask.Player))
                                return;
                            break;
                        case CharacterTypes.Companion:
                            // && binds tighter than ||, so each name is paired with its own flag.
                            // E.g. Alva is rejected when the mask lacks Alva, while a companion
                            // matching no case passes.
                            if (c.CharacterName == LocaDatabase.Characters.Hubert && !m_possibleCharacterTypes.HasFlag(CharacterTypeMask.Hubert) || c.CharacterName == LocaDatabase.Characters.Alva &&
                                !m_possibleCharacterTypes.HasFlag(CharacterTypeMask.Alva) || c.CharacterName == LocaDatabase.Characters.Sobu && !m_possibleCharacterTypes.HasFlag(CharacterTypeMask.Sobu) || c.Stats.IsRandoCompanion && !m_possibleCharacterTypes.HasFlag(CharacterTypeMask.Rando))
                                return;
                            break;
                        case CharacterTypes.Enemy:
                            // Same pairing by enemy type; an enemy type not listed here passes.
                            if (c.Stats.EnemyType == CharacterStats.EnemyTypes.Gambler && !m_possibleCharacterTypes.HasFlag(CharacterTypeMask.Gambler) || c.Stats.EnemyType == CharacterStats.EnemyTypes.Monster &&
                                !m_possibleCharacterTypes.HasFlag(CharacterTypeMask.Monster) || c.Stats.EnemyType == CharacterStats.EnemyTypes.Witch && !m_possibleCharacterTypes.HasFlag(CharacterTypeMask.Witch) || c.Stats.EnemyType == CharacterStats.EnemyTypes.Wizard
                                && !m_possibleCharacterTypes.HasFlag(CharacterTypeMask.Wizard) || c.Stats.EnemyType == CharacterStats.EnemyTypes.Blob && !m_possibleCharacterTypes.HasFlag(CharacterTypeMask.Blob) || c.Stats.EnemyType == CharacterStats.EnemyTypes.RiddleMaster
                                && !m_possibleCharacterTypes.HasFlag(CharacterTypeMask.RiddleMaster))
                                return;
                            break;
                    }
                }

                if (UnityEngine.Random.Range(0f, 1f) > m_useChance) return;

                // Facing is set first because the scale below mirrors on it.
                if (m_trap != null) c.Stats.FacingDirection = m_trap.InteractionDirection;

                c.transform.position = transform.position;
                c.transform.localScale = Vector3.one;
                // Copies the trap parent's scale and negates x when facing left; e.g. parent (2,
                // 2, 1) facing left gives (-2, 2, 1). Without a trap the scale stays one.
                if (m_trap != null) c.transform.localScale = new Vector3(
                        m_trap.transform.parent.localScale.x * (c.Stats.FacingDirection == FacingDirections.Left ? -1 : 1),
                        m_trap.transform.parent.localScale.y,
                        m_trap.transform.parent.localScale.z);
                c.transform.rotation = Quaternion.identity;

                c.Components.Collider.sharedMaterial = c.Components.StandingMaterial;

                c.Stats.WalkBehaviour = WalkBehaviours.UsingSomething;
                c.Stats.UsingSomething = this;
                // From here SpotManned is true, and further entrants are refused.
                m_characterInThisSpot = c;

                if (m_trap != null) m_trap.Activate();

                if (m_useIdleBlendTree) c.Components.Animator.SetAnimatorParameter("IdleType", m_onBlendTreeIndex);

                // Each hook here has a matching removal in RemoveFromTrap.
                c.Stats.HealthLost.AddListener(RemoveWithDamage);

                if (c.TryGetComponent(out PickupItem t_pickup)) t_pickup.OnPickupEvent += m_removeFromSpotAction;
            }
        }
        /// <summary>
        /// Requires SpotManned, since m_characterInThisSpot is dereferenced directly.
        /// </summary>
        public void RemoveFromTrap(bool damaged = false, bool addToCombat = true)
        {
            m_characterInThisSpot.Stats.HealthLost.RemoveListener(RemoveWithDamage);

            if (m_characterInThisSpot.TryGetComponent(out PickupItem t_pickup)) t_pickup.OnPickupEvent -= m_removeFromSpotAction;

            // A damaged character keeps its current animation.
            if (!damaged)
            {
                if (m_useIdleBlendTree) m_characterInThisSpot.Components.Animator.SetAnimatorParameter("IdleType", 0);
                else m_characterInThisSpot.Components.Animator.PlayAnimationState("idle");
            }

            if (m_trap != null) m_trap.Deactivate();
            m_characterInThisSpot.Stats.UsingSomething = null;
            if (addToCombat) CombatManager.AddEnemy(m_characterInThisSpot, false, false);
            // Dead characters keep their walk behaviour.
            if (!m_characterInThisSpot.Stats.Dead) m_characterInThisSpot.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
            m_characterInThisSpot = null;

        }

        /// <summary>
        /// Called while a character is bound. The blend tree index is set on every call, while a
        /// named state is only played if not already active, so it does not restart.
        /// </summary>
        public void Using()
        {
            if (m_useIdleBlendTree) m_characterInThisSpot.Components.Animator.SetAnimatorParameter("IdleType", m_onBlendTreeIndex);
            else if (!m_characterInThisSpot.Components.Animator.IsAnimationState(m_onAnimationState)) m_characterInThisSpot.Components.Animator.PlayAnimationState(m_onAnimationState);
        }

        /// <summary>
        /// Mirror of Using for the off state.
        /// </summary>
        public void Exhausted()
        {
            if (m_useIdleBlendTree) m_characterInThisSpot.Components.Animator.SetAnimatorParameter("IdleType", m_offBlendTreeIndex);
            else if (!m_characterInThisSpot.Components.Animator.IsAnimationState(m_offAnimationState)) m_characterInThisSpot.Components.Animator.PlayAnimationState(m_offAnimationState);
        }
    }
}
