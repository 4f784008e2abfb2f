/*
 * Copies the SpriteRenderer's sprite into the Image whenever HUDButtonSetter raises
 * OnUpdateButton. All three components must be on this object when Start subscribes.
 */
using LuckyTower.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Updates an image based on a sprite renderer
/// </summary>
public class UpdateImage : MonoBehaviour
{
	private Image m_image = default;
	private SpriteRenderer m_renderer = default;

	private void Start()
	{
		m_image = GetComponent<Image>();
		m_renderer = GetComponent<SpriteRenderer>();

		GetComponent<HUDButtonSetter>().OnUpdateButton += () => { UpdateGraphics(); };
	}

	private void UpdateGraphics()
	{
		m_image.sprite = m_renderer.sprite;
	}
}
