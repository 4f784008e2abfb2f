/*
 * Moves and rescales its transform along sine waves while active, and puts it back afterwards. On
 * the first active Update it records the local position and scale as the rest pose and restarts
 * the wave clock. Every later frame works out both offsets from that pose, so the shake never
 * drifts. Clearing Active or disabling the component calls StopShaking, which writes the rest pose
 * back once and clears the shaking flag, so the next activation records a fresh pose. The platform
 * fields are only stored and exposed here for other code to read and set.
 */
using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// Shakes its transform while Active: the position wobbles by Scale at Frequency (per axis), and the size pulses
    /// between m_scaleLess below and m_scaleMore above its own size. Used for the unequip indicators above a character's head,
    /// the bee hive and the platforms of the parkour gap, whose Animator also marks when a platform can be jumped on
    /// (JumpSave) and when it is safe to stand on (Safe).
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class ShakeObject : MonoBehaviour
    {
        #region Fields
        [Header("Shake")]
        [SerializeField] private bool m_active;
        [Tooltip("Shakes per second, per axis.")]
        [SerializeField] private Vector2 m_frequency = new Vector2(5f, 5f);
        [Tooltip("Distance of the shake, per axis.")]
        [SerializeField] private Vector2 m_scale = new Vector2(0.02f, 0.02f);
        [Tooltip("How much smaller (per axis) the object gets at the low point of a pulse.")]
        public Vector2 m_scaleLess = Vector2.zero;
        [Tooltip("How much bigger (per axis) the object gets at the high point of a pulse.")]
        public Vector2 m_scaleMore = Vector2.zero;

        [Header("Platform")]
        [SerializeField] private bool m_jumpSave;
        [SerializeField] private bool m_safe = true;
        [SerializeField] private Transform m_jumpTarget;
        [SerializeField] private Transform m_safeTarget;

        private Vector3 m_restPosition;
        private Vector3 m_restScale;
        private bool m_shaking;
        private float m_time;
        #endregion

        #region Properties
        /// <summary>
        /// Shakes while set; the transform goes back to its rest position and size when cleared.
        /// </summary>
        public bool Active
        {
            get => m_active;
            set
            {
                // Assigning the current value again does nothing, so clearing an already cleared
                // flag never restores the pose twice. Setting it to true only raises the flag, and
                // Update does the rest.
                if (m_active == value) return;

                m_active = value;
                if (!m_active)
                {
                    StopShaking();
                }
            }
        }

        public Vector2 Frequency { get => m_frequency; set => m_frequency = value; }
        public Vector2 Scale { get => m_scale; set => m_scale = value; }

        /// <summary>
        /// The platform can be jumped on now.
        /// </summary>
        public bool JumpSave { get => m_jumpSave; set => m_jumpSave = value; }
        /// <summary>
        /// Standing on the platform is safe now.
        /// </summary>
        public bool Safe { get => m_safe; set => m_safe = value; }
        /// <summary>
        /// Where to land when jumping onto this platform.
        /// </summary>
        public Transform JumpTarget { get => m_jumpTarget; set => m_jumpTarget = value; }
        /// <summary>
        /// Where to go when the platform is not safe any more.
        /// </summary>
        public Transform SafeTarget { get => m_safeTarget; set => m_safeTarget = value; }
        #endregion

        #region Unity Methods
        private void Update()
        {
            if (!m_active)
            {
                return;
            }

            // The rest pose is read on the first active frame rather than in the setter, so it
            // includes any move made before shaking starts. m_time restarts at 0, so each shake
            // begins exactly at rest (sin 0 = 0).
            if (!m_shaking)
            {
                m_restPosition = transform.localPosition;
                m_restScale = transform.localScale;
                m_time = 0f;
                m_shaking = true;
            }

            m_time += Time.deltaTime;

            // Worked example with frequency 5: at m_time 0.05 s the wave is sin(0.05 × 5 × 2π) =
            // sin(π/2) = 1, an x offset of +Scale.x. At 0.15 s the sine is −1 and the offset is
            // −Scale.x.
            float waveX = Mathf.Sin(m_time * m_frequency.x * 2f * Mathf.PI);
            float waveY = Mathf.Sin(m_time * m_frequency.y * 2f * Mathf.PI);

            transform.localPosition = m_restPosition + new Vector3(waveX * m_scale.x, waveY * m_scale.y, 0f);

            // pulse: -1 -> scaleLess below the rest size, +1 -> scaleMore above it
            float pulseX = waveX < 0f ? waveX * m_scaleLess.x : waveX * m_scaleMore.x;
            // The factors are relative to the rest size. With m_scaleLess.y at 0.1, a wave of −1
            // gives 1 − 0.1 = 0.9 of the rest height, and z always stays at rest.
            float pulseY = waveY < 0f ? waveY * m_scaleLess.y : waveY * m_scaleMore.y;
            transform.localScale = new Vector3(m_restScale.x * (1f + pulseX), m_restScale.y * (1f + pulseY), m_restScale.z);
        }

        private void OnDisable()
        {
            StopShaking();
        }
        #endregion

        #region Private Methods
        private void StopShaking()
        {
            if (!m_shaking)
            {
                return;
            }

            // The guard above keeps a transform that never shook from being set to the default
            // all-zero pose, which would collapse its scale. The pose is restored before m_shaking
            // is cleared.
            transform.localPosition = m_restPosition;
            transform.localScale = m_restScale;
            m_shaking = false;
        }
        #endregion
    }
}
