// The look of Dungeon 2 to 4's rooms, parts that draw no random number (Dungeon 1's layout stays as it is):
// - the floor number on the generated hub's floor sign (a SpriteRandomizer under the gate's Decoration): RoomGenerator
//   skips its random sprite, colours it for the segment and shows the floor's sprite (one blank per floor, twice over
//   for the sign seen from the left);
// - a backdrop behind each ledge, a PivotParallaxElement that follows the main camera's moves (its ParallaxCamera_NoCorgi,
//   Prefabs.Managers) slowly and the other way.
// The torches stand on the ledges and in the lights-out room (Prefabs.LightsOut); the trek particles under every
// character (Prefabs.Characters); the wobble mask in the data library (Prefabs.HeadRooms). Blank art.
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        static void AddBackdrop(SegmentConfiguration config)
        {
            foreach (WeightedElement<LevelElement> gate in config.HubGateElements) FloorNumber(gate.Element.GetComponentInChildren<Decoration>().transform);
            foreach (WeightedElement<LevelElement> regular in config.RegularElements)
                if (regular.Element.name == "Ledge") ParallaxBackdrop(regular.Element.transform);
        }

        /// <summary>The floor sign's number: a sprite for each of the tower's floors, seen from either side.</summary>
        static void FloorNumber(Transform sign)
        {
            SpriteRandomizer number = KitArt.SpriteChild("FloorNumber", sign, new Vector2(0.5f, 0.5f)).gameObject.AddComponent<SpriteRandomizer>();
            var sprites = new Sprite[16];
            for (int i = 0; i < sprites.Length; i++) sprites[i] = KitArt.Blank;
            number.SpriteOptions = sprites;
            number.CurrentColor = SpriteRandomizer.ColorChoice.Primary;
        }

        /// <summary>A pillar in the back of the ledge that moves a tenth of the camera's way, the other way.</summary>
        static void ParallaxBackdrop(Transform ledge)
        {
            SpriteRenderer pillar = KitArt.SpriteChild("BackdropPillar", ledge, new Vector2(1f, 6f), new Vector3(0f, 3f, 5f));
            pillar.color = new Color(0.2f, 0.2f, 0.2f);
            PivotParallaxElement parallax = pillar.gameObject.AddComponent<PivotParallaxElement>();
            Kit.Set(parallax, "m_horizontalSpeed", 0.1f);
            Kit.Set(parallax, "m_verticalSpeed", 0.05f);
        }
    }
}
