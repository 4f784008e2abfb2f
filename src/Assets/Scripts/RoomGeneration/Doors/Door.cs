/*
 * Connects a room to a linked target door and tracks whether the door is open and whether its
 * portcullis blocks entry. Unity's lifecycle drives it: Awake caches the Animator and collider,
 * OnEnable refreshes the knobs and the lock, and Start resolves the layer and hooks OnEnterDoor to
 * mark both linked doors opened. The portcullis state lives only in an Animator bool, which
 * PortcullisDown, CanEnterDoor and ReceiveTrigger all read or write.
 */
using LuckyTower.LevelLayers;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.Events;
using static LuckyTower.Village.VillageManager;

namespace LuckyTower.RoomGeneration
{
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(Animator))]
    public class Door : MonoBehaviour, IElementReceiver
    {
        #region Constantes
        /// <summary>
        /// This Animator bool is the single source of the lock state: PortcullisDown writes it and
        /// CanEnterDoor reads it back.
        /// </summary>
        const string m_portcullisDown = "PortcullisDown";
        #endregion

        #region Enumerations
        [System.Flags]
        public enum DoorType { None = 0, Entrance = 1, Exit = 2, Special = 3, HideOut = 4}
        #endregion

        #region Variables de sťrialisation
        [SerializeField]
        [ReadOnly] int m_ownLayer = -1;

        [SerializeField]
        bool m_lockOnAwake;

        [SerializeField]
        LoadScene m_towerExit;
        [SerializeField]
        DoorType m_doorType;
        [SerializeField]
        Room m_room;
        [SerializeField] 
        Door m_targetDoor;

        [SerializeField]
        Transform m_doorCenter;

        [SerializeField]
        GameObject[] m_baseKnobs = null;
        [SerializeField]
        GameObject m_openedKnob = null;

        [Header("Override Layer")]
        [SerializeField]
        bool m_overrideLayer = false;
        [SerializeField]
        int m_forcedLayer = -1;
        #endregion

        #region Variables normales

        bool m_useFade = true;

        bool m_fadeWhite = false;

        bool m_newSegmentDoor = false;
        bool m_opened = false;

        /// <summary>
        /// Position and TargetPosition are shifted 1.5 units down by this offset; a door centre at
        /// (4, 10, 0) gives a target of (4, 8.5, 0).
        /// </summary>
        Vector3 m_offset = new Vector3(0, -1.5f, 0);

        Animator m_animator;

        Collider2D m_collider;
        bool m_triggered;
        #endregion

        #region Propiedades
        public bool UseFade { get => m_useFade;  set => m_useFade = value; }
        public bool FadeWhite { get => m_fadeWhite; set => m_fadeWhite = value; }
        public DoorType Type { get => m_doorType; set => m_doorType = value; }
        public Room Room { get => m_room; set => m_room = value; }
        public Door TargetDoor { get => m_targetDoor; set => m_targetDoor = value; }
        /// <summary>
        /// This requires TargetDoor to be set, since it dereferences TargetDoor without a null
        /// check; TargetPosition additionally needs the target's DoorCenter.
        /// </summary>
        public Room TargetRoom { get => TargetDoor.Room; set => TargetDoor.Room = value; }
        public LoadScene LoadSceneName { get => m_towerExit; set => m_towerExit = value; }
        public Vector3 TargetPosition { get => TargetDoor.DoorCenter.position + m_offset; }
        public Vector3 Position { get => transform.position + m_offset; }
        public Animator Animator { get => m_animator; }
        public int OwnLayer { get => m_ownLayer; set => m_ownLayer = value; }
        public bool LockOnEnable { get => m_lockOnAwake; set => m_lockOnAwake = value; }
        public bool NewSegmentDoor { get => m_newSegmentDoor; set => m_newSegmentDoor = value; }
        public Transform DoorCenter { get => m_doorCenter; set => m_doorCenter = value; }
        public bool Opened { get => m_opened; set => m_opened = value; }
        public Transform DoorOwner => m_doorCenter != null ? m_doorCenter : transform;
        public System.Collections.Generic.List<CharacterSystem.CharacterAction> EnemiesRunningThrough = new System.Collections.Generic.List<CharacterSystem.CharacterAction>(), CompanionsRunningThrough = new System.Collections.Generic.List<CharacterSystem.CharacterAction>();
        #endregion

        #region Eventos
        public UnityEvent OnEnterDoor;
        public UnityEvent OnExitDoor;
        #endregion
        #region Metodos

        /// <summary>
        /// Both components are cached here so OnEnable can drive the animator; RequireComponent
        /// ensures they exist.
        /// </summary>
        private void Awake()
        {
            m_animator = GetComponent<Animator>();
            m_collider = GetComponent<Collider2D>();
        }

        private void Start()
        {
            GetLayer();
            // Once entered, both this door and its linked door count as opened, so either one
            // shows its opened knob the next time it is enabled.
            OnEnterDoor.AddListener(() => {
                m_opened = true;
                if (m_targetDoor != null)
                {
                    m_targetDoor.Opened = true;
                }
            });
        }

        private void OnEnable()
        {
            if(m_opened)
            {
                OpenDoorKnob();
            }
            if(m_lockOnAwake)
            {
                PortcullisDown(true);
            }
        }

        public void OpenDoorKnob()
        {
            if (m_baseKnobs != null)
            {
                foreach (var item in m_baseKnobs)
                {
                    if (item != null)
                    {
                        item.SetActive(false);
                    }
                }
            }
            if (m_openedKnob)
                m_openedKnob.SetActive(true);

            // The EnableRandomObject lookup starts only from the first base knob, and the
            // component is destroyed after the knobs have been swapped.
            if(m_baseKnobs != null && m_baseKnobs.Length > 0 && m_baseKnobs[0] != null && UtilityFunctions.TryGetComponentInParent(m_baseKnobs[0], out EnableRandomObject enableRandomObject))
            {
                Destroy(enableRandomObject);
            }
        }

        public void GetLayer()
        {
            // The override wins even over a layer already stored, and the default forced value of
            // -1 is copied unchanged.
            if (m_overrideLayer)
            {
                m_ownLayer = m_forcedLayer;
                return;
            }

            if (m_ownLayer == -1)
            {
                m_ownLayer = LayerManager.GetOwnLayerWithPosition(this.gameObject);
            }
        }

        public void PortcullisDown(bool down)
        {
            m_animator.SetBool(m_portcullisDown, down);
        }

        /// <summary>
        /// Entry is allowed exactly while the portcullis flag is false, so LockOnEnable or
        /// ReceiveTrigger(true) blocks it.
        /// </summary>
        public bool CanEnterDoor() => !m_animator.GetBool(m_portcullisDown);
        public void Animate(bool back = false) => m_animator.SetBool("Open", !back);
        public bool HasTriggerOwner() => m_triggered;

        public void ReceiveTrigger(bool activate)
        {
            // This flag is never cleared here, so HasTriggerOwner stays true after any call, even
            // one with activate set to false.
            m_triggered = true;
            PortcullisDown(activate);
        }
        #endregion
    }
}
