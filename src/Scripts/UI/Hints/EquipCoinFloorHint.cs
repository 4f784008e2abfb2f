/*
 * Each frame, shows a hint next to a coin the player can pick up, but only while the player has a
 * gold sack with room in it. The hint completes when gold is added to that sack. HasTargetGoldSack
 * chooses the sack and stores it, and Update moves the OnAddGold subscription onto it. Update
 * withdraws the hint when the coin or the sack goes away.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using System;
using UnityEngine;

namespace LuckyTower.UI
{
    public class EquipCoinFloorHint : HintObject
    {
        private GoldSack m_sackToFill;

        private Action equipAction;


        private void Start()
        {

            equipAction = () =>
            {
                Equipping();
            };
        }

        protected override void Update()
        {
            base.Update();


            if (Player.CurrentPlayer != null && Player.CurrentPlayer.Stats.ItemToPickUp != null && Player.CurrentPlayer.Stats.ItemToPickUp.CompareTag("Coin") && HasTargetGoldSack())
            {
                // Removing before adding keeps exactly one subscription, even though this branch
                // runs every frame.
                m_sackToFill.OnAddGold -= equipAction;
                m_sackToFill.OnAddGold += equipAction;
                m_spriteOffset.x = Mathf.Abs(Player.CurrentPlayer.Stats.ItemToPickUp.transform.position.x - Player.CurrentPlayer.transform.position.x);
                ConditionMet();
            }
            else if (Triggered)
            {
                // If the outer check failed on HasTargetGoldSack, m_sackToFill is already null, so
                // the sack is searched for once more before the hint is withdrawn.
                if (Player.CurrentPlayer.Stats.ItemToPickUp == null 
                    || !Player.CurrentPlayer.Stats.ItemToPickUp.CompareTag("Coin") 
                    || (m_sackToFill == null && !HasTargetGoldSack()))
                {
                    if (m_sackToFill != null)
                    {
                        m_sackToFill.OnAddGold -= equipAction;
                    }
                    ConditionNot();
                }
            }
        }
        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            if (m_sackToFill != null)
            {
                m_sackToFill.OnAddGold -= equipAction;
            }
        }
        private void Equipping()
        {
            if (Triggered)
            {
                ConditionDone();
            }
        }

        /// <summary>
        /// Checks the current gold sack, then a sack held as the weapon, then one in the second
        /// hand. It takes the first that holds fewer than 20 gold, so a sack with 19 qualifies and
        /// one with 20 does not. If none matches, the stored sack is cleared.
        /// </summary>
        private bool HasTargetGoldSack()
        {
            if (Player.CurrentPlayer.Stats.CurrentGoldSack != null && Player.CurrentPlayer.Stats.CurrentGoldSack.CurrentGold < 20)
            {
                m_sackToFill = Player.CurrentPlayer.Stats.CurrentGoldSack;
                return true;
            }
            if (Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.Gold && Player.CurrentPlayer.Stats.CurrentWeapon.TryGetComponent<GoldSack>(out var sack1) && sack1.CurrentGold < 20)
            {
                m_sackToFill = sack1;
                return true;
            }
            if (Player.CurrentPlayer.Stats.ItemInSecondHand != null && Player.CurrentPlayer.Stats.ItemInSecondHand.TryGetComponent<GoldSack>(out var sack2) && sack2.CurrentGold < 20)
            {
                m_sackToFill = sack2;
                return true;
            }
            else
            {
                m_sackToFill = null;
                return false;
            }
        }
    }
}
