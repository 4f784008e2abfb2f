/*
 * Confirms achievement progress whenever Evelius's death is reported, without further checks.
 */
using UnityEngine;

public class NewMasterAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackEveliusDeath () {
		ConfirmAchievementProgress();
    }
}
