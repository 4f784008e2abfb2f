/*
 * Moves coins entering this trigger into the linked gold sack. It skips them while the sack plays
 * hood_grabbed, or if the coin's special item is on the ground. The coin leaves the weighted step
 * first. A fully absorbed coin is destroyed and the sack bounces. Otherwise the coin goes back on
 * the step.
 */
using UnityEngine;

namespace LuckyTower.Items
{
    /// <summary>
    /// These is a trigger check for Coins in the GoldSack
    /// </summary>
    public class FillGoldSack : MonoBehaviour
    {
        [SerializeField]
        private GoldSack m_goldSack;

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("Coin"))
            {
                if (!m_goldSack.SackAnimator.GetCurrentAnimatorStateInfo(0).IsName("hood_grabbed"))
                {
                    if (collision.gameObject.GetComponentInChildren<CoinSpecialItem>() != null &&
                        collision.gameObject.GetComponentInChildren<CoinSpecialItem>().OnGround)
                    {
                        return;
                    }

                    if (m_goldSack.WeightedStep != null)
                    {
                        m_goldSack.WeightedStep.RemoveItem(collision.gameObject);
                    }

                    // AddCoin returns the coins that did not fit, so 0 means the sack took this
                    // one.
                    if (m_goldSack.AddCoin(1) == 0)
                    {
                        Destroy(collision.gameObject);
                        m_goldSack.SackAnimator.Play("hood_bounce");
                        return;
                    }

                    if (m_goldSack.WeightedStep != null)
                    {
                        m_goldSack.WeightedStep.AddItem(collision.gameObject);
                    }
                }
            }
        }
    }
}
