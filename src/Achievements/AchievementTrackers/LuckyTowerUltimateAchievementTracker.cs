/*
 * Confirms achievement progress every time any true ending is reported, without further checks.
 */
using UnityEngine;

public class LuckyTowerUltimateAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackAnyTrueEnding () {
		ConfirmAchievementProgress();
    }
}
