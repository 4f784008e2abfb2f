/*
 * Confirms progress when a village bank event reports 300 gold or more; 299 does not count.
 */
using UnityEngine;

public class LoadedAchievementTracker : AchievementTracker {
	private const int c_requiredGold = 300;

	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackVillageBank (int currentGold) {
		if (currentGold >= c_requiredGold) {
			ConfirmAchievementProgress();
		}
    }
}
