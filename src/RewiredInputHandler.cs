/*
 * Rebinds the player's Rewired actions and turns each binding into HUD button sprites and text.
 * OnEnable picks the player and, outside the scene with build index 1, adds two layout rule sets.
 * It then configures three InputMappers (joystick, mouse, keyboard) that share the same mapped,
 * stopped and conflict callbacks, and selects the controller type stored in the TestStoreInput
 * layout save. A rebind runs from SetInputFor through a short real-time wait to
 * InitiateInputMapper, which starts one mapper, or both keyboard and mouse mappers in Mouse mode.
 * OnInputMapped then stops the other listener, refreshes the HUD and saves. Maps always use map
 * category 2 with layout 2 for keyboard only, 1 for keyboard with mouse, and 0 for joystick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LuckyTower;
using LuckyTower.UI;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

// ReSharper disable MemberCanBePrivate.Global, CheckNamespace

/// <summary>
/// Handles the input of the players in rewired for mapping to button
/// </summary>
public class RewiredInputHandler : MonoBehaviour
{
    // The enum values of the Rewired Actions IDs
    public enum ButtonMapperActions
    {
        /// <summary>
        /// The numbers are cast to int and used directly as action ids, so GetCurrentButton looks
        /// up Jump as action 3. Declaration order is not numeric order; only the values matter.
        /// </summary>
        Jump = 3,
        Attack = 6,
        Throw = 7,
        Grab = 8,
        Switch = 10,
        Use = 9,
        Up = 21,
        Down = 22,
        MoveLeft = 2,
        MoveRight = 23,
        FirstOption = 13,
        SecondOption = 14,
        ThirdOption = 15
    }

    /// <summary>
    /// Ids of actions whose binding was taken by a conflict replace. While any remain, the back
    /// button stays hidden and the UI's ButtonMapConflict points at the close-menu warning.
    /// OnInputMapped removes an id once that action is bound again.
    /// </summary>
    private List<int> m_missingActions = new List<int>();

    // The boolean to read from other scripts
    public bool SettingButton => m_settingButton;

    // The boolean to see if input mapping is/can be done with the active input type
    public bool UsingKeyMouse => keyMouseRules.enabled;

    // Bool for when the class is initialized
    public bool Initialized { get; private set; }

    /// <summary>
    /// Keys whose display text moves into the label, with empty text, e.g. Space gives label
    /// "Space" and text "".
    /// </summary>
    public static List<KeyCode> SpecialKeyboardKeys =
        new List<KeyCode>()
        {
            KeyCode.Return,
            KeyCode.Space,
            KeyCode.LeftShift,
            KeyCode.Backspace,
            KeyCode.LeftArrow,
            KeyCode.RightArrow,
            KeyCode.UpArrow,
            KeyCode.DownArrow,
            KeyCode.Mouse0,
            KeyCode.Mouse1,
            KeyCode.Mouse2,
        };

    /// <summary>
    /// Keys shown under the label "Function" with their display text, e.g. LeftControl gives text
    /// "L Ctrl" through KeysToStrings, while Tab keeps its enum name. Only Contains is used, so
    /// order has no effect.
    /// </summary>
    public static List<KeyCode> FunctionKeyboardKeys =
        new List<KeyCode>()
        {
            KeyCode.Tab,
            KeyCode.CapsLock,
            KeyCode.LeftControl,
            KeyCode.LeftCommand,
            KeyCode.LeftAlt,
            KeyCode.LeftCommand,
            KeyCode.LeftWindows,
            KeyCode.AltGr,
            KeyCode.RightAlt,
            KeyCode.RightCommand,
            KeyCode.RightCommand,
            KeyCode.RightControl,
            KeyCode.RightWindows,
            KeyCode.RightShift,
        };

    /// <summary>
    /// Short display text, applied after the "Alpha" prefix is stripped, so an entry here always
    /// wins, e.g. Keypad7 becomes "NUM 7".
    /// </summary>
    public static Dictionary<KeyCode, string> KeysToStrings =
        new Dictionary<KeyCode, string>()
        {
            {KeyCode.Comma, ","},
            {KeyCode.Period, "."},
            {KeyCode.Ampersand, "&"},
            {KeyCode.Asterisk, "*"},
            {KeyCode.At, "@"},
            {KeyCode.BackQuote, "`"},
            {KeyCode.Backslash, "\\"},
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
            {KeyCode.Quote, "'"},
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
            {KeyCode.CapsLock, "CPS LCK"},
        };

    /// <summary>
    /// Hardware type GUIDs whose joystick bindings use the "Playstation" sprite group instead of
    /// "XBox". They are checked only after the eight-zeros prefix test in GetAxisNameAndDirection.
    /// </summary>
    public static List<Guid> PlaystationControllerGUIDS =
        new List<Guid>()
        {
            new Guid("d2aef070-7caa-42ff-b2dc-daac7e4a62b4"),
            new Guid("a75d195b-27a8-41ac-97db-2bd5a649a817"),
            new Guid("1b5a521b-6833-4c54-ab6c-bac653c93e9c"),
            new Guid("7c338d42-ec21-4402-84ed-7ab547343c19"),
            new Guid("274096a0-b4d5-413f-bb4c-7dd68cae6f0f"),
            new Guid("65ea105c-6390-4d11-a49b-13a402b1f2d9"),
            new Guid("c3ad3cad-c7cf-4ca8-8c2e-e3df8d9960bb"),
            new Guid("71dfe6c8-9e81-428f-a58e-c7e664b7fbed"),
            new Guid("cd9718bf-a87a-44bc-8716-60a0def28a9f"),
            new Guid("5286706d-19b4-4a45-b635-207ce78d8394"),
        };

    /// <summary>
    /// Visible only while the player has at least one joystick. OnEnable and the connect and
    /// disconnect handlers keep it in step.
    /// </summary>
    [SerializeField] private GameObject m_controllerLayoutButton;
    /// <summary>
    /// Handed to UIManager.ButtonMapConflict while a conflict has left an action unbound.
    /// ShowWarning flashes it for two real-time seconds.
    /// </summary>
    [SerializeField] private GameObject m_closeMenuWarning;
    /// <summary>
    /// Hidden while a conflict leaves an action unbound, and shown again by OnInputMapped and
    /// ResetController.
    /// </summary>
    [SerializeField] private GameObject m_backButton;

    #region Private Variables

    /// <summary>
    /// Action id being rebound. SetInputFor(int) sets it, and the one-argument
    /// GetFirstActionelementMap reads it when the mapper starts and again in OnInputMapped.
    /// </summary>
    private int m_currentActionSetId;
    /// <summary>
    /// Rewired controller id used in every map lookup: the first joystick's id, −1 when Joystick is
    /// chosen with none connected, and 0 for keyboard and mouse.
    /// </summary>
    private int m_selectedControllerId;

    /// <summary>
    /// Raised only after the mappers have started (WaitForInputSet) and cleared in OnStopped.
    /// </summary>
    private bool m_settingButton = false;

    /// <summary>
    /// Set by OnEnable, or by GetCurrentButton when it is called before OnEnable. Until then
    /// GetLastActiveController returns null.
    /// </summary>
    private bool m_setTypeBeforeLoad;

    /// <summary>
    /// Chooses which maps, layouts and mappers every other method works on.
    /// </summary>
    private ControllerType m_currentTypeSet;

    /// <summary>
    /// Button being rebound. SetInputFor(InputMapperButtonSettings) tints it red, and OnStopped and
    /// OnInputMapped tint it white again.
    /// </summary>
    private InputMapperButtonSettings m_currentButtonSet;

    // Init Input Mappers
    private Player m_player;
    /// <summary>
    /// One mapper per device kind, all reporting to the same callbacks. A handler tells them apart
    /// only through the event data's inputMapper.
    /// </summary>
    private InputMapper m_joystickInputMapper;
    private InputMapper m_mouseInputMapper;
    private InputMapper m_keyboardInputMapper;

    /// <summary>
    /// Rule set instance 1, left as the only enabled set for the Mouse type.
    /// OnControllerDisconnected reads its flag to choose the fallback type.
    /// </summary>
    private ControllerMapLayoutManager.RuleSet keyMouseRules;

    /// <summary>
    /// Rule set instance 0, left as the only enabled set for the Keyboard type.
    /// </summary>
    private ControllerMapLayoutManager.RuleSet keyOnlyRules;

    #endregion

    // instantiateing
    private void Awake()
    {
        // Created here rather than in OnEnable, so OnDisable can call Stop on them even when
        // OnEnable returned early.
        m_joystickInputMapper = new InputMapper();
        m_mouseInputMapper = new InputMapper();
        m_keyboardInputMapper = new InputMapper();
    }

    private void OnEnable()
    {
        // Returning here leaves Initialized false and subscribes nothing; setup runs only on a
        // later enable.
        if (!ReInput.isReady)
        {
            return;
        }

        // Set the player object
        if (SceneManager.GetActiveScene().buildIndex != 1)
        {
            // Outside scene 1 the player comes from GameManager; in scene 1 Rewired's player 0 is
            // used directly.
            m_player = GameManager.Instance.Player.PlayerInput;
        }
        else
        {
            m_player = ReInput.players.GetPlayer(0);
        }

        // In scene 1 the rule sets are never added and keyMouseRules and keyOnlyRules stay unset.
        // SelectController skips its rule switching there by the same scene check.
        if (SceneManager.GetActiveScene().buildIndex != 1)
        {
            // The instances are added to the player's layout manager so SelectController can
            // toggle them, and Apply makes the manager act on them now.
            keyMouseRules = ReInput.mapping.GetControllerMapLayoutManagerRuleSetInstance(1);
            keyOnlyRules = ReInput.mapping.GetControllerMapLayoutManagerRuleSetInstance(0);
            m_player.controllers.maps.layoutManager.ruleSets.Add(keyMouseRules);
            m_player.controllers.maps.layoutManager.ruleSets.Add(keyOnlyRules);
            m_player.controllers.maps.layoutManager.Apply();
        }

        /*
         * Subscribing to all Input Mapper callbacks
         */
        // Gamepad stuff
        m_joystickInputMapper.options.timeout = 5;
        // Mouse X and Y axes are ignored, so moving the mouse while listening is not taken as the
        // new binding. The timeout is in seconds.
        m_joystickInputMapper.options.ignoreMouseXAxis = true;
        m_joystickInputMapper.options.ignoreMouseYAxis = true;
        m_joystickInputMapper.InputMappedEvent += OnInputMapped;
        m_joystickInputMapper.StoppedEvent += OnStopped;
        m_joystickInputMapper.ConflictFoundEvent += OnConflictFound;

        // Mouse buttons
        m_mouseInputMapper.options.timeout = 5;
        m_mouseInputMapper.options.ignoreMouseXAxis = true;
        m_mouseInputMapper.options.ignoreMouseYAxis = true;
        m_mouseInputMapper.InputMappedEvent += OnInputMapped;
        m_mouseInputMapper.StoppedEvent += OnStopped;
        m_mouseInputMapper.ConflictFoundEvent += OnConflictFound;

        // Keyboard
        m_keyboardInputMapper.options.timeout = 5;
        m_keyboardInputMapper.options.ignoreMouseXAxis = true;
        m_keyboardInputMapper.options.ignoreMouseYAxis = true;
        // A modifier such as Left Shift may be bound on its own, but key-plus-modifier
        // combinations may not. OnIsElementAllowed sees each polled keyboard element first.
        m_keyboardInputMapper.options.allowKeyboardModifierKeyAsPrimary = true;
        m_keyboardInputMapper.options.allowKeyboardKeysWithModifiers = false;
        m_keyboardInputMapper.options.isElementAllowedCallback = OnIsElementAllowed;
        m_keyboardInputMapper.InputMappedEvent += OnInputMapped;
        m_keyboardInputMapper.StoppedEvent += OnStopped;
        m_keyboardInputMapper.ConflictFoundEvent += OnConflictFound;

        // Initialized is set before SelectController, so that call stops the mappers on a change
        // and schedules the HUD refresh and save. m_setTypeBeforeLoad unblocks
        // GetLastActiveController.
        Initialized = true;
        m_setTypeBeforeLoad = true;

        // Every method here reads Rewired's user data store as TestStoreInput, so the store must
        // be that type. Its LayoutSave.ActiveController holds the type chosen last.
        DebugX.Log($"selecting {(ReInput.userDataStore as TestStoreInput).LayoutSave.ActiveController} on enable", DebugX.Team.Josua);
        // At the first call the SelectController starts the LoadMaps with input data of the settings disk file
        SelectController((int)(ReInput.userDataStore as TestStoreInput).LayoutSave.ActiveController);

        // The handlers subscribed below keep this button in step after enabling.
        m_controllerLayoutButton.SetActive(m_player.controllers.joystickCount != 0);

        ReInput.ControllerConnectedEvent += OnControllerConnected;
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
    }

    private void OnDisable()
    {
        // RemoveAllEventListeners drops the three callbacks, which is why OnEnable subscribes them
        // again on each enable.
        m_joystickInputMapper.Stop();
        m_joystickInputMapper.RemoveAllEventListeners();

        m_mouseInputMapper.Stop();
        m_mouseInputMapper.RemoveAllEventListeners();

        m_keyboardInputMapper.Stop();
        m_keyboardInputMapper.RemoveAllEventListeners();

        ReInput.ControllerConnectedEvent -= OnControllerConnected;
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
    }

    /// <summary>
    /// Stores the type in the layout save and calls Load(false), then checks whether the type or
    /// the controller id changed. For example, going from Keyboard (id 0) to Joystick with a pad of
    /// id 3 changes both. A change stops all mappers. Outside scene 1, Keyboard and Mouse leave
    /// just their own rule set enabled. The HUD refresh, and on a change the save, wait until the
    /// store has finished loading.
    /// </summary>
    public void SelectController(int type)
    {
        bool changed;

        (ReInput.userDataStore as TestStoreInput).LayoutSave.ActiveController = (ControllerType)type;
        (ReInput.userDataStore as TestStoreInput).Load(false);

        changed = false;
        if (type != (int)m_currentTypeSet)
        {
            m_currentTypeSet = (ControllerType)type;
            changed = true;
        }

        int beforeSelectId = m_selectedControllerId;

        if (m_currentTypeSet == ControllerType.Joystick)
        {
            if (m_player.controllers.joystickCount > 0)
            {
                // With several pads, the first in the player's Joysticks list is chosen.
                m_selectedControllerId = m_player.controllers.Joysticks[0].id;
            }
            else
            {
                m_selectedControllerId = -1;
            }
        }
        else
        {
            m_selectedControllerId = 0;
        }

        if (m_selectedControllerId != beforeSelectId)
        {
            changed = true;
        }

        // Skipped when called before OnEnable has finished, e.g. from GetCurrentButton. The early
        // return below then skips the HUD refresh and save as well.
        if (Initialized && changed)
        {
            m_joystickInputMapper.Stop();
            m_mouseInputMapper.Stop();
            m_keyboardInputMapper.Stop();
        }

        if (SceneManager.GetActiveScene().buildIndex != 1 && Initialized)
        {
            // Every rule set on the layout manager is disabled, not only the two added here, so
            // exactly one stays on. The Joystick type leaves the rules as they are.
            if (m_currentTypeSet == ControllerType.Keyboard)
            {
                foreach (ControllerMapLayoutManager.RuleSet rule in m_player.controllers.maps.layoutManager.ruleSets)
                {
                    rule.enabled = false;
                }

                keyOnlyRules.enabled = true;
                m_player.controllers.maps.layoutManager.Apply();
            }
            else if (m_currentTypeSet == ControllerType.Mouse)
            {
                foreach (ControllerMapLayoutManager.RuleSet rule in m_player.controllers.maps.layoutManager.ruleSets)
                {
                    rule.enabled = false;
                }

                keyMouseRules.enabled = true;
                m_player.controllers.maps.layoutManager.Apply();
            }
        }

        if (!Initialized)
        {
            return;
        }
        // The HUD is refreshed only once TestStoreInput.Loading is false, after the Load(false)
        // call above has completed. The save waits for the same point.
        StartCoroutine(WaitForInputLoaded(() =>
        {
            UpdateGraphics(); // Update used button sprites

            if (changed)
            {
                ReInput.userDataStore.Save();
            }
        }));
    }

    /*
     * Updates the button graphic and text
     */
    public void UpdateGraphics()
    {
        // For every ID
        foreach (int id in
           ReInput.mapping.ActionsInCategory(2)
           .Select(action =>
           action.id))
        {
            // Check if the ID has an corresponding action mapping and wipe the graphic if not
            if (m_player.controllers.maps.ElementMapsWithAction(id, true).Count() == 0)
            {
                // Every HUD element whose ButtonType casts to this action id is cleared, so
                // several elements can show one action.
                foreach (var obj in UIManager.Instance.InputHUDElements
                    .Where(x => (int)x.ButtonType == id))
                {
                    obj.SetButton("None", "None", "None");

                    // Override disable for for input mapping
                    if (obj.GetType() == typeof(ButtonHandler) && (obj as ButtonHandler).IsInputMapButtonField)
                    {
                        (obj as ButtonHandler).Settings.ButtonImage.color = (obj as ButtonHandler).Settings.ErrorColor;
                    }
                }
            }

            // Get all of the mappings on the same ID and updates the graphics
            foreach (ActionElementMap actionElementMap in m_player.controllers.maps.ElementMapsWithAction(id, true))
            {
                // With the saved type Joystick, only joystick maps drive the HUD. With Keyboard or
                // Mouse, every map does, joystick ones included, and a later map for the same
                // action overwrites the earlier text. For example, with Jump on Space and on a pad
                // button in Keyboard mode, the map that comes last in ElementMapsWithAction
                // decides the label.
                if (actionElementMap.controllerMap.controllerType == (ReInput.userDataStore as TestStoreInput).LayoutSave.ActiveController &&
                    actionElementMap.controllerMap.controllerType == ControllerType.Joystick)
                {
                    UpdateGraphics(actionElementMap);
                }
                else if ((ReInput.userDataStore as TestStoreInput).LayoutSave.ActiveController != ControllerType.Joystick)
                {
                    UpdateGraphics(actionElementMap);
                }
            }
        }
    }

    /*
     * Resets the corresponding LoadMap
     */
    public void ResetController()
    {
        // Loads the category-2 map for the current type again: layout 2 for Keyboard, layout 1 for
        // both keyboard and mouse in Mouse mode, layout 0 for Joystick. It then refreshes every
        // HUD element, detaches the conflict warning and saves.
        switch (m_currentTypeSet)
        {
            case ControllerType.Keyboard:
                m_player.controllers.maps.LoadMap(ControllerType.Keyboard, m_selectedControllerId, 2, 2);
                break;
            case ControllerType.Mouse:
                // Load both mouse and keyboard
                m_player.controllers.maps.LoadMap(ControllerType.Keyboard, m_selectedControllerId, 2, 1);
                m_player.controllers.maps.LoadMap(ControllerType.Mouse, m_selectedControllerId, 2, 1);
                break;
            case ControllerType.Joystick:
                m_player.controllers.maps.LoadMap(ControllerType.Joystick, m_selectedControllerId, 2, 0);
                break;
            default:
                break;
        }

        foreach (int actionId in
           ReInput.mapping.ActionsInCategory(2)
           .Select(action =>
           action.id))
        {
            // Update the graphics for every mapping of the ID
            foreach (ActionElementMap actionElementMap in m_player.controllers.maps.ElementMapsWithAction(actionId, true))
            {
                foreach (var obj in UIManager.Instance.InputHUDElements
                        .Where(x => (int)x.ButtonType == actionId))
                {
                    if (m_player.controllers.maps.ElementMapsWithAction(actionId, true).Count() == 0)
                    {
                        obj.SetButton("None", "None", "None");

                        // Ignore enable overrides for for input mapping
                        if (obj.GetType() == typeof(ButtonHandler) && (obj as ButtonHandler).IsInputMapButtonField)
                        {
                            (obj as ButtonHandler).Settings.ButtonImage.color = (obj as ButtonHandler).Settings.ErrorColor;
                        }
                    }
                    else
                    {
                        // An action with mappings gets its input-mapping button tinted white
                        // again, which removes an error tint left by a conflict.
                        if (obj.GetType() == typeof(ButtonHandler) && (obj as ButtonHandler).IsInputMapButtonField)
                        {
                            (obj as ButtonHandler).Settings.ButtonImage.color = Color.white;
                        }
                    }
                }

                // Updates graphics
                if (actionElementMap.controllerMap.controllerType == (ReInput.userDataStore as TestStoreInput).LayoutSave.ActiveController &&
                    actionElementMap.controllerMap.controllerType == ControllerType.Joystick)
                {
                    UpdateGraphics(actionElementMap);
                }
                else if ((ReInput.userDataStore as TestStoreInput).LayoutSave.ActiveController != ControllerType.Joystick)
                {
                    UpdateGraphics(actionElementMap);
                }
            }
        }

        // Same ending as OnInputMapped once the last missing action is bound: the warning is
        // detached and the back button shown.
        UIManager.Instance.ButtonMapConflict = null;
        m_backButton.SetActive(true);

        ReInput.userDataStore.Save();
    }

    /*
     * Set what actionelementmap to get input from before running mapper
     */
    public void SetInputFor(InputMapperButtonSettings button)
    {
        // Starts a rebind from the UI: remembers the button, tints it red and starts the delayed
        // mapper. The UI event system is switched off until OnStopped or OnInputMapped switches it
        // back on.
        DebugX.Log($"start input set with id {button.InputId} on {m_currentTypeSet}", DebugX.Team.Josua);
        m_currentButtonSet = button;
        button.ButtonSprite.Renderer.color = Color.red;
        m_currentButtonSet.ButtonSprite.Image.color = Color.red;

        SetInputFor((int)button.InputId);

        UIManager.Instance.EventSystem.enabled = false;
    }

    /// <summary>
    /// Gives the sprite group, label and text for the first binding of the action on an enabled map
    /// of the current type, or three empty strings when none is found. Keyboard and mouse maps both
    /// count for the Keyboard and Mouse types. When called before OnEnable, it first picks the
    /// player and the saved type itself.
    /// </summary>
    public void GetCurrentButton(ButtonMapperActions action, out string category, out string label, out string text)
    {
        // Sets m_player, m_currentTypeSet and m_selectedControllerId the way OnEnable and
        // SelectController do. GameManager's player is used only once GameManager reports it is
        // initialized.
        void SetCurrentType(ControllerType type)
        {
            if (m_player == null)
            {
                if (SceneManager.GetActiveScene().buildIndex != 1 && GameManager.Instance.Initialized)
                {
                    m_player = GameManager.Instance.Player.PlayerInput;
                }
                else
                {
                    m_player = ReInput.players.GetPlayer(0);
                }
            }

            if (type != m_currentTypeSet)
            {
                m_currentTypeSet = type;
            }

            if (m_currentTypeSet == ControllerType.Joystick)
            {
                if (m_player.controllers.joystickCount > 0)
                {
                    m_selectedControllerId = m_player.controllers.Joysticks[0].id;
                    return;
                }
                m_selectedControllerId = -1;
                return;
            }
            m_selectedControllerId = 0;
        }

        // Runs at most once, since m_setTypeBeforeLoad is set right after and also by OnEnable.
        // SelectController still sees Initialized false here, so it only writes and loads the
        // layout save.
        if (!Initialized && !m_setTypeBeforeLoad)
        {
            SetCurrentType((ReInput.userDataStore as TestStoreInput).LayoutSave.ActiveController);
            SelectController((int)(ReInput.userDataStore as TestStoreInput).LayoutSave.ActiveController);
            m_setTypeBeforeLoad = true;
        }

        category = "";
        label = "";
        text = "";

        List<ControllerMap> maps = m_player.controllers.maps.GetAllMaps().ToList();
        if (maps == null || maps.Count == 0)
        {
            return;
        }

        ActionElementMap aem = null;
        // Maps are searched in GetAllMaps order and the first binding found wins. Disabled maps
        // are skipped even when their type matches.
        foreach (ControllerMap map in maps)
        {
            if (aem != null)
            {
                break;
            }

            if (map.enabled)
            {
                // Joystick maps match only the Joystick type; any non-joystick map matches either
                // Keyboard or Mouse.
                if ((map.controllerType == ControllerType.Joystick &&
                    m_currentTypeSet == ControllerType.Joystick) ||
                    (map.controllerType != ControllerType.Joystick &&
                    (m_currentTypeSet == ControllerType.Keyboard ||
                    m_currentTypeSet == ControllerType.Mouse)))
                {
                    aem = GetFirstActionelementMap(map, (int)action);
                }
            }
        }

        if (aem == null)
        {
            return;
        }

        GetAxisNameAndDirection(aem, out category, out label, out text);
    }

    /// <summary>
    /// Returns null until m_setTypeBeforeLoad is set; before that, m_player may still be unset.
    /// </summary>
    public Controller GetLastActiveController()
    {
        if (!m_setTypeBeforeLoad)
        {
            return null;
        }

        return m_player.controllers.GetLastActiveController();
    }

    /// <summary>
    /// Looks up the category-2 map for the last active controller's type, but with the layout of
    /// the chosen type. For example, with the Mouse type and a pad used last, it asks for a
    /// joystick map in layout 1. Returns null when no controller has been active.
    /// </summary>
    public ControllerMap GetLastActiveInGameMap()
    {
        Controller controller = m_player.controllers.GetLastActiveController();
        if (controller == null)
        {
            DebugX.Log("No last controller");
            return null;
        }
        return m_player.controllers.maps.GetMap(
            controller.type,
            m_selectedControllerId,
            2,
            m_currentTypeSet == ControllerType.Keyboard ? 2 :
            m_currentTypeSet == ControllerType.Mouse ? 1 : 0);
    }

    /// <summary>
    /// Builds saved-or-default category-2 map instances for the current type and layout. Returns
    /// null when a needed controller type is missing from the player's controllers; Mouse needs
    /// both keyboard and mouse. Otherwise returns a list, which is empty for other types.
    /// </summary>
    private List<ControllerMap> GetCurrentSelectedMaps()
    {
        var maps = new List<ControllerMap>();

        IEnumerable<Controller> controllers = m_player.controllers.Controllers;

        switch (m_currentTypeSet)
        {
            case ControllerType.Keyboard:
                if (!controllers.Any(a => a.type == ControllerType.Keyboard))
                {
                    return null;
                }
                var map = ReInput.mapping.GetControllerMapInstanceSavedOrDefault(0, m_player.controllers.GetController(ControllerType.Keyboard, m_selectedControllerId), 2, 2);
                if (map != null)
                {
                    maps.Add(map);
                }
                break;
            case ControllerType.Mouse:
                // Load both mouse and keyboard
                if (!controllers.Any(a => a.type == ControllerType.Keyboard))
                {
                    return null;
                }
                if (!controllers.Any(a => a.type == ControllerType.Mouse))
                {
                    return null;
                }
                var keymap = ReInput.mapping.GetControllerMapInstanceSavedOrDefault(0, m_player.controllers.GetController(ControllerType.Keyboard, m_selectedControllerId), 2, 1);
                var mousemap = ReInput.mapping.GetControllerMapInstanceSavedOrDefault(0, m_player.controllers.GetController(ControllerType.Mouse, m_selectedControllerId), 2, 1);
                if (keymap != null)
                {
                    maps.Add(keymap);
                }
                if (mousemap != null)
                {
                    maps.Add(mousemap);
                }
                break;
            case ControllerType.Joystick:
                if (!controllers.Any(a => a.type == ControllerType.Joystick))
                {
                    return null;
                }
                var joymap = ReInput.mapping.GetControllerMapInstanceSavedOrDefault(0, m_player.controllers.GetController(ControllerType.Joystick, m_selectedControllerId), 2, 0);
                if (joymap != null)
                {
                    maps.Add(joymap);
                }
                break;
            default:
                break;
        }

        return maps;
    }

    // Returns the first ActionElementMap from the map with the set mapping id
    private ActionElementMap GetFirstActionelementMap(ControllerMap controllerMap)
    {
        // Depends on m_currentActionSetId, so it must run after SetInputFor(int). Returns null and
        // logs an error when the map has no binding for that action, leaving the mapper's context
        // nothing to replace.
        if (controllerMap.ElementMapsWithAction(m_currentActionSetId).Count() > 0)
        {
            return controllerMap.ElementMapsWithAction(m_currentActionSetId).First();
        }

        DebugX.LogError($"{m_currentActionSetId} not found in {controllerMap.controllerType} maps");

        return null;
    }

    // Overload: Returns the first ActionElementMap from the map with the set mapping id
    private ActionElementMap GetFirstActionelementMap(ControllerMap controllerMap, int actionId)
    {
        // Returns the first binding of actionId in the map, or null when there is none.
        // GetCurrentButton calls it with ButtonMapperActions values.
        if (controllerMap == null)
        {
            DebugX.Log("controller map null");
        }
        if (controllerMap.ElementMapsWithAction(actionId) == null)
        {
            DebugX.Log("aem null");
        }
        return controllerMap.ElementMapsWithAction(actionId).Count() > 0 ? controllerMap.ElementMapsWithAction(actionId).First() : null;
    }

    /*
     * Sets the Rewired Actions id for the key and starts the input mapping procedure
     */
    private void SetInputFor(int buttonAction)
    {
        // Stored before the coroutine starts, because InitiateInputMapper reads it after the wait.
        m_currentActionSetId = buttonAction;

        StartCoroutine(WaitForInputSet());
    }

    /// <summary>
    /// Started with StartCoroutine. It checks TestStoreInput.Loading each frame and runs the
    /// action, which may be null, once loading is over.
    /// </summary>
    public IEnumerator WaitForInputLoaded(Action inputLoadedAction)
    {
        yield return new WaitUntil(() => !(ReInput.userDataStore as TestStoreInput).Loading);
        inputLoadedAction?.Invoke();
    }

    /*
     * Extra wait to get correct input in
     */
    private IEnumerator WaitForInputSet()
    {
        // Waits in real time, so it also passes while Time.timeScale is 0. m_settingButton goes up
        // only after the mappers have been started.
        yield return new WaitForSecondsRealtime(0.1f);

        InitiateInputMapper();

        // Start input set
        m_settingButton = true;
    }

    // Shows the close menu warning for a short time
    private IEnumerator ShowWarning()
    {
        // Real-time wait, so the warning goes away after two seconds even while the game is
        // paused.
        m_closeMenuWarning.SetActive(true);
        yield return new WaitForSecondsRealtime(2f);
        m_closeMenuWarning.SetActive(false);
    }

    // Starts input mapper to override the controlelrmap
    private void InitiateInputMapper()
    {
        // Starts the mapper for the current type on the same category-2 map and layout
        // ResetController loads. The new binding targets the positive range of
        // m_currentActionSetId and replaces that action's first binding when there is one.
        switch (m_currentTypeSet)
        {
            case ControllerType.Keyboard:
                ControllerMap keyboardMap = m_player.controllers.maps.GetMap(ControllerType.Keyboard, m_selectedControllerId, 2, 2);
                m_keyboardInputMapper.Start(
                    new InputMapper.Context
                    {
                        actionId = m_currentActionSetId,
                        controllerMap = keyboardMap,
                        actionRange = AxisRange.Positive,
                        actionElementMapToReplace = GetFirstActionelementMap(keyboardMap),
                    }
                );
                break;
            // In Mouse mode, keyboard and mouse listen at once for the same action. Whichever maps
            // first stops the other in OnInputMapped.
            case ControllerType.Mouse:
                ControllerMap keymap = m_player.controllers.maps.GetMap(ControllerType.Keyboard, m_selectedControllerId, 2, 1);
                ControllerMap mousemap = m_player.controllers.maps.GetMap(ControllerType.Mouse, m_selectedControllerId, 2, 1);
                m_keyboardInputMapper.Start(
                    new InputMapper.Context
                    {
                        actionId = m_currentActionSetId,
                        controllerMap = keymap,
                        actionRange = AxisRange.Positive,
                        actionElementMapToReplace = GetFirstActionelementMap(keymap),
                    }
                );
                m_mouseInputMapper.Start(
                    new InputMapper.Context
                    {
                        actionId = m_currentActionSetId,
                        controllerMap = mousemap,
                        actionRange = AxisRange.Positive,
                        actionElementMapToReplace = GetFirstActionelementMap(mousemap),
                    }
                );
                break;
            case ControllerType.Joystick:
                ControllerMap joymap = m_player.controllers.maps.GetMap(ControllerType.Joystick, m_selectedControllerId, 2, 0);
                m_joystickInputMapper.Start(
                    new InputMapper.Context
                    {
                        actionId = m_currentActionSetId,
                        controllerMap = joymap,
                        actionRange = AxisRange.Positive,
                        actionElementMapToReplace = GetFirstActionelementMap(joymap),
                    }
                );
                break;
            default:
                break;
        }
    }

    /*
     * Checks if element can be mapped to rewired etc
     */
    private bool OnIsElementAllowed(ControllerPollingInfo info)
    {
        // Escape is refused and stops both keyboard and mouse mappers, cancelling the rebind;
        // every other element is allowed. Only the keyboard mapper calls this check.
        DebugX.Log($"checking {info.keyboardKey}");
        if (info.keyboardKey == KeyCode.Escape)
        {
            m_keyboardInputMapper.Stop();
            m_mouseInputMapper.Stop();

            return false;
        }

        return true;
    }

    /*
     * Checks if input being mapped collides with other buttons
     */
    private void OnConflictFound(InputMapper.ConflictFoundEventData data)
    {
        // A protected conflict cancels the new binding. Otherwise each conflicting action loses
        // its binding to the new one (Replace): its HUD elements show "None", input-mapping
        // buttons get the error tint, and its id is recorded as missing. For example, binding
        // Space to Attack while Jump uses Space leaves Jump missing and hides the back button.
        if (data.isProtected)
        {
            data.responseCallback(InputMapper.ConflictResponse.Cancel);
            return;
        }

        foreach (ElementAssignmentConflictInfo conflict in data.conflicts)
        {
            DebugX.Log(conflict.action.descriptiveName + " is conflicting and is cleared");

            foreach (var obj in UIManager.Instance.InputHUDElements
                .Where(a => (int)a.ButtonType == conflict.actionId))
            {
                obj.SetButton("None", "None", "None");

                // Override enable for for input mapping
                if (obj.GetType() == typeof(ButtonHandler) && (obj as ButtonHandler).IsInputMapButtonField)
                {
                    (obj as ButtonHandler).Settings.ButtonImage.color = (obj as ButtonHandler).Settings.ErrorColor;
                }
            }
            // The Contains check keeps each id in the list once, so one later mapping of that
            // action clears it.
            if (!m_missingActions.Contains(conflict.actionId))
            {
                m_missingActions.Add(conflict.actionId);
            }
            UIManager.Instance.ButtonMapConflict = m_closeMenuWarning;
            m_backButton.SetActive(false);
        }
        data.responseCallback(InputMapper.ConflictResponse.Replace);
    }

    /*
     * OnStopped callback registereded when input mapping should stop
     */
    private void OnStopped(InputMapper.StoppedEventData obj)
    {
        // Undoes what SetInputFor(InputMapperButtonSettings) set up: the event system comes back,
        // the button turns white and m_settingButton is cleared.
        DebugX.Log("Input mapping stop callback");
        UIManager.Instance.EventSystem.enabled = true;

        m_currentButtonSet.ButtonSprite.Renderer.color = Color.white;
        m_currentButtonSet.ButtonSprite.Image.color = Color.white;

        m_settingButton = false;
    }

    /*
     * OnMapped callback registereded when input has been mapped correctly
     */
    private void OnInputMapped(InputMapper.InputMappedEventData obj)
    {
        DebugX.Log("Input mapped callback");

        // The newly bound action is no longer missing. Once none remain, the warning is detached
        // and the back button returns.
        if (m_missingActions.Contains(obj.actionElementMap.actionId))
        {
            m_missingActions.Remove(obj.actionElementMap.actionId);
        }
        if (m_missingActions.Count == 0)
        {
            UIManager.Instance.ButtonMapConflict = null;
            m_backButton.SetActive(true);
        }

        UIManager.Instance.EventSystem.enabled = true;

        m_currentButtonSet.ButtonSprite.Renderer.color = Color.white;
        m_currentButtonSet.ButtonSprite.Image.color = Color.white;

        m_currentButtonSet.ButtonImage.color = Color.white;

        // The binding is looked up again in the mapper's map with m_currentActionSetId, and its
        // sprite and text are pushed to the HUD.
        ActionElementMap aem = GetFirstActionelementMap(obj.inputMapper.mappingContext.controllerMap);

        UpdateGraphics(aem);

        // Stop other mapper from mapping
        if (m_currentTypeSet == ControllerType.Mouse)
        {
            // In Mouse mode, the mapper that did not fire may still be listening. It is stopped,
            // and the binding it was going to replace is deleted first, so the action keeps only
            // the new binding. For example, choosing a mouse button for Jump removes Jump's old
            // key from the keyboard map.
            if (m_keyboardInputMapper.status == InputMapper.Status.Listening && obj.inputMapper != m_keyboardInputMapper)
            {
                if (m_keyboardInputMapper.mappingContext.actionElementMapToReplace != null)
                {
                    m_keyboardInputMapper.mappingContext.controllerMap.DeleteElementMap(m_keyboardInputMapper.mappingContext.actionElementMapToReplace.id);
                }
                m_keyboardInputMapper.Stop();
            }
            else if (m_mouseInputMapper.status == InputMapper.Status.Listening && obj.inputMapper != m_mouseInputMapper)
            {
                if (m_mouseInputMapper.mappingContext.actionElementMapToReplace != null)
                {
                    m_mouseInputMapper.mappingContext.controllerMap.DeleteElementMap(m_mouseInputMapper.mappingContext.actionElementMapToReplace.id);
                }
                m_mouseInputMapper.Stop();
            }
        }

        // Saved after every successful binding.
        ReInput.userDataStore.Save();
    }

    private void OnControllerConnected(ControllerStatusChangedEventArgs args)
    {
        // Only shows the layout button; the selected type is left unchanged.
        if (args.controllerType == ControllerType.Joystick && !m_controllerLayoutButton.activeSelf)
        {
            m_controllerLayoutButton.SetActive(true);
        }
    }

    private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        // When the last joystick goes, the button is hidden and the type falls back to Mouse if
        // the keyboard-and-mouse rules are on, otherwise Keyboard. This happens whatever the
        // current type is.
        if (args.controllerType == ControllerType.Joystick &&
            m_controllerLayoutButton.activeSelf &&
            m_player.controllers.joystickCount == 0)
        {
            m_controllerLayoutButton.SetActive(false);
            if (keyMouseRules != null && keyMouseRules.enabled)
            {
                SelectController((int)ControllerType.Mouse);
            }
            else
            {
                SelectController((int)ControllerType.Keyboard);
            }
        }
    }

    /*
     * Updates the graphic and text for one of the UI elements
     */
    private void UpdateGraphics(ActionElementMap actionElementMap)
    {
        GetAxisNameAndDirection(actionElementMap, true);
    }

    /*
     * Get the Input Mapping Button name and update top corrsponding graphics when required
     */
    private void GetAxisNameAndDirection(ActionElementMap aem, bool updateHUDElements)
    {
        GetAxisNameAndDirection(aem, out string category, out string label, out string text);

        if (updateHUDElements)
        {
            // Update the elements
            foreach (var obj in UIManager.Instance.InputHUDElements
                .Where(a => (int)a.ButtonType == aem.actionId))
            {
                // Every HUD element for this action gets the same three strings, so all of them
                // show this one binding.
                obj.SetButton(category, label, text);
            }
        }

    }

    // Get the string and axis to access the correct sprty from the atlas, in addition to ignoring unnecessary characters
    private void GetAxisNameAndDirection(ActionElementMap actionElementMap, out string category, out string label, out string text)
    {
        // The category names a sprite group: "Keyboard" for keyboard and mouse maps, and "XBox"
        // for joysticks unless a rule below changes it.
        if (actionElementMap.controllerMap.controllerType != ControllerType.Joystick)
        {
            category = "Keyboard";
        }
        else
        {
            category = "XBox";
        }

        if (actionElementMap.controllerMap.controllerType == ControllerType.Joystick)
        {
            // A hardware type GUID whose text starts with eight zeros uses the "Default Joystick"
            // group. An axis gets label "Button Menu" and text made of the element name plus its
            // pole, e.g. a name X on the negative side gives "X-".
            if (actionElementMap.controllerMap.controller.hardwareTypeGuid.ToString().StartsWith("00000000"))
            {
                category = "Default Joystick";

                if (actionElementMap.elementType == ControllerElementType.Axis)
                {
                    label = "Button Menu";
                    text = $"{actionElementMap.elementIdentifierName}{(actionElementMap.axisContribution == Pole.Positive ? '+' : '-')}";
                    return;
                }
                label = "Button";
                string button = actionElementMap.elementIdentifierName;
                // Names starting with "Button" lose their first seven characters, so "Button 5"
                // becomes "5". Names ending in "Button" that start with Right or Left shorten to
                // "RS" or "LS". Any other name stays as it is.
                if (button.StartsWith("Button"))
                {
                    button = button.Remove(0, 7);
                }
                else if (button.EndsWith("Button"))
                {
                    if (button.StartsWith("Right"))
                    {
                        button = "RS";
                    }
                    else if (button.StartsWith("Left"))
                    {
                        button = "LS";
                    }
                }
                text = button;
                return;
            }

            // For other joysticks only the group may change; the element name becomes the label
            // and the text is empty.
            if (PlaystationControllerGUIDS.Contains(actionElementMap.controllerMap.controller.hardwareTypeGuid))
            {
                category = "Playstation";
            }
            label = actionElementMap.elementIdentifierName;
            text = "";
            return;
        }
        else if (actionElementMap.controllerMap.controllerType == ControllerType.Mouse)
        {
            // Left and right mouse buttons use their name as the label with no text. A name
            // without "3" gets label "Mouse Button" and text made of the name after its first 13
            // characters plus "#fff", so "Mouse Button 4" gives "4#fff". A name containing "3"
            // uses label "Mouse Button 3".
            string mouseString = actionElementMap.elementIdentifierName;
            if (mouseString == "Left Mouse Button" || mouseString == "Right Mouse Button")
            {
                label = mouseString;
                mouseString = "";
            }
            else if (!mouseString.Contains("3"))
            {
                label = "Mouse Button";
                mouseString = (mouseString.Length >= 13 ? mouseString.Remove(0, 13) : mouseString) + "#fff";
            }
            else
            {
                label = "Mouse Button 3";
                mouseString = "";
            }
            text = mouseString;
            return;
        }

        // Keyboard text starts from the KeyCode name with any "Alpha" prefix stripped (Alpha7
        // gives "7"), then takes a KeysToStrings entry when one exists. Function keys keep that
        // text under label "Function". Special keys move it into the label with empty text. Every
        // other key uses label "Normal".
        string key = actionElementMap.keyCode.ToString();
        if (key.Contains("Alpha"))
        {
            key = key.Remove(0, 5);
        }
        if (KeysToStrings.ContainsKey(actionElementMap.keyCode))
        {
            key = KeysToStrings[actionElementMap.keyCode];
        }
        if (FunctionKeyboardKeys.Contains(actionElementMap.keyCode))
        {
            label = "Function";
        }
        else if (SpecialKeyboardKeys.Contains(actionElementMap.keyCode))
        {
            label = key;
            key = "";
        }
        else
        {
            label = "Normal";
        }
        text = key;
    }
}
