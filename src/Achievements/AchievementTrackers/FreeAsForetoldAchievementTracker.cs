/*
 * Confirms progress only when the liberated character is Sobu; every other liberation is ignored.
 */
using UnityEngine;
using LuckyTower;
using static LuckyTower.LocaDatabase;

public class FreeAsForetoldAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackLiberate (Characters characterName) {
		if (characterName == Characters.Sobu) { ConfirmAchievementProgress(); }
    }
}
