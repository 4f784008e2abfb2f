/*
 * Draws two-line markers around a point in the current gizmo matrix and colour. The offsets have z
 * 0, so the point's z is kept.
 */
using UnityEngine;

namespace LuckyTower.Utilities
{
    /// <summary>
    /// Small markers drawn with Gizmos.DrawLine, in the current Gizmos.matrix and Gizmos.color.
    /// </summary>
    public static class GizmosExtensions
    {
        #region Markers
        /// <summary>An x through the position, each arm size long from the centre.</summary>
        public static void DrawCross(Vector3 position, float size)
        {
            // The diagonal ends sit size away on both x and y. With size 1 they reach (±1, ±1), so
            // each arm is about 1.41 long.
            Gizmos.DrawLine(position + new Vector3(-size, -size), position + new Vector3(size, size));
            Gizmos.DrawLine(position + new Vector3(-size, size), position + new Vector3(size, -size));
        }

        /// <summary>A + through the position, each arm size long from the centre.</summary>
        public static void DrawPlus(Vector3 position, float size)
        {
            // The ends sit exactly size away along x and y, so size 1 gives arms 1 long.
            Gizmos.DrawLine(position + Vector3.left * size, position + Vector3.right * size);
            Gizmos.DrawLine(position + Vector3.down * size, position + Vector3.up * size);
        }
        #endregion
    }
}
