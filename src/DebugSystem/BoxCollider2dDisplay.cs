/*
 * Draws the attached BoxCollider2D as a translucent box gizmo in the Scene view. The box uses the
 * collider's own offset and size, placed by a cached world matrix that is rebuilt only when the
 * transform has moved.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class BoxCollider2dDisplay : MonoBehaviour
{
	public bool displayCollider = true;
	public Color color = new(0, 1, 0, 0.5f);

	[SerializeField, HideInInspector] private BoxCollider2D collider;

	private Matrix4x4 trs;

	private void UpdateMatrix()
	{
		// hasChanged is cleared after each rebuild, so a static object reuses the stored matrix on
		// every later gizmo pass.
		if (transform.hasChanged)
		{
			transform.hasChanged = false;
			// lossyScale folds parent scaling into the matrix, so the gizmo keeps its size under a
			// scaled parent.
			trs = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
		}
	}

	[ContextMenu("ba")] public void Bill() => UnityEngine.Debug.Log((Vector3)collider.size);

	private void OnDrawGizmos()
	{
		if (!displayCollider) return;
		if (!collider) collider = GetComponent<BoxCollider2D>();

		if (collider.enabled)
		{
			Gizmos.color = color;
			UpdateMatrix();
			Gizmos.matrix = trs;

			// Offset and size are in the collider's local space because the gizmo matrix was set
			// first; the 2D size gives a cube with zero depth.
			Gizmos.DrawCube(collider.offset, collider.size);
		}
	}
}
