/*
 * Confirms the achievement when the character passed to TrackLiberate is Characters.Alva; any
 * other liberation is ignored.
 */
using static LuckyTower.LocaDatabase;

public class WitchBurningAchievementTracker : AchievementTracker
{
    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackLiberate(Characters characterName)
    {
        if(characterName == Characters.Alva)
            ConfirmAchievementProgress();
    }
}
