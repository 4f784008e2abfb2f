/*
 * Confirms progress each time the Gold status is added to an item; all other statuses are ignored.
 */
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;

public class MidasAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackAddItemStatus(Status status) {
		if (status == Status.Gold) {
			ConfirmAchievementProgress();
		}
    }
}
