/*
 * Gives GameObject an extension form of TryGetComponentInParent; the call and its out value pass
 * straight through to UtilityFunctions, so both forms always agree.
 */
using UnityEngine;

/// <summary>
/// Extension forms of UtilityFunctions helpers on GameObject (UtilityFunctions keeps the plain static forms, which
/// "using static UtilityFunctions" callers use bare).
/// </summary>
public static class GameObjectExtensions
{
    #region Components
    /// <summary>go.TryGetComponentInParent(out T): the component on the object or one of its parents.</summary>
    public static bool TryGetComponentInParent<T>(this GameObject gameObject, out T component)
    {
        return UtilityFunctions.TryGetComponentInParent(gameObject, out component);
    }
    #endregion
}
