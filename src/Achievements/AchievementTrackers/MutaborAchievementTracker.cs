/*
 * Confirms progress when a player-type character transforms into an object whose own or child
 * Character is named Monster. Other transformations, and results without a Character, are ignored.
 */
using UnityEngine;
using LuckyTower;
using static LuckyTower.LocaDatabase;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;

public class MutaborAchievementTracker : AchievementTracker {
	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackTransformation(CharacterTypes characterType, GameObject transformationResult) {
		if (characterType != CharacterTypes.Player) { return; }

		Character character = transformationResult.GetComponentInChildren<Character>();
		if (character != null && character.CharacterName == Characters.Monster) {
			ConfirmAchievementProgress();
		}
    }
}
