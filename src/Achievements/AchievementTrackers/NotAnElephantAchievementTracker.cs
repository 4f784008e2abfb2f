/*
 * Confirms progress when the player escapes holding the MingVase in either the weapon slot or the
 * back-hand slot. Helmet and armor are not checked, and the null tests skip empty slots.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using static LuckyTower.LocaDatabase;
using LuckyTower.CharacterSystem;

public class NotAnElephantAchievementTracker : AchievementTracker {
	private const string c_vaseItemName = "MingVase";

	public override void Initialize () {
		base.Initialize();
	}

    public override void TrackEscape (float time, Characters playerCharacterName, List<Characters> companions, CharacterStats.Equipment currentEquipment) {
		if ((currentEquipment.Weapon != null && currentEquipment.Weapon.ItemName == c_vaseItemName)
		|| (currentEquipment.BackHand != null && currentEquipment.BackHand.ItemName == c_vaseItemName)) {
			ConfirmAchievementProgress();
		}
    }
}
