/*
 * Reports achievement progress through the base tracker whenever a tower explosion is tracked.
 */
using UnityEngine;

public class PowderKegsAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackTowerExplosion () {
		ConfirmAchievementProgress();
    }
}
