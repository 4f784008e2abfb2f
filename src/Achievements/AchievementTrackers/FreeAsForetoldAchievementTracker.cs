using UnityEngine;
using LuckyTower;
using LuckyTower.LocaDatabase;

public class FreeAsForetoldAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackLiberate (Characters characterName) {
		if (characterName == Characters.Sobu) { ConfirmAchievementProgress(); }
    }
}
