/*
 * Destroys its object after m_timeUntilDestroyed seconds, optionally fading the sprite's alpha
 * over the last m_fadeOutTime seconds. OnEnable sorts out the timings and starts the coroutine; if
 * m_startRoutine is off, only DestoryInstant removes the object.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Destroys gameObject after certain amount of time. Option to fade out..
/// </summary>
public class DestroyAfterTime : MonoBehaviour
{
	[SerializeField] private float m_timeUntilDestroyed = 0f;
	[SpaceAttribute]
	[SerializeField] private bool m_hasFadeOut = false;
	[SerializeField] private bool m_randomTimeOffset = false;
	[SerializeField] private float m_fadeOutTime = 0f;
	[SerializeField] private AnimationCurve m_fadeOutProgression = null;

	[SerializeField] private bool m_startRoutine = true;


	private float m_randomOffset;
	private float m_timeUntilDestroy;
	private SpriteRenderer m_spriteRenderer;

	private void OnEnable()
	{
		if (!m_hasFadeOut)
			m_fadeOutTime = 0f;

		// If the fade doesn't fit in the total time, both values are zeroed and the object goes
		// after a zero-second wait.
		if (m_timeUntilDestroyed - m_fadeOutTime < 0)
		{
			m_timeUntilDestroyed = 0;
			m_fadeOutTime = 0;
		}

		if(m_startRoutine)
			StartCoroutine(DestroyObject());
	}

	IEnumerator DestroyObject()
	{
		yield return new WaitForSeconds(m_timeUntilDestroyed - m_fadeOutTime);
		if (m_fadeOutTime > 0)
		{
			m_spriteRenderer = GetComponent<SpriteRenderer>();
			m_randomOffset = Random.Range(0f, 0.3f);
			// Example: a total of 5 and a fade of 1 wait 4 seconds, then fade over 1 plus 0 to 0.3
			// seconds, with alpha at 1 minus the curve at elapsed over that span. With no sprite
			// renderer the span is 0 and destruction is immediate.
			m_timeUntilDestroy = m_fadeOutTime + m_randomOffset;
			if (m_randomTimeOffset)
				yield return new WaitForSeconds(m_randomOffset);
			if (!m_spriteRenderer)
				m_timeUntilDestroy = 0f;
			for (float _currentTime = 0; _currentTime < m_timeUntilDestroy; _currentTime += Time.deltaTime)
			{
				m_spriteRenderer.color = new Color(m_spriteRenderer.color.r, m_spriteRenderer.color.g, m_spriteRenderer.color.b, 1f - m_fadeOutProgression.Evaluate(_currentTime / m_timeUntilDestroy));
				yield return null;
			}
		}

		Destroy(gameObject);
	}

	public void DestoryInstant()
	{
		Destroy(gameObject);
	}
}
