/*
 * Waits for the player to gain a companion. It then attaches itself to the first member of the
 * player's group and finishes when that companion is talked to or after ten seconds. The first
 * call to FreeingCompanion swaps the OnAddCompanion subscription for the companion's OnTalkedTo.
 * Later calls, made with m_companionToFree set, go to TalkingToCompanion. Two lambdas pass the
 * m_iFlipAus target back and forth between the companion and the player as the companion is picked
 * up and dropped. Update is overridden with an empty body, so the base per-frame logic does not
 * run.
 */
using System;
using System.Linq;
using System.Collections;

using UnityEngine;

using LuckyTower.CharacterSystem;

namespace LuckyTower.UI
{
    public class TalkHint : HintObject
    {
        [Header("Needs the highes possible priority!")]
        private Character m_companionToFree;
        private Action freeCompanionAction;
        private Action<Character> flipOnPickupAction;
        private Action<PickupItem> flipOnDropAction;
        private DontFlipWithParent m_iFlipAus;

        // Start is called before the first frame update
        void Start()
        {
            m_iFlipAus = GetComponent<DontFlipWithParent>();

            freeCompanionAction = () => FreeingCompanion();

            Player.CurrentPlayer.Actions.OnAddCompanion += freeCompanionAction;
        }

        protected override void Update()
        {

        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();

            // OnTalkedTo belongs to the companion, so it is removed before the player null check.
            if (m_companionToFree != null)
                m_companionToFree.Actions.OnTalkedTo -= freeCompanionAction;

            if (Player.CurrentPlayer == null)
                return;

            Player.CurrentPlayer.Actions.OnAddCompanion -= freeCompanionAction;
        }

        private void FreeingCompanion()
        {
            if (m_companionToFree == null)
            {
                Player.CurrentPlayer.Actions.OnAddCompanion -= freeCompanionAction;

                // Takes the first entry of the player's group. LINQ First throws if the group is
                // empty.
                m_companionToFree = Player.CurrentPlayer.Stats.GetCurrentPlayerGroup().First();
                m_companionToFree.Actions.OnTalkedTo += freeCompanionAction;

                // Both the ten-second timer and the talk event lead to TalkingToCompanion,
                // whichever happens first.
                StartCoroutine(WaitForHintToDisappear());
                ConditionMet();

                // Scale is reset before reparenting. The hint then sits at m_spriteOffset relative
                // to the companion.
                gameObject.transform.localScale = Vector3.one;
                gameObject.transform.SetParent(m_companionToFree.transform);
                gameObject.transform.localPosition = m_spriteOffset;
                m_iFlipAus.Object = m_companionToFree.transform;

                // The two lambdas subscribe each other. The drop handler re-adds the companion's
                // pickup handler and removes itself; the pickup handler does the reverse. Only one
                // of them is active at a time.
                flipOnDropAction = (PickupItem x) =>
                {
                    m_iFlipAus.Invert = false;
                    m_iFlipAus.Object = m_companionToFree.transform;
                    m_companionToFree.GetComponent<PickupItem>().OnPickupEvent += flipOnPickupAction;
                    Player.CurrentPlayer.Actions.OnDrop -= flipOnDropAction;
                };

                flipOnPickupAction = (Character c) =>
                {
                    m_iFlipAus.Object = Player.CurrentPlayer.transform;
                    m_iFlipAus.Invert = true;
                    Player.CurrentPlayer.Actions.OnDrop += flipOnDropAction;
                    m_companionToFree.GetComponent<PickupItem>().OnPickupEvent -= flipOnPickupAction;
                };

                // Starts the cycle in the state where the companion is not being carried.
                m_companionToFree.GetComponent<PickupItem>().OnPickupEvent += flipOnPickupAction;
            }
            else
            {
                TalkingToCompanion();
            }
        }

        private void TalkingToCompanion()
        {
            ConditionDone();
        }

        private IEnumerator WaitForHintToDisappear()
        {
            yield return new WaitForSeconds(10.0f);
            TalkingToCompanion();
        }
    }
}
