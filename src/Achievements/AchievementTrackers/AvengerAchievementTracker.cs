/*
 * Confirms progress when the player kills the character who killed Hubert, using Hubert's club or
 * Hubert's corpse as the weapon. A Hubert death stores his killer in the instance fields, and a
 * later death of that same killer is then checked against the weapon used.
 */
using UnityEngine;
using LuckyTower;
using static LuckyTower.LocaDatabase;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;

public class AvengerAchievementTracker : AchievementTracker {
	/// <summary>
	/// True only when Hubert's most recent death was caused by a character; every Hubert death
	/// clears it before checking again.
	/// </summary>
	private bool m_hubertMurdered;
	private Character m_hubertsMurderer;

	private const string c_itemNameHubertsClub		= "HubertsClub";
	private const string c_itemNameHubertsCorpse	= "Hubert";

	public override void Initialize () {
		base.Initialize();
	}

	public override void TrackDeath (Character character, Damagable damagable, IDamageSource damageSource) {
		if (character == null || damageSource == null) { return; }

		// While a murderer is stored, non-Hubert deaths take this branch, and any death other than
		// the stored murderer's is ignored.
		if (m_hubertMurdered && character.CharacterName != Characters.Hubert) {
			if (character != m_hubertsMurderer) { return; }

			PickupItem item = damageSource.GameObject.GetComponentInChildren<PickupItem>();
			if (KilledByCharacterType(damageSource, CharacterTypes.Player) && item != null && (item.ItemName == c_itemNameHubertsClub || item.ItemName == c_itemNameHubertsCorpse)) {
				ConfirmAchievementProgress();
			}
		} else {
			if (character.CharacterName != Characters.Hubert) { return; }

			m_hubertMurdered = false;
			m_hubertsMurderer = null;
			// If a Hubert death has a non-character source, or no damaging character, both fields
			// stay cleared and nothing is tracked.
			if (damageSource.DamageInstigator == IDamageSource.DamageInstigators.Character && damageSource.DamagingCharacter != null) {
				m_hubertMurdered = true;
				m_hubertsMurderer = damageSource.DamagingCharacter;
			}
		}
    }
}
