/*
 * Pushes a ragdoll part away from solid colliders it overlaps. While a trigger contact persists,
 * PushObjectOutwards skips Ragdoll-tagged, trigger and out-of-mask colliders, then measures the
 * separation with Collider2D.Distance and applies a force to the parent's Rigidbody2D at this
 * collider's center.
 */
using UnityEngine;

/// <summary>
/// Pushes Ragdolls outwards. I think there is some leftover code that made the ragdolls weirdly center to the object though.
/// </summary>
public class SoftCollider : MonoBehaviour
{
    public bool showDebugDraws;
    Rigidbody2D m_rigidbody2D;
    public Rigidbody2D rb2D
    {
        get
        {
            if (m_rigidbody2D == null)
            {
                // The rigidbody is taken from the direct parent, so this component must sit on a
                // child of the body it pushes.
                m_rigidbody2D = transform.parent.GetComponent<Rigidbody2D>();
            }
            return m_rigidbody2D;
        }
    }
    Collider2D m_Collider2D;
    public Collider2D coll2D
    {
        get
        {
            if (m_Collider2D == null)
            {
                m_Collider2D = GetComponent<Collider2D>();
            }
            return m_Collider2D;
        }
    }
    /// <summary>
    /// multiplied on the distance vector of the ragdoll colliders to the parents, to push them further or closer to the actual character
    /// </summary>
    public float pushForce = 10;
    public LayerMask layerMask;

    private void OnTriggerStay2D(Collider2D collider2D)
    {
        if (gameObject.activeInHierarchy)
        {
            PushObjectOutwards(collider2D);
        }
    }

    public static bool IsInLayerMask(int layer, LayerMask layermask)
    {
        // Example: layer 3 is bit 8; a mask that already has it is unchanged by the OR and the
        // test is true, while a mask without it gains the bit and the test fails.
        return layermask == (layermask | (1 << layer));
    }


    #region
    void PushObjectOutwards(Collider2D otherCollider)
    {
        /// Pushes the appropriate Ragdoll away from the Main CharacterColliders 
        if (otherCollider.tag.Equals("Ragdoll"))
        {
            return;
        }

        if (otherCollider.isTrigger)
        {
            return;
        }

        if (!IsInLayerMask(otherCollider.gameObject.layer, layerMask))
        {
            return;
        }

        Vector3 relPos = coll2D.bounds.center;
        var res = coll2D.Distance(otherCollider);
        // The force runs opposite the distance normal and grows with the gap: a pushForce of 10
        // and a distance of -0.2 give a magnitude of 2. Abs makes overlap depth count as positive.
        Vector3 direction = -new Vector3(res.normal.x, res.normal.y, 0) * pushForce * Mathf.Abs(res.distance);

        if (showDebugDraws)
        {
            Debug.DrawLine(relPos, relPos + direction, Color.blue);
        }
        // The force is applied at the collider's center, so an off-center part also adds torque to
        // the parent body.
        rb2D.AddForceAtPosition(direction, relPos);
    }
    #endregion
}
