
/// <summary>
/// Confirms the achievement once a village house reports level two or higher; level one or below
/// does nothing.
/// </summary>
public class WorthyKeepAchievementTracker : AchievementTracker
{
    private const int c_requiredHouseLevel = 2;

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackVillageHouse(int houseLevel)
    {
        if (houseLevel >= c_requiredHouseLevel)
            ConfirmAchievementProgress();
    }
}
