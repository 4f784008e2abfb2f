/*
 * Groups the TrapSpike children under one timing plan and starts each spike's cycle. Every enable
 * runs Initialize, which rolls shared down time, up time and wave speed. Then, if m_activeOnStart
 * is set, each spike is given those values and a start delay. Plain spikes each get an independent
 * random delay. Wave spikes get steadily growing delays and a faster animation, so they pop one
 * after another. Dismantle clears only non-wave traps and hides their waypoints.
 */
using System.Collections;
using System.Linq;
using UnityEngine;


namespace LuckyTower.Traps
{

    public class TrapSpikeConnector : Trap
    {
        // ----- [  Serialized Private Variables  ] -----
        [Header("Spikes")]
        [Tooltip("Should the spikes show any movement on start without being called to do so manually. On Default true, even for wave spikes.")]
        [SerializeField] protected bool m_activeOnStart = true;
        [Header("Pendulum")]
        [SerializeField]
        protected Weapon.DamageSteps m_damage;
        [SerializeField]
        protected LayerMask m_targetMask;
        [SerializeField]
        protected bool m_waveSpikes;
        [SerializeField] protected float m_waveSpikeOffset = 0.75f;

        [MinMaxSlider(0.25f, 5), SerializeField] protected Vector2 m_waveSpikeSpeedMultiplier = new Vector2(1, 1.5f);

        [Space]
        [SerializeField, MinMaxSlider(0, 5)]
        protected Vector2 m_delayRange = new Vector2(0, 3);
        [SerializeField, MinMaxSlider(0, 5)]
        protected Vector2 m_downTimeRange = new Vector2(0, 2);
        [SerializeField, MinMaxSlider(0, 5)]
        protected Vector2 m_upTimeRange = new Vector2(0, 1);

        // ----- [  Protected Variables  ] -----

        protected float m_delay;
        protected float m_downTime;
        protected float m_upTime;
        protected float m_speed;
        protected TrapSpike[] m_spikes;
        protected float m_waveDelayCount = 0f;
        protected float m_waveOffset = 0f;

        // ----- [  Getter/Setter  ] -----
        // --------------------------------------------------------
        public System.Collections.Generic.List<TrapSpike> Spikes
        {
            get
            {
                // Returns a new list each call, so changing it does not change the spikes. The
                // setter replaces the array.
                return m_spikes.ToList();
            }

            set
            {
                m_spikes = value.ToArray();
            }
        }

        public bool WaveSpikes => m_waveSpikes;
        // --------------------------------------------------------

        protected virtual void OnEnable()
        {
            // Runs on every enable, so the timings are rolled again each time the trap is
            // re-enabled.
            Initialize();

            if (m_activeOnStart) //Pops out spikes on start
            {
                ActivateSpikes();
            }

        }

        // --------------------------------------------------------
        protected virtual void Initialize()
        {
            m_spikes = GetComponentsInChildren<TrapSpike>();

            foreach (var spike in m_spikes)
            {
                spike.SpikeConnector = this;
            }

            m_downTime = Random.Range(m_downTimeRange.x, m_downTimeRange.y); //How long the spike is "unactive"
            m_upTime = Random.Range(m_upTimeRange.x, m_upTimeRange.y); //How log the spike is "active"
            m_speed = Random.Range(m_waveSpikeSpeedMultiplier.x, m_waveSpikeSpeedMultiplier.y);

            // With speed 1.25: offset 0.75 becomes 0.6 s between spikes, and a 2 s down time
            // becomes 1.6 s. Up time is not scaled.
            if (m_waveSpikes)
            {
                m_waveDelayCount = 0; //Only is set to 0 if waveSpikes is active, just to keep the Editor clean
                m_downTime /= m_speed;
                m_waveOffset = m_waveSpikeOffset / m_speed;
            }
        }

        // --------------------------------------------------------
        public virtual void ActivateSpikes()
        {
            if (Cleared)
            {
                return;
            }

            foreach (var spike in m_spikes)
            {
                if (m_waveSpikes) //If the spikes pop one after the other, this will make sure that the spikes don't stay active for too long
                {
                    // Wave delays run 0, 0.6, 1.2 and so on in child order. The counter keeps
                    // growing across calls until the next Initialize.
                    m_delay = m_waveDelayCount;
                    m_waveDelayCount += m_waveOffset;
                    spike.SetSpeed(m_speed);
                }
                else
                {
                    m_delay = Random.Range(m_delayRange.x, m_delayRange.y);
                }
                spike.InitializeSpikes(m_downTime, m_upTime, m_waveSpikes, m_damage, m_targetMask);
                // m_delay is passed by value, so the next iteration overwriting the field does not
                // change this spike's wait.
                StartCoroutine(StartSpikeRoutine(spike, m_delay));
            }
        }

        // --------------------------------------------------------
        public virtual void ActivateSpike(TrapSpike spike)
        {
            if (Cleared)
            {
                return;
            }

            if (m_waveSpikes) //If the spikes pop one after the other, this will make sure that the spikes don't stay active for too long
            {
                m_delay = m_waveDelayCount;
                m_waveDelayCount += m_waveOffset;
                spike.SetSpeed(m_speed);
            }
            else
            {
                m_delay = Random.Range(m_delayRange.x, m_delayRange.y);
            }
            spike.InitializeSpikes(m_downTime, m_upTime, m_waveSpikes, m_damage, m_targetMask);
            StartCoroutine(StartSpikeRoutine(spike, m_delay));
        }


        // --------------------------------------------------------
        public override void Dismantle()
        {
            // Wave traps return before anything is cleared, so they keep running.
            if (m_waveSpikes)
            {
                return;
            }

            Cleared = true;

            // Flattens the waypoint lists of all spikes into one sequence.
            foreach (var waypoint in m_spikes.SelectMany(s => s.TrapWaypoint))
            {
                waypoint.gameObject.SetActive(false);
            }

            foreach (var spike in m_spikes)
            {
                spike.Cleared = true;
            }
        }

        // --------------------------------------------------------
        public override void ToggleLayer(bool on)
        {
            // Both branches forward the same flag to every spike.
            if (on)
            {
                foreach (var spike in m_spikes)
                {
                    spike.ChangeSpikeStatus(on);
                }
            }
            else
            {
                foreach (var spike in m_spikes)
                {
                    spike.ChangeSpikeStatus(on);
                }
            }
        }

        // --------------------------------------------------------
        protected virtual IEnumerator StartSpikeRoutine(TrapSpike spike, float delay)
        {
            // WaitForSeconds(0) still yields, so a spike never starts in the same frame it was
            // scheduled.
            yield return new WaitForSeconds(delay);
            spike.StartTrap();
        }
    }
}
