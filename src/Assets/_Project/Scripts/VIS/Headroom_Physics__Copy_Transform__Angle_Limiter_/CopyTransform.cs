/*
 * In edit mode, records this object's position and up direction in the source transform's local
 * space every frame. In play mode, once Activate is called, it reapplies them each frame so the
 * object follows the source as if parented to it.
 */
using UnityEngine;

[ExecuteAlways]
public class CopyTransform : MonoBehaviour
{
    [Header("Ragdoll Component. If placed within a Character, that has a Ragdoll, will automatically start copying Rotation and Position of the Source Object. As if parented to it. Useful for Equipment and Clothing that should move with some Bone of the Ragdoll")]
    public Transform sourceTransform;
    // Adjust transform
    public bool copyRotation = true;
    public bool copyTransform = true;

    [SerializeField] Vector3 ogOffset;
    [SerializeField] Vector3 ogDirectionUp;
    [SerializeField, ReadOnly]
    bool active = false;
    void Update()
    {
        // The offsets are serialized fields and are never recaptured while playing, so play mode
        // reproduces the pose arranged in the editor.
        if (!Application.isPlaying && sourceTransform != null)
        {
            SaveParentingOffsets();
        }

        if (active && sourceTransform != null)
        {
            if (copyTransform)
            {
                transform.position = sourceTransform.TransformPoint(ogOffset);
            }
            if (copyRotation)
                transform.up = sourceTransform.TransformDirection(ogDirectionUp);
        }
    }

    void FixedUpdate()
    {
    }
    public void Activate()
    {
        active = true;
    }
    public void DeActivate()
    {
        active = false;
    }
    void SaveParentingOffsets()
    {
        if (sourceTransform != null)
        {
            ogOffset = sourceTransform.InverseTransformPoint(transform.position);
            ogDirectionUp = sourceTransform.InverseTransformDirection(transform.up);
        }
    }
}
