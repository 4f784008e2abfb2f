/*
 * Makes the EventSystem on this object or a parent select this object whenever it is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Forces the selection of the GameObject this component is attached to
/// </summary>
public class SelectOnEnable : MonoBehaviour
{
	private void OnEnable()
	{
		this.GetComponentInParent<EventSystem>().SetSelectedGameObject(gameObject);
	}
}
