/*
 * Switches the PlayerInput control scheme by index from UnityEvents wired in the Inspector,
 * pairing keyboard schemes with the current keyboard and the gamepad scheme with the current
 * gamepad.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Class that sets inpu system control scheme from the UnityEvents from the Scene Inspector.
/// </summary>
public class InputSetControlScheme : MonoBehaviour
{
    /// <summary>
    /// Reference to the Input System Player Input component.
    /// </summary>
    public PlayerInput playerInput;

    /// <summary>
    /// Function that is called when a UnityEvent(?) is triggered that sets the Input System control scheme.
    /// </summary>
    /// <param name="i">The index of the names array given from the UnityEvents from the inspector.</param>
    public void SetControlScheme(int i)
    {
        // Index 0 or 2 picks a keyboard scheme and 1 the gamepad scheme. With no matching device
        // present nothing switches, and an index outside 0 to 2 throws IndexOutOfRangeException.
        if (Keyboard.current != null && controlSchemeNames[i] != "Gamepad")
            playerInput.SwitchCurrentControlScheme(controlSchemeNames[i], Keyboard.current);

        if (Gamepad.current != null && controlSchemeNames[i] == "Gamepad")
            playerInput.SwitchCurrentControlScheme(controlSchemeNames[i], Gamepad.current);

    }

    /// <summary>
    /// Holder of the control scheme names in the project.
    /// </summary>
    private string[] controlSchemeNames =
    {
        "KeyboardAndMouse",
        "Gamepad",
        "KeyboardLT"
    };
}
