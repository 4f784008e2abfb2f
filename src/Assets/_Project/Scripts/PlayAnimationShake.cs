/*
 * Lets an animation event start one of the configured camera shake profiles, by array index,
 * through the CameraManager singleton.
 */
using UnityEngine;
using LuckyTower;

/// <summary>
/// plays a cameraShake from within an animation (calles by event)
/// </summary>
public class PlayAnimationShake: MonoBehaviour
{
	public CameraShakeProfile[] cameraShakes;

	public void PlayCamShake(int index)
	{
        // Indices at or past the array length and empty slots are ignored.
        if (index < cameraShakes.Length && cameraShakes[index] != null)
			CameraManager.Instance.AddCameraShake(cameraShakes[index], 0, 0, 0, gameObject);
	}
}
