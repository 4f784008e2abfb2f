/*
 * Confirms the achievement on escape when the reported time is at most c_maxSpeedrunTime (9000,
 * inclusive); slower escapes do nothing and no state is kept.
 */
using LuckyTower.CharacterSystem;
using static LuckyTower.LocaDatabase;
using System.Collections.Generic;

public class SpeedrunAchievementTracker : AchievementTracker
{
    private const float c_maxSpeedrunTime = 9000;

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackEscape(float time, Characters playerCharacterName, List<Characters> companions, CharacterStats.Equipment currentEquipment)
    {
        if (time <= c_maxSpeedrunTime)
            ConfirmAchievementProgress();
    }
}
