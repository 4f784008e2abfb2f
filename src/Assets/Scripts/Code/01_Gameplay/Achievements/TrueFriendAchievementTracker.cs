
/// <summary>
/// Confirms the achievement every time TrackSavedHubertsFamily is called, with no condition.
/// </summary>
public class TrueFriendAchievementTracker : AchievementTracker
{
    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackSavedHubertsFamily()
    {
        ConfirmAchievementProgress();
    }
}
