/*
 * Positions and plays particle effects for item impacts, spells and eating. Callers pass a target
 * position, a mouth object or the owning character. The eat effects share one tint: ColorInFX or
 * ColorInFX2 first writes the itemColor field. The calling method then copies that colour into the
 * eat system's start colour, moves the system to the mouth and plays it. Because itemColor is a
 * field, a call that finds no colour source leaves the tint from the previous eat in place.
 */
using UnityEngine;
using LuckyTower.UI;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;

/// <summary>
/// This code moves the FX object from the Gamemanager to the right place and scale and makes it play once its called from the animator.
/// </summary>
public class ItemImpactFX : MonoBehaviour
{
    /// <summary>
    /// The impact methods move and play these systems as a group; a null array makes those methods
    /// do nothing.
    /// </summary>
    [SerializeField]
    private ParticleSystem[] m_itemImpactFX;
    [SerializeField]
    private ParticleSystem[] m_spellFX;
    [SerializeField]
    private ParticleSystem m_eatFX;
    [SerializeField]
    private ParticleSystem m_eatWanstFX;
    [SerializeField]
    private ParticleSystem m_sleeperEatFX;
    /// <summary>
    /// Tint shared between the colour pickers and the eat methods; it keeps its last value across
    /// calls.
    /// </summary>
    private Color itemColor;
    private float pivotX;
    private float pivotY;

    public void PlayImpactFXAt(Vector2 fxTarget, Character Owner)
    {
        if (m_itemImpactFX != null)
        {
            foreach (ParticleSystem ps in m_itemImpactFX)
            {
                ps.transform.position = fxTarget;
                // Copying the owner's scale carries its facing, so a character with an x scale of
                // -1 gets a mirrored effect.
                ps.transform.localScale = Owner.transform.localScale;
                ps.Play();
            }
        }
    }

    public void PlayImpactSpellFXAt(Transform fxTarget)
    {
        if (m_spellFX != null)
        {
            foreach (ParticleSystem ps in m_spellFX)
            {
                ps.transform.position = fxTarget.position;
                ps.Play();
            }
        }
    }

    /// <summary>
    /// Uses the same systems as PlayImpactFXAt but leaves their scale as the last call set it.
    /// </summary>
    public void PlaySleeperImpactFXAt(Transform fxTarget)
    {
        if (m_itemImpactFX != null)
        {
            foreach (ParticleSystem ps in m_itemImpactFX)
            {
                ps.transform.position = fxTarget.position;
                ps.Play();
            }
        }
    }

    /// <summary>
    /// Needs a mouth object on the character's colour replacer; without one nothing plays and
    /// itemColor stays unchanged.
    /// </summary>
    public void PlayEatFX(Character m_character, GameObject item)
    {
        if (m_eatFX != null)
        {
            if (m_character.Components.ColorReplacer.Mouth != null)
            {
                ColorInFX(item);
                // The main module is a struct, but assignments to it go straight through to the
                // particle system, so no write-back is needed.
                var main = m_eatFX.main;

                // Update the start color with the new color
                main.startColor = new ParticleSystem.MinMaxGradient(itemColor);
                m_eatFX.transform.position = m_character.Components.ColorReplacer.Mouth.transform.position;
                m_eatFX.Play();
            }
        }

    }

    /// <summary>
    /// Same as PlayEatFX, but the caller supplies the mouth object; a null mouth plays nothing.
    /// </summary>
    public void PlayEatFXAt(GameObject mouth, GameObject item)
    {
        if (m_eatFX != null)
        {
            if (mouth != null)
            {
                ColorInFX(item);
                var main = m_eatFX.main;

                main.startColor = new ParticleSystem.MinMaxGradient(itemColor);
                m_eatFX.transform.position = mouth.transform.position;
                m_eatFX.Play();
            }
        }
    }

    /// <summary>
    /// Same as PlayEatFXAt, but the tint comes from the eaten character's colour replacer instead
    /// of a sprite sample.
    /// </summary>
    public void PlayCharacterEatFXAt(GameObject mouth, Character item)
    {
        if (m_eatFX != null)
        {
            if (mouth != null)
            {
                ColorInFX2(item);
                var main = m_eatFX.main;

                // Update the start color with the new color
                main.startColor = new ParticleSystem.MinMaxGradient(itemColor);
                m_eatFX.transform.position = mouth.transform.position;
                m_eatFX.Play();
            }
        }
    }

    /// <summary>
    /// Plays a system with a fixed colour, so no tint is computed.
    /// </summary>
    public void PlayEatFXEveliusEatsWanst(GameObject mouth)
    {
        if (m_eatWanstFX != null)
        {
            if (mouth != null)
            {
                m_eatWanstFX.transform.position = mouth.transform.position;
                m_eatWanstFX.Play();
            }
        }
    }

    public void PlaySleeperEatFX(GameObject mouth)
    {
        if (m_sleeperEatFX != null)
        {
            if (mouth != null)
            {
                m_sleeperEatFX.transform.position = mouth.transform.position;
                m_sleeperEatFX.Play();
            }
        }
    }

    /// <summary>
    /// Picks the tint in this order. A NutritiousSpecialItem colour that is not transparent black
    /// returns at once. Otherwise it samples the item's own sprite, then its first child's sprite,
    /// and the child's sample overwrites the parent's. Finally, if the result is opaque black, a
    /// banana peel on the first child supplies its colour.
    /// </summary>
    public void ColorInFX(GameObject m_Item)
    {
        if (m_Item.GetComponent<NutritiousSpecialItem>() != null)
        {
            // An all-zero colour counts as not set, so items left at the default fall through to
            // sprite sampling.
            if (m_Item.GetComponent<NutritiousSpecialItem>().m_eatEffectColor != new Color(0, 0, 0, 0))
            {
                itemColor = m_Item.GetComponent<NutritiousSpecialItem>().m_eatEffectColor;
                return;
            }
        }

        if (m_Item.GetComponent<SpriteRenderer>() != null)
        {
            // GetPixel throws on textures that are not marked readable, so unreadable sprites are
            // skipped and itemColor keeps its earlier value.
            if (m_Item.GetComponent<SpriteRenderer>().sprite.texture.isReadable == true)
            {
                Sprite s = m_Item.GetComponent<SpriteRenderer>().sprite;
                Vector2 pos = new Vector2((int)s.textureRect.x, (int)s.textureRect.y);
                Vector3 size = s.bounds.size;
                float pixelsPerUnit = s.pixelsPerUnit;

                // convert unit to pixel
                size.x *= pixelsPerUnit;
                // Bounds are in units, so multiplying by pixels per unit gives the sprite's size
                // in texture pixels.
                size.y *= pixelsPerUnit;

                // calculate half
                Vector2 center = new Vector2((int)pos.x + (int)size.x / 2, (int)pos.y + (int)size.y / 2);
                // Worked example: a sprite at texture rect (64,128) with 0.32-unit bounds and 100
                // pixels per unit is 32 pixels per side. Its centre is (80,144), so the sample is
                // taken at (77,144), three pixels left of centre.
                var spritePixels = s.texture.GetPixel((int)center.x - 3, (int)center.y);
                itemColor = spritePixels;
            }
        }

        // Runs even when the item's own sprite already gave a colour, so a readable first child
        // always decides the tint.
        if (m_Item.transform.childCount > 0)
        {
            if (m_Item.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>() != null)
            {
                if (m_Item.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sprite.texture.isReadable == true)
                {
                    Sprite s = m_Item.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sprite;
                    Vector2 pos = new Vector2((int)s.textureRect.x, (int)s.textureRect.y);
                    Vector3 size = s.bounds.size;
                    float pixelsPerUnit = s.pixelsPerUnit;

                    // convert unit to pixel
                    size.x *= pixelsPerUnit;
                    size.y *= pixelsPerUnit;

                    // calculate half
                    Vector2 center = new Vector2((int)pos.x + (int)size.x / 2, (int)pos.y + (int)size.y / 2);
                    var spritePixels = s.texture.GetPixel((int)center.x - 3, (int)center.y);
                    itemColor = spritePixels;
                }
            }
        }

        // Opaque black is treated as a failed sample; the check also matches a black left over
        // from an earlier call.
        if (itemColor == new Color(0, 0, 0, 1) && m_Item.transform.childCount > 0)
        {
            if (m_Item.transform.GetChild(0).gameObject.GetComponent<TrapItemBananaPeel>() != null)
            {
                itemColor = m_Item.transform.GetChild(0).gameObject.GetComponent<TrapItemBananaPeel>().m_eatEffectColor;
            }
        }

    }

    /// <summary>
    /// A null character leaves itemColor as it was.
    /// </summary>
    public void ColorInFX2(Character m_char)
    {
        if (m_char != null)
        {
            itemColor = m_char.Components.ColorReplacer.eatFXColor;
        }
    }
}
