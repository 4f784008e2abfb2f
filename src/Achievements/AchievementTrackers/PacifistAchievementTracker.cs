/*
 * Counts the player's kills during a run and confirms progress on escape only if the count is
 * still zero. TrackNewRun clears the count, so kills from an earlier run never carry over.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using static LuckyTower.LocaDatabase;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using static LuckyTower.CharacterSystem.CharacterStats;

public class PacifistAchievementTracker : AchievementTracker {
	private int m_killsThisRun;

	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackDeath (Character character, Damagable damagable, IDamageSource damageSource) {
		if (damageSource == null) { return; }

		if (KilledByCharacterType(damageSource, CharacterTypes.Player)) {
			// Both character deaths and damagables judged enemies count as kills; breaking other
			// objects does not.
			if (character != null || IsDamagableEnemy(damagable)) {
				++m_killsThisRun;
			}
		}
    }

	public override void TrackEscape (float time, Characters playerCharacterName, List<Characters> companions, Equipment currentEquipment) {
		if (m_killsThisRun == 0) {
			ConfirmAchievementProgress();
		}
    }

	public override void TrackNewRun (int runCounter, int seed) {
		m_killsThisRun = 0;
    }
}
