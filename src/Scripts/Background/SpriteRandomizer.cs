/*
 * On Start, unless SkipSprite is set, picks a random sprite for the SpriteRenderer, tints it from
 * the game's color library, and then removes itself. The sprite comes from spriteOptions or, in
 * segment mode, from the collection at the segment's index in m_segmentGraphics, and the same
 * index selects the color entry. The index comes from the enclosing Room's segment or from
 * SegmentManager, and the game-wide segment override and the balcony/cave override can replace it.
 */
using UnityEngine;
using System.Collections.Generic;
using LuckyTower.Utilities;
using System;
using LuckyTower;
using static LuckyTower.SegmentManager;
using LuckyTower.RoomGeneration;
using LuckyTower.LevelLayers;

/// <summary>
/// Assigns a random sprite on Start().
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class SpriteRandomizer : MonoBehaviour
{
    /// <summary>
    /// Only its position in m_segmentGraphics matters, because lookups use the index.
    /// </summary>
    [Serializable] protected struct SpriteCollection
    {
        [SerializeField, Tooltip(tooltip: "This does nothing and is only for easier reading.")] private SegmentManager.TowerSegment m_segment; 
        [SerializeField] private Sprite[] m_sprites;
        
        public Sprite[] Sprites { get => m_sprites; set => m_sprites = value; }
    }

    /// <summary>
    /// Each value other than None selects one color field from the segment's entry in the color
    /// library.
    /// </summary>
    public enum ColorChoice { None, Primary, Secondary, Platform, Sidewall, Outline, Steel, Wood, TrueSteel, TrueSteel2, Stones, Invisible, Shade, TrueSteel3}
    [SerializeField] private bool m_skipSprite = false;
    [SerializeField] private bool m_skipColor = false;
    
    [Header("Regular")]
    [SerializeField] private Sprite[] spriteOptions;
    [SerializeField] private bool m_useLayerColor = false;
    [SerializeField] private ColorChoice m_colorChoice = ColorChoice.None;
    [SerializeField] private ColorChoice m_colorSecondLayer = ColorChoice.None; // only relevant if we m_useLayerColor
    
    [Header("Segment Sensitive")]
    [SerializeField] private bool m_useSegment = false;
    /// <summary>
    /// Indexed by the segment number worked out in SetRandomSprite (0 to 6 as mapped there), so the
    /// entries must follow that order.
    /// </summary>
    [SerializeField] private List<SpriteCollection> m_segmentGraphics;

    private int m_spriteNumber;

    /// <summary>
    /// Setting clamps the value to a valid index and shows that sprite at once: 7 with three
    /// options becomes 2, and -1 becomes 0.
    /// </summary>
    public int SpriteNumber
    {
        get => m_spriteNumber;

        set
        {
            m_spriteNumber = Mathf.Clamp(value: value, 0, spriteOptions.Length - 1);

            GetComponent<SpriteRenderer>().sprite = spriteOptions[m_spriteNumber];
        }
    }

    /// <summary>
    /// The number of sprite options in this object.
    /// </summary>
    public int SpriteCount
    {
        get => spriteOptions.Length;
    }

    /// <summary>
    /// The array of all sprite options.
    /// </summary>
    public Sprite[] SpriteOptions
    {
        get => spriteOptions;
        set => spriteOptions = value;
    }

    /// <summary>
    /// If <c>SpriteRandomizer</c> should set up a random sprite when <c>Start()</c> is called.
    /// </summary>
    public bool SkipSprite
    {
        get => m_skipSprite;
        set => m_skipSprite = value;
    }

    public ColorChoice CurrentColor { get => m_colorChoice; set => m_colorChoice = value; }

    /// <summary>
    /// With SkipSprite set, neither sprite nor color is applied here and the component stays on the
    /// object.
    /// </summary>
    private void Start()
    {
        if (!m_skipSprite)
        {
            SetRandomSprite();
            return;
        }

        return;
    }

    /// <summary>
    /// Sets a random sprite from <c>spriteOptions</c>. 
    /// </summary>
    public void SetRandomSprite()
    {
        // Starts from the flat sprite list; segment mode replaces it only when m_segmentGraphics
        // has entries.
        Sprite[] temp = spriteOptions;

        SpriteRenderer renderer = GetComponent<SpriteRenderer>();

        // Default index when neither a room nor SegmentManager supplies one. It also drives
        // coloring even when segment mode is off.
        int segmentID = 0;
        
        // find out what room we are in
        var parent = GetComponentInParent<Room>(); 
        // A segment value not listed in the switch leaves the index at 0.
        if (m_useSegment && parent != null)
        {
            var ts = parent.TowerSegment;
            // convert towersegment enum to int
            // DO NOT CHANGE ORDER PROJECT WIDE
            switch (ts)
            {
                case TowerSegment.DungeonOne:
                    segmentID = 0; break;
                case TowerSegment.DungeonTwo:
                    segmentID = 1; break;
                case TowerSegment.DungeonThree:
                    segmentID = 2; break;
                case TowerSegment.DungeonFour:
                    segmentID = 3; break;
                // DO NOT USE Tavern=4!!!
                case TowerSegment.Exit:
                    segmentID = 4; break;
                case TowerSegment.Cave:
                    segmentID = 5; break;
                case TowerSegment.Balcony:
                    segmentID = 6; break;
            }
        }
        else
        {
            // fallback: just use the id of the level we are in 
            if (SegmentManager.Instance)
            {
                segmentID = SegmentManager.Instance.GetSpriteRandomizerID();
            }
        }

        // handling if a segment is overriden
        if ((int)GameManager.Instance.OverrideSegment != 0)
        {
            // use overriden segment
            segmentID = (int)GameManager.Instance.OverrideSegment;
            // convert indices from SegmentMaterialLibrary to SpriteRandomizer (ignoring tavern)
            segmentID -= segmentID > 3 ? 2 : 1; 
        }

        // The game-wide override has already been applied here: a nonzero override value is
        // shifted down by 1, or by 2 when above 3, so 2 becomes 1, 4 becomes 2 and 5 becomes 3.
        if (m_useSegment)
        {
            // An index past the end falls back to the last collection. With an empty list the
            // index stays as is and the flat list is used below.
            if (segmentID >= m_segmentGraphics.Count && m_segmentGraphics.Count != 0)
            {
                // shouldn't happen
                segmentID = m_segmentGraphics.Count - 1;
            }
            
            // opening a window to a cave in the balcony.
            if (SegmentManager.Instance && SegmentManager.Instance.OverrideSegmentTwo)
            {
                // override sprites so the cave doesnt look like a balcony
                if (SegmentManager.Instance.GetSpriteRandomizerID() == 1) // if in balcony
                {
                    segmentID = 2; // set to cave
                }
                
            }
            // Checking Count keeps an empty list from being indexed.
            if (m_segmentGraphics.Count > 0)
            {
                // if there are sprites available fetch the right segment's collection
                temp = m_segmentGraphics[segmentID].Sprites;
            }
        }
        
        // select a random sprite from the sprite collection
        if (temp.Length != 0)
        {
            // The int overload excludes the upper bound, so rand lies in 0 to Length-1. An empty
            // list leaves the current sprite in place.
            int rand = UnityEngine.Random.Range(0, temp.Length);
            renderer.sprite = temp[rand];
        }

        // Coloring uses the same segment index as the sprite, after the overrides above.
        if (!m_skipColor) SetColor(segmentID);

        // Removes only this component, not the GameObject, so randomizing happens once; a call to
        // SetRandomSprite from elsewhere also removes it.
        Destroy(this);
    }

    /// <summary>
    /// Sets sprite color for a level specified by its ID.
    /// </summary>
    /// <param name="id"> Index of a target level. </param>
    public void SetColor(int id)
    {
        SpriteRenderer renderer = GetComponent<SpriteRenderer>();

        // The alternate color applies only when layer coloring is on and the object's own layer,
        // found from its position, is above 0.
        bool secondLayer = m_useLayerColor && LayerManager.GetOwnLayerWithPosition(gameObject: gameObject) > 0;

        // Indices past the end of the library fall back to its last segment entry.
        if (id >= GameManager.Instance.ColorLibrary.Segments.Length)
        {
            id = GameManager.Instance.ColorLibrary.Segments.Length - 1;
        }

        // opening a window to a cave in the balcony.
        if (SegmentManager.Instance && SegmentManager.Instance.OverrideSegmentTwo)
        {
            // override sprites so the cave doesnt look like a balcony
            if (SegmentManager.Instance.GetSpriteRandomizerID() == 1) // if in balcony
            {
                id = 2; // set to cave
            }
        }
        
        // A second-layer object with m_colorSecondLayer set to Wood gets WoodColor, whatever
        // m_colorChoice says.
        switch (secondLayer ? m_colorSecondLayer : m_colorChoice)
        {
            // Returns without touching the renderer, so it keeps the color it already has.
            case ColorChoice.None:
                return;
            case ColorChoice.Primary:
                renderer.color = GameManager.Instance.ColorLibrary.Segments[id].MainColor;
                break;
            case ColorChoice.Secondary:
                renderer.color = GameManager.Instance.ColorLibrary.Segments[id].SecondaryColor;
                break;
            case ColorChoice.Platform:
                renderer.color = GameManager.Instance.ColorLibrary.Segments[id].PlatformColor;
                break;
            case ColorChoice.Sidewall:
                renderer.color = GameManager.Instance.ColorLibrary.Segments[id].SidewallColor;
                break;
            case ColorChoice.Outline:
                renderer.color = GameManager.Instance.ColorLibrary.Segments[id].OutlineColor;
                break;
            case ColorChoice.Steel:
                renderer.color = GameManager.Instance.ColorLibrary.Segments[id].SteelColor;
                break;
            case ColorChoice.Wood:
                renderer.color = GameManager.Instance.ColorLibrary.Segments[id].WoodColor;
                break;
            case ColorChoice.TrueSteel:
                renderer.color = GameManager.Instance.ColorLibrary.Segments[id].TrueSteelColor;
                break;
            case ColorChoice.TrueSteel2:
                renderer.color = GameManager.Instance.ColorLibrary.Segments[id].TrueSteelColor2;
                break;
            case ColorChoice.Stones:
                renderer.color = GameManager.Instance.ColorLibrary.Segments[id].StoneColor;
                break;
            case ColorChoice.Invisible:
                renderer.color = GameManager.Instance.ColorLibrary.Segments[id].InvisibleColor;
                break;
            case ColorChoice.Shade:
                renderer.color = GameManager.Instance.ColorLibrary.Segments[id].ShadeColor;
                break;
            case ColorChoice.TrueSteel3:
                renderer.color = GameManager.Instance.ColorLibrary.Segments[id].TrueSteelColor3;
                break;
        }
    }
}
