/*
 * Stores one set of key bindings as a ScriptableObject asset and converts it to and from
 * InputSettings. SetPresetValues copies bindings in, GetValues copies them out into the cached
 * inputValues field, and AreSameValues compares both, using SameKeys for the key arrays. Key
 * arrays move between preset and settings by reference, so both can end up holding the same array
 * instances. InUse is hidden from the Inspector, and none of these methods reads or writes it.
 */
using Rewired;
using System;
using UnityEngine;

/// <summary>
/// Serializable Object that controls different input setups of the player.
/// </summary>
[CreateAssetMenu(menuName = "Lucky Tower/Input/Input Preset", fileName = "New Input Preset", order = 2)]
public class InputPreset : ScriptableObject
{
    /// <summary>
    /// Checks is the preset is in use by a player.
    /// </summary>
    [HideInInspector]
    public bool InUse;
    /// <summary>
    /// Specifies if the input device that commands the game is a keyboard or a gamepad. Keyboard = true; Gamepad = false;
    /// </summary>
    public bool IsKeyboard;

    /// <summary>
    /// Specifies the controller type of the input device.
    /// </summary>
    public ControllerTypes ControllerType = ControllerTypes.None;

    /// <summary>
    /// Input Button for left movement.
    /// </summary>
    public KeyCode LeftKey;
    /// <summary>
    /// Input Button for right movement.
    /// </summary>
    public KeyCode RightKey;
    /// <summary>
    /// Specifies if the X-Axis must be inverted.
    /// </summary>
    public bool InvertXAxis;
    /// <summary>
    /// Input Button for up movement.
    /// </summary>
    public KeyCode UpKey;
    /// <summary>
    /// Input Button for down movement.
    /// </summary>
    public KeyCode DownKey;
    /// <summary>
    /// Specifies if the Y-Axis must be inverted.
    /// </summary>
    public bool InvertYAxis;
    /// <summary>
    /// Input Buttons for jumping.
    /// </summary>
    public Key[] JumpKeys;
    /// <summary>
    /// Input Buttons for jumping down.
    /// </summary>
    public Key[] JumpDownKeys;
    /// <summary>
    /// Input Buttons for attacking.
    /// </summary>
    public Key[] AttackKeys;
    /// <summary>
    /// Input Buttons for throwing.
    /// </summary>
    public Key[] ThrowKeys;
    /// <summary>
    /// Input Buttons for looting.
    /// </summary>
    public Key[] LootKeys;
    /// <summary>
    /// Input Buttons for picking up.
    /// </summary>
    public Key[] PickupKeys;
    /// <summary>
    /// Input Buttons for dropping.
    /// </summary>
    public Key[] DropKeys;
    /// <summary>
    /// Input Buttons for equipping.
    /// </summary>
    public Key[] EquipKeys;
    /// <summary>
    /// Input Buttons for swapping.
    /// </summary>
    public Key[] SwapKeys;
    /// <summary>
    /// Input Buttons for using action above head.
    /// </summary>
    public Key[] TalkKeys;
    /// <summary>
    /// Input Buttons for using action below head.
    /// </summary>
    public Key[] CommentKeys;
    /// <summary>
    /// Input Buttons for entering doors.
    /// </summary>
    public Key[] EnterDoorKeys;
    /// <summary>
    /// Input Buttons for opening the character/dialogue menu.
    /// </summary>
    public Key[] OpenMenuKeys;

    /// <summary>
    /// Input Buttons for the first option.
    /// </summary>
    [Header("Menu Keys")]
    public Key[] FirstOptionKeys;
    /// <summary>
    /// Input Buttons for the second option.
    /// </summary>
    public Key[] SecondOptionKeys;
    /// <summary>
    /// Input Buttons for the third option.
    /// </summary>
    public Key[] ThirdOptionKeys;

    /// <summary>
    /// Current input values. 
    /// </summary>
    private InputSettings inputValues;

    /// <summary>
    /// Constructor for saving member variables of a default input setup.
    /// </summary>
    /// <param name="pattern">The default input setup to take the values from.</param>
    public InputPreset(CommandPattern pattern)
    {
        // Copies every binding from a CommandPattern. IsKeyboard, ControllerType and InUse are not
        // set here and keep their field values; for example, ControllerType stays None.
        LeftKey = pattern.WalkLeftKey;
        RightKey = pattern.WalkRightKey;
        InvertXAxis = pattern.InvertXAxis;
        UpKey = pattern.WalkUpKey;
        DownKey = pattern.WalkDownKey;
        InvertYAxis = pattern.InvertYAxis;
        // Array fields take the pattern's array references, not copies, so later edits to an
        // element through either object show in both.
        JumpKeys = pattern.JumpKeys;
        JumpDownKeys = pattern.JumpDownKeys;
        AttackKeys = pattern.AttackKeys;
        ThrowKeys = pattern.ThrowKeys;
        LootKeys = pattern.LootKeys;
        PickupKeys = pattern.PickUpKeys;
        DropKeys = pattern.DropKeys;
        EquipKeys = pattern.EquipKeys;
        SwapKeys = pattern.SwapKeys;
        TalkKeys = pattern.TalkKeys;
        CommentKeys = pattern.CommentKeys;
        EnterDoorKeys = pattern.EnterDoorKeys;
        FirstOptionKeys = pattern.FirstOptionKeys;
        SecondOptionKeys = pattern.SecondOptionKeys;
        ThirdOptionKeys = pattern.ThirdOptionKeys;
        // This constructor and SetPresetValues each list every binding field by hand. A new field
        // missed in either one keeps its old value and then shows up as a mismatch in
        // AreSameValues.
        OpenMenuKeys = pattern.OpenMenuKeys;
    }
    /// <summary>
    /// Sets the member variables of the preset with values from an InputSettings object.
    /// </summary>
    /// <param name="values">The values to set the preset.</param>
    public void SetPresetValues(InputSettings values)
    {
        // IsKeyboard and ControllerType are not taken from values. If those two differ,
        // AreSameValues against the same values still returns false after this call.
        LeftKey = values.LeftKey;
        RightKey = values.RightKey;
        InvertXAxis = values.InvertXAxis;
        UpKey = values.UpKey;
        DownKey = values.DownKey;
        InvertYAxis = values.InvertYAxis;
        // As in the constructor, the arrays are shared with values rather than copied.
        JumpKeys = values.JumpKeys;
        JumpDownKeys = values.JumpDownKeys;
        AttackKeys = values.AttackKeys;
        ThrowKeys = values.ThrowKeys;
        LootKeys = values.LootKeys;
        PickupKeys = values.PickupKeys;
        DropKeys = values.DropKeys;
        EquipKeys = values.EquipKeys;
        SwapKeys = values.SwapKeys;
        TalkKeys = values.TalkKeys;
        CommentKeys = values.CommentKeys;
        EnterDoorKeys = values.EnterDoorKeys;
        FirstOptionKeys = values.FirstOptionKeys;
        SecondOptionKeys = values.SecondOptionKeys;
        ThirdOptionKeys = values.ThirdOptionKeys;
        OpenMenuKeys = values.OpenMenuKeys;
    }
    /// <summary>
    /// Creates and returns an input setup instance with member variables from this class.
    /// </summary>
    /// <returns>A new input setup instance.</returns>
    public InputSettings GetValues()
    {
        // Writes into the inputValues field and returns it. Every call overwrites that same field,
        // so it holds the preset as of the latest call.
        inputValues.IsKeyboard = IsKeyboard;
        inputValues.ControllerType = ControllerType;

        inputValues.LeftKey = LeftKey;
        inputValues.RightKey = RightKey;
        inputValues.InvertXAxis = InvertXAxis;
        inputValues.UpKey = UpKey;
        inputValues.DownKey = DownKey;
        inputValues.InvertYAxis = InvertYAxis;
        // Unlike the scalar fields, these hand out the preset's own arrays, so a caller that
        // changes an element of the result also changes the preset.
        inputValues.JumpKeys = JumpKeys;
        inputValues.JumpDownKeys = JumpDownKeys;
        inputValues.AttackKeys = AttackKeys;
        inputValues.ThrowKeys = ThrowKeys;
        inputValues.LootKeys = LootKeys;
        inputValues.PickupKeys = PickupKeys;
        inputValues.DropKeys = DropKeys;
        inputValues.EquipKeys = EquipKeys;
        inputValues.SwapKeys = SwapKeys;
        inputValues.TalkKeys = TalkKeys;
        inputValues.CommentKeys = CommentKeys;
        inputValues.EnterDoorKeys = EnterDoorKeys;
        inputValues.FirstOptionKeys = FirstOptionKeys;
        inputValues.SecondOptionKeys = SecondOptionKeys;
        inputValues.ThirdOptionKeys = ThirdOptionKeys;

        inputValues.OpenMenuKeys = OpenMenuKeys;

        return inputValues;
    }
    /// <summary>
    /// COmpares a given input setup with this input setup.
    /// </summary>
    /// <param name="values">Input setup to compare.</param>
    /// <returns>If the setups are identical thgen true will be returned, otherwise false.</returns>
    public bool AreSameValues(InputSettings values) => values.IsKeyboard == IsKeyboard &&
                                                        values.ControllerType == ControllerType &&
                                                        values.LeftKey == LeftKey &&
                                                        values.RightKey == RightKey &&
                                                        values.InvertXAxis == InvertXAxis &&
                                                        values.UpKey == UpKey &&
                                                        values.DownKey == DownKey &&
                                                        values.InvertYAxis == InvertYAxis &&
                                                        SameKeys(values.JumpKeys, JumpKeys) &&
                                                        SameKeys(values.JumpDownKeys, JumpDownKeys) &&
                                                        SameKeys(values.AttackKeys, AttackKeys) &&
                                                        SameKeys(values.ThrowKeys, ThrowKeys) &&
                                                        SameKeys(values.LootKeys, LootKeys) &&
                                                        SameKeys(values.PickupKeys, PickupKeys) &&
                                                        SameKeys(values.DropKeys, DropKeys) &&
                                                        SameKeys(values.EquipKeys, EquipKeys) &&
                                                        SameKeys(values.SwapKeys, SwapKeys) &&
                                                        SameKeys(values.TalkKeys, TalkKeys) &&
                                                        SameKeys(values.CommentKeys, CommentKeys) &&
                                                        SameKeys(values.EnterDoorKeys, EnterDoorKeys) &&
                                                        SameKeys(values.FirstOptionKeys, FirstOptionKeys) &&
                                                        SameKeys(values.SecondOptionKeys, SecondOptionKeys) &&
                                                        SameKeys(values.ThirdOptionKeys, ThirdOptionKeys) &&
                                                        SameKeys(values.OpenMenuKeys, OpenMenuKeys);
    /// <summary>
    /// Compares two key arrays element by element.
    /// </summary>
    private static bool SameKeys(Key[] a, Key[] b)
    {
        // Reference equality covers two null arrays and the same instance, such as comparing a
        // preset with settings it just produced through GetValues.
        if (a == b) return true;
        // Exactly one null, or different lengths, counts as different bindings, so an empty array
        // and null never match.
        if (a == null || b == null || a.Length != b.Length) return false;
        // Order matters: {A, B} against {B, A} fails at index 0 even though both hold the same
        // keys. Each pair is compared through object.Equals, so Key's own equality decides.
        for (int i = 0; i < a.Length; i++)
            if (!Equals(a[i], b[i])) return false;
        // Reached only when the lengths match and every position matched, which includes two empty
        // arrays.
        return true;
    }
    /// <summary>
    /// Enum that describes possible controll devices.
    /// </summary>
    public enum ControllerTypes
    {
        /// <summary>
        /// None is the value ControllerType starts with; GetValues and AreSameValues carry it like
        /// any other value.
        /// </summary>
        XBox, PlayStation, Keyboard, KeyboardMouse, None
    }
}
