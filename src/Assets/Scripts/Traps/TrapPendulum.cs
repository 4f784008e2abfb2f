/*
 * Sets up a swinging pendulum trap and tells AI characters waiting beside it when they may walk
 * past. Start copies the serialized damage and target mask into the required DamageOnTouch. It
 * also picks one random speed and feeds it to both the audio pitch and the animator, so the sound
 * keeps time with the swing. Characters register at the left or right waypoint through
 * AddAIToWaypoint. Animation events then call HandleWalk, which for one frame raises WalkNow,
 * empties the named side's list and holds back input on the other side. A coroutine started by
 * HandleWalk restores input on the next frame.
 */
using LuckyTower.CharacterSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Traps
{
    [RequireComponent(typeof(DamageOnTouch))]
    public class TrapPendulum : Trap
    {
        // ----- [  Private Serialized Fields  ] -----

        [Header("Pendulum")]
        [SerializeField]
        private Weapon.DamageSteps m_damage = Weapon.DamageSteps.Kill;
        [SerializeField]
        private LayerMask m_targetMask;
        [SerializeField]
        private PendulumTypes m_pendulumType;
        [Space]
        [SerializeField, MinMaxSlider(0, 5)]
        private Vector2 m_speedRange = new Vector2(1, 2);
        [SerializeField] private GameObject m_particleFXUp;
        [SerializeField] private GameObject m_particleFXDown;

        // ----- [  Private Variables  ] -----

        private List<Character> m_charactersInLeftWaypoint = new List<Character>();
        private List<Character> m_charactersInRightWaypoint = new List<Character>();

        private AudioSource m_audioSource;
        private float m_randomSpeed;
        private float m_rotation;

        //Component References 
        private DamageOnTouch m_damageArea;
        private Animator m_animation;

        // ----- [  Getter/Setter  ] -----
        public float Rotation => Mathf.DeltaAngle(0f, transform.eulerAngles.z);
        public bool OnWayDown { get; set; }
        public PendulumTypes PendulumType => m_pendulumType;

        // --------------------------------------------------------

        // ----- [  Unity Functions  ] -----
        // --------------------------------------------------------
        private void Start()
        {
            m_damageArea = GetComponent<DamageOnTouch>();
            // The enum is cast straight to int, so each DamageSteps member's underlying value is
            // the damage amount dealt.
            m_damageArea.DamageCaused = (int)m_damage;
            m_damageArea.TargetLayerMask = m_targetMask;

            // One roll per trap: with the default range (1, 2), a roll of 1.4 gives pitch 1.4 and
            // animSpeed 1.4, so the pitch and the swing speed match.
            m_randomSpeed = Random.Range(m_speedRange.x, m_speedRange.y);
            // Both lookups start at this object and walk up the parents, so the AudioSource and
            // Animator may sit on a parent of the pendulum.
            m_audioSource = GetComponentInParent<AudioSource>();
            m_animation = GetComponentInParent<Animator>();
            m_audioSource.pitch = m_randomSpeed;
            m_animation.SetFloat("animSpeed", m_randomSpeed);
            // Keeps the swing phase when the object is disabled and enabled again, instead of
            // restarting the clip.
            m_animation.keepAnimatorStateOnDisable = true;
        }

        // --------------------------------------------------------

        public void AddAIToWaypoint(Character c, bool left)
        {
            // Nothing filters duplicates, so a character added twice is listed twice until its
            // side is cleared.
            if (left)
            {
                m_charactersInLeftWaypoint.Add(c);
                return;
            }

            m_charactersInRightWaypoint.Add(c);
        }

        // --------------------------------------------------------

        public void HandleWalk(bool onWayDown, bool left)
        {
            OnWayDown = onWayDown;
            // For left: characters waiting on the right lose input and the left list is emptied.
            // Those removed characters are then not touched when the coroutine restores input. The
            // else branch mirrors this with the sides swapped.
            if (left)
            {
                foreach (Character c in m_charactersInRightWaypoint)
                {
                    c.Stats.InputAllowed = false;
                }
                m_charactersInLeftWaypoint.Clear();
                WalkNow = true;
            }
            else
            {
                foreach (Character c in m_charactersInLeftWaypoint)
                {
                    c.Stats.InputAllowed = false;
                }
                m_charactersInRightWaypoint.Clear();
                WalkNow = true;
            }
            // Every call starts its own coroutine, so two events in one frame produce two resets
            // on the next frame.
            StartCoroutine(WaitForWalkForbidden());
        }

        // --------------------------------------------------------

        public override void Dismantle()
        {
            base.Dismantle();
        }

        // --------------------------------------------------------
        private IEnumerator WaitForWalkForbidden()
        {
            // Waiting a single frame means WalkNow is true for exactly one frame per animation
            // event.
            yield return null;
            WalkNow = false;
            foreach(Character c in m_charactersInLeftWaypoint)
            {
                // Input is handed back to everyone still listed on either side, including the
                // characters blocked in HandleWalk.
                c.Stats.InputAllowed = true;
            }
            foreach (Character c in m_charactersInRightWaypoint)
            {
                c.Stats.InputAllowed = true;
            }
        }

        public enum PendulumTypes { Metal, Hammer };
    }
}
