/*
 * Restarts the named state on layer 0 at a random offset each time the object is enabled, so
 * copies of the same animation don't run in step.
 */
using UnityEngine;

/// <summary>
/// Randomly delays the start of the animation by a random time between 0 and animations duration
/// </summary>
[RequireComponent(typeof(Animator))]
public class DelayAnimationStart : MonoBehaviour
{
	[SerializeField] private string m_startAnimationName = "Torch_Burn";

	private void OnEnable()
	{
		Animator _animator = GetComponent<Animator>();
		_animator.Play(m_startAnimationName, 0, Random.Range(0, _animator.GetCurrentAnimatorStateInfo(0).length));
	}
}
