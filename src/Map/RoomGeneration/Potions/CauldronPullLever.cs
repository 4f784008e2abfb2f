/*
 * Turns a lever into the cauldron's drain control: pulling it locks the lever, fires the sibling
 * pump and bubble animators and halts the cauldron's ingredient input and coroutines until
 * DoneMakingPotion frees it.
 */
using LuckyTower.Traps;
using UnityEngine;

namespace LuckyTower.Potions
{
    public class CauldronPullLever : Lever
    {
        private Animator pumpAnimator;
        private Animator bubbleAnimator;
        private PuzzleCauldron cauldron;

        protected override void Start()
        {
            base.Start();
            // All three are found among the parent's children, so the lever must share a parent
            // with the cauldron, pump and bubbling content.
            cauldron = transform.parent.GetComponentInChildren<PuzzleCauldron>();
            pumpAnimator = transform.parent.GetComponentInChildren<CauldronPump>().GetComponent<Animator>();
            bubbleAnimator = transform.parent.GetComponentInChildren<BubblingContent>().GetComponent<Animator>();

        }
        [ContextMenu("leverDown")]
        protected override void LeverDown()
        {
            Debug.Log("Lever is pulled");
            m_leverPullable = false;
            pumpAnimator.SetTrigger("pump");
            bubbleAnimator.SetTrigger("Drain");
            cauldron.StopIngredientInput();
            cauldron.StopAllCoroutines();
        }

        protected override void LeverUp()
        {
            ResetTriggers();
        }

        [ContextMenu("Done making potions")]
        public void DoneMakingPotion()
        {
            SetAnimatorUp();
            m_active = false;
            m_leverPullable = true;
            m_damagable.ReenableDamagable(1);
        }
    }
}
