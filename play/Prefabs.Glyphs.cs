// The key glyphs' sprite library (a SpriteLibraryAsset, blank art): the categories that RewiredInputHandler names for the
// sprite of an action's binding ("Keyboard", "XBox", "Playstation", "Default Joystick"), each with the labels it reads
// there (the keyboard's Normal and Function keys, its special keys and mouse buttons; the pads' elements, by Rewired's
// element names; a generic joystick's Button and Button Menu), and "None" for an action left without a binding. A
// SpriteLibrary with it sits above the HUD's key glyphs (HUDButtonSetter) and the controls panel's keys (UISetter).
using System.Collections.Generic;
using LuckyTower.UI;
using UnityEngine;
using UnityEngine.U2D.Animation;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>
        /// Built on first use and kept for the rest of the session.
        /// </summary>
        static SpriteLibraryAsset s_glyphs;

        /// <summary>Puts a SpriteLibrary with the key glyphs on the object: the resolvers at and below it find their sprites there.</summary>
        static void GlyphLibrary(GameObject at)
        {
            Kit.Set(at.AddComponent<SpriteLibrary>(), "m_SpriteLibraryAsset", GlyphsAsset());
        }

        static SpriteLibraryAsset GlyphsAsset()
        {
            // Every SpriteLibrary built later shares this one asset, so its sprites are made only
            // once.
            if (s_glyphs != null) return s_glyphs;
            s_glyphs = Kit.Asset<SpriteLibraryAsset>("InputGlyphs");
            var keyboard = new List<string> { "Normal", "Function", "Left Mouse Button", "Right Mouse Button", "Mouse Button", "Mouse Button 3" };
            // The special keys' labels are their enum names, as ToString gives them.
            keyboard.AddRange(RewiredInputHandler.SpecialKeyboardKeys.ConvertAll(key => key.ToString()));
            // The stick and D-pad labels are shared: each pad category copies them, then its
            // initializer appends that pad's own face, shoulder and menu buttons.
            string[] pad = { "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "Left Stick Button", "Right Stick Button",
                "D-Pad Up", "D-Pad Right", "D-Pad Down", "D-Pad Left" };
            var categories = new Dictionary<string, IEnumerable<string>>
            {
                { "Keyboard", keyboard },
                { "XBox", new List<string>(pad) { "A", "B", "X", "Y", "Left Shoulder", "Right Shoulder", "Left Trigger", "Right Trigger", "Back", "Start" } },
                { "Playstation", new List<string>(pad) { "Cross", "Circle", "Square", "Triangle", "L1", "R1", "L2", "R2", "Share", "Options" } },
                { "Default Joystick", new[] { "Button", "Button Menu" } },
                { "None", new[] { "None" } },
            };
            foreach (var category in categories)
            {
                foreach (string label in category.Value)
                {
                    // A separate sprite for every label, all from the blank texture, pivoted at
                    // the centre, 4 pixels to a unit.
                    Sprite sprite = Sprite.Create(KitArt.Blank.texture, KitArt.Blank.rect, new Vector2(0.5f, 0.5f), 4f);
                    // Named after the category and label, e.g. XBox/A.
                    sprite.name = category.Key + "/" + label;
                    s_glyphs.AddCategoryLabel(sprite, category.Key, label);
                }
            }
            return s_glyphs;
        }
    }
}
