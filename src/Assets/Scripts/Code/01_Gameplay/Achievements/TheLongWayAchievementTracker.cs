/*
 * Remembers whether a room with segment ID 7 was entered during the current run, and confirms the
 * achievement on escape only if one was. TrackEnterRoom sets the flag and TrackNewRun clears it;
 * escaping does not clear it.
 */
using LuckyTower.CharacterSystem;
using static LuckyTower.LocaDatabase;
using LuckyTower.RoomGeneration;
using System.Collections.Generic;

public class TheLongWayAchievementTracker : AchievementTracker
{
    private bool m_passedCave = false;
    private const int c_caveSegmentID = 7;

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackEscape(float time, Characters playerCharacterName, List<Characters> companions, CharacterStats.Equipment currentEquipment)
    {
        if (m_passedCave)
            ConfirmAchievementProgress();
    }

    public override void TrackEnterRoom(Room currentRoom, Room newRoom, CharacterStats.Equipment currentEquipment)
    {
        if (newRoom.SegmentID == c_caveSegmentID)
            m_passedCave = true;
    }

    public override void TrackNewRun(int runCounter, int seed)
    {
        m_passedCave = false;
    }
}
