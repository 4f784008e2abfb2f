/*
 * Turns a lever into a coin withdrawal from the village bank and hands the collected coins to the
 * player as a gold sack. Pulling the lever down moves up to five coins from VillageData.CoinsBank
 * into a local tally and saves. Releasing the lever re-enables it and allows pickups, and Pickup
 * then spawns a sack sized by the tally and clears it. m_coinCount and m_allowPickup connect the
 * lever callbacks to Pickup, so coins can only be grabbed after the lever has come back up.
 */
using LuckyTower.Items;
using LuckyTower.Traps;
using System;
using UnityEngine;

namespace LuckyTower.Village
{
    public class ATMLogic : MonoBehaviour, ISpecialPickup
    {
        [SerializeField] private Lever m_lever;
        [SerializeField] private PickupItem m_coin;
        [SerializeField] private PickupItem m_sack;
        [SerializeField] private PickupItem m_bigSack;
        [SerializeField] private Transform m_coinPos;
        [SerializeField] private Animator m_animator;
        [SerializeField] private SpriteRenderer[] m_coinRenderers;

        /// <summary>
        /// Coins withdrawn but not yet picked up; it grows across several pulls and only Pickup
        /// clears it.
        /// </summary>
        private int m_coinCount;
        private bool m_allowPickup;

        private const int m_sackCap = 20;
        private const int m_bigSackCap = 100;
        private const int m_withdrawAmount = 5;

        private readonly int c_addCoin = Animator.StringToHash("AddCoin");
        private readonly int c_noMoney = Animator.StringToHash("NoMoney");
        private readonly int c_reset = Animator.StringToHash("Reset");
        private readonly int c_coinCount = Animator.StringToHash("CoinCount");

        public Action OnWithdrawAction;

        private void Start()
        {
            m_lever.TriggerElements += x => FetchMoney(x);
        }

        private void FetchMoney(bool down)
        {
            if (!down)
            {
                ResetLever();
                return;
            }

            m_allowPickup = false;

            // Takes the smaller of the bank balance and five; a balance of 3 gives 3, and a
            // balance of 12 gives 5.
            int withdrawAmount = DataManager.Instance.VillageData.CoinsBank < m_withdrawAmount ?
                DataManager.Instance.VillageData.CoinsBank : m_withdrawAmount;

            // Hides every coin sprite past the withdrawn amount; with 3 coins and five renderers,
            // indices 3 and 4 are disabled until ResetLever shows them all again.
            for (int i = 1; i <= m_coinRenderers.Length; i++)
            {
                if (i > withdrawAmount)
                {
                    m_coinRenderers[i - 1].enabled = false;
                }
            }

            if (withdrawAmount == 0)
            {
                m_animator.SetTrigger(c_noMoney);
            }
            else
            {
                // Coins leave the bank only while the tally is below 100, but the AddCoin trigger
                // and the lever lock below still run.
                if (m_coinCount < m_bigSackCap)
                {
                    m_coinCount += withdrawAmount;
                    m_animator.SetInteger(c_coinCount, m_coinCount);
                    DataManager.Instance.VillageData.CoinsBank -= withdrawAmount;
                    DataManager.Instance.VillageData.Save();
                }

                m_animator.SetTrigger(c_addCoin);
                m_lever.SetLeverPullable(false);
            }

            OnWithdrawAction?.Invoke();
        }

        private void ResetLever()
        {
            m_allowPickup = true;
            m_lever.SetLeverPullable(true);
            m_lever.ResetTriggers();
            foreach(SpriteRenderer coin in m_coinRenderers)
            {
                coin.enabled = true;
            }
        }

        public bool Pickup()
        {
            if (m_coinCount <= 0 || !m_allowPickup)
            {
                return false;
            }
            // A tally of 20 or fewer spawns the small sack and anything higher spawns the big one,
            // parented under the VillageManager object.
            PickupItem newItem =
                Instantiate(m_coinCount <= m_sackCap ? m_sack : m_bigSack, m_coinPos.position, Quaternion.identity, VillageManager.Instance.transform);
            newItem.GetComponent<GoldSack>().Initialize();
            newItem.GetComponent<GoldSack>().SetCoins(m_coinCount);
            newItem.GetComponentInChildren<SpecialItem>().InitializeSpecialItem();
            GameManager.Instance.Player.Actions.PickUpAnimation(newItem, "Grab");
            m_coinCount = 0;
            m_animator.SetInteger(c_coinCount, 0);
            m_animator.SetTrigger(c_reset);
            return true;
        }
    }
}
