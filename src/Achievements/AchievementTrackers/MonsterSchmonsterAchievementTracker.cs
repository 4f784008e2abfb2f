/*
 * Confirms progress when an escape is made while the player character is Monster. Escapes as any
 * other character are ignored, and companions, time and equipment play no part.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using static LuckyTower.LocaDatabase;
using LuckyTower.CharacterSystem;

public class MonsterSchmonsterAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

    public override void TrackEscape (float time, Characters playerCharacterName, System.Collections.Generic.List<Characters> companions, CharacterStats.Equipment currentEquipment) {
		if (playerCharacterName == Characters.Monster) {
			ConfirmAchievementProgress();
		}
    }
}
