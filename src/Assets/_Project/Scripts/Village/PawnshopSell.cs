/*
 * Runs a simpler pawnshop seller. Dropping a matching item into m_dropArea switches to sale mode
 * and starts dialogue that shows a price and opens a prompt. The prompt's middle option plays the
 * buy line, then triggers the GiveMoney animation and the money line. Talking without a drop plays
 * the walk-over animation and the sale line. GiveReward spawns a gold sack holding a given number
 * of coins.
 */
using LuckyTower.Evelius;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Village
{
    public class PawnshopSell : DialogueTrigger
    {
        [SerializeField] private EveliusDropArea m_dropArea;

        [SerializeField] private Room m_room;

        [SerializeField] private GoldSack m_reward;

        [SerializeField] private Transform m_rewardPos;

        [SerializeField] private Animator m_animator;

        private bool m_saleMode;

        private UnityAction OnDropItem;

        // KEYS
        private const string c_sellIntro = "sellintro";

        private const string c_sellPrice = "sellprice";

        private const string c_sellAccept = "sellaccept";

        private void Start()
        {
            base.Start();

            m_npcName = "pawnshop";
            m_dropArea.OnlyPickCorrect = false;

            // Sets sale mode so the next DialogueLogic run takes the pricing branch.
            OnDropItem = () =>
            {
                m_saleMode = true;
                StartDialogue();
            };

            if (m_dropArea) m_dropArea.OnCorrectItemDropped.AddListener(OnDropItem);
        }

        protected override IEnumerator DialogueLogic()
        {
            if (m_saleMode)
            {
                // Cleared at once, so the next conversation plays the sale line unless another
                // item is dropped.
                m_saleMode = false;
                m_animator.SetTrigger("ShowPrice");

                System.Action buyAction = () =>
                    {
                        System.Action moneyAction = () =>
                        {
                            m_animator.SetTrigger("GiveMoney");

                            StartCoroutine(
                                DialogueManager.PlayDialogueRoutine(
                                    null, m_audioComponents, GetKeys("money")));
                        };

                        StartCoroutine(
                                DialogueManager.PlayDialogueRoutine(
                                    moneyAction, m_audioComponents, GetKeys("buy")));
                    };

                // Only the middle slot has an action; the prompt opens after the price dialogue
                // ends.
                System.Action action = () =>
                {
                    GameManager.Instance.Player.Components.InteractionWindow.
                        OpenWindow(null, buyAction, null, TalkState.TalkPrompt, 0, true, false, false);
                };

                yield return StartCoroutine(
                       DialogueManager.PlayDialogueRoutine(
                           action, m_audioComponents, GetKeys("price")));
            }
            else
            {
                m_animator.SetTrigger("WalkOver");

                yield return StartCoroutine(
                       DialogueManager.PlayDialogueRoutine(
                           null, m_audioComponents, GetKeys("sale")));
            }

            yield return null;
        }

        /// <summary>
        /// Spawns m_reward under the room at m_rewardPos with count coins.
        /// </summary>
        public void GiveReward(int count)
        {
            GoldSack gold = Instantiate(m_reward, m_rewardPos.position, Quaternion.identity, m_room.transform);
            gold.SetCoins(count);
        }
    }
}
