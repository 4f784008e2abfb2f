/*
 * Holds inspector-set look timing for enemies and a patrolling enemy that switches its linked lab
 * alarm off when it is destroyed. The alarm is reached through the inherited utilities object,
 * which is cast to PatrolingEnemyUtilities on every access.
 */
using LuckyTower.RoomGeneration;
using UnityEngine;


namespace LuckyTower.CharacterSystem
{
	//------------------------------------------ Data ------------------------------------------
	[System.Serializable]
	public struct
		LookAwayStats
	{
		[SerializeField]
		bool
			m_lookUpWhileWalk;
		/// <summary>
		/// Each timing is a range kept in one Vector2 and limited to 0–100 by the slider attribute.
		/// </summary>
		[SerializeField, MinMaxSlider(0f, 100f)]
		Vector2
			m_lookDownTime;
		[SerializeField, MinMaxSlider(0f, 100f)]
		Vector2
			m_lookUpTime;


		public bool
			LookUpWhileWalk { get { return m_lookUpWhileWalk; } }
		public Vector2
			LookDownTime { get { return m_lookDownTime; } }
		public Vector2
			LookUpTime { get { return m_lookUpTime; } }
	}

	public class
		PatrolingEnemy: Enemy
	{
		[SerializeField]
		private PatrolEnemyTypes m_patrolEnemyType;
		public PatrolEnemyTypes
			PatrolEnemyType { get { return m_patrolEnemyType; } set { m_patrolEnemyType = value; } }


		System.Action<Door>
			m_playerEnterRoomAction;


		private void
			OnDestroy()
		{
			DeadOrDestroyed();
		}
		private void
			DeadOrDestroyed()
		{
			// Only an alarm in the TurnOn state is switched to Off; an alarm in any other state,
			// or no alarm at all, is left as it is.
			if ((utilities as PatrolingEnemyUtilities).AlarmToActivate != null && (utilities as PatrolingEnemyUtilities).AlarmToActivate.LabAlarmState == LabAlarm.LabAlarmStates.TurnOn)
			{
				(utilities as PatrolingEnemyUtilities).AlarmToActivate.LabAlarmState = LabAlarm.LabAlarmStates.Off;
			}
		}
	}
}
