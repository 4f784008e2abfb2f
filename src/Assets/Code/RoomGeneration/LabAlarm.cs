/*
 * Runs one lab alarm. A hit on its child Damagable, or a direct call to TurnOnAlarm, switches it
 * to On. It then spawns a guard in the current room, sends that guard toward a given point and
 * deactivates a configured list of objects. LabHubManager reads and sets its state: it marks the
 * closest Off alarm as TurnOn and counts On alarms to decide whether the lab is alerted.
 */
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.UI;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.RoomGeneration
{    
    public class LabAlarm : MonoBehaviour
    {
        [SerializeField] private int m_alarmRangeUp;
        [SerializeField] private int m_alarmRangeDown;
        /// <summary>
        /// Instantiated on every TurnOnAlarm call, so each call adds a new guard and overwrites
        /// m_guardInstance.
        /// </summary>
        [SerializeField] private Enemy m_guardPrefab;
        [SerializeField] private List<GameObject> m_objectsToDeactivate;
        
        public int AlarmRangeUp { get => m_alarmRangeUp; set => m_alarmRangeUp = value; }
        public int AlarmRangeDown { get => m_alarmRangeDown; set => m_alarmRangeDown = value; }

        private int m_layerInLab;
        public int LayerInLab { get => m_layerInLab; set => m_layerInLab = value; }

        public enum LabAlarmStates { On, Off, TurnOn }
        /// <summary>
        /// LabHubManager.GetClosestOffAlarm sets TurnOn, which stops a second caller from claiming
        /// the same alarm.
        /// </summary>
        private LabAlarmStates m_labAlarmState = LabAlarmStates.Off;
        public LabAlarmStates LabAlarmState { get => m_labAlarmState; set => m_labAlarmState = value; }

        private Enemy m_guardInstance;
        public Enemy GuardInstance => m_guardInstance;

        private Damagable m_damagable = null;

        private void Start()
        {
            LevelLayers.LayerManager.CurrentPlayerLayerChanged.AddListener(OnPlayerLayerChange);
            
            m_labAlarmState = LabAlarmStates.Off;
            m_damagable = GetComponentInChildren<Damagable>();

            // OnHit is declared before it is assigned so the lambda can refer to itself and
            // unsubscribe. It also destroys the Damagable's object, so damage can trigger the
            // alarm only once.
            UnityAction OnHit = null;
            OnHit = () =>
            {
                m_damagable.DamageEvent.RemoveListener(OnHit);
                Destroy(m_damagable.gameObject);
                TurnOnAlarm(transform.position);
            };
            m_damagable.DamageEvent.AddListener(OnHit);
        }
        
        public void TurnOnAlarm(Vector3 playerSpottedPoint)
        {
            DebugX.Log($"turn on alarm {transform.parent}", DebugX.Team.Josua);

            m_labAlarmState = LabAlarmStates.On;
            m_guardInstance = Instantiate(m_guardPrefab, transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            // The target point is detached from the guard so it stays at the spotted world
            // position instead of moving with the guard that is walking toward it.
            m_guardInstance.Components.EndOfLayerTargetPoint.SetParent(null);
            m_guardInstance.Components.EndOfLayerTargetPoint.position = playerSpottedPoint;
            m_guardInstance.Stats.CurrentTarget = m_guardInstance.Components.EndOfLayerTargetPoint;

            foreach (GameObject child in m_objectsToDeactivate)
            {
                child.SetActive(false);
            }
        }

        public void TurnAlarmOff()
        {
            
        }

        public bool PlayerInRange()
        {
            return 
                LevelLayers.LayerManager.CurrentPlayerLayer >= LayerInLab - AlarmRangeDown && 
                LevelLayers.LayerManager.CurrentPlayerLayer <= LayerInLab - AlarmRangeUp &&
                !Player.CurrentPlayer.Stats.Hidden;
        }

        private void OnPlayerLayerChange()
        {
            if (PlayerInRange())
                return;
        }
    }    
}
