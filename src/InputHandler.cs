/*
 * Runs the controls menu. It keeps a working copy of the bindings, captures new keys while a
 * binding is being set, and writes the result back to every command. Four layouts, chosen by a
 * counter taken modulo 4, are keyboard, keyboard with mouse, XBox and PlayStation. The two
 * controller layouts share one custom preset whose key codes are converted in place between button
 * families. Each layout has a standard and a custom preset, and a custom one with InUse set is
 * preferred. Axes are stored as key codes of joysticks 7 and 8, so one KeyCode field can hold a
 * stick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using LuckyTower;
using LuckyTower.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class InputHandler: MonoBehaviour
{
    /// <summary>
    /// Every command is given the same settings. Element 0 is the one read back, by FillNewPreset
    /// and CheckForOtherDeviceInput, so the array needs at least one entry.
    /// </summary>
    [SerializeField] CommandPattern[] m_CommandPattern;
    
    /// <summary>
    /// The standard presets are what OnEnable compares loaded input against and what ResetLayout
    /// restores. The custom ones receive the player's edits and are chosen over the standard ones
    /// while InUse is set.
    /// </summary>
    [SerializeField] InputPreset m_standardKeyboardPreset;
    [SerializeField] InputPreset m_standardControllerPreset;
    [SerializeField] InputPreset m_standardKeyboardMousePreset;
    [SerializeField] InputPreset m_customKeyboardPreset;
    [SerializeField] InputPreset m_customControllerPreset;
    [SerializeField] InputPreset m_customKeyboardMousePreset;
    /// <summary>
    /// The bindings being shown and edited. Captures in Update write here, and StopInputSet and
    /// SaveCurrentLayout push this copy to the commands and to the custom preset.
    /// </summary>
    InputSettings m_newPreset;

    [Header("Layout")]
    [SerializeField] TMP_Text m_currentLayoutName;
    [SerializeField] Button m_nextLayoutButton;
    [SerializeField] Button m_previousLayoutButton;
    [SerializeField] Toggle m_invertXAxisToggle;
    [SerializeField] Toggle m_invertYAxisToggle;
    /// <summary>
    /// Which binding is being set or shown, 0 to 16, matching the Update cases. Sets 9 to 12 are
    /// left, right, up and down, and 13 to 15 are the dialogue options.
    /// </summary>
    int m_currentKeySet = 0;
    /// <summary>
    /// Counts layout switches, and only its value modulo 4 is read: 0 keyboard, 1 keyboard with
    /// mouse, 2 XBox, 3 PlayStation. A count of 6 means XBox.
    /// </summary>
    int m_currentLayoutIndex;

    [Header("Jump")]
    [SerializeField] TMP_Text m_jumpButtonText;
    [SerializeField] UISetter m_jumpButtonSprite;
    [Header("Attack")]
    [SerializeField] TMP_Text m_attackButtonText;
    [SerializeField] UISetter m_attackButtonSprite;
    [Header("Throw")]
    [SerializeField] TMP_Text m_throwButtoText;
    [SerializeField] UISetter m_throwButtonSprite;
    [Header("Pickup")]
    [SerializeField] TMP_Text m_pickupButtonText;
    [SerializeField] UISetter m_pickupButtonSprite;
    [Header("Swap")]
    [SerializeField] TMP_Text m_swapButtonText;
    [SerializeField] UISetter m_swapButtonSprite;
    [Header("Use")]
    [SerializeField] TMP_Text m_equipButtonText;
    [SerializeField] UISetter m_useButtonSprite;
    [Header("Talk")]
    [SerializeField] TMP_Text m_talkButtonText;
    [SerializeField] UISetter m_talkButtonSprite;
    [SerializeField] TMP_Text m_menuButtonText;
    [SerializeField] UISetter m_menuButtonSprite;
    [Header("Enter Door")]
    [SerializeField] TMP_Text m_enterDoorButtonText;
    [SerializeField] UISetter m_enterDoorButtonSprite;
    [Header("Left")]
    [SerializeField] TMP_Text m_leftButtonText;
    [SerializeField] UISetter m_leftButtonSprite;
    [Header("Right")]
    [SerializeField] TMP_Text m_rightButtonText;
    [SerializeField] UISetter m_rightButtonSprite;
    [Header("Up")]
    [SerializeField] TMP_Text m_upButtonText;
    [SerializeField] UISetter m_upButtonSprite;
    [Header("Down")]
    [SerializeField] TMP_Text m_downButtonText;
    [SerializeField] UISetter m_downButtonSprite;
    [Header("Dialogue Option 1")]
    [SerializeField] TMP_Text m_dialogueOption1Text;
    [SerializeField] UISetter m_dialogueOption1Sprite;
    [Header("Dialogue Option 2")]
    [SerializeField] TMP_Text m_dialogueOption2Text;
    [SerializeField] UISetter m_dialogueOption2Sprite;
    [Header("Dialogue Option 3")]
    [SerializeField] TMP_Text m_dialogueOption3Text;
    [SerializeField] UISetter m_dialogueOption3Sprite;

    string m_category;
    string m_label;
    string m_buttonName;
    ControllerMapLayoutManager.RuleSet keyMouseRules;
    ControllerMapLayoutManager.RuleSet keyOnlyRules;

    /// <summary>
    /// -1 while no button is selected. Update compares it with m_currentKeySet to end setting on a
    /// click elsewhere.
    /// </summary>
    int m_currentButtonSelected = -1;
    /// <summary>
    /// True while the next press is captured into the binding at m_currentKeySet. StopInputSet
    /// clears it, and WaitForSubmit sets it.
    /// </summary>
    bool m_setButton = false;
    public bool SettingMode => m_setButton;
    public Color SelectColor = new Color32(128, 255, 128, 255);

    /// <summary>
    /// Unity's any-joystick button codes. CheckKey can skip them, and CheckForOtherDeviceInput
    /// takes them as a sign of controller input.
    /// </summary>
    public static List<KeyCode> AnyJoystickKeys = new List<KeyCode> { KeyCode.JoystickButton0, KeyCode.JoystickButton1, KeyCode.JoystickButton2, KeyCode.JoystickButton3,
    KeyCode.JoystickButton4, KeyCode.JoystickButton5, KeyCode.JoystickButton6, KeyCode.JoystickButton7, KeyCode.JoystickButton8, KeyCode.JoystickButton9,
    KeyCode.JoystickButton10, KeyCode.JoystickButton11, KeyCode.JoystickButton12, KeyCode.JoystickButton13, KeyCode.JoystickButton14, KeyCode.JoystickButton15,
    KeyCode.JoystickButton16, KeyCode.JoystickButton17, KeyCode.JoystickButton18, KeyCode.JoystickButton19};

    /// <summary>
    /// Lets an axis live in a KeyCode field: each joystick 8 or 7 button code here names one of the
    /// 28 Player1 axes. A binding holding one of these codes is read with Input.GetAxisRaw, and the
    /// Key's Direction holds the sign that counts.
    /// </summary>
    public static Dictionary<KeyCode, string> AxesJoystickKeys = new Dictionary<KeyCode, string> {   {KeyCode.Joystick8Button0, "Player1_Axis1"}, {KeyCode.Joystick8Button1, "Player1_Axis2"},
                                                                                                    {KeyCode.Joystick8Button2, "Player1_Axis3"}, {KeyCode.Joystick8Button3, "Player1_Axis4"},
                                                                                                    {KeyCode.Joystick8Button4, "Player1_Axis5"}, {KeyCode.Joystick8Button5, "Player1_Axis6"},
                                                                                                    {KeyCode.Joystick8Button6, "Player1_Axis7"}, {KeyCode.Joystick8Button7, "Player1_Axis8"},
                                                                                                    {KeyCode.Joystick8Button8, "Player1_Axis9"}, {KeyCode.Joystick8Button9, "Player1_Axis10"},
                                                                                                    {KeyCode.Joystick8Button10, "Player1_Axis11"}, {KeyCode.Joystick8Button11, "Player1_Axis12"},
                                                                                                    {KeyCode.Joystick8Button12, "Player1_Axis13"}, {KeyCode.Joystick8Button13, "Player1_Axis14"},
                                                                                                    {KeyCode.Joystick8Button14, "Player1_Axis15"}, {KeyCode.Joystick8Button15, "Player1_Axis16"},
                                                                                                    {KeyCode.Joystick8Button16, "Player1_Axis17"}, {KeyCode.Joystick8Button17, "Player1_Axis18"},
                                                                                                    {KeyCode.Joystick8Button18, "Player1_Axis19"}, {KeyCode.Joystick8Button19, "Player1_Axis20"},
                                                                                                    {KeyCode.Joystick7Button0, "Player1_Axis21"}, {KeyCode.Joystick7Button1, "Player1_Axis22"},
                                                                                                    {KeyCode.Joystick7Button2, "Player1_Axis23"}, {KeyCode.Joystick7Button3, "Player1_Axis24"},
                                                                                                    {KeyCode.Joystick7Button4, "Player1_Axis25"}, {KeyCode.Joystick7Button5, "Player1_Axis26"},
                                                                                                    {KeyCode.Joystick7Button6, "Player1_Axis27"}, {KeyCode.Joystick7Button7, "Player1_Axis28"}};

    /// <summary>
    /// Keys shown with their own KeyCode name as the label, the same way joystick buttons are,
    /// instead of a printed name.
    /// </summary>
    public static List<KeyCode> SpecialKeyboardKeys = new List<KeyCode> {   KeyCode.Return, KeyCode.Space, KeyCode.LeftShift, KeyCode.Backspace,
        KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.Mouse0, KeyCode.Mouse1, KeyCode.Mouse2};

    /// <summary>
    /// Modifier-style keys whose label is Function. Every other keyboard key outside
    /// SpecialKeyboardKeys gets Normal.
    /// </summary>
    public static List<KeyCode> FunctionKeyboardKeys = new List<KeyCode> {  KeyCode.Tab, KeyCode.CapsLock, KeyCode.LeftControl, KeyCode.LeftCommand, KeyCode.LeftAlt, KeyCode.LeftApple,
        KeyCode.LeftWindows, KeyCode.AltGr, KeyCode.RightAlt, KeyCode.RightCommand, KeyCode.RightApple, KeyCode.RightControl, KeyCode.RightWindows,
    KeyCode.RightShift};

    /// <summary>
    /// Display text for keys whose KeyCode name is not shown directly. For example, Comma shows as
    /// , and Keypad5 as NUM 5.
    /// </summary>
    public static Dictionary<KeyCode, string> KeysToStrings = new Dictionary<KeyCode, string>
    {
        {KeyCode.Comma, ","},
        {KeyCode.Period, "."},
        {KeyCode.Ampersand, "&"},
        {KeyCode.Asterisk, "*"},
        {KeyCode.At, "@"},
        {KeyCode.BackQuote, "`"},
        {KeyCode.Backslash, "''"},
        {KeyCode.Caret, "^"},
        {KeyCode.Colon, ":"},
        {KeyCode.Dollar, "$"},
        {KeyCode.End, "End"},
        {KeyCode.LeftControl, "L Ctrl"},
        {KeyCode.LeftCommand, "L Cmd"},
        {KeyCode.LeftAlt, "Alt"},
        {KeyCode.Equals, "="},
        {KeyCode.Exclaim, "!"},
        {KeyCode.Greater, ">"},
        {KeyCode.Hash, "#"},
        {KeyCode.Insert, "Ins"},
        {KeyCode.Delete, "Del"},
        {KeyCode.LeftBracket, "["},
        {KeyCode.RightBracket, "]"},
        {KeyCode.LeftCurlyBracket, "{"},
        {KeyCode.RightCurlyBracket, "}"},
        {KeyCode.LeftParen, "("},
        {KeyCode.RightParen, ")"},
        {KeyCode.Less, "<"},
        {KeyCode.LeftWindows, "Win"},
        {KeyCode.Minus, "-"},
        {KeyCode.Mouse3, "M4"},
        {KeyCode.Mouse4, "M5"},
        {KeyCode.Mouse5, "M6"},
        {KeyCode.Mouse6, "M7"},
        {KeyCode.Percent, "%"},
        {KeyCode.Pipe, "|"},
        {KeyCode.Plus, "+"},
        {KeyCode.Question, "?"},
        {KeyCode.Quote, "\'"},
        {KeyCode.Semicolon, ";"},
        {KeyCode.Slash, "/"},
        {KeyCode.Tilde, "~"},
        {KeyCode.Underscore, "_"},
        {KeyCode.PageUp, "Pg Up"},
        {KeyCode.PageDown, "Pg Dn"},
        {KeyCode.RightAlt, "Alt R"},
        {KeyCode.RightCommand, "R Cmd"},
        {KeyCode.RightControl, "R Ctrl"},
        {KeyCode.Numlock, "Num"},
        {KeyCode.Keypad0, "NUM 0"},
        {KeyCode.Keypad1, "NUM 1"},
        {KeyCode.Keypad2, "NUM 2"},
        {KeyCode.Keypad3, "NUM 3"},
        {KeyCode.Keypad4, "NUM 4"},
        {KeyCode.Keypad5, "NUM 5"},
        {KeyCode.Keypad6, "NUM 6"},
        {KeyCode.Keypad7, "NUM 7"},
        {KeyCode.Keypad8, "NUM 8"},
        {KeyCode.Keypad9, "NUM 9"},
        {KeyCode.KeypadDivide, "NUM /"},
        {KeyCode.KeypadEnter, "NUM Enter"},
        {KeyCode.KeypadEquals, "NUM ="},
        {KeyCode.KeypadMinus, "NUM -"},
        {KeyCode.KeypadMultiply, "NUM *"},
        {KeyCode.KeypadPeriod, "NUM ."},
        {KeyCode.KeypadPlus, "NUM +"},
        {KeyCode.CapsLock, "CPS LCK"}
    };

    /// <summary>
    /// Forward map from XBox to PlayStation codes, read backwards for the other direction. Its
    /// values are all distinct, so the reverse lookup finds exactly one entry. Joystick1Button0
    /// becomes Joystick1Button2 and turns back into Joystick1Button0. Codes not listed stay as they
    /// are.
    /// </summary>
    public static Dictionary<KeyCode, KeyCode> XBoxToPlaystation = new Dictionary<KeyCode, KeyCode>
    {
        {KeyCode.Joystick1Button0, KeyCode.Joystick1Button2}, {KeyCode.Joystick1Button1, KeyCode.Joystick1Button1},
        {KeyCode.Joystick1Button2, KeyCode.Joystick1Button3}, {KeyCode.Joystick1Button3, KeyCode.Joystick1Button0},
        {KeyCode.Joystick1Button4, KeyCode.Joystick1Button6}, {KeyCode.Joystick1Button5, KeyCode.Joystick1Button7},
        {KeyCode.Joystick1Button6, KeyCode.Joystick1Button8}, {KeyCode.Joystick1Button7, KeyCode.Joystick1Button9},
        {KeyCode.Joystick1Button8, KeyCode.Joystick1Button10}, {KeyCode.Joystick1Button9, KeyCode.Joystick1Button11},
        {KeyCode.Joystick8Button0, KeyCode.Joystick8Button0}, {KeyCode.Joystick8Button1, KeyCode.Joystick8Button1},
        {KeyCode.Joystick8Button3, KeyCode.Joystick8Button4}, {KeyCode.Joystick8Button4, KeyCode.Joystick8Button2},
        {KeyCode.Joystick8Button8, KeyCode.Joystick1Button4}, {KeyCode.Joystick8Button9, KeyCode.Joystick1Button5},
        {KeyCode.Joystick8Button5, KeyCode.Joystick8Button5}, {KeyCode.Joystick8Button6, KeyCode.Joystick8Button6}
    };

    /// <summary>
    /// Sets all three standard presets in use and all three custom presets out of use. Unity runs
    /// OnEnable before Start, and the coroutines OnEnable starts call SetCustomPreset, which can
    /// turn a custom flag back on afterwards.
    /// </summary>
    void Start()
    {
        m_standardControllerPreset.InUse = true;
        m_customControllerPreset.InUse = false;

        m_standardKeyboardPreset.InUse = true;
        m_customKeyboardMousePreset.InUse = false;

        m_standardKeyboardMousePreset.InUse = true;
        m_customKeyboardPreset.InUse = false;
    }

    /// <summary>
    /// The menu scene and game scenes are set up differently. In the menu scene the saved input is
    /// loaded and compared now. In any other scene the setup waits for GameManager.
    /// </summary>
    void OnEnable()
    {
        if (SceneManager.GetActiveScene().buildIndex == 1) // If is main menu scene
        {
            foreach (var comand in m_CommandPattern)
            {
                // Each command loads its saved input with the true argument, the same call
                // CheckForOtherDeviceInput makes for keyboard input, and takes it as its current
                // values.
                comand.SetValues(comand.LoadInput(true));
            }

            FillNewPreset();
            // A loaded preset is copied into a custom slot only when it differs from the standard
            // of its kind. A Keyboard preset is tested against the keyboard standard and a
            // controller preset against the controller standard. A KeyboardMouse preset fails the
            // first two tests and reaches the last.
            if (m_newPreset.IsKeyboard && m_newPreset.ControllerType == InputPreset.ControllerTypes.Keyboard && !m_standardKeyboardPreset.AreSameValues(m_newPreset))
            {
                m_customKeyboardPreset.SetPresetValues(m_newPreset);
            }
            else if (!m_newPreset.IsKeyboard && !m_standardControllerPreset.AreSameValues(m_newPreset))
            {
                m_customControllerPreset.SetPresetValues(m_newPreset);
            }
            else if (m_newPreset.IsKeyboard && m_newPreset.ControllerType == InputPreset.ControllerTypes.KeyboardMouse && !m_standardKeyboardMousePreset.AreSameValues(m_newPreset))
            {
                m_customKeyboardMousePreset.SetPresetValues(m_newPreset);
            }

            // Registering the custom preset, picking the layout and drawing the labels are put off
            // until after the next fixed update.
            StartCoroutine(WaitForUISetter());
        }
        else
        {
            StartCoroutine(WaitForGameManager());
        }

        // SwitchLayout shows the invert toggles only for the two controller layouts, so layout 0
        // starts with them hidden.
        if (m_currentLayoutIndex == 0)
        {
            m_invertXAxisToggle.gameObject.SetActive(false);
            m_invertYAxisToggle.gameObject.SetActive(false);
        }
    }

    public void SetInputFor(int buttonToSet)
    {
    }

    /// <summary>
    /// Ends key setting. The working bindings go to every command and to the custom preset of the
    /// current layout, the player reloads them, and every binding label goes back to black.
    /// </summary>
    public void StopInputSet()
    {
        foreach (var comand in m_CommandPattern)
        {
            comand.SetValues(m_newPreset);
        }

        SaveCurrentLayout();

        // The menu scene has no GameManager, so there only the stored presets change.
        if (GameManager.Instance != null)
            GameManager.Instance.Player.Utilities.UpdateInput();

        // Clearing the flag here also stops the capture branch in Update from running again for
        // this key.
        m_setButton = false;
        m_jumpButtonText.color = Color.black;
        m_attackButtonText.color = Color.black;
        m_throwButtoText.color = Color.black;
        m_pickupButtonText.color = Color.black;
        m_swapButtonText.color = Color.black;
        m_equipButtonText.color = Color.black;
        m_talkButtonText.color = Color.black;
        m_enterDoorButtonText.color = Color.black;
        m_leftButtonText.color = Color.black;
        m_rightButtonText.color = Color.black;
        m_upButtonText.color = Color.black;
        m_downButtonText.color = Color.black;
        m_dialogueOption1Text.color = Color.black;
        m_dialogueOption2Text.color = Color.black;
        m_dialogueOption3Text.color = Color.black;
        m_menuButtonText.color = Color.black;

        // The EventSystem is re-enabled one frame later, after this frame's input has been read.
        StartCoroutine(WaitForEventSystem());
    }

    /// <summary>
    /// Stores the working bindings as the custom preset of the current layout and makes every
    /// command use it. With an index of 6, 6 % 4 = 2, so the custom controller preset is written.
    /// </summary>
    public void SaveCurrentLayout()
    {
        switch (m_currentLayoutIndex % 4)
        {
            case 0:
                m_customKeyboardPreset.SetPresetValues(m_newPreset);
                foreach (var command in m_CommandPattern)
                {
                    command.SetPreset(m_customKeyboardPreset);
                }
                m_customKeyboardPreset.InUse = true;
                break;
            case 1:
                m_customKeyboardMousePreset.SetPresetValues(m_newPreset);
                foreach (var command in m_CommandPattern)
                {
                    command.SetPreset(m_customKeyboardMousePreset);
                }
                m_customKeyboardMousePreset.InUse = true;
                break;
            // Both controller layouts share the one custom controller preset. The button family it
            // holds is whatever SwitchLayout last converted it to.
            case 2:
            case 3:
                m_customControllerPreset.SetPresetValues(m_newPreset);
                foreach (var command in m_CommandPattern)
                {
                    command.SetPreset(m_customControllerPreset);
                }
                m_customControllerPreset.InUse = true;
                break;
        }

        // After every command points at the custom preset, each one saves the working bindings.
        foreach (var command in m_CommandPattern)
        {
            command.SaveInput(m_newPreset);
        }
    }

    public void SetCustomPreset(InputSettings preset)
    {
        // XBox and PlayStation share one custom slot, and any other type is ignored without
        // changing a flag.
        switch (preset.ControllerType)
        {
            case InputPreset.ControllerTypes.Keyboard:
                m_customKeyboardPreset.SetPresetValues(preset);
                m_customKeyboardPreset.InUse = true;
                break;
            case InputPreset.ControllerTypes.KeyboardMouse:
                m_customKeyboardMousePreset.SetPresetValues(preset);
                m_customKeyboardMousePreset.InUse = true;
                break;
            case InputPreset.ControllerTypes.XBox:
            case InputPreset.ControllerTypes.PlayStation:
                m_customControllerPreset.SetPresetValues(preset);
                m_customControllerPreset.InUse = true;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Puts every command back on the standard preset of the family it uses now. Each command saves
    /// that standard input, the custom preset's InUse is cleared, and all 17 labels and both
    /// toggles are redrawn.
    /// </summary>
    public void ResetLayout()
    {
        foreach (var command in m_CommandPattern)
        {
            // A command whose preset is already a standard one skips all three branches and only
            // gets Reset.
            if (command.Preset == m_customControllerPreset)
            {
                m_customControllerPreset.InUse = false;

                // The standard controller preset is first converted to the family the custom one
                // held, so a PlayStation layout keeps PlayStation codes after a reset.
                if (m_customControllerPreset.ControllerType == InputPreset.ControllerTypes.PlayStation)
                    ConvertToPlaystationButtons(m_standardControllerPreset);
                else
                    ConvertToXBoxButtons(m_standardControllerPreset);
                command.SetPreset(m_standardControllerPreset);
                command.SaveInput(m_standardControllerPreset.GetValues());
            }
            else if (command.Preset == m_customKeyboardPreset)
            {
                m_customKeyboardPreset.InUse = false;
                command.SetPreset(m_standardKeyboardPreset);
                command.SaveInput(m_standardKeyboardPreset.GetValues());
            }
            else if (command.Preset == m_customKeyboardMousePreset)
            {
                m_customKeyboardMousePreset.InUse = false;
                command.SetPreset(m_standardKeyboardMousePreset);
                command.SaveInput(m_standardKeyboardMousePreset.GetValues());
            }

            command.Reset();
        }

        if (GameManager.Instance != null)
            GameManager.Instance.Player.Utilities.UpdateInput();

        // The working copy is read back from command 0 after the reset, so the labels show the
        // restored keys.
        FillNewPreset();
        // Steps the key set through 0 to 16 so that ShowInput draws each binding, then returns it
        // to 0.
        for (int i = 0; i <= 16; i++)
        {
            m_currentKeySet = i;
            ShowInput();
        }

        // SetIsOnWithoutNotify updates the toggles without raising onValueChanged, so listeners on
        // them do not run.
        m_invertXAxisToggle.SetIsOnWithoutNotify(m_newPreset.InvertXAxis);
        m_invertYAxisToggle.SetIsOnWithoutNotify(m_newPreset.InvertYAxis);
        m_currentKeySet = 0;
    }

    /// <summary>
    /// Stored for Update, which ends setting when the mouse is clicked while a different button is
    /// selected.
    /// </summary>
    public void SelectButton(int button)
    {
        m_currentButtonSelected = button;
    }

    public void DeselectButton()
    {
        m_currentButtonSelected = -1;
    }

    public void InvertXAxis()
    {
        // Each command's flag is flipped on its own and mirrored into the working copy, so the
        // copy ends with the last command's value. The layout is then saved.
        foreach (var command in m_CommandPattern)
        {
            command.InvertXAxis = !command.InvertXAxis;
            m_newPreset.InvertXAxis = command.InvertXAxis;
        }

        SaveCurrentLayout();
    }

    public void InvertYAxis()
    {
        // Same steps as InvertXAxis. GetAxisDirection in Update reads InvertYAxis only for the
        // binding that equals UpKey.
        foreach (var command in m_CommandPattern)
        {
            command.InvertYAxis = !command.InvertYAxis;
            m_newPreset.InvertYAxis = command.InvertYAxis;
        }

        SaveCurrentLayout();
    }

    public void SwitchLayout(int layout)
    {
    }

    /// <summary>
    /// Moves to the next of the four layouts and loads its bindings: the custom preset if it is in
    /// use, else the standard one. From index 3 the counter goes to 4, and 4 % 4 = 0 selects the
    /// keyboard.
    /// </summary>
    public void SwitchLayout()
    {
        switch ((++m_currentLayoutIndex) % 4)
        {
            case 0:
                m_currentLayoutName.text = "Controls: Keyboard";
                m_invertXAxisToggle.gameObject.SetActive(false);
                m_invertYAxisToggle.gameObject.SetActive(false);
                if (m_customKeyboardPreset.InUse)
                    m_newPreset = m_customKeyboardPreset.GetValues();
                else
                    m_newPreset = m_standardKeyboardPreset.GetValues();
                break;
            case 1:
                m_currentLayoutName.text = "Controls: Mouse";
                m_invertXAxisToggle.gameObject.SetActive(false);
                m_invertYAxisToggle.gameObject.SetActive(false);
                if (m_customKeyboardMousePreset.InUse)
                    m_newPreset = m_customKeyboardMousePreset.GetValues();
                else
                    m_newPreset = m_standardKeyboardMousePreset.GetValues();
                break;
            case 2:
                m_currentLayoutName.text = "Controls: XBox";
                m_invertXAxisToggle.gameObject.SetActive(true);
                m_invertYAxisToggle.gameObject.SetActive(true);
                // The controller preset is converted in place to this layout's family before being
                // read. Both controller layouts therefore read the same preset, with different
                // codes.
                if (m_customControllerPreset.InUse)
                {
                    ConvertToXBoxButtons(m_customControllerPreset);
                    m_newPreset = m_customControllerPreset.GetValues();
                }
                else
                {
                    ConvertToXBoxButtons(m_standardControllerPreset);
                    m_newPreset = m_standardControllerPreset.GetValues();
                }
                break;
            case 3:
                m_currentLayoutName.text = "Controls: PlayStation";
                m_invertXAxisToggle.gameObject.SetActive(true);
                m_invertYAxisToggle.gameObject.SetActive(true);
                if (m_customControllerPreset.InUse)
                {
                    ConvertToPlaystationButtons(m_customControllerPreset);
                    m_newPreset = m_customControllerPreset.GetValues();
                }
                else
                {
                    ConvertToPlaystationButtons(m_standardControllerPreset);
                    m_newPreset = m_standardControllerPreset.GetValues();
                }
                break;
        }

        // The menu scene has no GameManager, and there only the working copy changes.
        if (GameManager.Instance != null)
            GameManager.Instance.Player.Utilities.UpdateInput();

        // SaveCurrentLayout marks this layout's custom preset in use. After one visit to a layout,
        // later visits therefore load the custom preset, even when the standard one was loaded
        // this time.
        SaveCurrentLayout();

        // The save above happens either way; the labels are redrawn only while the menu is open.
        if (!UIManager.Instance.MenuOpen) return;

        // Rereads command 0, which now points at the preset just saved.
        FillNewPreset();
        for (int i = 0; i <= 16; i++)
        {
            m_currentKeySet = i;
            ShowInput();
        }

        m_invertXAxisToggle.SetIsOnWithoutNotify(m_newPreset.InvertXAxis);
        m_invertYAxisToggle.SetIsOnWithoutNotify(m_newPreset.InvertYAxis);
        m_currentKeySet = 0;
    }

    /// <summary>
    /// Watches for input from the device family that is not in use and moves the bindings over to
    /// it.
    /// </summary>
    public void CheckForOtherDeviceInput()
    {
        // Nothing happens while a menu is open, while a key is being set, or in a frame where
        // Escape or Joystick1Button9 goes down.
        if (UIManager.Instance.MenuOpen || m_setButton || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Joystick1Button9)) return;
        // A moved axis counts as input even though it raises no key event.
        if (Input.anyKeyDown || AnyAxesInput())
        {
            // CheckKey(false) returns the first held key in KeyCode order, including the
            // any-joystick codes. So a held joystick button or any moved axis counts as controller
            // input.
            if (AnyJoystickKeys.Contains(CheckKey(false)) || AnyAxesInput())
            {
                // A player whose command has no preset counts as keyboard here, so controller
                // input switches it over.
                if (GameManager.Instance.Player.Stats.CommandPattern.Preset?.IsKeyboard ?? true)
                {
                    // Controller input is loaded with false, and keyboard input with true below.
                    m_newPreset = m_CommandPattern[0].LoadInput(false);
                    SetCustomPreset(m_newPreset);
                    SwitchLayout(m_newPreset.ControllerType == InputPreset.ControllerTypes.XBox ? 2 : 3);
                    return;
                }
            }
            if (!AnyJoystickKeys.Contains(CheckKey(false)) && !AnyAxesInput())
            {
                // A missing preset gives null, and null != true holds, so keyboard input switches
                // such a player too.
                if (GameManager.Instance.Player.Stats.CommandPattern.Preset?.IsKeyboard != true)
                {
                    m_newPreset = m_CommandPattern[0].LoadInput(true);
                    SetCustomPreset(m_newPreset);
                    SwitchLayout(m_newPreset.ControllerType == InputPreset.ControllerTypes.Keyboard ? 0 : 1);
                }
            }
        }
    }

    /// <summary>
    /// Works out how one binding is shown, after rereading command 0. The category is the device
    /// family. For joystick and special keyboard keys, the label is the key's own name and name is
    /// empty. For other keys the label is Function or Normal and name is the text to print.
    /// </summary>
    public void GetCurrentButton(InputButtonTypes buttonType, out string category, out string label, out string name)
    {
        FillNewPreset();

        // Left and Down carry Direction -1 from GetCommandKey, so a stick bound to Left shows the
        // axis name with a trailing underscore.
        Key command = GetCommandKey(buttonType);

        category = "";
        switch (m_newPreset.ControllerType)
        {
            case InputPreset.ControllerTypes.XBox:
                category = "XBox";
                break;
            case InputPreset.ControllerTypes.PlayStation:
                category = "Playstation";
                break;
            case InputPreset.ControllerTypes.Keyboard:
            case InputPreset.ControllerTypes.KeyboardMouse:
                category = "Keyboard";
                break;
            default:
                break;
        }

        // The test reads the KeyCode's text, so every code whose name holds Joystick, the axis
        // codes included, takes this path.
        if (command.KeyCode.ToString().Contains("Joystick") || SpecialKeyboardKeys.Contains(command.KeyCode))
        {
            if (AxesJoystickKeys.ContainsKey(command.KeyCode))
            {
                // For example, Joystick8Button1 with a negative direction gives Player1_Axis2_.
                label = AxesJoystickKeys[command.KeyCode] + (command.Direction < 0 ? "_" : "");
            }
            else
            {
                label = command.KeyCode.ToString();
            }
            name = "";
            return;
        }


        // Digit keys drop the Alpha prefix, so Alpha3 becomes 3. A KeysToStrings entry then
        // replaces the text, so LeftControl becomes L Ctrl. Other keys keep their name, such as A.
        string axisAndDirection = command.KeyCode.ToString();
        if (axisAndDirection.Contains("Alpha"))
            axisAndDirection = axisAndDirection.Remove(0, 5);

        if (KeysToStrings.ContainsKey(command.KeyCode))
            axisAndDirection = KeysToStrings[command.KeyCode];

        // For example, Tab is labelled Function and A is labelled Normal.
        if (FunctionKeyboardKeys.Contains(command.KeyCode))
            label = "Function";
        else
            label = "Normal";

        name = axisAndDirection;
    }

    /// <summary>
    /// Each frame while setting is on, this either ends setting on a click elsewhere or a cancel
    /// press, or takes the pressed key as the binding at m_currentKeySet.
    /// </summary>
    void Update()
    {
        // Direction for a captured key. A real key gives 0. An axis code gives the sign of its
        // axis now, negated for the up binding with InvertYAxis or the right binding with
        // InvertXAxis. Mathf.Sign gives 1 for 0, so an axis at rest gives 1, and an axis at -0.8
        // on an inverted up binding also gives 1.
        int GetAxisDirection(KeyCode key)
        {
            if (AxesJoystickKeys.ContainsKey(key))
            {
                if ((m_newPreset.UpKey == key && m_newPreset.InvertYAxis) || (m_newPreset.RightKey == key && m_newPreset.InvertXAxis))
                    return (int)Mathf.Sign(Input.GetAxisRaw(AxesJoystickKeys[key])) * -1;
                else
                    return (int)Mathf.Sign(Input.GetAxisRaw(AxesJoystickKeys[key]));
            }
            else
                return 0;
        }

        // By operator precedence the first line is one test: setting is on, a different button is
        // selected and the mouse is clicked. Leaving set 16 out of the Escape test lets Escape be
        // captured as the menu key. Joystick1Button9 always ends setting.
        if (m_setButton && m_currentButtonSelected != m_currentKeySet && Input.GetKeyDown(KeyCode.Mouse0)
            || (m_setButton && Input.GetKeyDown(KeyCode.Escape) && m_currentKeySet != 16) // 16 is open menu set
            || (m_setButton && Input.GetKeyDown(KeyCode.Joystick1Button9)))
        {
            StopInputSet();
        }

        if (Input.anyKeyDown || AnyAxesInput())
        {
            // Only reached while setting is still on; when the test above ended setting, no key is
            // captured this frame.
            if (m_setButton)
            {
                switch (m_currentKeySet)
                {
                    case 0:
                        // Jump, set 0. A new two-slot array holds KeyCode.None in slot 1, so the
                        // one-key branch below is taken and the binding keeps just the captured
                        // key.
                        m_newPreset.JumpKeys = new Key[2];
                        // CheckKey skips the any-joystick codes by default, so a specific button
                        // or key is stored.
                        m_newPreset.JumpKeys[0].KeyCode = CheckKey();
                        if (m_newPreset.JumpKeys[1].KeyCode == KeyCode.None)
                        {
                            m_newPreset.JumpKeys = new Key[1] { m_newPreset.JumpKeys[0] };
                            m_newPreset.JumpKeys[0].Direction = GetAxisDirection(m_newPreset.JumpKeys[0].KeyCode);
                        }
                        else
                        {
                            m_newPreset.JumpKeys[0].Direction = GetAxisDirection(m_newPreset.JumpKeys[0].KeyCode);
                            m_newPreset.JumpKeys[1].Direction = GetAxisDirection(m_newPreset.JumpKeys[1].KeyCode);
                        }
                        // StopInputSet writes the new binding to the commands and saves it at
                        // once, so each capture ends setting after one key.
                        StopInputSet();
                        break;
                    // Sets 2 to 8 (attack, throw, pickup, swap, use, talk, enter door) repeat the
                    // jump steps on their own arrays.
                    case 2:
                        m_newPreset.AttackKeys = new Key[2];
                        m_newPreset.AttackKeys[0].KeyCode = CheckKey();
                        if (m_newPreset.AttackKeys[1].KeyCode == KeyCode.None)
                        {
                            m_newPreset.AttackKeys = new Key[1] { m_newPreset.AttackKeys[0] };
                            m_newPreset.AttackKeys[0].Direction = GetAxisDirection(m_newPreset.AttackKeys[0].KeyCode);
                        }
                        else
                        {
                            m_newPreset.AttackKeys[0].Direction = GetAxisDirection(m_newPreset.AttackKeys[0].KeyCode);
                            m_newPreset.AttackKeys[1].Direction = GetAxisDirection(m_newPreset.AttackKeys[1].KeyCode);
                        }
                        StopInputSet();
                        break;
                    case 3:
                        m_newPreset.ThrowKeys = new Key[2];
                        m_newPreset.ThrowKeys[0].KeyCode = CheckKey();
                        if (m_newPreset.ThrowKeys[1].KeyCode == KeyCode.None)
                        {
                            m_newPreset.ThrowKeys = new Key[1] { m_newPreset.ThrowKeys[0] };
                            m_newPreset.ThrowKeys[0].Direction = GetAxisDirection(m_newPreset.ThrowKeys[0].KeyCode);
                        }
                        else
                        {
                            m_newPreset.ThrowKeys[0].Direction = GetAxisDirection(m_newPreset.ThrowKeys[0].KeyCode);
                            m_newPreset.ThrowKeys[1].Direction = GetAxisDirection(m_newPreset.ThrowKeys[1].KeyCode);
                        }
                        StopInputSet();
                        break;
                    case 4:
                        m_newPreset.PickupKeys = new Key[2];
                        m_newPreset.PickupKeys[0].KeyCode = CheckKey();
                        if (m_newPreset.PickupKeys[1].KeyCode == KeyCode.None)
                        {
                            m_newPreset.PickupKeys = new Key[1] { m_newPreset.PickupKeys[0] };
                            m_newPreset.PickupKeys[0].Direction = GetAxisDirection(m_newPreset.PickupKeys[0].KeyCode);
                        }
                        else
                        {
                            m_newPreset.PickupKeys[0].Direction = GetAxisDirection(m_newPreset.PickupKeys[0].KeyCode);
                            m_newPreset.PickupKeys[1].Direction = GetAxisDirection(m_newPreset.PickupKeys[1].KeyCode);
                        }
                        StopInputSet();
                        break;
                    case 5:
                        m_newPreset.SwapKeys = new Key[2];
                        m_newPreset.SwapKeys[0].KeyCode = CheckKey();
                        if (m_newPreset.SwapKeys[1].KeyCode == KeyCode.None)
                        {
                            m_newPreset.SwapKeys = new Key[1] { m_newPreset.SwapKeys[0] };
                            m_newPreset.SwapKeys[0].Direction = GetAxisDirection(m_newPreset.SwapKeys[0].KeyCode);
                        }
                        else
                        {
                            m_newPreset.SwapKeys[0].Direction = GetAxisDirection(m_newPreset.SwapKeys[0].KeyCode);
                            m_newPreset.SwapKeys[1].Direction = GetAxisDirection(m_newPreset.SwapKeys[1].KeyCode);
                        }
                        StopInputSet();
                        break;
                    case 6:
                        m_newPreset.EquipKeys = new Key[2];
                        m_newPreset.EquipKeys[0].KeyCode = CheckKey();
                        if (m_newPreset.EquipKeys[1].KeyCode == KeyCode.None)
                        {
                            m_newPreset.EquipKeys = new Key[1] { m_newPreset.EquipKeys[0] };
                            m_newPreset.EquipKeys[0].Direction = GetAxisDirection(m_newPreset.EquipKeys[0].KeyCode);
                        }
                        else
                        {
                            m_newPreset.EquipKeys[0].Direction = GetAxisDirection(m_newPreset.EquipKeys[0].KeyCode);
                            m_newPreset.EquipKeys[1].Direction = GetAxisDirection(m_newPreset.EquipKeys[1].KeyCode);
                        }
                        StopInputSet();
                        break;
                    case 7:
                        m_newPreset.TalkKeys = new Key[2];
                        m_newPreset.TalkKeys[0].KeyCode = CheckKey();
                        if (m_newPreset.TalkKeys[1].KeyCode == KeyCode.None)
                        {
                            m_newPreset.TalkKeys = new Key[1] { m_newPreset.TalkKeys[0] };
                            m_newPreset.TalkKeys[0].Direction = GetAxisDirection(m_newPreset.TalkKeys[0].KeyCode);
                        }
                        else
                        {
                            m_newPreset.TalkKeys[0].Direction = GetAxisDirection(m_newPreset.TalkKeys[0].KeyCode);
                            m_newPreset.TalkKeys[1].Direction = GetAxisDirection(m_newPreset.TalkKeys[1].KeyCode);
                        }
                        StopInputSet();
                        break;
                    case 8:
                        m_newPreset.EnterDoorKeys = new Key[2];
                        m_newPreset.EnterDoorKeys[0].KeyCode = CheckKey();
                        if (m_newPreset.EnterDoorKeys[1].KeyCode == KeyCode.None)
                        {
                            m_newPreset.EnterDoorKeys = new Key[1] { m_newPreset.EnterDoorKeys[0] };
                            m_newPreset.EnterDoorKeys[0].Direction = GetAxisDirection(m_newPreset.EnterDoorKeys[0].KeyCode);
                        }
                        else
                        {
                            m_newPreset.EnterDoorKeys[0].Direction = GetAxisDirection(m_newPreset.EnterDoorKeys[0].KeyCode);
                            m_newPreset.EnterDoorKeys[1].Direction = GetAxisDirection(m_newPreset.EnterDoorKeys[1].KeyCode);
                        }

                        StopInputSet();
                        break;
                    case 9:
                        // An axis bound to left also becomes the right binding, since one stick
                        // covers both directions. Left's label is drawn, then the index moves to
                        // right, so the ShowInput after the switch draws that label too.
                        m_newPreset.LeftKey = CheckKey();
                        if (AxesJoystickKeys.Keys.Contains(m_newPreset.LeftKey))
                        {
                            m_newPreset.RightKey = m_newPreset.LeftKey;
                            ShowInput();
                            m_currentKeySet++;
                        }
                        StopInputSet();
                        break;
                    case 10:
                        // Mirror of the left case: an axis for right fills left, and the index
                        // steps back to 9.
                        m_newPreset.RightKey = CheckKey();
                        if (AxesJoystickKeys.Keys.Contains(m_newPreset.RightKey))
                        {
                            m_newPreset.LeftKey = m_newPreset.RightKey;
                            ShowInput();
                            m_currentKeySet--;
                        }
                        StopInputSet();
                        break;
                    case 11:
                        // Up and down, sets 11 and 12, pair the same way as left and right.
                        m_newPreset.UpKey = CheckKey();
                        if (AxesJoystickKeys.Keys.Contains(m_newPreset.UpKey))
                        {
                            m_newPreset.DownKey = m_newPreset.UpKey;
                            ShowInput();
                            m_currentKeySet++;
                        }
                        StopInputSet();
                        break;
                    case 12:
                        m_newPreset.DownKey = CheckKey();
                        if (AxesJoystickKeys.Keys.Contains(m_newPreset.DownKey))
                        {
                            m_newPreset.UpKey = m_newPreset.DownKey;
                            ShowInput();
                            m_currentKeySet--;
                        }
                        StopInputSet();
                        break;
                    // Sets 13 to 15 are the three dialogue-option bindings, captured like Jump.
                    case 13:
                        m_newPreset.FirstOptionKeys = new Key[2];
                        m_newPreset.FirstOptionKeys[0].KeyCode = CheckKey();
                        if (m_newPreset.FirstOptionKeys[1].KeyCode == KeyCode.None)
                        {
                            m_newPreset.FirstOptionKeys = new Key[1] { m_newPreset.FirstOptionKeys[0] };
                            m_newPreset.FirstOptionKeys[0].Direction = GetAxisDirection(m_newPreset.FirstOptionKeys[0].KeyCode);
                        }
                        else
                        {
                            m_newPreset.FirstOptionKeys[0].Direction = GetAxisDirection(m_newPreset.FirstOptionKeys[0].KeyCode);
                            m_newPreset.FirstOptionKeys[1].Direction = GetAxisDirection(m_newPreset.FirstOptionKeys[1].KeyCode);
                        }
                        StopInputSet();
                        break;
                    case 14:
                        m_newPreset.SecondOptionKeys = new Key[2];
                        m_newPreset.SecondOptionKeys[0].KeyCode = CheckKey();
                        if (m_newPreset.SecondOptionKeys[1].KeyCode == KeyCode.None)
                        {
                            m_newPreset.SecondOptionKeys = new Key[1] { m_newPreset.SecondOptionKeys[0] };
                            m_newPreset.SecondOptionKeys[0].Direction = GetAxisDirection(m_newPreset.SecondOptionKeys[0].KeyCode);
                        }
                        else
                        {
                            m_newPreset.SecondOptionKeys[0].Direction = GetAxisDirection(m_newPreset.SecondOptionKeys[0].KeyCode);
                            m_newPreset.SecondOptionKeys[1].Direction = GetAxisDirection(m_newPreset.SecondOptionKeys[1].KeyCode);
                        }
                        StopInputSet();
                        break;
                    case 15:
                        m_newPreset.ThirdOptionKeys = new Key[2];
                        m_newPreset.ThirdOptionKeys[0].KeyCode = CheckKey();
                        if (m_newPreset.ThirdOptionKeys[1].KeyCode == KeyCode.None)
                        {
                            m_newPreset.ThirdOptionKeys = new Key[1] { m_newPreset.ThirdOptionKeys[0] };
                            m_newPreset.ThirdOptionKeys[0].Direction = GetAxisDirection(m_newPreset.ThirdOptionKeys[0].KeyCode);
                        }
                        else
                        {
                            m_newPreset.ThirdOptionKeys[0].Direction = GetAxisDirection(m_newPreset.ThirdOptionKeys[0].KeyCode);
                            m_newPreset.ThirdOptionKeys[1].Direction = GetAxisDirection(m_newPreset.ThirdOptionKeys[1].KeyCode);
                        }
                        StopInputSet();
                        break;
                    case 16:
                        m_newPreset.OpenMenuKeys = new Key[2];
                        // Escape reaches this case only because the cancel test above leaves set
                        // 16 out, so Escape can be stored here.
                        m_newPreset.OpenMenuKeys[0].KeyCode = CheckKey();
                        if (m_newPreset.OpenMenuKeys[1].KeyCode == KeyCode.None)
                        {
                            m_newPreset.OpenMenuKeys = new Key[1] { m_newPreset.OpenMenuKeys[0] };
                            m_newPreset.OpenMenuKeys[0].Direction = GetAxisDirection(m_newPreset.OpenMenuKeys[0].KeyCode);
                        }
                        else
                        {
                            m_newPreset.OpenMenuKeys[0].Direction = GetAxisDirection(m_newPreset.OpenMenuKeys[0].KeyCode);
                            m_newPreset.OpenMenuKeys[1].Direction = GetAxisDirection(m_newPreset.OpenMenuKeys[1].KeyCode);
                        }

                        StopInputSet();
                        break;
                    default:
                        break;
                }

                // Draws the label of whichever set the index now points at, which is the partner
                // set after an axis capture.
                ShowInput();
            }
        }
    }

    /// <summary>
    /// True when any of the 28 axes reads non-zero this frame.
    /// </summary>
    bool AnyAxesInput() => Input.GetAxisRaw("Player1_Axis1") != 0 || Input.GetAxisRaw("Player1_Axis2") != 0 || Input.GetAxisRaw("Player1_Axis3") != 0 || Input.GetAxisRaw("Player1_Axis4") != 0 ||
            Input.GetAxisRaw("Player1_Axis5") != 0 || Input.GetAxisRaw("Player1_Axis6") != 0 || Input.GetAxisRaw("Player1_Axis7") != 0 || Input.GetAxisRaw("Player1_Axis8") != 0 ||
            Input.GetAxisRaw("Player1_Axis9") != 0 || Input.GetAxisRaw("Player1_Axis10") != 0 || Input.GetAxisRaw("Player1_Axis11") != 0 || Input.GetAxisRaw("Player1_Axis12") != 0 ||
            Input.GetAxisRaw("Player1_Axis13") != 0 || Input.GetAxisRaw("Player1_Axis14") != 0 || Input.GetAxisRaw("Player1_Axis15") != 0 || Input.GetAxisRaw("Player1_Axis16") != 0 ||
            Input.GetAxisRaw("Player1_Axis17") != 0 || Input.GetAxisRaw("Player1_Axis18") != 0 || Input.GetAxisRaw("Player1_Axis19") != 0 || Input.GetAxisRaw("Player1_Axis20") != 0 ||
            Input.GetAxisRaw("Player1_Axis21") != 0 || Input.GetAxisRaw("Player1_Axis22") != 0 || Input.GetAxisRaw("Player1_Axis23") != 0 || Input.GetAxisRaw("Player1_Axis24") != 0 ||
            Input.GetAxisRaw("Player1_Axis25") != 0 || Input.GetAxisRaw("Player1_Axis26") != 0 || Input.GetAxisRaw("Player1_Axis27") != 0 || Input.GetAxisRaw("Player1_Axis28") != 0;

    /// <summary>
    /// Finds the key to capture. First it looks for a key held now (GetKey, not GetKeyDown) in
    /// KeyCode order, skipping ignored keys and the axis codes, and skipping the any-joystick codes
    /// unless ignoreAnyJoystick is false. If none is held, it returns the code of a moved axis, or
    /// KeyCode.None.
    /// </summary>
    KeyCode CheckKey(bool ignoreAnyJoystick = true, params KeyCode[] ignored)
    {
        // Verification of key press
        foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)))
        {
            // If is pressed
            if (Input.GetKey(keyCode) && !ignored.Contains(keyCode) && !AxesJoystickKeys.Keys.Contains(keyCode))
                if (ignoreAnyJoystick)
                {
                    if (!AnyJoystickKeys.Contains(keyCode))
                    {
                        return keyCode;
                    }
                }
                else
                    return keyCode;
        }

        // Verification of axes
        var any = KeyCode.None;
        // Each moved axis overwrites the previous result, so the highest-numbered one wins. With
        // axes 2 and 5 moved, the result is Joystick8Button4, the code AxesJoystickKeys gives
        // Player1_Axis5.
        if (Input.GetAxisRaw("Player1_Axis1") != 0)
            any = KeyCode.Joystick8Button0;
        if (Input.GetAxisRaw("Player1_Axis2") != 0)
            any = KeyCode.Joystick8Button1;
        if (Input.GetAxisRaw("Player1_Axis3") != 0)
            any = KeyCode.Joystick8Button2;
        if (Input.GetAxisRaw("Player1_Axis4") != 0)
            any = KeyCode.Joystick8Button3;
        if (Input.GetAxisRaw("Player1_Axis5") != 0)
            any = KeyCode.Joystick8Button4;
        if (Input.GetAxisRaw("Player1_Axis6") != 0)
            any = KeyCode.Joystick8Button5;
        if (Input.GetAxisRaw("Player1_Axis7") != 0)
            any = KeyCode.Joystick8Button6;
        if (Input.GetAxisRaw("Player1_Axis8") != 0)
            any = KeyCode.Joystick8Button7;
        if (Input.GetAxisRaw("Player1_Axis9") != 0)
            any = KeyCode.Joystick8Button8;
        if (Input.GetAxisRaw("Player1_Axis10") != 0)
            any = KeyCode.Joystick8Button9;
        if (Input.GetAxisRaw("Player1_Axis11") != 0)
            any = KeyCode.Joystick8Button10;
        if (Input.GetAxisRaw("Player1_Axis12") != 0)
            any = KeyCode.Joystick8Button11;
        if (Input.GetAxisRaw("Player1_Axis13") != 0)
            any = KeyCode.Joystick8Button12;
        if (Input.GetAxisRaw("Player1_Axis14") != 0)
            any = KeyCode.Joystick8Button13;
        if (Input.GetAxisRaw("Player1_Axis15") != 0)
            any = KeyCode.Joystick8Button14;
        if (Input.GetAxisRaw("Player1_Axis16") != 0)
            any = KeyCode.Joystick8Button15;
        if (Input.GetAxisRaw("Player1_Axis17") != 0)
            any = KeyCode.Joystick8Button16;
        if (Input.GetAxisRaw("Player1_Axis18") != 0)
            any = KeyCode.Joystick8Button17;
        if (Input.GetAxisRaw("Player1_Axis19") != 0)
            any = KeyCode.Joystick8Button18;
        if (Input.GetAxisRaw("Player1_Axis20") != 0)
            any = KeyCode.Joystick8Button19;
        if (Input.GetAxisRaw("Player1_Axis21") != 0)
            any = KeyCode.Joystick7Button0;
        if (Input.GetAxisRaw("Player1_Axis22") != 0)
            any = KeyCode.Joystick7Button1;
        if (Input.GetAxisRaw("Player1_Axis23") != 0)
            any = KeyCode.Joystick7Button2;
        if (Input.GetAxisRaw("Player1_Axis24") != 0)
            any = KeyCode.Joystick7Button3;
        if (Input.GetAxisRaw("Player1_Axis25") != 0)
            any = KeyCode.Joystick7Button4;
        if (Input.GetAxisRaw("Player1_Axis26") != 0)
            any = KeyCode.Joystick7Button5;
        if (Input.GetAxisRaw("Player1_Axis27") != 0)
            any = KeyCode.Joystick7Button6;
        if (Input.GetAxisRaw("Player1_Axis28") != 0)
            any = KeyCode.Joystick7Button7;

        // An ignored axis code gives None, not another moved axis.
        if (ignored.Contains(any))
            any = KeyCode.None;

        return any;
    }

    void ShowInput()
    {
    }

    /// <summary>
    /// Text form of a key. An axis code gives its direction and axis name, such as
    /// -1/Player1_Axis2. Any other key gives its KeyCode name.
    /// </summary>
    string GetAxisNameAndDirection(Key key)
    {
        if (AxesJoystickKeys.ContainsKey(key.KeyCode))
            return $"{key.Direction}/{AxesJoystickKeys[key.KeyCode]}";
        else
            return key.KeyCode.ToString();
    }

    /// <summary>
    /// Same rules as GetCurrentButton, but the category and label are written into the UISetter and
    /// the name text is returned, empty for joystick and special keys.
    /// </summary>
    string GetAxisNameAndDirection(Key key, UISetter resolver)
    {
        // A joystick code in a keyboard layout still gets a controller category. That category is
        // PlayStation only when the layout index modulo 4 is 3.
        if (m_newPreset.IsKeyboard && !key.KeyCode.ToString().Contains("Joystick"))
            resolver.SetCategory("Keyboard");
        else if (m_currentLayoutIndex % 4 == 3)
            resolver.SetCategory("Playstation");
        else
            resolver.SetCategory("XBox");

        if (key.KeyCode.ToString().Contains("Joystick") || SpecialKeyboardKeys.Contains(key.KeyCode))
        {
            if (AxesJoystickKeys.ContainsKey(key.KeyCode))
            {
                resolver.SetLabel(AxesJoystickKeys[key.KeyCode] + (key.Direction < 0 ? "_" : ""));
            }
            else
            {
                resolver.SetLabel(key.KeyCode.ToString());
            }
            return "";
        }


        // Alpha prefix removal and KeysToStrings lookup work as in GetCurrentButton: Alpha7 gives
        // 7 and RightControl gives R Ctrl.
        string axisAndDirection = key.KeyCode.ToString();
        if (axisAndDirection.Contains("Alpha"))
            axisAndDirection = axisAndDirection.Remove(0, 5);

        if (KeysToStrings.ContainsKey(key.KeyCode))
            axisAndDirection = KeysToStrings[key.KeyCode];

        if (FunctionKeyboardKeys.Contains(key.KeyCode))
            resolver.SetLabel("Function");
        else
            resolver.SetLabel("Normal");

        return axisAndDirection;
    }

    /// <summary>
    /// Copies every binding of command 0 into the working copy. Only command 0 is read, so the
    /// others are expected to hold the same values.
    /// </summary>
    void FillNewPreset()
    {
        m_newPreset.IsKeyboard = m_CommandPattern[0].IsKeyboard;
        m_newPreset.ControllerType = m_CommandPattern[0].ControllerType;
        m_newPreset.JumpKeys = m_CommandPattern[0].JumpKeys;
        m_newPreset.JumpDownKeys = m_CommandPattern[0].JumpDownKeys;
        m_newPreset.AttackKeys = m_CommandPattern[0].AttackKeys;
        m_newPreset.ThrowKeys = m_CommandPattern[0].ThrowKeys;
        m_newPreset.LootKeys = m_CommandPattern[0].LootKeys;
        m_newPreset.PickupKeys = m_CommandPattern[0].PickUpKeys;
        m_newPreset.DropKeys = m_CommandPattern[0].DropKeys;
        m_newPreset.EquipKeys = m_CommandPattern[0].EquipKeys;
        m_newPreset.SwapKeys = m_CommandPattern[0].SwapKeys;
        m_newPreset.TalkKeys = m_CommandPattern[0].TalkKeys;
        m_newPreset.OpenMenuKeys = m_CommandPattern[0].OpenMenuKeys;
        m_newPreset.EnterDoorKeys = m_CommandPattern[0].EnterDoorKeys;
        // The direction bindings are single codes, not arrays, and carry no Direction of their
        // own.
        m_newPreset.LeftKey = m_CommandPattern[0].WalkLeftKey;
        m_newPreset.RightKey = m_CommandPattern[0].WalkRightKey;
        m_newPreset.InvertXAxis = m_CommandPattern[0].InvertXAxis;
        m_newPreset.UpKey = m_CommandPattern[0].WalkUpKey;
        m_newPreset.DownKey = m_CommandPattern[0].WalkDownKey;
        m_newPreset.InvertYAxis = m_CommandPattern[0].InvertYAxis;
        m_newPreset.FirstOptionKeys = m_CommandPattern[0].FirstOptionKeys;
        m_newPreset.SecondOptionKeys = m_CommandPattern[0].SecondOptionKeys;
        m_newPreset.ThirdOptionKeys = m_CommandPattern[0].ThirdOptionKeys;
    }

    /// <summary>
    /// Rewrites the preset's key codes in place from XBox to PlayStation codes, then marks it
    /// PlayStation. Codes not in the map, such as keyboard keys, stay as they are.
    /// </summary>
    void ConvertToPlaystationButtons(InputPreset preset)
    {
        // The map is not its own inverse, so a second pass would move codes again:
        // Joystick1Button2 would become Joystick1Button3.
        if (preset.ControllerType == InputPreset.ControllerTypes.PlayStation) return;

        for (int i = 0; i < preset.JumpKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.JumpKeys[i].KeyCode))
                preset.JumpKeys[i].KeyCode = XBoxToPlaystation[preset.JumpKeys[i].KeyCode];
        }
        for (int i = 0; i < preset.JumpDownKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.JumpDownKeys[i].KeyCode))
                preset.JumpDownKeys[i].KeyCode = XBoxToPlaystation[preset.JumpDownKeys[i].KeyCode];
        }
        for (int i = 0; i < preset.AttackKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.AttackKeys[i].KeyCode))
                preset.AttackKeys[i].KeyCode = XBoxToPlaystation[preset.AttackKeys[i].KeyCode];
        }
        for (int i = 0; i < preset.ThrowKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.ThrowKeys[i].KeyCode))
                preset.ThrowKeys[i].KeyCode = XBoxToPlaystation[preset.ThrowKeys[i].KeyCode];
        }
        for (int i = 0; i < preset.LootKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.LootKeys[i].KeyCode))
                preset.LootKeys[i].KeyCode = XBoxToPlaystation[preset.LootKeys[i].KeyCode];
        }
        for (int i = 0; i < preset.PickupKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.PickupKeys[i].KeyCode))
                preset.PickupKeys[i].KeyCode = XBoxToPlaystation[preset.PickupKeys[i].KeyCode];
        }
        for (int i = 0; i < preset.DropKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.DropKeys[i].KeyCode))
                preset.DropKeys[i].KeyCode = XBoxToPlaystation[preset.DropKeys[i].KeyCode];
        }
        for (int i = 0; i < preset.EquipKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.EquipKeys[i].KeyCode))
                preset.EquipKeys[i].KeyCode = XBoxToPlaystation[preset.EquipKeys[i].KeyCode];
        }
        for (int i = 0; i < preset.SwapKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.SwapKeys[i].KeyCode))
                preset.SwapKeys[i].KeyCode = XBoxToPlaystation[preset.SwapKeys[i].KeyCode];
        }
        for (int i = 0; i < preset.TalkKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.TalkKeys[i].KeyCode))
                preset.TalkKeys[i].KeyCode = XBoxToPlaystation[preset.TalkKeys[i].KeyCode];
        }
        for (int i = 0; i < preset.EnterDoorKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.EnterDoorKeys[i].KeyCode))
                preset.EnterDoorKeys[i].KeyCode = XBoxToPlaystation[preset.EnterDoorKeys[i].KeyCode];
        }
        // The four direction bindings are single codes and are mapped one by one.
        if (XBoxToPlaystation.ContainsKey(preset.LeftKey))
        {
            preset.LeftKey = XBoxToPlaystation[preset.LeftKey];
        }
        if (XBoxToPlaystation.ContainsKey(preset.RightKey))
        {
            preset.RightKey = XBoxToPlaystation[preset.RightKey];
        }
        if (XBoxToPlaystation.ContainsKey(preset.UpKey))
        {
            preset.UpKey = XBoxToPlaystation[preset.UpKey];
        }
        if (XBoxToPlaystation.ContainsKey(preset.DownKey))
        {
            preset.DownKey = XBoxToPlaystation[preset.DownKey];
        }
        for (int i = 0; i < preset.FirstOptionKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.FirstOptionKeys[i].KeyCode))
                preset.FirstOptionKeys[i].KeyCode = XBoxToPlaystation[preset.FirstOptionKeys[i].KeyCode];
        }
        for (int i = 0; i < preset.SecondOptionKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.SecondOptionKeys[i].KeyCode))
                preset.SecondOptionKeys[i].KeyCode = XBoxToPlaystation[preset.SecondOptionKeys[i].KeyCode];
        }
        for (int i = 0; i < preset.ThirdOptionKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.ThirdOptionKeys[i].KeyCode))
                preset.ThirdOptionKeys[i].KeyCode = XBoxToPlaystation[preset.ThirdOptionKeys[i].KeyCode];
        }
        for (int i = 0; i < preset.OpenMenuKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsKey(preset.OpenMenuKeys[i].KeyCode))
                preset.OpenMenuKeys[i].KeyCode = XBoxToPlaystation[preset.OpenMenuKeys[i].KeyCode];
        }
        // Set last. ResetLayout reads this type to choose which conversion to run on the standard
        // preset.
        preset.ControllerType = InputPreset.ControllerTypes.PlayStation;
    }

    /// <summary>
    /// Reverse of ConvertToPlaystationButtons: each code that appears as a value of the map is
    /// replaced by its key.
    /// </summary>
    void ConvertToXBoxButtons(InputPreset preset)
    {
        // A second pass would map again: an XBox Joystick1Button0, which is also a map value,
        // would turn into Joystick1Button3.
        if (preset.ControllerType == InputPreset.ControllerTypes.XBox) return;

        for (int i = 0; i < preset.JumpKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.JumpKeys[i].KeyCode))
            {
                // The values are distinct, so First finds the single pair with this value.
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.JumpKeys[i].KeyCode);
                preset.JumpKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        for (int i = 0; i < preset.JumpDownKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.JumpDownKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.JumpDownKeys[i].KeyCode);
                preset.JumpDownKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        for (int i = 0; i < preset.AttackKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.AttackKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.AttackKeys[i].KeyCode);
                preset.AttackKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        for (int i = 0; i < preset.ThrowKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.ThrowKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.ThrowKeys[i].KeyCode);
                preset.ThrowKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        for (int i = 0; i < preset.LootKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.LootKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.LootKeys[i].KeyCode);
                preset.LootKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        for (int i = 0; i < preset.PickupKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.PickupKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.PickupKeys[i].KeyCode);
                preset.PickupKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        for (int i = 0; i < preset.DropKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.DropKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.DropKeys[i].KeyCode);
                preset.DropKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        for (int i = 0; i < preset.EquipKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.EquipKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.EquipKeys[i].KeyCode);
                preset.EquipKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        for (int i = 0; i < preset.SwapKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.SwapKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.SwapKeys[i].KeyCode);
                preset.SwapKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        for (int i = 0; i < preset.TalkKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.TalkKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.TalkKeys[i].KeyCode);
                preset.TalkKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        for (int i = 0; i < preset.EnterDoorKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.EnterDoorKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.EnterDoorKeys[i].KeyCode);
                preset.EnterDoorKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        if (XBoxToPlaystation.ContainsValue(preset.LeftKey))
        {
            var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.LeftKey);
            preset.LeftKey = keyValuePair.Key;
        }
        if (XBoxToPlaystation.ContainsValue(preset.RightKey))
        {
            var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.RightKey);
            preset.RightKey = keyValuePair.Key;
        }
        if (XBoxToPlaystation.ContainsValue(preset.UpKey))
        {
            var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.UpKey);
            preset.UpKey = keyValuePair.Key;
        }
        if (XBoxToPlaystation.ContainsValue(preset.DownKey))
        {
            var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.DownKey);
            preset.DownKey = keyValuePair.Key;
        }
        for (int i = 0; i < preset.FirstOptionKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.FirstOptionKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.FirstOptionKeys[i].KeyCode);
                preset.FirstOptionKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        for (int i = 0; i < preset.SecondOptionKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.SecondOptionKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.SecondOptionKeys[i].KeyCode);
                preset.SecondOptionKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        for (int i = 0; i < preset.ThirdOptionKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.ThirdOptionKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.ThirdOptionKeys[i].KeyCode);
                preset.ThirdOptionKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        for (int i = 0; i < preset.OpenMenuKeys.Length; i++)
        {
            if (XBoxToPlaystation.ContainsValue(preset.OpenMenuKeys[i].KeyCode))
            {
                var keyValuePair = XBoxToPlaystation.First(x => x.Value == preset.OpenMenuKeys[i].KeyCode);
                preset.OpenMenuKeys[i].KeyCode = keyValuePair.Key;
            }
        }
        // Set last, so a later call on the same preset returns at the guard above.
        preset.ControllerType = InputPreset.ControllerTypes.XBox;
    }

    /// <summary>
    /// First key code of a binding, or the single code for a direction. Each binding array needs at
    /// least one key, or indexing [0] throws.
    /// </summary>
    KeyCode GetCommandButton(InputButtonTypes commandType)
    {
        var command = KeyCode.None;

        switch (commandType)
        {
            case InputButtonTypes.Jump:
                command = m_newPreset.JumpKeys[0].KeyCode;
                break;
            case InputButtonTypes.PickUp:
                command = m_newPreset.PickupKeys[0].KeyCode;
                break;
            case InputButtonTypes.Attack:
                command = m_newPreset.AttackKeys[0].KeyCode;
                break;
            case InputButtonTypes.Throw:
                command = m_newPreset.ThrowKeys[0].KeyCode;
                break;
            case InputButtonTypes.Use:
                command = m_newPreset.EquipKeys[0].KeyCode;
                break;
            case InputButtonTypes.Swap:
                command = m_newPreset.SwapKeys[0].KeyCode;
                break;
            case InputButtonTypes.Talk:
                command = m_newPreset.TalkKeys[0].KeyCode;
                break;
            case InputButtonTypes.EnterDoor:
                command = m_newPreset.EnterDoorKeys[0].KeyCode;
                break;
            case InputButtonTypes.Left:
                command = m_newPreset.LeftKey;
                break;
            case InputButtonTypes.Right:
                command = m_newPreset.RightKey;
                break;
            case InputButtonTypes.Up:
                command = m_newPreset.UpKey;
                break;
            case InputButtonTypes.Down:
                command = m_newPreset.DownKey;
                break;
            case InputButtonTypes.Dialogue1:
                command = m_newPreset.FirstOptionKeys[0].KeyCode;
                break;
            case InputButtonTypes.Dialogue2:
                command = m_newPreset.SecondOptionKeys[0].KeyCode;
                break;
            case InputButtonTypes.Dialogue3:
                command = m_newPreset.ThirdOptionKeys[0].KeyCode;
                break;
            case InputButtonTypes.OpenMenu:
                command = m_newPreset.OpenMenuKeys[0].KeyCode;
                break;
        }

        return command;
    }

    /// <summary>
    /// Like GetCommandButton but returns the whole Key. The default Key stays only for a button
    /// type with no case.
    /// </summary>
    Key GetCommandKey(InputButtonTypes commandType)
    {
        Key command = new Key { KeyCode = KeyCode.None, Direction = 0 };

        switch (commandType)
        {
            case InputButtonTypes.Jump:
                command = m_newPreset.JumpKeys[0];
                break;
            case InputButtonTypes.PickUp:
                command = m_newPreset.PickupKeys[0];
                break;
            case InputButtonTypes.Attack:
                command = m_newPreset.AttackKeys[0];
                break;
            case InputButtonTypes.Throw:
                command = m_newPreset.ThrowKeys[0];
                break;
            case InputButtonTypes.Use:
                command = m_newPreset.EquipKeys[0];
                break;
            case InputButtonTypes.Swap:
                command = m_newPreset.SwapKeys[0];
                break;
            case InputButtonTypes.Talk:
                command = m_newPreset.TalkKeys[0];
                break;
            case InputButtonTypes.EnterDoor:
                command = m_newPreset.EnterDoorKeys[0];
                break;
            case InputButtonTypes.Left:
                // Directions are built with fixed signs: Left and Down -1, Right and Up 1.
                // GetCurrentButton turns the negative ones into the underscore suffix.
                command = new Key { KeyCode = m_newPreset.LeftKey, Direction = -1 };
                break;
            case InputButtonTypes.Right:
                command = new Key { KeyCode = m_newPreset.RightKey, Direction = 1 };
                break;
            case InputButtonTypes.Up:
                command = new Key { KeyCode = m_newPreset.UpKey, Direction = 1 };
                break;
            case InputButtonTypes.Down:
                command = new Key { KeyCode = m_newPreset.DownKey, Direction = -1 };
                break;
            case InputButtonTypes.Dialogue1:
                command = m_newPreset.FirstOptionKeys[0];
                break;
            case InputButtonTypes.Dialogue2:
                command = m_newPreset.SecondOptionKeys[0];
                break;
            case InputButtonTypes.Dialogue3:
                command = m_newPreset.ThirdOptionKeys[0];
                break;
            case InputButtonTypes.OpenMenu:
                command = m_newPreset.OpenMenuKeys[0];
                break;
        }

        return command;
    }

    /// <summary>
    /// Setup for game scenes. It waits until GameManager exists and then until it reports
    /// Initialized, then loads the bindings from command 0, registers them as custom and picks the
    /// layout by controller type.
    /// </summary>
    IEnumerator WaitForGameManager()
    {
        yield return new WaitUntil(() => GameManager.Instance != null);
        yield return new WaitUntil(() => GameManager.Instance.Initialized);
        FillNewPreset();
        SetCustomPreset(m_newPreset);
        // The controller type picks the layout: XBox gives 2, PlayStation 3, Keyboard 0, and
        // KeyboardMouse or any other type 1.
        if (m_newPreset.ControllerType == InputPreset.ControllerTypes.XBox)
            SwitchLayout(2);
        else if (m_newPreset.ControllerType == InputPreset.ControllerTypes.PlayStation)
            SwitchLayout(3);
        else if (m_newPreset.ControllerType == InputPreset.ControllerTypes.Keyboard)
            SwitchLayout(0);
        else
            SwitchLayout(1);
    }

    /// <summary>
    /// Setup for the menu scene. After the next fixed update it registers the working copy filled
    /// in OnEnable as custom, picks the layout by type, then draws all 17 labels and both toggles.
    /// </summary>
    IEnumerator WaitForUISetter()
    {
        yield return new WaitForFixedUpdate();
        // SetCustomPreset turns the matching custom flag on again, whatever Start set.
        SetCustomPreset(m_newPreset);
        if (m_newPreset.ControllerType == InputPreset.ControllerTypes.XBox)
        {
            SwitchLayout(2);
        }
        else if (m_newPreset.ControllerType == InputPreset.ControllerTypes.PlayStation)
        {
            SwitchLayout(3);
        }
        else if (m_newPreset.ControllerType == InputPreset.ControllerTypes.Keyboard)
            SwitchLayout(0);
        else
            SwitchLayout(1);

        // Same redraw as ResetLayout: every set from 0 to 16 is shown once, then the index returns
        // to 0.
        for (int i = 0; i <= 16; i++)
        {
            m_currentKeySet = i;
            ShowInput();
        }

        m_invertXAxisToggle.SetIsOnWithoutNotify(m_newPreset.InvertXAxis);
        m_invertYAxisToggle.SetIsOnWithoutNotify(m_newPreset.InvertYAxis);
        m_currentKeySet = 0;
    }

    /// <summary>
    /// Turns setting on only after 0.1 seconds. Update captures nothing until m_setButton is true,
    /// so input in that interval is not taken as the new key.
    /// </summary>
    IEnumerator WaitForSubmit()
    {
        yield return new WaitForSeconds(0.1f);
        m_setButton = true;
    }

    IEnumerator WaitForEventSystem()
    {
        // Waits one frame before re-enabling UIManager's EventSystem.
        yield return null;
        UIManager.Instance.EventSystem.enabled = true;
    }
}
