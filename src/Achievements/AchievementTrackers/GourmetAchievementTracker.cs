/*
 * Keeps the names of all eaten items in saved achievement data and confirms progress once per new
 * name; eating the same item again does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;

public class GourmetAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();

		if (m_achievementData.EatenItemNames == null) {
			m_achievementData.EatenItemNames = new List<string>();
		}
	}

	public override void TrackEat (PickupItem item) {
		if (!m_achievementData.EatenItemNames.Contains(item.ItemName)) {
			m_achievementData.EatenItemNames.Add(item.ItemName);
			m_achievementData.Save();
			ConfirmAchievementProgress();
		}
    }
}
