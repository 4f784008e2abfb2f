/*
 * Confirms progress when EvilWanst dies from damage traced to a player-type character. Deaths with
 * no character or no damage source are ignored before that test.
 */
using UnityEngine;
using LuckyTower;
using static LuckyTower.LocaDatabase;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;

public class KillYourselfAchievementTracker : AchievementTracker {
    public override void Initialize () {
		base.Initialize();
	}

    public override void TrackDeath(Character character, Damagable damagable, IDamageSource damageSource) {
        if (character == null || damageSource == null) { return; }

        if (character.CharacterName == Characters.EvilWanst && KilledByCharacterType(damageSource, CharacterTypes.Player)) {
            ConfirmAchievementProgress();
        }
    }
}
