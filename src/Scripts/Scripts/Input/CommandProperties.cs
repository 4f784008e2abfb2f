using System;

/// <summary>
/// Timing of a command, set in the CommandPattern asset.
/// </summary>
[Serializable]
public class CommandProperties
{
    /// <summary>
    /// Seconds the keys have to be held before the command fires.
    /// </summary>
    public float TimeHoldToActivate;
    /// <summary>
    /// Seconds the command waits after its action before it can fire again.
    /// </summary>
    public float CommandCooldownTime;
}
