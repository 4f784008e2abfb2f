/*
 * Copies the sprite renderer's current sprite into the sprite mask on the same object every frame,
 * so the mask shape follows sprite changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateSpriteMask : MonoBehaviour
{
    SpriteMask m_mask;
    SpriteRenderer m_renderer;

    void Start()
    {
        m_mask = GetComponent<SpriteMask>();
        m_renderer = GetComponent<SpriteRenderer>();
    }
    void Update()
    {
        m_mask.sprite = m_renderer.sprite;
    }
}
