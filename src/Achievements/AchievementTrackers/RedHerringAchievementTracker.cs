/*
 * Confirms progress every time the player picks up an item named Fish; other pickups are ignored.
 */
using UnityEngine;
using LuckyTower;

public class RedHerringAchievementTracker : AchievementTracker {
	private const string c_fishItemName = "Fish";

	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackPickup (PickupItem item) {
		if (item.ItemName == c_fishItemName) { ConfirmAchievementProgress(); }
    }
}
