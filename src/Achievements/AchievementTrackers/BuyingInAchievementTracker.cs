/*
 * Confirms achievement progress whenever citizenship is reported, with no conditions.
 */
using UnityEngine;

public class BuyingInAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackCitizenship () {
		ConfirmAchievementProgress();
    }
}
