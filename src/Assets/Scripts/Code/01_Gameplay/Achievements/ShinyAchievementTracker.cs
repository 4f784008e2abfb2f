/*
 * Confirms the achievement whenever the room being entered has the HiddenTreasure unique type; the
 * previous room and the equipment are not looked at.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;

public class ShinyAchievementTracker : AchievementTracker
{
    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackEnterRoom(Room currentRoom, Room newRoom, CharacterStats.Equipment currentEquipment)
    {
        if (newRoom.UniqueRoomType == UniqueRoomTypes.HiddenTreasure)
            ConfirmAchievementProgress();
    }
}
