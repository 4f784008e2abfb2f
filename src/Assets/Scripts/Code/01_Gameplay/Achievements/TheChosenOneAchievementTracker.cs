
/// <summary>
/// Confirms the achievement on every call to TrackProphecy, with no condition and no stored state.
/// </summary>
public class TheChosenOneAchievementTracker : AchievementTracker
{
    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackProphecy()
    {
        ConfirmAchievementProgress();
    }
}
