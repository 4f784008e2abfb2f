/*
 * Runs a squeaky honk item. Hits, attacks and HonkForItems honk with auto-inflate on and play the
 * deflate clip 0.2 seconds later. A character entering the trigger instead honks with auto-inflate
 * off and keeps the item squeezed until ExitTrigger re-inflates it. Each honk plays the hit clip,
 * fires the squeek animation and passes the item's position to HonkReaction on every IHonkHandler
 * whose collider lies within m_radius.
 */
using UnityEngine;
using System.Collections;

namespace LuckyTower.Items
{
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(AudioSource))]
    public class TrapItemHonk : SpecialItem
    {
        [SerializeField]
        private AudioClip m_hit;
        [SerializeField]
        private AudioClip m_deflate;
        [SerializeField]
        private float m_radius = 3;

        /// <summary>
        /// Fetched in Start; Honk, HonkDeflates and ExitTrigger each set its clip before playing,
        /// so one source plays both sounds.
        /// </summary>
        private AudioSource m_audioSource;
        public GameObject AnnoyBelrorixObject;
        private const string m_squeekParam = "squeek";
        private const string m_inflateParam = "inflate";
        /// <summary>
        /// This animator bool chooses between the self-inflating honk and the held-down honk.
        /// </summary>
        private const string m_autoInflatenflateParam = "autoInflate";

        protected override void Start()
        {
            base.Start();
            m_audioSource = GetComponent<AudioSource>();
        }

        public void HonkForItems()
        {
            m_animator.SetBool(m_autoInflatenflateParam, true);
            Honk(true);
        }

        protected override void GetHit(PickupItem i)
        {
            m_animator.SetBool(m_autoInflatenflateParam, true);
            Honk(true);
        }
        protected override void Attack()
        {
            m_animator.SetBool(m_autoInflatenflateParam, true);
            Honk(true);
        }
        protected override void Trigger(CharacterSystem.Character character)
        {
            // When a character presses it, no deflate coroutine runs; the deflate sound waits for
            // ExitTrigger.
            m_animator.SetBool(m_autoInflatenflateParam, false);
            Honk(false);
            m_triggered = true;
        }

        protected override void ExitTrigger()
        {
            // Releasing re-inflates the item, plays the deflate clip and clears m_triggered.
            m_animator.SetTrigger(m_inflateParam);
            m_audioSource.clip = m_deflate;
            m_audioSource.Play();
            m_triggered = false;
        }

        private void Honk(bool use = false)
        {
            if (!GameManager.Instance.HideCursorInGame && GameManager.Instance.TeamMember.HasFlag(DebugX.Team.Belrorix) )
            {
                Instantiate(AnnoyBelrorixObject);
            }
            m_audioSource.clip = m_hit;
            m_audioSource.Play();
            m_animator.SetTrigger(m_squeekParam);
            // Only the GameObject that owns each overlapping collider is checked for IHonkHandler,
            // so a handler on a parent or child is not notified. An object with several colliders
            // in range gets one call per collider.
            foreach (var i in Physics2D.OverlapCircleAll(transform.position, m_radius))
            {
                var temp = i.gameObject.GetComponent<IHonkHandler>();
                if (temp != null)
                {
                    temp.HonkReaction(transform.position);
                }
            }
            if (use)
            {
                StartCoroutine(HonkDeflates());
            }
        }

        IEnumerator HonkDeflates()
        {
            yield return new WaitForSeconds(.2f);
            m_audioSource.clip = m_deflate;
            m_audioSource.Play();
        }
    }
}
