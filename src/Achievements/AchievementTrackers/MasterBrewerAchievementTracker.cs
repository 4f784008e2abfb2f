/*
 * Records each distinct brewed potion name in saved achievement data, creating the list in
 * Initialize when it is missing. Progress is confirmed only the first time a name is brewed.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;

public class MasterBrewerAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();

		if (m_achievementData.BrewedPotionNames == null) {
			m_achievementData.BrewedPotionNames = new List<string>();
		}
	}

	public override void TrackBrew (PickupItem potion) {
		if (!m_achievementData.BrewedPotionNames.Contains(potion.ItemName)) {
			m_achievementData.BrewedPotionNames.Add(potion.ItemName);
			m_achievementData.Save();
			ConfirmAchievementProgress();
		}
    }
}
