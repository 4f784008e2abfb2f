/*
 * When the riddle master dies, its action turns off pickup on the object and destroys the object
 * two seconds later, using a coroutine run on the character itself. Its utilities add nothing to
 * the base class.
 */
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
	//------------------------------------------ Action ------------------------------------------
	public class RiddleMasterAction : CharacterAction
	{
		public RiddleMasterAction(Character character) : base(character)
		{
			OnDeath += () => {
				HandleDeath();
			};
		}

		private void HandleDeath()
		{
			// Pickup is turned off before the delay starts, so the body cannot be picked up during
			// the two seconds. The object must carry a PickupItem.
			m_character.GetComponent<PickupItem>().EnablePickup = false;
			m_character.StartCoroutine(UtilityFunctions.Wait(2f, () => { Object.Destroy(m_character.gameObject); }));
		}
	}

	//------------------------------------------ Utilities ------------------------------------------
	public class RiddleMasterUtilities : CharacterUtilities
	{
		public RiddleMasterUtilities(Character character): base(character)
		{

		}
	}
}
