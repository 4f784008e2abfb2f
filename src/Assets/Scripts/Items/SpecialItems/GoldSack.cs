/*
 * Makes a gold sack usable as a held item for characters other than the monkey and monster, and
 * shows its drop-to marker only while it lies on the ground. Lootable can be switched off briefly,
 * and a coroutine switches it back on after m_lootWaitTime.
 */
using LuckyTower.CharacterSystem;
using System.Collections;
using UnityEngine;

namespace LuckyTower.Items
{
    public class GoldSackSpecialItem : SpecialItem
    {
        [Header("Goldsack settings")]
        [SerializeField] private bool m_equippable = true;
        [SerializeField] private GameObject m_dropToPosition;

        [SerializeField] private float m_lootWaitTime = 1f;

        private bool m_lootable = true;

        public bool Equippable { get => m_equippable; set => m_equippable = value; }

        public bool Lootable {
            get => m_lootable;
            set {
                // Coroutines can't start on an inactive object, so the timer only runs while the
                // object is active; setting false again restarts the wait.
                if (!value && gameObject.activeInHierarchy)
                {
                    if (m_allowLootRoutine != null)
                    {
                        StopCoroutine(m_allowLootRoutine);
                    }
                    m_allowLootRoutine = StartCoroutine(AllowLootingAgain());
                }
                m_lootable = value;
            }
        }

        private Coroutine m_allowLootRoutine;

        public override bool Use(Character character)
        {
            if (character.CharacterName == LocaDatabase.Characters.Monkey || character.CharacterName == LocaDatabase.Characters.Monster)
            {
                return false;
            }

            if (!m_equippable)
            {
                return false;
            }

            if (m_parentItem.TryGetComponent<GoldSack>(out var gold))
            {
                // Because && binds tighter than ||, the sack is taken when the character has none,
                // or has one with room while this sack holds gold.
                if (character.Stats.CurrentGoldSack != null && (character.Stats.CurrentGoldSack.CurrentGold < character.Stats.CurrentGoldSack.MaxGold && gold.CurrentGold > 0) || character.Stats.CurrentGoldSack == null)
                {
                    character.Actions.PickupGoldSack(gold);
                    return true;
                }
            }
            return false;
        }

        protected override void Pickup()
        {
            m_dropToPosition.SetActive(false);
            base.Pickup();
        }

        protected override void HitGround()
        {
            m_dropToPosition.SetActive(true);
            base.HitGround();
        }

        private IEnumerator AllowLootingAgain()
        {
            yield return new WaitForSeconds(m_lootWaitTime);
            m_lootable = true;
            // Clearing the handle means the next lockout does not try to stop a coroutine that has
            // already finished.
            m_allowLootRoutine = null;
        }
    }
}
