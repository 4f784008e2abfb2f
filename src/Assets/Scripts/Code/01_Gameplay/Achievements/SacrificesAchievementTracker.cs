/*
 * Counts companion deaths within a run and confirms the achievement from the third one on;
 * TrackNewRun sets the count back to zero.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.RoomGeneration;
using UnityEngine;

public class SacrificesAchievementTracker : AchievementTracker
{
    private int m_losses = 0;
    private const int c_requiredLosses = 3;


    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackDeath(Character character, Damagable damagable, IDamageSource damageSource)
    {
        if (character == null)
            return;

        // The pre-increment makes losses go 1, 2, 3, so the third companion death confirms, and so
        // does every later one.
        if (character.Stats.CharacterType == CharacterTypes.Companion)
            if (++m_losses >= c_requiredLosses)
                ConfirmAchievementProgress();
    }

    public override void TrackNewRun(int runCounter, int seed)
    {
        m_losses = 0;
    }
}
