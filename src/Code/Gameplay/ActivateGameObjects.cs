/*
 * Toggles two inspector-assigned lists of objects. TurnOff can first move each object's children
 * up to its parent so they stay active. Both runs TurnOff and then TurnOn, so an object in both
 * lists ends up active.
 */
using UnityEngine;

public class ActivateGameObjects : MonoBehaviour
{
	[SerializeField]
	GameObject[] gameObjectsToTurnOn = new GameObject[0];
	[SerializeField]
	GameObject[] gameObjectsToTurnOff = new GameObject[0];

	[SerializeField]
	private bool m_reparentTurnOffChildren = false;

	public void TurnOn()
	{
		foreach (var go in gameObjectsToTurnOn)
		{
			go.SetActive(true);
		}
	}

	public void TurnOff()
	{
		if (m_reparentTurnOffChildren)
		{
			for (int i = 0; i < gameObjectsToTurnOff.Length; i++)
			{
				GameObject turnOffObject = gameObjectsToTurnOff[i];

				Transform parent = turnOffObject.transform.parent;

				// Walks backward because each SetParent removes a child and shifts the indices
				// after it.
				for (int j = turnOffObject.transform.childCount - 1; j > -1; j--)
				{
					turnOffObject.transform.GetChild(j).transform.SetParent(parent);
				}
			}
		}

		foreach (var go in gameObjectsToTurnOff)
		{
			go.SetActive(false);
		}
	}

	public void Both()
	{
		TurnOff();
		TurnOn();
	}
}
