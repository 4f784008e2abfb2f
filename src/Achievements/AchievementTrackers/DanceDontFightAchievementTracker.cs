/*
 * Confirms achievement progress each time the monster band event is reported, without conditions.
 */
using UnityEngine;

public class DanceDontFightAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackMonsterBand () {
		ConfirmAchievementProgress();
    }
}
