/*
 * Casts a random spell from the wand. A weighted list picks the spell (in the village, a fixed
 * joke spell is used instead), the cast effect takes that spell's colour, and the character speaks
 * a dialogue line chosen by character and spell. Item swapping and pickup are locked while the
 * dialogue plays, and entering a door stops the audio and unlocks them.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Item script for the Magic Wand which casts random spells.
/// </summary>
public class MagicWandSpecialItem : RangedSpecialItem
{
	#region Serialize fields

	[SerializeField]
	private List<WeightedElement<PickupItem>> m_spells = null;

	[SerializeField]
	private PickupItem m_villageJokeSpell = null;

	[SerializeField]
	private ParticleSystem m_spellFX = null;

	#endregion

	#region Initialization method

	protected override void Start()
	{
		base.Start();
	}

	#endregion

	/// <summary>
	/// Picks a random spell (the joke spell in the village) and plays the matching dialogue.
	/// </summary>
	/// <param name="character"></param>
    public override void RangedAttack(Character character)
	{
		if (GameManager.Instance.SceneName == GameData.SceneName.Village)
		{
			character.Stats.SpellItem = m_villageJokeSpell;
		}
		else
		{
			// The pick can be null; in that case the effect keeps its own start colour and the
			// selfhurtspell dialogue key is used.
			character.Stats.SpellItem = WeightedElement<PickupItem>.GetRandomElement(m_spells, false);
		}
		character.Components.Animator.SetAnimatorParameter("RangedAttackStart", true);

		// The spell's colour comes from the SpriteRenderer on child 1 of child 0, so spell prefabs
		// need that hierarchy.
		Color spellColor = character.Stats.SpellItem == null ? m_spellFX.main.startColor.color : character.Stats.SpellItem.
			gameObject.transform.
			GetChild(0).
			transform.GetChild(1).
			gameObject.GetComponent<SpriteRenderer>().color;

		ParticleSystem.MainModule mm = m_spellFX.
			GetComponent<ParticleSystem>().
			main;
		mm.startColor = new ParticleSystem.MinMaxGradient(spellColor);
		m_spellFX.Play();

		Action OnSay = new Action(() =>
		{
			character.Components.Animator.SetAnimatorParameter("RangedAttackWait", true);

		});

		// Declared as null first so that the lambda can unsubscribe itself from OnEnterDoor.
		Action<Door> InterruptDoor = null;
		InterruptDoor = new Action<Door>
		(
			x =>
			{
				Player.CurrentPlayer.Components.DialogueManager.StopAllAudio();
				Player.CurrentPlayer.Actions.OnEnterDoor -= InterruptDoor;
				Player.CurrentPlayer.Stats.CommandPattern.CanSwapItems = true;
				Player.CurrentPlayer.Stats.CommandPattern.CanPickUp = true;
				Player.CurrentPlayer.Utilities.UpdateInput();
			}
			
		);

		Player.CurrentPlayer.Stats.CommandPattern.CanSwapItems = false;
		Player.CurrentPlayer.Stats.CommandPattern.CanPickUp = false;
		Player.CurrentPlayer.Utilities.UpdateInput();
		Player.CurrentPlayer.Actions.OnEnterDoor += InterruptDoor;
		// When the dialogue audio stops, the attack animation phase ends.
		Player.CurrentPlayer.Components.DialogueManager.OnStopAudio += (() =>
		{
			Player.CurrentPlayer.Components.Animator.DeactivateAttackPhase();
		});


		// OnSay fires at delay index 0 and switches the animator to RangedAttackWait.
		StartCoroutine
		(
			Player.CurrentPlayer.Components.DialogueManager.PlayDialogueRoutine
			(
				finished:				null, 
				npc:					null, 
				keys:					GetKeys(character, character.Stats.SpellItem), 
				delayedAction:			OnSay,
				delayIndex:				0
			)
		);
	}

	/// <summary>
	/// Get the appropiate LocaId by the magic wand spell type
	/// </summary>
	private static string[] GetKeys(Character character, PickupItem spell)
	{
		LocaDatabase.Characters charName	= character.CharacterName;
		// The key is the character name, an underscore and the item name; with no spell, the item
		// part is selfhurtspell.
		string itemName						= spell == null ? "selfhurtspell" : spell.ItemName;

		return GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
		   $"{charName}_{itemName}",
		   int.MaxValue,
		   false,
		   null);
	}
}
