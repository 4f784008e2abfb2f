/*
 * Confirms progress when a sleeper event reports at least three eaten objects; for example, 2 is
 * ignored and 3 counts.
 */
using UnityEngine;

public class BigBreakfastAchievementTracker : AchievementTracker {
	private const int c_minimumObjectsToEat = 3;

	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackSleeper (int eatenObjectCount) {
		if (eatenObjectCount >= c_minimumObjectsToEat) {
			ConfirmAchievementProgress();
		}
    }
}
