/*
 * Confirms progress on two escapes in a row, using a saved flag so the streak survives between
 * sessions.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using static LuckyTower.LocaDatabase;
using LuckyTower.CharacterSystem;

public class LooperAchievementTracker : AchievementTracker {
    public override void Initialize () {
		base.Initialize();
	}

    public override void TrackEscape (float time, Characters playerCharacterName, List<Characters> companions, CharacterStats.Equipment currentEquipment) {
		// The first escape only sets the flag. TrackRunFail clears it, so an escape, a failed run
		// and another escape never confirms.
		if (m_achievementData.EscapedInLastRun) {
			ConfirmAchievementProgress();
		} else {
			m_achievementData.EscapedInLastRun = true;
			m_achievementData.Save();
		}
    }

    public override void TrackRunFail (float time) {
        m_achievementData.EscapedInLastRun = false;
        m_achievementData.Save();
    }
}
