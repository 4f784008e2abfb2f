/*
 * Draws a 2D box cast as debug lines: the four edges of the box at its origin and at its end
 * point, plus one line from each origin corner to the matching end corner, all rotated by the cast
 * angle.
 */
using UnityEngine;

/// <summary>
/// Debug lines for the characters' box casts (ground check, attack and player detection): the box where the cast
/// starts, the box where it ends, and the lines that join their corners.
/// </summary>
public static class ExtDebug
{
    #region Box Cast
    public static void DrawBoxCast2D(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, Color color, float duration = 0f)
    {
        Quaternion rotation = Quaternion.Euler(0f, 0f, angle);
        // The direction is normalized, so distance alone sets how far the end box is from the
        // origin.
        Vector2 end = origin + direction.normalized * distance;
        Vector3 half = size / 2f;
        // Corners run clockwise from top left; size (2, 1) gives (-1, 0.5), (1, 0.5), (1, -0.5)
        // and (-1, -0.5).
        Vector3[] corners = { new Vector3(-half.x, half.y), new Vector3(half.x, half.y), new Vector3(half.x, -half.y), new Vector3(-half.x, -half.y) };

        for (int i = 0; i < corners.Length; i++)
        {
            // Rotates the corner about the z axis by angle degrees; the same offset is used at
            // both ends.
            Vector2 corner = rotation * corners[i];
            // The modulo wraps the last corner back to the first, closing the box.
            Vector2 nextCorner = rotation * corners[(i + 1) % corners.Length];
            Debug.DrawLine(origin + corner, origin + nextCorner, color, duration);
            Debug.DrawLine(end + corner, end + nextCorner, color, duration);
            Debug.DrawLine(origin + corner, end + corner, color, duration);
        }
    }
    #endregion
}
