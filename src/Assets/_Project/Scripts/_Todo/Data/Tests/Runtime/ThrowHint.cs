/*
 * Arms during combat when the player's current weapon item has a ThrowStraightTime above zero, and
 * finishes when that item is thrown. Combat start, pickup and hand switching all call
 * ReadyToThrow. Once armed, the hint trades the pickup and switch readiness listeners for the
 * item's throw and ground events. It also listens to equip, eat and switch, each of which disarms
 * it. NotThrow disarms the hint and re-adds the readiness listeners, so a later pickup or switch
 * can arm it again.
 */
using System;
using UnityEngine;

using LuckyTower.CharacterSystem;
using LuckyTower.Combat;

namespace LuckyTower.UI
{
    public class ThrowHint : HintObject
    {
        /// <summary>
        /// Item of the weapon that armed the hint. NotThrow always leaves it null.
        /// </summary>
        PickupItem m_itemToThrow;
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

            if (m_itemToThrow != null)
            {
                m_itemToThrow.OnThrowEvent -= throwAction;
                m_itemToThrow.OnGroundEvent -= notThrowAction;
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
            // Outside combat nothing changes and the readiness listeners stay, so the next trigger
            // checks again.
            if (!CombatManager.InCombat)
                return;

            // The readiness listeners are removed before the check. If the item does not qualify,
            // NotThrow adds them back.
            Player.CurrentPlayer.Actions.OnSwitchHands -= readyAction;
            Player.CurrentPlayer.Actions.OnPickup -= readyAction;


            if(Player.CurrentPlayer.Stats.CurrentWeaponType != WeaponType.None)
                m_itemToThrow = Player.CurrentPlayer.Stats.CurrentWeapon.Item;

            // Only items with a positive ThrowStraightTime count. A missing item, or one with a
            // value of 0, goes to NotThrow instead.
            if (m_itemToThrow != null && m_itemToThrow.ThrowStraightTime > 0.0f)
            {
                ConditionMet();

                if (m_itemToThrow != null)
                {
                    // Removing the handlers first stops a repeated arm on the same item from
                    // adding them twice.
                    m_itemToThrow.OnThrowEvent -= throwAction;
                    m_itemToThrow.OnGroundEvent -= notThrowAction;
                }
                m_itemToThrow.OnThrowEvent += throwAction;
                m_itemToThrow.OnGroundEvent += notThrowAction;
                // Equipping, eating and switching hands each disarm the hint through NotThrow.
                Player.CurrentPlayer.Actions.OnEquip += notThrowAction;
                Player.CurrentPlayer.Actions.OnEat += notThrowAction;
                Player.CurrentPlayer.Actions.OnSwitchHands += notThrowAction;
            }   
            else
                NotThrow();
        }

        private void Throw()
        {
            // Covers a throw event that arrives after NotThrow has already cleared the item.
            if (m_itemToThrow == null)
                return;

            m_itemToThrow.OnThrowEvent -= throwAction;
            m_itemToThrow.OnGroundEvent -= notThrowAction;

            CombatManager.OnCombatStart -= readyAction;
            // Completion removes combat start and the disarm signals; the switch readiness
            // listener was already removed when the hint armed.
            Player.CurrentPlayer.Actions.OnEquip -= notThrowAction;
            Player.CurrentPlayer.Actions.OnEat -= notThrowAction;
            Player.CurrentPlayer.Actions.OnPickup -= readyAction;
            Player.CurrentPlayer.Actions.OnSwitchHands -= notThrowAction;

            ConditionDone();
        }

        private void NotThrow()
        {
            // Item listeners and ConditionNot are handled only if the item qualified, because only
            // then were they added.
            if (m_itemToThrow != null && m_itemToThrow.ThrowStraightTime > 0.0f)
            {
                m_itemToThrow.OnThrowEvent -= throwAction;
                m_itemToThrow.OnGroundEvent -= notThrowAction;

                Player.CurrentPlayer.Actions.OnEquip -= notThrowAction;
                Player.CurrentPlayer.Actions.OnEat -= notThrowAction;
                Player.CurrentPlayer.Actions.OnSwitchHands -= notThrowAction;
                ConditionNot();
            }

            // Readiness is re-added on every path. ReadyToThrow removed these listeners just
            // before calling here, so on that path they are not doubled.
            Player.CurrentPlayer.Actions.OnSwitchHands += readyAction;
            Player.CurrentPlayer.Actions.OnPickup += readyAction;

            m_itemToThrow = null;
        }
    }
}
