/*
 * Swaps a price tag for a copy driven by physics. Init copies the old tag's text into the new one,
 * hides the old tag, shows the new one and kicks it upward; AddForce gives a stronger kick later
 * or from the inspector context menu.
 */
using UnityEngine;
using TMPro;
using LuckyTower;

/// <summary>
/// This is the Code for the Pricetag Value that shoots out of the coin shop coins
/// </summary>
public class PriceTagValue : MonoBehaviour
{
    [SerializeField] private TMP_Text m_value;
    [SerializeField] private TMP_Text m_Tag;

    [SerializeField] private GameObject m_oldPriceTag;
    [SerializeField] private GameObject m_newPriceTag;

    private PickupItem m_item;
    private Transform m_parent;


    /// <summary>
    /// gets the value of the coinOBJ and displays the price tag above it
    /// </summary>
    public void Init()
    {
        m_value.text = m_Tag.text;
        m_oldPriceTag.SetActive(false);
        m_newPriceTag.SetActive(true);
        // Impulse of 2 along this object's up axis; both methods need a Rigidbody2D on the new
        // tag.
        m_newPriceTag.GetComponent<Rigidbody2D>().AddForce(transform.up * 2, ForceMode2D.Impulse);
    }

    /// <summary>
    /// if a particle appears again this forces it upwards
    /// </summary>
    [ContextMenu("Add Force")]
    public void AddForce()
    {
        // Five times the impulse that Init applies.
        m_newPriceTag.GetComponent<Rigidbody2D>().AddForce(transform.up * 10, ForceMode2D.Impulse);
    }

}
