// The floor sign of Dungeon 3's generated hubs (the Decoration of its gate, SegmentConfiguration.m_hubGateElements):
// - the floor number (a SpriteRandomizer): RoomGenerator skips its random sprite, colours it for the segment and shows the
//   sprite of the floor's number (one per number, "Floor N", and again for the sign seen from the left, "Floor N mirrored");
// - a pillar behind it, a PivotParallaxElement: once near the player it stands off its pivot by a fifth of the main
//   camera's distance from it, the other way, and then follows the camera's moves (its ParallaxCamera_NoCorgi,
//   Prefabs.Managers) a fifth of the way, the other way.
// Neither draws a random number, so Dungeon 3's rooms stay as they are (tests walk them). Blank art.
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The floor sign holds a number for each floor up to the tower's top (RoomGenerator.TotalFloorCount: 14).</summary>
        const int c_floorNumbers = 16;

        /// <summary>
        /// Each hub gate element gets a floor number and a back pillar, both attached under the
        /// first Decoration found among the element's children.
        /// </summary>
        static void AddFloorSign(SegmentConfiguration config)
        {
            foreach (WeightedElement<LevelElement> gate in config.HubGateElements)
            {
                Transform sign = gate.Element.GetComponentInChildren<Decoration>().transform;
                FloorNumber(sign);
                BackPillar(sign);
            }
        }

        /// <summary>The floor sign's number: a sprite for each number, seen from either side.</summary>
        static void FloorNumber(Transform sign)
        {
            SpriteRandomizer number = KitArt.SpriteChild("FloorNumber", sign, new Vector2(0.5f, 0.5f)).gameObject.AddComponent<SpriteRandomizer>();
            // There are two sprites per number: for example, indexes 0 to 15 are "Floor 0" to
            // "Floor 15", and indexes 16 to 31 are their mirrored forms.
            var sprites = new Sprite[2 * c_floorNumbers];
            for (int i = 0; i < sprites.Length; i++)
            {
                // Every sprite is cut from the blank texture with a centred pivot at 4 pixels per
                // unit; the only thing that tells the sprites apart is their name.
                sprites[i] = Sprite.Create(KitArt.Blank.texture, KitArt.Blank.rect, new Vector2(0.5f, 0.5f), 4f);
                // i % 16 gives the number, and i ≥ 16 marks the mirrored form: for example, i = 17
                // is named "Floor 1 mirrored".
                sprites[i].name = "Floor " + (i % c_floorNumbers) + (i < c_floorNumbers ? "" : " mirrored");
            }
            number.SpriteOptions = sprites;
            // The number takes the primary colour, which is what RoomGenerator tints for the
            // segment.
            number.CurrentColor = SpriteRandomizer.ColorChoice.Primary;
        }

        /// <summary>A pillar behind the floor sign, its pivot where it stands, that moves a fifth of the camera's way, the other way.</summary>
        static void BackPillar(Transform sign)
        {
            // Placed 2 units right of and 2 units above the sign, at z = 5, behind it.
            var place = new Vector3(2f, 2f, 5f);
            SpriteRenderer pillar = KitArt.SpriteChild("BackPillar", sign, new Vector2(1f, 8f), place);
            pillar.color = new Color(0.1f, 0.1f, 0.1f);
            PivotParallaxElement parallax = pillar.gameObject.AddComponent<PivotParallaxElement>();
            // 0.2 is the fifth of the camera's horizontal movement; a vertical speed of 0 means
            // the pillar never follows the camera up or down.
            Kit.Set(parallax, "m_horizontalSpeed", 0.2f);
            Kit.Set(parallax, "m_verticalSpeed", 0f);
            // The pivot is another child of the sign at the pillar's starting spot, not a child of
            // the pillar, so it stays put while the pillar moves around it.
            Kit.Set(parallax, "m_pivot", KitArt.Child("BackPillarPivot", sign, place));
        }
    }
}
