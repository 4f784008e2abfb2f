/*
 * Holds one prize on the gambler's podium and makes it ride along with an animated marker object.
 * SetPrize spawns the item as a child, centers its sprite on the slot and freezes its physics.
 * While Active is true, Update calls FollowPositionMarker, which snaps the slot to the marker
 * while moving is set. It also switches the item's physics and animations once at the start and
 * once at the end of each move. stopmoving ensures each of these transitions fires only once.
 */
using UnityEngine;
using LuckyTower;

/// <summary>
/// This scripts handles positioning of the prize item and anything else that needs to move up or down with the podium
/// </summary>
public class GamblePrize : MonoBehaviour
{
    #region Setup/Destroy
    #endregion
    #region Behavior Properties

    private Vector3 offsetToMarker = Vector3.zero;
    public bool moving;
    public bool movingdown;
    private bool stopmoving = true;
    public bool Active { get; set; } = true;
    private Animator parentAnimator;
    
    public PickupItem m_item;
    [Tooltip("This gameobject will be moved by the animation and the prize will follow it.")]
    [SerializeField] private GameObject positionMarkerObject;
    #endregion

    #region Behaviors

    private void Start()
    {
        // The search starts at the parent, so it finds an Animator above this slot rather than one
        // on it.
        parentAnimator = transform.parent.GetComponentInParent<Animator>();
    }

    public PickupItem SetPrize(PickupItem item)
    {
        gameObject.SetActive(true);
        // The item is created as a child, which CheckPlayerStoleItem relies on to tell whether it
        // has been taken away.
        m_item = Instantiate(item, transform);
        PositionPrize(m_item);
        
        m_item.Rigidbody.isKinematic = true;
        m_item.SetStartsKinematic(true);
        m_item.FirstTimeGrounded = true;
        m_item.DisablePickupIndicator = true;
        return m_item;
    }
    
    /// <summary>
    /// Offsets the prize to be positions correctly.
    /// </summary>
    /// <param name="obj"> The prize to be positioned </param>
    private void PositionPrize(PickupItem obj)
    {
        var sprite = obj.gameObject.GetComponentInChildren<SpriteRenderer>();
        
        var bounds = sprite.bounds;
        // This is the offset from the sprite's visual center to the item's pivot; adding it to the
        // slot position centers the sprite on the slot.
        var offset = obj.gameObject.transform.position - bounds.center;
        
        obj.gameObject.transform.position = transform.position + offset;

        offsetToMarker = positionMarkerObject.transform.position - obj.gameObject.transform.position;
    }

    private void Update()
    {
        if (!Active)
            return;
        
        FollowPositionMarker();
    }

    public void DeActivatePhysics(bool kinematic)
    {
        m_item.Rigidbody.bodyType = kinematic ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
    }

    private void CheckPlayerStoleItem()
    {
        // No child left means the item was removed from the slot, so the gambler turns angry and
        // the empty slot is hidden.
        if (transform.childCount == 0)
        {
            parentAnimator.SetTrigger("GamblerAngry");
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Forces the gamble prize to follow the marker object when visible.
    /// </summary>
    private void FollowPositionMarker()
    {
        if (moving)
        {
            transform.position = positionMarkerObject.transform.position;

            // stopmoving is still true only on the first frame of a move, so physics are frozen
            // and pickup is triggered just once.
            if (stopmoving)
                DeActivatePhysics(true);
            
            if (m_item.Animator != null && stopmoving)
                m_item.Animator.SetTrigger("pickup");

            stopmoving = false;
        }
        else if (stopmoving == false && movingdown)
        {
            stopmoving = true;
            DeActivatePhysics(false);

            if (m_item.Animator != null)
            {
                m_item.Animator.logWarnings = false;
                m_item.Animator.SetBool("groundBool", true);
                m_item.Animator.SetTrigger("drop");
                m_item.Animator.SetTrigger("ground");
            }
        }
        else if (stopmoving == false && !movingdown)
        {
            stopmoving = true;
            
            if (m_item.Animator != null)
            {
                m_item.Animator.logWarnings = false;
                m_item.Animator.SetBool("groundBool", true);
                m_item.Animator.SetTrigger("drop");
                m_item.Animator.SetTrigger("ground");  
            }
        }
    }
    
    #endregion
}
