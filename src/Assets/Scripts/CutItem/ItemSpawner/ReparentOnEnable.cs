/*
 * Moves this object under the current room, or otherwise under an assigned parent, when it is
 * enabled. By default only the first enable does this.
 */
using LuckyTower;
using UnityEngine;

public class ReparentOnEnable : MonoBehaviour
{
    [SerializeField] private bool m_reparentToCurrentRoom = true;
    [SerializeField] private bool m_reparentOnEachEnable = false;
    [SerializeField] private Transform m_newParent = null;

    private bool m_reparented = false;

    void OnEnable()
    {
        if (!m_reparentOnEachEnable && m_reparented)
        {
            return;
        }
        if (m_reparentToCurrentRoom && GameManager.Instance.Initialized)
        {
            transform.SetParent(GameManager.Instance.CurrentRoom.transform);
        }
        else if (m_newParent != null)
        {
            transform.SetParent(m_newParent);
        }
        // Set even when neither parent was applied, so a first attempt that changed nothing is not
        // retried unless m_reparentOnEachEnable is set.
        m_reparented = true;
    }
}
