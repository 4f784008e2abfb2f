/*
 * Holds the state one input command shares with the code that drives it: the key and optional
 * modifier ids, the modifier keys that block it, the hold and cooldown timers and three flags.
 * Subclasses override only the three virtual key callbacks, and all counting and flag clearing
 * happens outside, on these fields. SetCancelKeys filters against the modifier id, so it gives the
 * intended list only once ModifierId is final.
 */
using System.Collections.Generic;

/// <summary>
/// Base class of the input commands (jump, attack, throw, ...), built by CommandPattern.GetCommands.
/// Each frame the character's utilities look at the command's key (and modifier key) and call GetKeyDown, GetKey or GetKeyUp;
/// they count the cooldown and the hold time on the fields here. A command sets AllActionsDone when it did its action, which starts its cooldown.
/// </summary>
public abstract class Command
{
    #region Fields
    private int m_keyId;
    private int m_modifierId;
    /// <summary>
    /// Starts empty and is cleared and refilled in place by SetCancelKeys, so a list handed in
    /// through the setter is changed by that call.
    /// </summary>
    private List<int> m_cancelIds = new List<int>();

    private bool m_cancledByCommand;
    private bool m_allActionsDone;
    private bool m_keysWereDownLastFrame;

    /// <summary>
    /// The outside code counts this down; this class only stores it and has no method that resets
    /// it.
    /// </summary>
    private float m_currentCooldown;
    private float m_commandCooldownTime;
    private float m_commandDownHoldTime;
    private float m_timeHoldToActivate;
    #endregion

    #region Properties
    /// <summary>
    /// Rewired action id of the key of this command.
    /// </summary>
    public int KeyId { get => m_keyId; set => m_keyId = value; }
    /// <summary>
    /// Rewired action id of the key that has to be held as well; -1 if none.
    /// </summary>
    public int ModifierId { get => m_modifierId; set => m_modifierId = value; }
    /// <summary>
    /// Modifier keys of other commands on the same key: while one of them is held, this command does not fire.
    /// </summary>
    public List<int> CancelIds { get => m_cancelIds; set => m_cancelIds = value; }

    /// <summary>
    /// Set while the key is held but another command on the same key took it; cleared when all keys are released.
    /// </summary>
    public bool CancledByCommand { get => m_cancledByCommand; set => m_cancledByCommand = value; }
    /// <summary>
    /// Set by the command when it did its action; the command then waits for its cooldown.
    /// </summary>
    public bool AllActionsDone { get => m_allActionsDone; set => m_allActionsDone = value; }
    /// <summary>
    /// Whether the keys were down the frame before (GetKeyDown was called and GetKeyUp not yet).
    /// </summary>
    public bool KeysWereDownLastFrame { get => m_keysWereDownLastFrame; set => m_keysWereDownLastFrame = value; }

    /// <summary>
    /// Seconds left of the cooldown.
    /// </summary>
    public float CurrentCooldown { get => m_currentCooldown; set => m_currentCooldown = value; }
    /// <summary>
    /// Seconds the command waits after its action before it can fire again.
    /// </summary>
    public float CommandCooldownTime { get => m_commandCooldownTime; set => m_commandCooldownTime = value; }
    /// <summary>
    /// Seconds the keys have been held so far before GetKeyDown.
    /// </summary>
    public float CommandDownHoldTime { get => m_commandDownHoldTime; set => m_commandDownHoldTime = value; }
    /// <summary>
    /// Seconds the keys have to be held before GetKeyDown is called.
    /// </summary>
    public float TimeHoldToActivate { get => m_timeHoldToActivate; set => m_timeHoldToActivate = value; }
    #endregion

    #region Constructor
    /// <param name="key">Rewired action id of the key.</param>
    /// <param name="modifierId">Rewired action id of the modifier key, -1 for none.</param>
    protected Command(int key, int modifierId = -1)
    {
        m_keyId = key;
        // The default -1 means no modifier; SetCancelKeys treats -1 in its input the same way and
        // never stores it.
        m_modifierId = modifierId;
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Replaces the cancel keys (modifier keys of the other commands on the same key).
    /// </summary>
    public void SetCancelKeys(int[] cancelIds)
    {
        // Cleared before the null check, so a null array leaves no cancel keys instead of keeping
        // the old ones.
        m_cancelIds.Clear();

        if (cancelIds == null)
        {
            return;
        }

        foreach (int id in cancelIds)
        {
            // Skips -1, this command's own modifier and repeats: with ModifierId 5, the input {-1,
            // 5, 7, 7, 9} leaves {7, 9}. The own modifier must not cancel, since holding it is
            // what this command waits for.
            if (id != -1 && id != m_modifierId && !m_cancelIds.Contains(id))
            {
                m_cancelIds.Add(id);
            }
        }
    }

    /// <summary>
    /// Called once when the keys go down (after TimeHoldToActivate).
    /// </summary>
    public virtual void GetKeyDown() { }

    /// <summary>
    /// Called every following frame while the keys stay down.
    /// </summary>
    public virtual void GetKey() { }

    /// <summary>
    /// Called once when the keys are released.
    /// </summary>
    public virtual void GetKeyUp() { }
    #endregion
}
