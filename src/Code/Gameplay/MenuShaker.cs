/*
 * Jitters a list of UI RectTransforms around their resting positions for a short time, then puts
 * them back. ShakeMenu starts a coroutine that records each position, offsets every item randomly
 * each frame and restores them at the end. CancelMenuShake stops every shake and restores at once.
 * Unscaled time keeps the shake running when time is slowed or paused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// provides the shake of ui packets during fight
/// </summary>
public class MenuShaker : MonoBehaviour
{
	[SerializeField] private List<RectTransform> m_rectTransforms = null;
	[SerializeField] private float m_shakeDuration = 0.15f;
	[SerializeField] private float m_shakeAmplitude = 10f;
	[SerializeField] private AnimationCurve m_shakeFrequencyProgression = default;
	[SerializeField] private AnimationCurve m_shakeIntensityProgression = default;
	private Dictionary<RectTransform, Vector3> m_originalPositions = new Dictionary<RectTransform, Vector3>();

	private const float c_frequencyBaseModifier = 60f;

	private void Start()
	{
		// With nothing assigned, the component shakes its own RectTransform.
		if (m_rectTransforms.Count <= 0)
		{
			m_rectTransforms.Add(gameObject.GetComponent<RectTransform>());
		}
	}

	/// <summary>
	/// call this function to shake a ui packet
	/// </summary>
	public void ShakeMenu()
	{
		StartCoroutine(ShakeUI());
	}

	/// <summary>
	/// parts of the fight may not be slowed in time, so this method can be used to stop the shake comletely
	/// </summary>
	public void CancelMenuShake()
	{
		StopAllCoroutines();
		ResetPositions();
	}

	private IEnumerator ShakeUI()
	{
		foreach (var rectTransform in m_rectTransforms)
		{
			// A position already recorded by a running shake is kept, so overlapping shakes share
			// the first baseline rather than saving a shaken position.
			if (!m_originalPositions.ContainsKey(rectTransform))
			{
				m_originalPositions.Add(rectTransform, rectTransform.localPosition);
			}
		}

		for (float elapsedTime = 0f; elapsedTime < m_shakeDuration; elapsedTime += Time.unscaledDeltaTime)
		{
			float t = elapsedTime / m_shakeDuration;

			float frequency = m_shakeFrequencyProgression.Evaluate(t) * c_frequencyBaseModifier;
			float amplitude = m_shakeIntensityProgression.Evaluate(Mathf.Clamp01(elapsedTime / m_shakeDuration)) * m_shakeAmplitude;

			float offsetX, offsetY;
			foreach (var rectTransform in m_rectTransforms)
			{
				if (m_originalPositions.ContainsKey(rectTransform))
				{
					// Each axis gets its own offset within ±amplitude: with amplitude 10 and the
					// intensity curve at 0.5, offsets fall between -5 and 5.
					offsetX = Random.Range(amplitude * -1, amplitude);
					offsetY = Random.Range(amplitude * -1, amplitude);
					rectTransform.localPosition = m_originalPositions[rectTransform] + new Vector3(offsetX, offsetY, 0);
				}
			}

			yield return null;
		}

		ResetPositions();
	}

	private void ResetPositions()
	{
		foreach (var rectTransform in m_rectTransforms)
		{
			if (m_originalPositions.ContainsKey(rectTransform))
			{
				rectTransform.localPosition = m_originalPositions[rectTransform];
			}
		}

		// Clearing lets the next shake record fresh positions. Any shake still running finds no
		// entries and stops moving items.
		m_originalPositions.Clear();
	}
}
