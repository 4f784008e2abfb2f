
/// <summary>
/// Confirms the achievement each time TrackUniquePotion is called, with no further condition.
/// </summary>
public class SomethingStrongerAchievementTracker : AchievementTracker
{
    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackUniquePotion()
    {
        ConfirmAchievementProgress();
    }
}
