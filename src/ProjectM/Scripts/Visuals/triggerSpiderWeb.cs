/*
 * Animates a spider web when characters or items pass through it, and swaps it for a broken
 * version when it is destroyed.
 */
using LuckyTower;
using UnityEngine;

public class triggerSpiderWeb : MonoBehaviour
{
    private readonly string c_Player = "Player";
    private readonly string c_Enemy = "Enemy";
    private readonly string c_Untagged = "Untagged";
    private readonly string c_TriggerExit = "Trigger Exit";
    private readonly string c_TriggerEnter = "Trigger Enter";
    private Animator m_anim;
    [SerializeField]
    private GameObject m_destroyedParts;
    [SerializeField]
    private Transform m_newParent;

    void Start()
    {
        // If no Animator exists, m_anim stays null.
        if (GetComponent<Animator>() != null)
        {
            //sets animator once
            m_anim = GetComponent<Animator>();
        }
    }
    private void OnTriggerExit2D(Collider2D other)
    {
        // && binds tighter than ||, so Player and Enemy objects always count, but Untagged objects
        // only count when they carry a PickupItem.
        if (other.tag == c_Player || other.tag == c_Enemy || other.tag == c_Untagged && other.gameObject.GetComponent<PickupItem>() != null)
        {
            //sets animator trigger when something leaves the web
            m_anim.SetTrigger(c_TriggerExit);
        }
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == c_Player || other.tag == c_Enemy || other.tag == c_Untagged && other.gameObject.GetComponent<PickupItem>() != null)
        {
            //sets animator trigger when something enters the web
            m_anim.SetTrigger(c_TriggerEnter);
        }
    }
    public void Destroyed()
    {
        //when web is destroyed
        if(m_newParent != null)
        {
            // Reparenting first keeps the broken parts from being hidden along with this object
            // when they are its children.
            m_destroyedParts.transform.SetParent(m_newParent);
        }
        //instead of destroying the web sprite it turns it off and turns on the part that are destroyed
        m_destroyedParts.SetActive(true);
        // The web is deactivated, not destroyed, so the object still exists after this call.
        gameObject.SetActive(false);
    }
}
