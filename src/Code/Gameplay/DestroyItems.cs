/*
 * Trigger that kills every non-invulnerable character entering it, raising OnCharacterDestroyEvent
 * first, and destroys pickups on their own layer and mid-air goo; EveliusHunter on the hunt and,
 * if m_ignorePlayer is set, the player are skipped.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using UnityEngine;
using UnityEngine.Events;

using LuckyTower.Items;

public class DestroyItems : MonoBehaviour
{
	[SerializeField]
	private bool m_ignorePlayer;

	public OnCollisionEvent OnCharacterDestroyEvent = new();

	private void OnTriggerEnter2D(Collider2D collider)
	{
		if (collider.CompareTag("EveliusHunter") && EveliusHunter.OnTheHunt)
			return;

		if (m_ignorePlayer && collider.CompareTag("Player")) // currently not getting hurt by the spinning wheel :D
			return;

		// Checks if the colliding object is a character that can die
		Character _character = collider.gameObject.GetComponent<Character>();
		if (_character && !_character.Stats.IsInvulnerable)
		{
			OnCharacterDestroyEvent?.Invoke(collider);
			_character.Actions.Die();
		}
		else if (_character)
		{
			// Invulnerable characters end here; a killed character still falls through to the
			// pickup and goo checks below.
			return;
		}

		PickupItem _pickupItem = collider.gameObject.GetComponent<PickupItem>();
		// Destroyed only while its object is on the item's own Layer.
		if (_pickupItem && _pickupItem.gameObject.layer == _pickupItem.Layer)
		{
			Destroy(_pickupItem.gameObject);
		}

		if (collider.GetComponent<GooMidAir>())
		{
			Destroy(collider.gameObject);
		}
	}
}
