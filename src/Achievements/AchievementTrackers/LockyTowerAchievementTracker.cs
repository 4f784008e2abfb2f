/*
 * Confirms progress when a destroyed damagable belongs to a bronze, silver or gold locked chest,
 * whoever or whatever destroyed it.
 */
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;

public class LockyTowerAchievementTracker : AchievementTracker {
	private const string c_bronzeLockedChestItemName = "ChestLockedBronze";
	private const string c_silverLockedChestItemName = "ChestLockedSilver";
	private const string c_goldLockedChestItemName = "ChestLockedGold";

	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackDeath (Character character, Damagable damagable, IDamageSource damageSource) {
		if (damagable == null) { return; }

		// GetComponentInParent searches the damagable's own object and then its parents, so a
		// chest whose damagable sits on a child object still matches by item name.
		PickupItem item = damagable.GetComponentInParent<PickupItem>();
		if (item != null) {
			if (item.ItemName == c_bronzeLockedChestItemName || item.ItemName == c_silverLockedChestItemName || item.ItemName == c_goldLockedChestItemName) {
				ConfirmAchievementProgress();
			}
		}
    }
}
