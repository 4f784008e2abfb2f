/*
 * Arms during combat while the player holds a weapon of type Potion, and finishes when that
 * potion's ParentItem is thrown. Combat start, pickup and hand switching call ReadyToThrow. Arming
 * replaces the pickup and switch readiness listeners with the ParentItem's throw and ground
 * events, plus equip, eat and switch, which all lead to NotThrow. NotThrow follows a newly held
 * potion if there is one; otherwise it disarms the hint and waits only for a hand switch.
 */
using System;
using UnityEngine;

using LuckyTower.CharacterSystem;
using LuckyTower.Potions;
using LuckyTower.Combat;

namespace LuckyTower.UI
{
    public class ThrowPotionHint : HintObject
    {
        /// <summary>
        /// Throw and ground listeners go on this potion's ParentItem, not on the potion component.
        /// </summary>
        private PuzzlePotion m_potionToThrow;
        private Action notThrowAction;
        private Action throwAction;
        private Action readyAction;

        // Start is called before the first frame update
        void Start()
        {
            notThrowAction = () => NotThrow();
            throwAction = () => Throw();
            readyAction = () => ReadyToThrow();

            CombatManager.OnCombatStart += readyAction;
            Player.CurrentPlayer.Actions.OnPickup += readyAction;
            Player.CurrentPlayer.Actions.OnSwitchHands += readyAction;
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();

            if (m_potionToThrow != null)
            {
                m_potionToThrow.ParentItem.OnThrowEvent -= throwAction;
                m_potionToThrow.ParentItem.OnGroundEvent -= notThrowAction;
            }

            CombatManager.OnCombatStart -= readyAction;

            if (Player.CurrentPlayer == null)
                return;

            Player.CurrentPlayer.Actions.OnEquip -= notThrowAction;
            Player.CurrentPlayer.Actions.OnEat -= notThrowAction;
            Player.CurrentPlayer.Actions.OnPickup -= readyAction;
            Player.CurrentPlayer.Actions.OnSwitchHands -= readyAction;
            Player.CurrentPlayer.Actions.OnSwitchHands -= notThrowAction;
        }

        private void ReadyToThrow()
        {
            // Outside combat nothing changes, and the readiness listeners stay in place for the
            // next trigger.
            if (!CombatManager.InCombat)
                return;

            // Any weapon of type Potion arms the hint, with no throw-time check. GetComponent
            // below expects a PuzzlePotion on it.
            if (Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.Potion)
            {
                ConditionMet();

                m_potionToThrow = Player.CurrentPlayer.Stats.CurrentWeapon.GetComponent<PuzzlePotion>();
                m_potionToThrow.ParentItem.OnThrowEvent += throwAction;
                m_potionToThrow.ParentItem.OnGroundEvent += notThrowAction;
                Player.CurrentPlayer.Actions.OnEquip += notThrowAction;
                Player.CurrentPlayer.Actions.OnEat += notThrowAction;
                Player.CurrentPlayer.Actions.OnSwitchHands -= readyAction;
                Player.CurrentPlayer.Actions.OnPickup -= readyAction;
                Player.CurrentPlayer.Actions.OnSwitchHands += notThrowAction;
            }
        }

        private void Throw()
        {
            // Completion removes the item listeners, combat start and the disarm signals before
            // ConditionDone.
            m_potionToThrow.ParentItem.OnThrowEvent -= throwAction;
            m_potionToThrow.ParentItem.OnGroundEvent -= notThrowAction;

            CombatManager.OnCombatStart -= readyAction;
            Player.CurrentPlayer.Actions.OnEquip -= notThrowAction;
            Player.CurrentPlayer.Actions.OnEat -= notThrowAction;
            Player.CurrentPlayer.Actions.OnPickup -= readyAction;
            Player.CurrentPlayer.Actions.OnSwitchHands -= notThrowAction;

            ConditionDone();
        }

        private void NotThrow()
        {
            // Unhooks the old ParentItem first so that re-targeting below does not stack
            // listeners.
            if (m_potionToThrow != null)
            {
                m_potionToThrow.ParentItem.OnThrowEvent -= throwAction;
                m_potionToThrow.ParentItem.OnGroundEvent -= notThrowAction;
            }

            // If the player still holds a potion after equipping, eating, switching or a landing,
            // the hint follows the now-current potion and stays armed. This path requires an
            // earlier armed state, because m_potionToThrow must be non-null.
            if (Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.Potion && m_potionToThrow != null)
            {
                m_potionToThrow = Player.CurrentPlayer.Stats.CurrentWeapon.GetComponent<PuzzlePotion>();
                m_potionToThrow.ParentItem.OnThrowEvent += throwAction;
                m_potionToThrow.ParentItem.OnGroundEvent += notThrowAction;

            }
            else
            {
                // Disarms the hint. From here only a hand switch can re-arm it, because the pickup
                // readiness listener is not added back.
                Player.CurrentPlayer.Actions.OnEquip -= notThrowAction;
                Player.CurrentPlayer.Actions.OnSwitchHands -= notThrowAction;
                Player.CurrentPlayer.Actions.OnSwitchHands += readyAction;

                ConditionNot();
                m_potionToThrow = null;
            }
        }
    }
}
