/*
 * Confirms progress on each escape with no conditions; none of the escape arguments, such as time,
 * companions or equipment, affect the result.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using static LuckyTower.LocaDatabase;
using LuckyTower.CharacterSystem;

public class LuckyTowersAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

    public override void TrackEscape (float time, Characters playerCharacterName, List<Characters> companions, CharacterStats.Equipment currentEquipment) {
		ConfirmAchievementProgress();
    }
}
