/*
 * Sits on the animated object and passes the end-of-animation event to the MorgensternRagdoll on
 * the linked object, which hands the chain back to physics.
 */
using UnityEngine;

/// <summary>
/// script to run the End of the Animation in the Ragdoll of the Morgenstern
/// </summary>
public class MorgensternAnimEvent : MonoBehaviour
{
    [SerializeField]
    private GameObject m_maceScript;

    public void AnimEnd() {
        m_maceScript.GetComponent<MorgensternRagdoll>().AnimationEnd();
    }
}
