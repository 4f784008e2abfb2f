/*
 * Confirms progress when a player-type character transforms into an object whose own or child
 * PickupItem is named Broom. Other character types and results without such an item are ignored.
 */
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;

public class MeetYourBroomAchievementTracker : AchievementTracker {
	private const string c_broomItemName = "Broom";

	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackTransformation(CharacterTypes characterType, GameObject transformationResult) {
		if (characterType != CharacterTypes.Player) { return; }

		PickupItem item = transformationResult.GetComponentInChildren<PickupItem>();
		if (item != null && item.ItemName == c_broomItemName) {
			ConfirmAchievementProgress();
		}
    }
}
