/*
 * Makes a rigidbody follow another transform as if it were parented to it. In edit mode,
 * ExecuteAlways lets Update record this object's position in connectedTransform's local space
 * every frame. At runtime, FixedUpdate moves the Rigidbody2D to that offset and copies the
 * connected Rigidbody2D's rotation, but only while Ragdoll has activated it and copyTransform is
 * set.
 */
using UnityEngine;


/// <summary>
/// Simplified, auto collecting HingeJoint that can replace CopyTransform, will be used for the Chest harness and Glasses
/// </summary>
[ExecuteAlways]
public class UberHingeJoint : MonoBehaviour
{
    [Header("Ragdoll Component. If placed within a Character, that has a Ragdoll, will automatically start copying Rotation and Position of the Source Object. As if parented to it. Useful for Equipment and Clothing that should move with some Bone of the Ragdoll")]
    public Transform connectedTransform;
    Rigidbody2D m_rb2D;
    public Rigidbody2D rb2D
    {
        get
        {
            if (m_rb2D == null)
            {
                m_rb2D = GetComponent<Rigidbody2D>();
            }
            return m_rb2D;
        }
    }
    public bool copyTransform = true;


    [ReadOnly]
    [SerializeField]
    bool active;
    public void Activate()
    {
        active = true;
    }
    public void DeActivate()
    {
        active = false;
    }

    void Update()
    {
        if (!Application.isPlaying && connectedTransform != null)
        {
            // The offset is only captured outside play mode, so the value serialized from the
            // editor is what runs in play.
            SaveParentingOffsets();
        }
    }

    void FixedUpdate()
    {
        if (active && connectedTransform != null && copyTransform)
        {
            Vector3 pos = connectedTransform.TransformPoint(ogOffset); // We assume, that the ragdoll parts will be as per normal parented to the object we want to copy the position from

            rb2D.MovePosition(pos);
            // connectedTransform must carry a Rigidbody2D; it is looked up with GetComponent on
            // every physics step.
            rb2D.MoveRotation(connectedTransform.GetComponent<Rigidbody2D>().rotation);
        }
    }

    public Vector3 ogOffset;
    private void SaveParentingOffsets()
    {
        if (connectedTransform != null)
        {
            ogOffset = connectedTransform.InverseTransformPoint(transform.position);
        }
    }
}
