/*
 * Confirms achievement progress every time a bathroom event is reported, with no conditions.
 */
using UnityEngine;

public class BathroomBreakAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackBathroom () {
		ConfirmAchievementProgress();
    }
}
