/*
 * Places a debug marker at a character's movement target and shows its icon alongside text giving
 * the target and speed. The icon comes from the first m_characterSprites entry whose character
 * matches, or the fallback sprite if none matches. One overload turns a horizontal target plus a
 * layer into a world position, and the other takes a world position directly.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using LuckyTower.LevelLayers;
using static LuckyTower.LocaDatabase;
using LuckyTower.CharacterSystem;

/// <summary>
/// This is responsible for appearing the target of selected characters
/// </summary>
public class TargetPointMarker : MonoBehaviour
{
    [System.Serializable]
    public struct CharacterIcon
    {
        [SerializeField] private Characters m_character;
        [SerializeField] private Sprite m_characterSprite;

        public Characters Character => m_character;
        public Sprite Sprite => m_characterSprite;
    }

    [SerializeField] private List<CharacterIcon> m_characterSprites;
    [SerializeField] private TMP_Text m_text;
    [SerializeField] private SpriteRenderer m_renderer;
    [SerializeField] private Sprite m_fallbackSprite;

    /// <summary>
    /// Sets the target of points to follow
    /// </summary>
    public void SetTargetTo(Character c, float target, int layer)
    {
        // If several entries match the same character, the first one in the list supplies the
        // sprite.
        if (m_characterSprites.Any(a => a.Character == c.CharacterName))
        {
            m_renderer.sprite = m_characterSprites.First(x => x.Character == c.CharacterName).Sprite;
        }
        else
        {
            m_renderer.sprite = m_fallbackSprite;
        }
        // Lists the target, the layer and the speed as base value times multiplier, one item per
        // line.
        m_text.text = string.Format("target: {0} \n", target) +
            string.Format("layer: {0} \n", layer) +
            string.Format("speed: {0} * {1}" , c.Stats.MovementSpeed, c.Stats.MovementSpeedMultiplier);

        float positionY = LayerManager.GetOwnPositionWithLayer(layer);
        // A layer position of exactly 0 is treated as "no layer height", so the character's own y
        // is kept. For example, target 5 with a layer returning 0 and the character at y=3 places
        // the marker at (5,3).
        Vector2 finalTargetPosition = new Vector2(target, positionY == 0.0f ? c.transform.position.y : positionY); 
        transform.position = finalTargetPosition;
    }

    public void SetTargetTo(Character c, Vector2 position)
    {
        DebugX.Log("setting target");
        if (m_characterSprites.Any(a => a.Character == c.CharacterName))
        {
            m_renderer.sprite = m_characterSprites.First(x => x.Character == c.CharacterName).Sprite;
        }
        else
        {
            m_renderer.sprite = m_fallbackSprite;
        }
        // This overload has no layer, so the text shows only the position and speed, and the
        // marker moves straight to the given point.
        m_text.text = string.Format("target: {0} \n", position) +
            string.Format("speed: {0} * {1}", c.Stats.MovementSpeed, c.Stats.MovementSpeedMultiplier);
        transform.position = position;
    }
}
