/*
 * While this trigger overlaps a collider tagged HideOut whose object or one of its parents carries
 * a HideOut, that HideOut's CanExit is false. It becomes true again when the overlap ends.
 */
using LuckyTower.RoomGeneration;
using UnityEngine;

public class StomperHookInlethide : MonoBehaviour
{
    private const string m_hideOut = "HideOut";

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag(m_hideOut) && collision.gameObject.GetComponentInParent<HideOut>() != null)
        {
            collision.gameObject.GetComponentInParent<HideOut>().CanExit = false;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag(m_hideOut) && collision.gameObject.GetComponentInParent<HideOut>() != null)
        {
            collision.gameObject.GetComponentInParent<HideOut>().CanExit = true;
        }
    }
}
