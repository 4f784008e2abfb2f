using UnityEngine;

/// <summary>
/// Debug drawing of 2D box casts (the well-known community snippet): the box at the start, the box at the end of the
/// cast and the lines between their corners, through Debug.DrawLine.
/// </summary>
public static class ExtDebug
{
    #region Box Cast
    public static void DrawBoxCast2D(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, Color color, float duration = 0f)
    {
        Vector2 end = origin + direction.normalized * distance;

        Vector2[] startCorners = GetBoxCorners(origin, size, angle);
        Vector2[] endCorners = GetBoxCorners(end, size, angle);

        DrawBox(startCorners, color, duration);
        DrawBox(endCorners, color, duration);

        for (int i = 0; i < 4; i++)
        {
            Debug.DrawLine(startCorners[i], endCorners[i], color, duration);
        }
    }
    #endregion

    #region Helpers
    private static Vector2[] GetBoxCorners(Vector2 center, Vector2 size, float angle)
    {
        Vector2 half = size / 2f;
        Quaternion rotation = Quaternion.Euler(0f, 0f, angle);

        return new Vector2[]
        {
            center + (Vector2)(rotation * new Vector3(-half.x,  half.y)),
            center + (Vector2)(rotation * new Vector3( half.x,  half.y)),
            center + (Vector2)(rotation * new Vector3( half.x, -half.y)),
            center + (Vector2)(rotation * new Vector3(-half.x, -half.y)),
        };
    }

    private static void DrawBox(Vector2[] corners, Color color, float duration)
    {
        for (int i = 0; i < 4; i++)
        {
            Debug.DrawLine(corners[i], corners[(i + 1) % 4], color, duration);
        }
    }
    #endregion
}
