
/// <summary>
/// Confirms the achievement whenever TrackRebirth is called, with no condition.
/// </summary>
public class WishInABottleAchievementTracker : AchievementTracker
{
    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackRebirth()
    {
        ConfirmAchievementProgress();
    }
}
