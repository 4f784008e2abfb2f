/*
 * Once, on Start, spawns a copy of the rimLightMask prefab at this object's position and rotation,
 * then removes this component. The copy is parented to m_Parent when Reparent is set, and to this
 * transform's grandparent otherwise. The first ILightsOutHandler found on this object's parent or
 * its children receives the copy as its LightsOutMask, which links the spawned mask to the
 * lights-out effect.
 */
using UnityEngine;

/// <summary>
/// Instaniate a RimLightMask to the parent of the parent of the gameObject.
/// The <c>BuffStalactite</c> script needs a child <c>GameObject</c> that only contains the Sprite of the object without any added Elements. This peace of code instantiates this <c>GameObject</c> at runtime to allow some cool effects.
/// </summary>

public class instantiateRimLightMask : MonoBehaviour
{
    /// <summary>
    /// rimLightMask is the GameObject that contains the SpriteRenderer of the GameObject.
    /// </summary>
    public GameObject rimLightMask;

    /// <summary>
    /// The m_Parent is the GameObject that the script should INHERIT from. Makes sense at the start, when you placing the instantiated Object interite from one of the children or the script object it self.
    /// </summary>
    public GameObject m_Parent;

    GameObject m_Mask;

    /// <summary>
    /// This boolean tells the script if the child should be instantiated to the child of the m_Parent own the transforms parents child. Or just instantiated to the parent directly.
    /// This is necessary, because the parent of the script transform parent can be a pseudo parent or the real parent.
    /// </summary>
    public bool Reparent;

    void Start()
    {
        if (Reparent)
        {
            m_Mask = Instantiate(rimLightMask, this.transform.position, this.transform.rotation, m_Parent.transform);
        }
        else
        {
            // This branch reads transform.parent, so the object needs a parent; if that parent has
            // none of its own, the copy is placed at the scene root.
            m_Mask = Instantiate(rimLightMask, this.transform.position, this.transform.rotation, this.transform.parent.parent);
        }

        // The search starts at the parent rather than this object, so handlers on sibling objects
        // are found too.
        ILightsOutHandler lightsController = this.transform.parent.GetComponentInChildren<ILightsOutHandler>();
        if(lightsController != null)
        {
            lightsController.LightsOutMask = m_Mask;
        }
        

        // Only this component is destroyed, not the GameObject, so the spawn runs exactly once per
        // object.
        Destroy(this);
    }
}
