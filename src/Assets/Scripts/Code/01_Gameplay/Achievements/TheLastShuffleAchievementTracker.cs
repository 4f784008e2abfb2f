/*
 * Confirms the achievement when a character whose enemy type is Gambler dies from damage credited
 * to the player; deaths with no character or no damage source are skipped before either check.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.RoomGeneration;

public class TheLastShuffleAchievementTracker : AchievementTracker
{
    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackDeath(Character character, Damagable damagable, IDamageSource damageSource)
    {
        if (character == null || damageSource == null)
            return;

        if (character.Stats.EnemyType == CharacterStats.EnemyTypes.Gambler)
            if (KilledByCharacterType(damageSource, CharacterTypes.Player))
                ConfirmAchievementProgress();
    }
}
