/*
 * Collects per-run statistics into a LoggingData record and appends it as JSON to the logging file
 * when the run ends by escape or failure. TrackNewRun starts a fresh record holding the run
 * counter and seed. During the run, room entries remember the room name, and deaths, liberations
 * and Evelius's death update the record.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using static LuckyTower.LocaDatabase;
using LuckyTower.Combat;
using LuckyTower.RoomGeneration;
using LuckyTower.CharacterSystem;
using static LuckyTower.CharacterSystem.CharacterStats;

public class LoggingDummyAchievementTracker : AchievementTracker {
	private LoggingData m_loggingData;
	/// <summary>
	/// Name of the room entered last, copied into each player death record; it stays null until the
	/// first room entry.
	/// </summary>
	private string m_currentRoomName;

	public override void Initialize () {
		base.Initialize();

		m_loggingData = new LoggingData();
	}

	/// <summary>
	/// Appends rather than overwrites, so each finished run adds one more JSON entry to the file.
	/// </summary>
	private void HandleFinishedRunData () {
		FileReadWrite.AppendJsonFile<LoggingData>(m_loggingData, FilePaths.LoggingData);
	}

	private void ResetRunData () {
		m_loggingData = new LoggingData();
	}
	
	public override void TrackEscape(float time, Characters playerCharacterName, List<Characters> companions, Equipment currentEquipment) {
		m_loggingData.RunDuration = time;
		m_loggingData.Escaped = true;
		// Only the number of escaping companions is logged, not their names.
		m_loggingData.CompanionsEscaped = companions.Count;
		m_loggingData.EscapeGold = currentEquipment.TotalGold;

		// An empty equipment slot leaves its name field unset in the record.
		if (currentEquipment.Weapon != null) { m_loggingData.EscapeWeaponName = currentEquipment.Weapon.ItemName; }
		if (currentEquipment.BackHand != null) { m_loggingData.EscapeOffhandName = currentEquipment.BackHand.ItemName; }
		if (currentEquipment.Helmet != null) { m_loggingData.EscapeHelmetName = currentEquipment.Helmet.ItemName; }
		if (currentEquipment.Armor != null) { m_loggingData.EscapeArmorName = currentEquipment.Armor.ItemName; }

		HandleFinishedRunData();
	}

	public override void TrackRunFail(float time) {
		m_loggingData.RunDuration = time;
		m_loggingData.Escaped = false;

		HandleFinishedRunData();
	}

	public override void TrackNewRun(int runCounter, int seed) {
		ResetRunData();
		m_loggingData.RunCounter = runCounter;
		m_loggingData.Seed = seed;
	}

	public override void TrackDeath(Character character, Damagable damagable, IDamageSource damageSource) {
		// Deaths that arrive without a character are not logged.
		if (character == null) { return; }

		if (character.Stats.CharacterType == CharacterTypes.Player) {
			LoggingData.Death death = new LoggingData.Death();
			death.DeathRoomName = m_currentRoomName;

			// A death with no damage source still gets a record, holding only the room name.
			if (damageSource != null) {
				death.DamageInstigator = damageSource.DamageInstigator.ToString();
				death.DamageType = damageSource.DamageType.ToString();
				death.DamageAnimationType = damageSource.DamageAnimationType.ToString();

				if (damageSource.DamagingCharacter != null) {
					// Players and companions are logged by character name and enemies by enemy
					// type; other character types leave DamageCharacter unset.
					switch (damageSource.DamagingCharacter.Stats.CharacterType) {
						case CharacterTypes.Player:
						case CharacterTypes.Companion:
							death.DamageCharacter = damageSource.DamagingCharacter.CharacterName.ToString();
							break;
						case CharacterTypes.Enemy:
							death.DamageCharacter = damageSource.DamagingCharacter.Stats.EnemyType.ToString();
							break;
						default:
							break;
					}
				}
			}

			m_loggingData.DeathsList.Add(death);
			// Returning here keeps a player death from also being checked as a companion death.
			return;
		}

        if (character.Stats.CharacterType == CharacterTypes.Companion) {
			m_loggingData.CompanionsDied++;
		}
	}

    public override void TrackLiberate(Characters characterName) {
		// Every liberation is counted, whichever character is freed.
		m_loggingData.CompanionsLiberated++;
	}

	public override void TrackEnterRoom (Room currentRoom, Room newRoom, Equipment currentEquipment) {
		m_currentRoomName = newRoom.name;
    }

    public override void TrackEveliusDeath () {
		m_loggingData.EveliusKilled = true;
	}
    
}
