/*
 * Confirms progress whenever the Poisoned status is added to an item; every other status is
 * ignored.
 */
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;

public class AssassinAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackAddItemStatus(Status status) {
		if (status == Status.Poisoned) {
			ConfirmAchievementProgress();
		}
	}
}
