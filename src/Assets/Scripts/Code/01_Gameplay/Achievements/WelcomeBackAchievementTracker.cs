/*
 * Confirms the achievement when a transformation produces an object holding a Character of the
 * Companion type; the characterType argument is not used, and results without a Character are
 * ignored.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

public class WelcomeBackAchievementTracker : AchievementTracker
{
    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackTransformation(CharacterTypes characterType, GameObject transformationResult)
    {
        Character resultCharacter = transformationResult.GetComponentInChildren<Character>();
        if (resultCharacter != null)
            if (resultCharacter.Stats.CharacterType == CharacterTypes.Companion)
                ConfirmAchievementProgress();
    }
}
