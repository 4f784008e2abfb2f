/*
 * Deactivates its own object once, in Start, when the game manager reports attract mode.
 */
using LuckyTower;
using UnityEngine;

/// <summary>
/// Deactivates the attached gameobject and children if in attract mode. To be used on all additional 
/// displays for the room in attract mode like enemies and puzzle items.
/// </summary>
public class AttractModeDisable : MonoBehaviour
{
	void Start()
	{
		if (GameManager.Instance.AttractMode)
		{
			this.gameObject.SetActive(false);
		}
	}
}
