/*
 * Confirms progress on entering any room whose SegmentID is 5, no matter which room was left or
 * what is equipped.
 */
using UnityEngine;
using LuckyTower;
using LuckyTower.RoomGeneration;
using static LuckyTower.CharacterSystem.CharacterStats;

public class NoFearOfHeightsAchievementTracker : AchievementTracker {
	private const int c_correctSegmentID = 5;
	
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackEnterRoom(Room currentRoom, Room newRoom, Equipment currentEquipment) {
		if (newRoom.SegmentID == c_correctSegmentID) {
			ConfirmAchievementProgress();
		}
    }
}
