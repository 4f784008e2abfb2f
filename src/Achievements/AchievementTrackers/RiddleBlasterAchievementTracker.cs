/*
 * Confirms progress when a RiddleMaster enemy-type character dies from damage traced to a
 * player-type character. Deaths without a character or a damage source are dropped first.
 */
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;

public class RiddleBlasterAchievementTracker : AchievementTracker {
    public override void Initialize () {
		base.Initialize();
	}

    public override void TrackDeath(Character character, Damagable damagable, IDamageSource damageSource) {
        if (character == null || damageSource == null) { return; }

        if (character.Stats.EnemyType == CharacterStats.EnemyTypes.RiddleMaster && KilledByCharacterType(damageSource, CharacterTypes.Player)) {
            ConfirmAchievementProgress();
        }
    }
}
