/*
 * Turns a Damagable's death event into a lever pull: it flips an on/off state, reports the new
 * state through the TriggerElements delegate, plays an Animator trigger and calls a LeverDown or
 * LeverUp hook that subclasses override. Start fetches the components, subscribes to the death
 * event and appends a handler that routes true to one UnityEvent and false to the other. Animator
 * calls requested before Start are stored in flags and replayed at the end of Start, because the
 * Animator reference is only fetched there. LightsOutLever is a minimal subclass that only logs in
 * the two hooks.
 */
namespace LuckyTower.Traps
{
    using System;
    using UnityEngine;
    using UnityEngine.Events;
    /// <summary>
    /// Base Class for Lever actions like shutting down a trap.
    /// Use override of LeverDown() and LeverUp() to implement
    /// actions.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(Damagable))]
    public class Lever : MonoBehaviour, IElementSender
    {
        /// <summary>
        /// When false, LeverPulled returns before toggling, although the Damagable has already been
        /// re-enabled by then.
        /// </summary>
        [SerializeField] protected bool m_leverPullable = true;
        [SerializeField] protected bool m_resetOnEnable = false;
        [SerializeField] protected bool m_triggerOnce = false;
        [SerializeField] public UnityEvent m_triggerFalseEvent;
        [SerializeField] public UnityEvent m_triggerTrueEvent;
        /// <summary>
        /// True means the lever is in its down position. LeverPulled, SetTrigger, SetVisual,
        /// SetTriggerTrue and SetTriggerFalse all write it.
        /// </summary>
        public bool m_active;

        protected Animator m_animator;
        protected Damagable m_damagable;

        protected const string m_leverDownParam = "leverDown";
        protected const string m_leverUpParam = "leverUp";

        protected bool m_dismantled = false;

        /// <summary>
        /// Set only at the end of Start. Until then, SetAnimatorDown and SetAnimatorUp record their
        /// request in the two flags below instead of touching the Animator.
        /// </summary>
        bool m_startCalled = false;
        bool m_setVisuals = false;
        bool m_setVisualsDown = false;

        public bool Blocked { get; set; } = false;

        /// <summary>
        /// Change if the activated lever should trigger only once per enable/disable cycle (or once per game).
        /// </summary>
        public bool TriggerOnce { get => m_triggerOnce; set => m_triggerOnce = value; }

        /// <summary>
        /// Change if the lever trigger state should reset on enable
        /// </summary>
        public bool ResetOnEnable { get => m_resetOnEnable; set => m_resetOnEnable = value; }

        /// <summary>
        /// Action delegate that triggers all elements which have the lever assigned.
        /// </summary>
        public Action<bool> TriggerElements { get; set; }

        protected virtual void Start()
        {
            m_animator = GetComponent<Animator>();
            m_damagable = GetComponent<Damagable>();
            // Any hit has to reach the Damagable, because its death event is the only way a player
            // pulls the lever.
            m_damagable.Invincible = false;
            m_damagable.ActivateOnAnyDamage = true;
            m_damagable.DeadEvent.AddListener(() => LeverPulled());

            // This handler is added after any handlers assigned before Start, so one invoke
            // reaches those handlers first and then exactly one of the two UnityEvents.
            TriggerElements += (x) => {
                if (x) m_triggerTrueEvent?.Invoke(); else m_triggerFalseEvent?.Invoke();
            };

            // Replays a visual request made before Start. SetVisual also writes m_active, so the
            // stored down flag becomes the lever state.
            if (m_setVisuals) {
                SetVisual(m_setVisualsDown);
            }
            m_startCalled = true;
        }

        private void OnEnable()
        {
            // With reset on enable, the lever comes back up and pullable, but no animator trigger
            // is sent. On the first enable m_animator is still null, because Start has not run
            // yet, so only later re-enables resend the down trigger.
            if (m_resetOnEnable) {
                m_active = false;
                m_leverPullable = true;
            } else if (m_animator != null && m_active) {
                SetAnimatorDown();
            }
        }

        /// <summary>
        /// Toggles the lever, triggers its elements and plays its animation <para></para>
        /// The lever script will be destroyed if TriggerOnce is set to true.
        /// </summary>
        protected void LeverPulled()
        {
            // reenable so that animations can play when switching from true to false again.
            if (!m_damagable.ActivateOnce) {
                // This runs before the pullable check, so the Damagable can fire again even while
                // the lever is locked.
                m_damagable.ReenableDamagable();
            }

            if (!m_leverPullable) {
                return;
            }

            // For example, an up lever (false) becomes true. Handlers then receive true, the down
            // animation plays and LeverDown runs.
            m_active = !m_active;

            // set the lever trigger true => should also start interactions in their targetElements
            TriggerElements?.Invoke(m_active);

            if (m_active) {
                SetAnimatorDown();
                LeverDown();
            } else {
                SetAnimatorUp();
                LeverUp();
            }

            // Destroys the leverscript attached, leaving only visual representation and collisions.
            if (m_triggerOnce) {
                // Only this component is destroyed. The Animator, Damagable and colliders stay on
                // the GameObject, and later hits no longer reach any lever code.
                Destroy(this);
            }
        }

        /// <summary>
        /// To override in derived class.
        /// </summary>
        protected virtual void LeverDown() { }
        /// <summary>
        /// To override in derived class.
        /// </summary>
        protected virtual void LeverUp() { }

        /// <summary>
        /// Use Animator to set lever to down state.
        /// </summary>
        protected void SetAnimatorDown()
        {
            // Before Start, m_animator is unset, so the request is stored for Start to apply.
            if (m_startCalled) {
                m_animator.SetTrigger(m_leverDownParam);
            } else {
                m_setVisualsDown = m_setVisuals = true;
            }
        }

        /// <summary>
        /// Use Animator to set lever to up state.
        /// </summary>
        protected void SetAnimatorUp()
        {
            if (m_startCalled) {
                m_animator.SetTrigger(m_leverUpParam);
            } else {
                m_setVisuals = true;
            }
        }

        /// <summary>
        /// Calls lever down or up function depending on what value the param has
        /// </summary>
        public void SetTrigger(bool active)
        {
            if (active) {
                SetAnimatorDown();
            } else {
                SetAnimatorUp();
            }
            // Unlike LeverPulled, this ignores m_leverPullable and trigger-once, and it calls
            // neither LeverDown nor LeverUp.
            m_active = active;
            // set the lever trigger true => should also start interactions in their targetElements
            TriggerElements?.Invoke(active);
        }

        /// <summary>
        /// Sets the visual representation of the Lever's on/off state without triggering any actions.
        /// </summary>
        public void SetVisual(bool active)
        {
            if (active) {
                SetAnimatorDown();
            } else {
                SetAnimatorUp();
            }
            // Same as SetTrigger except that TriggerElements is not invoked, so no UnityEvent or
            // linked element reacts.
            m_active = active;
        }

        public void SetTriggerTrue()
        {
            // Changes state and notifies listeners, but plays no animation.
            m_active = true;
            TriggerElements?.Invoke(true);
        }

        public void SetTriggerFalse()
        {
            m_active = false;
            TriggerElements?.Invoke(false);
        }

        /// <summary>
        /// Resets Animator Triggers in case the Lever rapidly changes states while its destroyed.
        /// </summary>
        public void ResetTriggers()
        {
            // The Animator may be requested before Start has cached it.
            if (!m_animator) {
                m_animator = GetComponent<Animator>();
            }
            m_animator.ResetTrigger(m_leverDownParam);
            m_animator.ResetTrigger(m_leverUpParam);
        }

        public void SetLeverPullable(bool pullable) {
            m_leverPullable = pullable;
        }

        public void LeverDismantle() {
            // Only recorded here. PuzzleLever's OnEnable reads it to show the lever down and lock
            // it.
            m_dismantled = true;
        }
    }

    /// <summary>
    /// Example implementation of the Lever class that logs when the lights go out or on.
    /// </summary>
    public class LightsOutLever : Lever
    {
        protected override void LeverDown()
        {
            Debug.Log("Lights Out!");
        }

        protected override void LeverUp()
        {
            Debug.Log("Lights On!");
        }
    }
}
