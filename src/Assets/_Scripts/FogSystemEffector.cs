/*
 * Marks an object with one public flag, isStatic, for other code to read; the component itself has
 * no behaviour.
 */
using UnityEngine;

namespace FogSystems
{
    /// <summary>
    /// A point that clears the fog of view around it (the player, Evelius, lights in the background).
    /// </summary>
    public class FogSystemEffector : MonoBehaviour
    {
        #region Fields
        [Tooltip("Keeps clearing the fog where it was, instead of following its transform (set while changing rooms).")]
        public bool isStatic;
        #endregion
    }
}
