/*
 * Each frame, eases this object toward the target object's position plus a fixed offset with
 * Vector3.SmoothDamp, keeping the damping velocity across frames in m_velocity. m_simpleSmoothing
 * is roughly the time to reach the goal, and the object stays put while no target is set.
 */
using UnityEngine;

public class FollowObject : MonoBehaviour
{
    [SerializeField]
    private GameObject m_targetObject;
    [SerializeField]
    private Vector3 m_targetPositionOffset;
    [SerializeField]
    private float m_simpleSmoothing;

    private Vector3 m_velocity;

    public GameObject TargetObject { get => m_targetObject; set => m_targetObject = value; }
    public Vector3 TargetPositionOffset { get => m_targetPositionOffset; set => m_targetPositionOffset = value; }

    void Update()
    {
        if (m_targetObject == null)
            return;
        Vector3 goalPos = m_targetObject.transform.position + m_targetPositionOffset;
        transform.position = Vector3.SmoothDamp(transform.position, goalPos, ref m_velocity, m_simpleSmoothing);
    }
}
