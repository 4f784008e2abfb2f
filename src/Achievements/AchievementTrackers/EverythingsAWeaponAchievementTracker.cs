/*
 * Collects each distinct item name the player has killed with in saved achievement data, so the
 * set survives sessions. Progress is confirmed once for each new name.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;

public class EverythingsAWeaponAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();

		// The loaded list can be null, and creating it here lets TrackDeath call Contains without
		// a null check.
		if (m_achievementData.UsedWeaponNames == null) {
			m_achievementData.UsedWeaponNames = new List<string>();
		}
	}

	public override void TrackDeath (Character character, Damagable damagable, IDamageSource damageSource) {
		if (damageSource == null) { return; }
		if (!KilledByCharacterType(damageSource, CharacterTypes.Player)) { return; }
		
		PickupItem item = damageSource.GameObject.GetComponentInChildren<PickupItem>();
		if (item != null) {
			// A kill counts when a character died or when the damagable is judged an enemy; other
			// destroyed objects are skipped.
			if (character != null || IsDamagableEnemy(damagable)) {
				if (!m_achievementData.UsedWeaponNames.Contains(item.ItemName)) {
					m_achievementData.UsedWeaponNames.Add(item.ItemName);
					m_achievementData.Save();
					ConfirmAchievementProgress();
				}
			}
		}
    }
}
