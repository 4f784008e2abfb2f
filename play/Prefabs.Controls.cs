// The key rebinding of the game scenes: Rewired's default maps (what the Rewired editor data holds: the InGame category's
// keyboard layouts KeyMouse and KeyOnly and the joystick's Default layout), and the pause menu's way to the controls
// panel (the settings button opens the settings panel, its controls button the controls panel, as the inspector wires
// them) with one rebind button per action (ButtonHandler with its InputMapperButtonSettings: the action, its key's name
// and sprite; its click calls RewiredInputHandler.SetInputFor) and the reset button (ResetController); the settings
// panel's controls button and options in a column (Up/Down).
using LuckyTower.UI;
using Rewired;
using RewiredConsts;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.U2D.Animation;
using UnityEngine.UI;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>Rewired's default maps of the InGame category: a key (both keyboard layouts) and a pad element per action.</summary>
        static void RewiredDefaultMaps()
        {
            // All three maps share the InGame category and differ only in controller type and
            // layout.
            const int inGame = InputCategories.InGame;
            var keyMouse = new ControllerMap(ControllerType.Keyboard, inGame, InputLayouts.Keyboard.KeyMouse);
            var keyOnly = new ControllerMap(ControllerType.Keyboard, inGame, InputLayouts.Keyboard.KeyOnly);
            var pad = new ControllerMap(ControllerType.Joystick, inGame, InputLayouts.Joystick.Default);
            // Each row fills three maps: its key goes into both keyboard layouts, and its pad
            // element with its pole goes into the joystick map.
            var bindings = new (int action, KeyCode key, ControllerElementType padType, int padElement, Pole pole)[]
            {
                (InputActions.MoveLeft, KeyCode.A, ControllerElementType.Axis, 0, Pole.Negative),
                (InputActions.MoveRight, KeyCode.D, ControllerElementType.Axis, 0, Pole.Positive),
                (InputActions.UpModifier, KeyCode.W, ControllerElementType.Axis, 1, Pole.Positive),
                (InputActions.DownModifier, KeyCode.S, ControllerElementType.Axis, 1, Pole.Negative),
                (InputActions.Jump, KeyCode.Space, ControllerElementType.Button, 0, Pole.Positive),
                (InputActions.Throw, KeyCode.K, ControllerElementType.Button, 1, Pole.Positive),
                (InputActions.Attack, KeyCode.J, ControllerElementType.Button, 2, Pole.Positive),
                (InputActions.PickUp, KeyCode.E, ControllerElementType.Button, 3, Pole.Positive),
                (InputActions.Use, KeyCode.Q, ControllerElementType.Button, 4, Pole.Positive),
                (InputActions.Swap, KeyCode.R, ControllerElementType.Button, 5, Pole.Positive),
                (InputActions.Talk, KeyCode.T, ControllerElementType.Button, 6, Pole.Positive),
                (InputActions.FirstOption, KeyCode.Alpha1, ControllerElementType.Button, 7, Pole.Positive),
                (InputActions.SecondOption, KeyCode.Alpha2, ControllerElementType.Button, 8, Pole.Positive),
                (InputActions.ThirdOption, KeyCode.Alpha3, ControllerElementType.Button, 9, Pole.Positive),
            };
            foreach (var b in bindings)
            {
                foreach (ControllerMap keyboard in new[] { keyMouse, keyOnly })
                {
                    // A keyboard element's id is the KeyCode's int value. It is always a button on
                    // the positive range with a positive pole, whatever the pad does for the same
                    // action. For example, MoveLeft is A, positive, in both keyboard maps.
                    keyboard.CreateElementMap(new ElementAssignment(ControllerType.Keyboard, ControllerElementType.Button, (int)b.key,
                        AxisRange.Positive, b.key, ModifierKeyFlags.None, b.action, Pole.Positive, false));
                }
                // Buttons always use the positive range, and axes follow their pole. MoveLeft
                // (axis 0, Negative) and DownModifier (axis 1, Negative) get AxisRange.Negative,
                // MoveRight and UpModifier get Positive, and Jump, a button, gets Positive.
                AxisRange range = b.padType == ControllerElementType.Button ? AxisRange.Positive : b.pole == Pole.Positive ? AxisRange.Positive : AxisRange.Negative;
                // The pad's assignments carry KeyCode.None, since they are not keys.
                pad.CreateElementMap(new ElementAssignment(ControllerType.Joystick, b.padType, b.padElement, range, KeyCode.None,
                    ModifierKeyFlags.None, b.action, b.pole, false));
            }
            // The maps are registered as defaults only after every row has been written into them.
            ReInput.mapping.SetDefaultMap(keyMouse);
            ReInput.mapping.SetDefaultMap(keyOnly);
            ReInput.mapping.SetDefaultMap(pad);
        }

        /// <summary>The pause menu's settings button and the settings panel's controls button (ButtonHandlers that open their
        /// panel and select its first element), the controls panel's rebind buttons and its reset button.</summary>
        static void ControlsPanel(UIManager ui, RewiredInputHandler input)
        {
            // The rebind and reset buttons are made as children of the input handler's object,
            // which serves as the controls panel.
            GameObject control = input.gameObject;
            GameObject buttons = (GameObject)Kit.Get(ui, "m_buttonPanel");
            GameObject settings = (GameObject)Kit.Get(ui, "m_settingsPanel");
            // The pause menu opens with its resume button selected.
            Kit.Set((UnityEngine.EventSystems.EventSystem)Kit.Get(ui, "m_eventSystem"), "m_FirstSelected", Kit.Get(ui, "m_resumeButton"));

            GlyphLibrary(control);   // Prefabs.Glyphs.cs
            // The reset button is made first and heads the column.
            Button reset = Scenes.MenuButton("ResetButton", control.transform, false);
            UnityEventTools.AddPersistentListener(reset.onClick, input.ResetController);
            var rebinds = new System.Collections.Generic.List<Selectable> { reset };
            // Enum.GetValues returns the values in ascending order, so the buttons follow the enum
            // values. Each name is the value's name plus "Button".
            foreach (RewiredInputHandler.ButtonMapperActions action in System.Enum.GetValues(typeof(RewiredInputHandler.ButtonMapperActions)))
            {
                Button button = Scenes.MenuButton(action + "Button", control.transform, false);
                button.gameObject.AddComponent<Image>();
                SpriteRenderer key = KitArt.SpriteChild("Key", button.transform, Vector2.one * 0.5f);
                key.gameObject.AddComponent<SpriteResolver>();
                key.gameObject.AddComponent<Image>();
                var mapper = new InputMapperButtonSettings();
                // m_inputId is the very enum value that the button rebinds.
                Kit.Set(mapper, "m_inputId", action);
                Kit.Set(mapper, "m_buttonName", KitArt.Child("Text", button.transform).gameObject.AddComponent<TextMeshProUGUI>());
                Kit.Set(mapper, "m_buttonSprite", key.gameObject.AddComponent<UISetter>());
                Kit.Set(mapper, "m_errorColor", Color.red);
                // OnClick is a fresh UnityEvent<InputMapperButtonSettings>. The persistent
                // SetInputFor call receives the settings passed when the event is invoked.
                mapper.OnClick = new UnityEngine.Events.UnityEvent<InputMapperButtonSettings>();
                UnityEventTools.AddPersistentListener(mapper.OnClick, input.SetInputFor);
                ButtonHandler handler = button.gameObject.AddComponent<ButtonHandler>();
                // This flag marks the handler as a rebind button. The handlers OpensPanel adds
                // leave it unset.
                Kit.Set(handler, "m_isInputMapButtonField", true);
                Kit.Set(handler, "m_settings", mapper);
                rebinds.Add(button);
            }
            Column(rebinds);   // the reset button, then the actions
            // Index 1 is the first action's button, skipping the reset button at 0. It needs at
            // least one ButtonMapperActions value, or the index is out of range.
            Selectable first = rebinds[1];

            // The controls button is made under the settings panel.
            Button controls = Scenes.MenuButton("ControlsButton", settings.transform, false);
            // The controls button hides the settings panel, shows the controls panel and selects
            // the first action's button.
            OpensPanel(controls, settings, control, first);
            // The pause menu's settings button hides the button panel, shows the settings panel
            // and selects the controls button.
            OpensPanel((Button)Kit.Get(ui, "m_settingsButton"), buttons, settings, controls);
            // The settings panel: the controls button, then the options below it (Up/Down).
            var options = new System.Collections.Generic.List<Selectable> { controls };
            // Passing true includes inactive children. The controls button is itself a child of
            // the settings panel, so it is filtered out to keep it from appearing twice.
            options.AddRange(System.Array.FindAll(settings.GetComponentsInChildren<Selectable>(true), s => s != controls));
            Column(options);
        }

        /// <summary>Up/Down navigation down a column of selectables, in their order.</summary>
        static void Column(System.Collections.Generic.List<Selectable> column)
        {
            // There is no wrap: the first element gets no Up and the last no Down. With three
            // elements, 0 goes down to 1, 1 goes up to 0 and down to 2, and 2 goes up to 1.
            for (int i = 0; i < column.Count; i++)
            {
                Scenes.Navigate(column[i], up: i > 0 ? column[i - 1] : null, down: i + 1 < column.Count ? column[i + 1] : null);
            }
        }

        /// <summary>A button (with its ButtonHandler) that hides its panel, shows the next and selects the element there.</summary>
        static void OpensPanel(Button button, GameObject from, GameObject to, Selectable select)
        {
            // The persistent calls run in the order they were added, so the old panel is hidden
            // before the new one is shown.
            UnityEventTools.AddBoolPersistentListener(button.onClick, from.SetActive, false);
            UnityEventTools.AddBoolPersistentListener(button.onClick, to.SetActive, true);
            ButtonHandler handler = button.gameObject.AddComponent<ButtonHandler>();
            // The handler gets a blank InputMapperButtonSettings, with no action or text set.
            Kit.Set(handler, "m_settings", new InputMapperButtonSettings());
            Kit.Set(handler, "m_selectOnClick", select);
        }
    }
}
