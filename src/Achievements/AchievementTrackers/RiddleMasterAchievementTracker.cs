/*
 * Stores every solved riddle name in saved achievement data, creating the list in Initialize if it
 * is absent. Progress is confirmed only the first time each riddle is won.
 */
using System.Collections.Generic;
using UnityEngine;

public class RiddleMasterAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();

		if (m_achievementData.SolvedRiddleNames == null) {
			m_achievementData.SolvedRiddleNames = new List<string>();
		}
	}

	public override void TrackRiddleWin (string riddleName) {
		if (!m_achievementData.SolvedRiddleNames.Contains(riddleName)) {
			m_achievementData.SolvedRiddleNames.Add(riddleName);
			m_achievementData.Save();
			ConfirmAchievementProgress();
		}
    }
}
