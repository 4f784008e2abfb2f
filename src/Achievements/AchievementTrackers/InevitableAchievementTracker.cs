/*
 * Confirms progress whenever a death event reports a player-type character, whatever caused it.
 * Deaths that arrive with a null character are skipped.
 */
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;

public class InevitableAchievementTracker : AchievementTracker {
    public override void Initialize () {
		base.Initialize();
	}

	public override void TrackDeath (Character character, Damagable damagable, IDamageSource damageSource) {
		if (character == null) { return; }

        if (character.Stats.CharacterType == CharacterTypes.Player) {
            ConfirmAchievementProgress();
        }
    }
}
