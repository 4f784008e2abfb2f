using UnityEngine;

/// <summary>
/// Implemented by everything that reacts to a honk (the honk item, the snail, the monster in the gap).
/// The honking object looks the handler up on the colliders around it and calls HonkReaction with its own position.
/// </summary>
public interface IHonkHandler
{
    /// <summary>
    /// Reacts to a honk that was sounded at the given world position.
    /// </summary>
    /// <param name="pos">World position of the honk.</param>
    void HonkReaction(Vector3 pos);
}
