/*
 * Colors a set of sprite renderers with one color from m_colors: a random pick in Awake, or a
 * given color through SetColor. For each renderer it writes the shader color property when the
 * material has it, otherwise tints the renderer and logs a notice. It sets the alpha property to 1
 * when present.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class ColorRandomizer : MonoBehaviour
{
	[SerializeField] private bool m_randomize = true;
	[SerializeField] private List<Color> m_colors = new List<Color>();
	[SerializeField] private List<SpriteRenderer> m_renderers = new List<SpriteRenderer>();
	private const string m_mainColor = "Color_B7C00683";
	private const string m_alpha = "Vector1_3C39AC50";

	private void Awake()
	{
		if (m_randomize)
		{
			Randomize();
		}
	}

	/// <summary>
	/// Chooses a random color and sets the sprite Renderers.
	/// </summary>
	public void Randomize()
	{
		// The index is picked once, so every renderer gets the same color. The int Random.Range
		// excludes the upper bound, so with 3 colors the index is 0, 1 or 2.
		int _randomIndex = Random.Range(0, m_colors.Count);

		foreach (SpriteRenderer renderer in m_renderers)
		{
			// Reading renderer.material gives each renderer its own material instance, so other
			// users of the shared material keep their color.
			if (renderer.material.HasProperty(m_mainColor))
			{
				renderer.material.SetColor(m_mainColor, m_colors[_randomIndex]);
			}
			else
			{
				renderer.color = m_colors[_randomIndex];

				DebugX.Log("This renderer doesn't have the m_standard Material. Please double check with Obvodex if we need/can replace it.", DebugX.Team.All, renderer.gameObject);
			}

			if (renderer.material.HasProperty(m_alpha))
			{
				renderer.material.SetFloat(m_alpha, 1);
			}
		}
	}

	/// <summary>
	/// Sets the color for all color renderers of the object with the color supplied.
	/// </summary>
	public void SetColor(Color color)
	{
		foreach (SpriteRenderer renderer in m_renderers)
		{
			if (renderer.material.HasProperty(m_mainColor))
			{
				renderer.material.SetColor(m_mainColor, color);
			}
			else
			{
				renderer.color = color;

				DebugX.Log("This renderer doesn't have the m_standard Material. Please double check with Obvodex if we need/can replace it.", DebugX.Team.All, renderer.gameObject);
			}

			if (renderer.material.HasProperty(m_alpha))
			{
				renderer.material.SetFloat(m_alpha, 1);
			}
		}
	}

	/// <summary>
	/// Returns a random color from the serialized list.
	/// </summary>
	public Color GetRandomColor()
	{
		return m_colors[Random.Range(0, m_colors.Count)];
	}
}
