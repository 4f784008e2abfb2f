/*
 * Draws three Debug rays: the shaft from pos to pos + direction, and two head strokes from the tip
 * pointing back along the shaft, turned ±20° about the z axis.
 */
using UnityEngine;

/// <summary>
/// A debug ray with an arrow head at its end (the fog occluder shows its rays with it).
/// </summary>
public static class DrawArrow
{
    #region Fields
    private const float c_headLength = 0.25f;
    private const float c_headAngle = 20f;
    #endregion

    #region Debug
    public static void ForDebug(Vector3 pos, Vector3 direction, float duration, Color color)
    {
        Vector3 tip = pos + direction;
        // The head is a fixed 0.25 units long whatever the ray length.
        Vector3 back = -direction.normalized * c_headLength;

        Debug.DrawRay(pos, direction, color, duration);
        Debug.DrawRay(tip, Quaternion.Euler(0f, 0f, c_headAngle) * back, color, duration);
        Debug.DrawRay(tip, Quaternion.Euler(0f, 0f, -c_headAngle) * back, color, duration);
    }
    #endregion
}
