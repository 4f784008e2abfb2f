
/// <summary>
/// Confirms the achievement whenever TrackBestMonkey is called, with no condition.
/// </summary>
public class WellSpokenApeAchievementTracker : AchievementTracker
{
    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackBestMonkey()
    {
        ConfirmAchievementProgress();
    }
}
