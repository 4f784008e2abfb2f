/*
 * Copies the sprite renderer's sprite into the sprite mask on the same object once at start;
 * objects without a mask are left alone.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateSpriteMaskAtStart : MonoBehaviour
{
    SpriteMask m_mask;
    SpriteRenderer m_renderer;

    void Start()
    {
        m_mask = GetComponent<SpriteMask>();
        m_renderer = GetComponent<SpriteRenderer>();
        if (m_mask != null)
        {
            m_mask.sprite = m_renderer.sprite;
        }
    }
}
