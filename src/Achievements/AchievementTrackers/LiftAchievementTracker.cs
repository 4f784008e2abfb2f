/*
 * Counts consecutive pickups of the Weight item within a run and confirms progress from the
 * twelfth in a row onward. Picking up any other item, the player dying, an escape or a new run
 * resets the streak.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using static LuckyTower.LocaDatabase;
using static LuckyTower.CharacterSystem.CharacterStats;
using LuckyTower.Combat;
using LuckyTower.CharacterSystem;

public class LiftAchievementTracker : AchievementTracker {
	private int m_currentRepetitions;

	private const int c_requiredRepetitions = 12;
	private const string c_weightItemName = "Weight";

	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackPickup (PickupItem item) {
		if (item.ItemName == c_weightItemName) {
			// Pre-increment tests the new count, so the twelfth Weight pickup confirms. Because
			// the counter is not reset here, each further Weight pickup confirms again.
			if (++m_currentRepetitions >= c_requiredRepetitions) {
				ConfirmAchievementProgress();
			}
		} else {
			m_currentRepetitions = 0;
		}
	}

	public override void TrackDeath (Character character, Damagable damagable, IDamageSource damageSource) {
		if (character == null) { return; }

		if (character.Stats.CharacterType == CharacterTypes.Player) {
			m_currentRepetitions = 0;
		}
    }

	public override void TrackEscape (float time, Characters playerCharacterName, List<Characters> companions, Equipment currentEquipment) {
		m_currentRepetitions = 0;
    }

	public override void TrackNewRun (int runCounter, int seed) {
		m_currentRepetitions = 0;
	}
}
