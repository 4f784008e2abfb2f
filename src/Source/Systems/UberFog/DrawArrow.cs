using UnityEngine;

/// <summary>
/// Draws an arrow for debugging (the Unity wiki snippet): a line from pos along direction with a two-line head,
/// through Debug.DrawRay.
/// </summary>
public static class DrawArrow
{
    #region Debug
    public static void ForDebug(Vector3 pos, Vector3 direction, float duration, Color color, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
    {
        Debug.DrawRay(pos, direction, color, duration);

        if (direction == Vector3.zero)
            return;

        // The head lies in the xy plane, pointing back from the tip
        float baseAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 180f;
        Vector3 tip = pos + direction;
        Vector3 right = Quaternion.Euler(0f, 0f, baseAngle + arrowHeadAngle) * Vector3.right;
        Vector3 left = Quaternion.Euler(0f, 0f, baseAngle - arrowHeadAngle) * Vector3.right;

        Debug.DrawRay(tip, right * arrowHeadLength, color, duration);
        Debug.DrawRay(tip, left * arrowHeadLength, color, duration);
    }
    #endregion
}
