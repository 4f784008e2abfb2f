/*
 * Runs a tutorial hint that waits for combat to start, then shows itself with ConditionMet. It
 * completes with ConditionDone once the player uses the weapon held at that moment. Swapping
 * hands, picking something up or dropping the tracked weapon detaches the use listener. Two frames
 * later the listener is attached to whatever weapon the player then holds. RemoveEvents unhooks
 * every one of these subscriptions.
 */
using System;
using UnityEngine;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;

namespace LuckyTower.UI
{
    public class AttackHint : HintObject
    {
        private Weapon m_weaponToUse;

        /// <summary>
        /// The delegates are stored once so the same instances can later be removed from the
        /// events; a new lambda would not match and would stay subscribed.
        /// </summary>
        private Action enterCombatAction, swapAction;
        private Action<bool> dropAction;

        // Start is called before the first frame update
        void Start()
        {
            enterCombatAction = (() => EnteringCombat());
            // The drop flag is ignored, so one Drop method serves the one-argument drop event and
            // the parameterless swap and pickup events.
            dropAction = (_ => Drop());
            swapAction = (() => Drop());
            
            CombatManager.OnCombatStart += enterCombatAction;
            Player.CurrentPlayer.Actions.OnPickup += swapAction;
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            
            CombatManager.OnCombatStart -= enterCombatAction;
            
            if (m_weaponToUse != null)
            {
                m_weaponToUse.OnWeaponUse.RemoveListener(Hit);
            }

            // Without a current player there are no player events left to unhook.
            if(Player.CurrentPlayer == null){return;}
            Player.CurrentPlayer.Actions.OnSwitchHands -= swapAction;
            Player.CurrentPlayer.Actions.OnPickup -= swapAction;
            if (Player.CurrentPlayer.Stats.CurrentWeaponType != WeaponType.None && m_weaponToUse != null)
            {
                m_weaponToUse.GetComponent<PickupItem>().OnDropEvent -= dropAction;
            }
        }

        private void EnteringCombat()
        {
            // Unsubscribes itself so that only the first combat start arms the hint.
            CombatManager.OnCombatStart -= enterCombatAction;
            m_weaponToUse = Player.CurrentPlayer.Stats.CurrentWeapon;
            Player.CurrentPlayer.Actions.OnSwitchHands += swapAction;

            // The drop event is hooked only while a weapon type is held; the use listener below is
            // added either way.
            if (Player.CurrentPlayer.Stats.CurrentWeaponType != WeaponType.None)
            {
                m_weaponToUse.GetComponent<PickupItem>().OnDropEvent += dropAction;
            }
            
            m_weaponToUse.OnWeaponUse.AddListener(Hit);
            ConditionMet();
        }

        private void Hit()
        {
            // Uses of the weapon before the hint is showing are ignored.
            if (!Triggered) return;
            Player.CurrentPlayer.Actions.OnSwitchHands -= swapAction;
            m_weaponToUse.OnWeaponUse.RemoveListener(Hit);
            if (Player.CurrentPlayer.Stats.CurrentWeaponType != WeaponType.None)
            {
                m_weaponToUse.GetComponent<PickupItem>().OnDropEvent -= dropAction;
            }

            ConditionDone();
        }

        private void Drop()
        {
            if (!Triggered) return;
            if(m_weaponToUse.GetComponent<PickupItem>() != null){m_weaponToUse.GetComponent<PickupItem>().OnDropEvent -= dropAction;}
            m_weaponToUse.OnWeaponUse.RemoveListener(Hit);
            // Waits two frames before reading CurrentWeapon so the swap, pickup or drop has
            // finished updating the player's stats.
            StartCoroutine(UtilityFunctions.WaitFrames(2, () =>
            {
                m_weaponToUse = Player.CurrentPlayer.Stats.CurrentWeapon;
                m_weaponToUse.OnWeaponUse.AddListener(Hit);
                if (Player.CurrentPlayer.Stats.CurrentWeaponType != WeaponType.None)
                {
                    m_weaponToUse.GetComponent<PickupItem>().OnDropEvent += dropAction;
                }
            }));
            
        }
        
    }
}
