/*
 * Confirms progress only when the liberated character is Hubert; other liberations are ignored.
 */
using UnityEngine;
using static LuckyTower.LocaDatabase;

public class NotAPetAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackLiberate (Characters characterName) {
		if (characterName == Characters.Hubert) { ConfirmAchievementProgress(); }
    }
}
