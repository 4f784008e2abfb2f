/*
 * Draws the attached EdgeCollider2D as gizmo line segments in the Scene view, using a world matrix
 * that is rebuilt only when the transform has changed. A context-menu command mirrors the edge's
 * points across the local X axis.
 */
using UnityEngine;
using Color = UnityEngine.Color;

[RequireComponent(typeof(EdgeCollider2D))]
public class EdgeCollider2dDisplay : MonoBehaviour
{
	public bool displayCollider = true;
	public Color color = new(0, 1, 0, 0.5f);

	[SerializeField, HideInInspector] private EdgeCollider2D collider;

	private Matrix4x4 trs;

	private void UpdateMatrix()
	{
		if (transform.hasChanged)
		{
			transform.hasChanged = false;
			trs = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
		}
	}

	private void OnDrawGizmos()
	{
		if (!displayCollider) return;
		if (!collider) collider = GetComponent<EdgeCollider2D>();

		if (collider.enabled)
		{
			Gizmos.color = color;
			UpdateMatrix();
			Gizmos.matrix = trs;


			// The loop draws pointCount - 1 segments, one per pair of neighbouring points, so an
			// edge with 0 or 1 points draws nothing. The offset is added to each point because the
			// matrix holds only the transform.
			for (int i = 0; i < collider.pointCount - 1; i++)
				Gizmos.DrawLine((Vector3)collider.points[i] + (Vector3)collider.offset, (Vector3)collider.points[i + 1] + (Vector3)collider.offset);
		}
	}

	/// <summary>
	/// Negates every X around local x = 0, not around the collider offset; for example, point (2,
	/// 1) becomes (-2, 1).
	/// </summary>
	[ContextMenu("Flip All Points X")] public void FlipAllPointsX()
	{
		Vector2[] newpoints = collider.points;
		for (int i = 0; i < newpoints.Length; i++)
			newpoints[i].x *= -1;

		// The edited array is assigned back, so the collider gets all the new points in one
		// update.
		collider.points = newpoints;
	}
}
