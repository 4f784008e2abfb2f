/*
 * Makes a lever part of an ordered puzzle. A PuzzleLeverManager gives each lever an index, a sound
 * pitch and an animation speed. When pulled down, the lever plays its sound at that speed, locks
 * itself and reports its index to the manager. It stays locked until ResetLever is called, so a
 * player never pulls it back up.
 */
namespace LuckyTower.Traps
{
    using UnityEngine;

    public class PuzzleLever : Lever
    {
        private int m_myIndex;
        private AudioSource m_audioSource;
        private PuzzleLeverManager m_puzzleLeverManager;

        private float m_movementSpeed;

        protected override void Start()
        {
            base.Start();
            m_audioSource = GetComponent<AudioSource>();
        }

        private void OnEnable()
        {
            if (m_active) {
                SetAnimatorDown();
            }
            // A dismantled lever is shown down and kept unpullable. The Animator is fetched here
            // because this can run before Start.
            if (m_dismantled) {
                m_animator = GetComponent<Animator>();
                m_animator.SetTrigger(m_leverDownParam);
                SetLeverPullable(false);
            }
        }

        /// <summary>
        /// Initialize Method for Puzzle Lever is called by Puzzle Lever Manager, because LeverManager has
        /// to know about each Lever and manage sound and movement speed.
        /// This function is called in a start() function, because the lever is instantiate in the generation.
        /// So it gets called after the levers are instantiated. The order is also passed to the level lever,
        /// only by passing the manager reference, control about the sound pitch and the animation speed can be
        /// done centrally.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="index"></param>
        public void SetUpOrderLever(PuzzleLeverManager manager, int index, float pitch)
        {
            m_puzzleLeverManager = manager;
            m_myIndex = index;
            // Setup can run before this lever's Start, so the AudioSource may not be cached yet.
            if(m_audioSource == null) {
                m_audioSource = GetComponent<AudioSource>();
            }
            m_audioSource.pitch = pitch;
            // Speed is the range minimum plus one step per order number. With SpeedRange.x 1,
            // MovementStep 0.5 and GetNumberInOrder returning 2, the speed is 1 + 0.5 * 2 = 2.
            m_movementSpeed = manager.SpeedRange.x + (manager.MovementStep * manager.GetNumberInOrder(index));
        }

        /// <summary>
        /// if LeverDown() is called, the LevelManager only accepts the Lever as activated if its index is the next lowest one.
        /// </summary>
        protected override void LeverDown()
        {
            m_animator.speed = m_movementSpeed;
            m_audioSource.Play();
            // The lever is locked before the manager is told, so a further hit during the report
            // cannot toggle it back up.
            SetLeverPullable(false);
            m_puzzleLeverManager.LeverActivated(m_myIndex);
        }

        protected override void LeverUp()
        {
            Debug.LogWarning("LeverUp() was called for PuzzleLever " + gameObject.name);
        }

        public void ResetLever()
        {
            SetLeverPullable(true);
            m_damagable.ReenableDamagable();
            if (m_active) {
                // Restores normal Animator speed so the up animation does not play at the puzzle
                // speed. No TriggerElements call is made, so linked elements are not notified of
                // the reset.
                m_animator.speed = 1f;
                SetAnimatorUp();
            }
            m_active = false;
        }
    }
}
