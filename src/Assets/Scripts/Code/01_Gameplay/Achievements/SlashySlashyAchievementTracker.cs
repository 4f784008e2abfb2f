/*
 * Confirms the achievement on every death caused by the player's damage, as long as the victim is
 * a character or a damagable that IsDamagableEnemy accepts; deaths without a damage source are
 * ignored.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;

public class SlashySlashyAchievementTracker : AchievementTracker
{
    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackDeath(Character character, Damagable damagable, IDamageSource damageSource)
    {
        if (damageSource == null)
            return;

        if (KilledByCharacterType(damageSource, CharacterTypes.Player))
            if (character != null || IsDamagableEnemy(damagable))
                ConfirmAchievementProgress();
    }
}
