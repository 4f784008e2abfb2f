/*
 * Confirms achievement progress on every reported bounty, with no further checks.
 */
using UnityEngine;

public class BountyHunterAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackBounty () {
		ConfirmAchievementProgress();
    }
}
