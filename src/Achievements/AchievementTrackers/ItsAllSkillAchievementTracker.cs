/*
 * Confirms achievement progress on every reported cup win, with no conditions.
 */
using UnityEngine;

public class ItsAllSkillAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackCupWin () {
		ConfirmAchievementProgress();
    }
}
