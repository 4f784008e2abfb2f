
/// <summary>
/// Confirms the achievement when a tavern is entered with at least ten friends, so exactly ten is
/// already enough.
/// </summary>
public class TheMoreTheMerrierAchievementTracker : AchievementTracker
{
    private const int c_necessaryFriends = 10;

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackEnterTavern(int friendsCount)
    {
        if(friendsCount >= c_necessaryFriends)
            ConfirmAchievementProgress();
    }
}
