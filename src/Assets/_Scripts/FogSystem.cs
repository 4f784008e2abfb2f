/*
 * One scene component keeps the fog state. Awake publishes it as Instance and destroys any later
 * copy. EnableFog and RemoveFog turn the fog on and off. Each LateUpdate, while the fog is on and
 * activateEffectors is set, the main fog effector is eased towards the current player's fog
 * target. Effectors come from three sources: the main one, the scene's background effectors and
 * one Evelius effector. The list keeps no duplicates and loses destroyed entries every frame.
 * Readers take Effectors, m_currentSightRange and LightsOut.
 */
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace FogSystems
{
    /// <summary>
    /// The fog of view of dark rooms: an area of fog (EnableFog) that is cleared around its effectors, within the sight range.
    /// The main effector clears the fog around the current player and follows the player's fog target.
    /// This class keeps the state (effectors, sight range, lights out); drawing the fog is left to the renderer.
    /// </summary>
    public class FogSystem : MonoBehaviour
    {
        #region Fields
        [Header("Effectors")]
        [Tooltip("Effector that clears the fog around the current player.")]
        [SerializeField] private Transform m_mainFogEffector;
        [Tooltip("Speed at which the main effector follows the player (per second).")]
        [SerializeField] private float m_followSpeed = 8f;
        [Tooltip("Follow speed while the player is fast.")]
        [SerializeField] private float m_fastFollowSpeed = 16f;

        [Header("Sight range")]
        [SerializeField] private float m_indoorSightRange = 0.035f;
        [SerializeField] private float m_dimSightRange = 0.02f;
        [SerializeField] private float m_outdoorSightRange = 0.08f;

        /// <summary>
        /// Sight range around each effector, as a part of the fog area's width.
        /// </summary>
        public float m_currentSightRange = 0.035f;
        /// <summary>
        /// Effectors that are not static clear the fog where they are; while cleared (changing rooms) nothing moves.
        /// </summary>
        public bool activateEffectors;
        /// <summary>
        /// The player is fast: the main effector follows faster.
        /// </summary>
        public bool isFast;

        /// <summary>
        /// AddEffector keeps out nulls and duplicates; destroyed entries are dropped in LateUpdate.
        /// </summary>
        private readonly List<FogSystemEffector> m_effectors = new List<FogSystemEffector>();
        /// <summary>
        /// Cache filled lazily by MainEffector and reset by the MainFogEffector setter.
        /// </summary>
        private FogSystemEffector m_mainEffector;
        /// <summary>
        /// Remembered so that a new Evelius effector can take the old one's place in the list.
        /// </summary>
        private FogSystemEffector m_eveliusEffector;
        private bool m_fogEnabled;
        private bool m_lightsOut;
        /// <summary>
        /// Kept between 0 and 1 by FogYeahLightsOut.
        /// </summary>
        private float m_lightsOutAmount;
        private bool m_trapDoor;
        #endregion

        #region Properties
        public static FogSystem Instance { get; private set; }

        /// <summary>
        /// The effectors that clear the fog now.
        /// </summary>
        public IEnumerable<FogSystemEffector> Effectors => m_effectors;

        /// <summary>
        /// Clearing the cache makes the next MainEffector read look up the effector on the new
        /// transform.
        /// </summary>
        public Transform MainFogEffector { get => m_mainFogEffector; set { m_mainFogEffector = value; m_mainEffector = null; } }

        /// <summary>
        /// The lights went out: only the player clears the fog, by the lights out amount.
        /// </summary>
        public bool LightsOut { get => m_lightsOut; set { m_lightsOut = value; if (!value) m_lightsOutAmount = 0f; } }

        /// <summary>
        /// The player is falling through a trap door.
        /// </summary>
        public bool TrapDoor { get => m_trapDoor; set => m_trapDoor = value; }
        #endregion

        #region Unity Methods
        private void Awake()
        {
            // The first instance wins; any later one destroys its own game object.
            if (Instance != null && Instance != this)
            {
                DebugX.LogWarning("A second FogSystem was destroyed.", DebugX.Team.All, this);
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        private void OnDestroy()
        {
            // A destroyed duplicate also runs OnDestroy, so only the registered instance clears
            // Instance.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void LateUpdate()
        {
            // Runs before the early return, so destroyed effectors are pruned even while the fog
            // is off.
            m_effectors.RemoveAll(effector => effector == null);

            if (!m_fogEnabled || !activateEffectors || m_mainFogEffector == null)
            {
                return;
            }

            Transform target = GetPlayerFogTarget();
            // A static main effector stays where it is.
            if (target == null || MainEffector == null || MainEffector.isStatic)
            {
                return;
            }

            float speed = isFast ? m_fastFollowSpeed : m_followSpeed;
            // With speed 8 at 60 fps, t is 1 - e^-0.133, about 0.125, so each frame closes about
            // 12.5% of the gap. At 30 fps t is about 0.234, the same as two 60 fps steps, so the
            // easing does not depend on frame rate.
            float t = 1f - Mathf.Exp(-speed * Time.deltaTime);
            m_mainFogEffector.position = Vector3.Lerp(m_mainFogEffector.position, target.position, t);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Covers the area (lower left corner and size) with fog; the main effector clears it around the player.
        /// </summary>
        public void EnableFog(Vector2 size, Vector3 position)
        {
            m_fogEnabled = true;

            // activateEffectors is left as it is, so the main effector starts following only once
            // a caller sets it.
            if (MainEffector != null)
            {
                MainEffector.isStatic = false;
                AddEffector(MainEffector);
            }
            DebugX.Log($"Fog enabled at {position} size {size}", DebugX.Team.All, this);
        }

        /// <summary>
        /// Lifts the fog.
        /// </summary>
        public void RemoveFog()
        {
            // Effectors, sight range and TrapDoor are kept, so the next EnableFog reuses them.
            m_fogEnabled = false;
            activateEffectors = false;
            m_lightsOut = false;
            m_lightsOutAmount = 0f;
        }

        /// <summary>
        /// The player changed (another character was taken over, or a respawn): the main effector moves to its fog target at once.
        /// </summary>
        public void FogNewPlayer()
        {
            Transform target = GetPlayerFogTarget();

            if (target != null && m_mainFogEffector != null)
            {
                // Snaps rather than easing, so the cleared spot does not sweep over from the old
                // player's place.
                m_mainFogEffector.position = target.position;
            }

            if (MainEffector != null)
            {
                MainEffector.isStatic = false;
                AddEffector(MainEffector);
            }
        }

        /// <summary>
        /// Darkness of the lights out, 0 (lit) to 1 (dark).
        /// </summary>
        public void FogYeahLightsOut(float amount)
        {
            // An amount of 1.4 becomes 1, and -0.2 becomes 0.
            m_lightsOutAmount = Mathf.Clamp01(amount);
        }

        /// <summary>
        /// Sets the sight range for outdoors, for a dim room, or for a regular room.
        /// </summary>
        public void SetSightRange(bool outdoors, bool dim)
        {
            // Outdoors is checked first, so an outdoor call with dim set still gets the outdoor
            // range.
            if (outdoors)
            {
                m_currentSightRange = m_outdoorSightRange;
            }
            else if (dim)
            {
                m_currentSightRange = m_dimSightRange;
            }
            else
            {
                m_currentSightRange = m_indoorSightRange;
            }
        }

        /// <summary>
        /// Removes every effector, the player's too.
        /// </summary>
        public void RemoveAllEffectors()
        {
            m_effectors.Clear();
            // Cleared together with the list, so the field never points at an effector that is no
            // longer listed.
            m_eveliusEffector = null;
        }

        /// <summary>
        /// Removes every effector but the player's.
        /// </summary>
        public void RemoveAllEffectorsExceptPlayer()
        {
            m_effectors.RemoveAll(effector => effector != MainEffector);
            m_eveliusEffector = null;
        }

        /// <summary>
        /// Adds the active effectors of the scene (lights of the room and its background) that are not in yet.
        /// </summary>
        public void AddBackgroundEffectors()
        {
            // FindObjectsOfType searches the whole scene and skips inactive objects. Already
            // listed effectors are not added again, so repeated calls add only new ones.
            foreach (FogSystemEffector effector in FindObjectsOfType<FogSystemEffector>())
            {
                if (effector != MainEffector && effector.gameObject.activeInHierarchy)
                {
                    AddEffector(effector);
                }
            }
        }

        /// <summary>
        /// Adds Evelius' effector (the object gets one if it has none), in place of an earlier one.
        /// </summary>
        public void AddEveliusEffector(GameObject eveliusEffector)
        {
            if (eveliusEffector == null)
            {
                return;
            }

            FogSystemEffector effector = eveliusEffector.GetComponent<FogSystemEffector>();
            if (effector == null)
            {
                effector = eveliusEffector.AddComponent<FogSystemEffector>();
            }

            // An earlier Evelius effector is removed only when it differs, so adding the same
            // object again keeps one entry.
            if (m_eveliusEffector != null && m_eveliusEffector != effector)
            {
                m_effectors.Remove(m_eveliusEffector);
            }

            m_eveliusEffector = effector;
            AddEffector(effector);
        }
        #endregion

        #region Private Methods
        private FogSystemEffector MainEffector
        {
            get
            {
                // A destroyed cached component compares equal to null, so it is looked up or added
                // again here.
                if (m_mainEffector == null && m_mainFogEffector != null)
                {
                    m_mainEffector = m_mainFogEffector.GetComponent<FogSystemEffector>();
                    if (m_mainEffector == null)
                    {
                        m_mainEffector = m_mainFogEffector.gameObject.AddComponent<FogSystemEffector>();
                    }
                }
                return m_mainEffector;
            }
        }

        private void AddEffector(FogSystemEffector effector)
        {
            // Contains is a linear search; it keeps the list free of duplicates.
            if (effector != null && !m_effectors.Contains(effector))
            {
                m_effectors.Add(effector);
            }
        }

        private static Transform GetPlayerFogTarget()
        {
            Player player = Player.CurrentPlayer;
            // A missing player or missing Components gives null, which makes LateUpdate and
            // FogNewPlayer skip moving the effector.
            if (player == null || player.Components == null)
            {
                return null;
            }

            return player.Components.FogTarget;
        }
        #endregion
    }
}
