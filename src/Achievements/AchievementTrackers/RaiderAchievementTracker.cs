/*
 * Detects the player leaving the IndianaJones room with more copies of either pedestal item than
 * were equipped on entry. TrackItemSpawnPedestal stores the two pedestal item IDs, entering the
 * room records the equipped IDs, and leaving compares counts per ID.
 */
using System.Collections.Generic;
using System.Linq;
using LuckyTower;
using LuckyTower.RoomGeneration;
using static LuckyTower.CharacterSystem.CharacterStats;

public class RaiderAchievementTracker : AchievementTracker {
	/// <summary>
	/// Equipped item IDs recorded on each entry into the IndianaJones room, used as the baseline
	/// when leaving.
	/// </summary>
	private List<int> m_enterRoomItemIds = new List<int>();
	private int m_item1Id;
	private int m_item2Id;

	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackEnterRoom(Room currentRoom, Room newRoom, Equipment currentEquipment) {
		if (newRoom.UniqueRoomType == UniqueRoomTypes.IndianaJones) {
			if (currentEquipment.Weapon != null) { m_enterRoomItemIds.Add(currentEquipment.Weapon.ItemID); }
			if (currentEquipment.BackHand != null) { m_enterRoomItemIds.Add(currentEquipment.BackHand.ItemID); }
			if (currentEquipment.Helmet != null) { m_enterRoomItemIds.Add(currentEquipment.Helmet.ItemID); }
			if (currentEquipment.Armor != null) { m_enterRoomItemIds.Add(currentEquipment.Armor.ItemID); }
		} else if (currentRoom.UniqueRoomType == UniqueRoomTypes.IndianaJones) {
			List<int> newEquipmentIds = new List<int>();
			if (currentEquipment.Weapon != null) { newEquipmentIds.Add(currentEquipment.Weapon.ItemID); }
			if (currentEquipment.BackHand != null) { newEquipmentIds.Add(currentEquipment.BackHand.ItemID); }
			if (currentEquipment.Helmet != null) { newEquipmentIds.Add(currentEquipment.Helmet.ItemID); }
			if (currentEquipment.Armor != null) { newEquipmentIds.Add(currentEquipment.Armor.ItemID); }
			
			// Counts are compared rather than membership, so duplicates matter. For example, with
			// pedestal ID 7, entering with one item 7 and leaving with two confirms, but leaving
			// with one does not.
			if (newEquipmentIds.Count(n => n == m_item1Id) > m_enterRoomItemIds.Count(n => n == m_item1Id)
			|| newEquipmentIds.Count(n => n == m_item2Id) > m_enterRoomItemIds.Count(n => n == m_item2Id)) {
				ConfirmAchievementProgress();
			}
		}
    }

	public override void TrackItemSpawnPedestal(PickupItem pedestalItem1, PickupItem pedestalItem2) {
		m_item1Id = pedestalItem1.ItemID;
		m_item2Id = pedestalItem2.ItemID;
	}
}
