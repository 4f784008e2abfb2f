using System;

/// <summary>
/// Timing of the pick up and drop commands, set in the CommandPattern asset.
/// </summary>
[Serializable]
public class PickupComandProperties
{
    /// <summary>
    /// Seconds the keys have to be held before the command fires.
    /// </summary>
    public float TimeHoldToActivate;
    /// <summary>
    /// Seconds the command waits after its action before it can fire again.
    /// </summary>
    public float CommandCooldownTime;
    /// <summary>
    /// Seconds the key has to be held to unequip (drop) an item instead of picking one up.
    /// </summary>
    public float HoldToUnequipTime;
}
