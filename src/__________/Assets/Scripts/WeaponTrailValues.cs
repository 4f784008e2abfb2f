/*
 * Reads a weapon trail's size from the x scale of one transform and its start point from another,
 * in world space or relative to the parent.
 */
using UnityEngine;

public class WeaponTrailValues : MonoBehaviour
{
    [SerializeField]
    private Transform m_trailSizeTransform = default;
    [SerializeField]
    private Transform m_trailStartPoint = default;

    public float TrailSize => m_trailSizeTransform.localScale.x;
    public Vector3 TrailStart => m_trailStartPoint.position;
    public Vector3 TrailLocalStart => m_trailStartPoint.localPosition;
}
