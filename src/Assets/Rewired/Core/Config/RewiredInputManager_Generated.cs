/*
 * Holds fixed integer IDs for input layouts, layout manager rule sets, input categories and input
 * actions, grouped into nested static classes so code can name them instead of using raw numbers.
 * All values are const, so callers compile the numbers in and must be rebuilt whenever an ID here
 * changes. Each action ID carries an ActionIdFieldInfo attribute that names its category and
 * friendly name as strings.
 */
using UnityEngine;

namespace RewiredConsts {
    /// <summary>
    /// Layout IDs are counted per controller type: 0 is Default in every nested class, so a layout
    /// number only has meaning together with its controller type.
    /// </summary>
    public static class InputLayouts {
        public static class CustomController {
            public const int Default = 0;
        }
        public static class Joystick {
            public const int Default = 0;
        }
        public static class Keyboard {
            public const int Default = 0;
            /// <summary>
            /// Keyboard and Mouse both use 1 for KeyMouse and 2 for KeyOnly, so matching layouts on
            /// the two devices share one number.
            /// </summary>
            public const int KeyMouse = 1;
            public const int KeyOnly = 2;
        }
        public static class Mouse {
            public const int Default = 0;
            public const int KeyMouse = 1;
            public const int KeyOnly = 2;
        }
    }

    /// <summary>
    /// Rule set IDs have their own numbering: EnableKeyboardOnly is 0 while the KeyOnly layout is
    /// 2, so these must not be swapped with layout IDs.
    /// </summary>
    public static class LayoutManagerRuleSet {
        public const int EnableKeyboardOnly = 0;
        public const int EnableKeyboardMouse = 1;
    }

    /// <summary>
    /// No action below names Default (0); the attributes give categories as the strings "Menu" and
    /// "InGame", not as these numbers.
    /// </summary>
    public static class InputCategories {
        public const int Default = 0;
        public const int Menu = 1;
        public const int InGame = 2;
    }

    /// <summary>
    /// Action IDs skip 4, 5 and 12 and go up to 23, so they cannot serve as dense indexes into an
    /// array sized by the number of actions.
    /// </summary>
    public static class InputActions {
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Submit")]
        public const int Submit = 0;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Cancel")]
        public const int Cancel = 1;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "MoveLeft")]
        public const int MoveLeft = 2;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "Jump")]
        public const int Jump = 3;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "Attack")]
        public const int Attack = 6;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "Throw")]
        public const int Throw = 7;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "PickUp")]
        public const int PickUp = 8;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "Use")]
        public const int Use = 9;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "Swap")]
        public const int Swap = 10;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "Talk")]
        public const int Talk = 11;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "FirstOption")]
        public const int FirstOption = 13;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "SecondOption")]
        public const int SecondOption = 14;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "ThirdOption")]
        public const int ThirdOption = 15;
        /// <summary>
        /// OpenMenu is in the Menu category even though its number follows the in-game option
        /// actions.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Menu", friendlyName = "OpenMenu")]
        public const int OpenMenu = 16;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Up")]
        public const int Up = 17;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Right")]
        public const int Right = 18;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Down")]
        public const int Down = 19;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Left")]
        public const int Left = 20;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "UpModifier")]
        public const int UpModifier = 21;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "DownModifier")]
        public const int DownModifier = 22;
        /// <summary>
        /// MoveRight is 23 and MoveLeft is 2, so neither ID can be worked out from the other.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "InGame", friendlyName = "MoveRight")]
        public const int MoveRight = 23;
    }
}
