/*
 * Detects hits that break a punch wall and forwards them through a UnityEvent. Each component acts
 * for one kind of hitter, chosen by its mask. With exactly the Items mask, a non-small pickup
 * whose centre enters the trigger above the arm collider's centre breaks the wall. With exactly
 * the Player mask, a character landing with its collider's bottom above the top of the fist or arm
 * collider is knocked upward and breaks the wall once.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;

public class PunchWallDestroy : MonoBehaviour
{
    #region SerializedVariables

    [SerializeField] private LayerMask m_collisionMask;
    [SerializeField] private UnityEvent m_destroyPunchWall;
    [SerializeField] private BoxCollider2D m_damageableArmColliderItems;
    [SerializeField] private BoxCollider2D m_damageableArmColliderPlayer;
    [SerializeField] private BoxCollider2D m_damageableFistColliderPlayer;
    [SerializeField] private bool m_isFistCollider;
    [SerializeField] private Vector2 m_damageCausedKnockbackForce = new Vector2(2f, 10f);
    #endregion SerializedVariables


    #region PrivateVariables

    /// <summary>
    /// Set on the first player break, so later landings neither repeat the knockback nor invoke the
    /// event again; item hits don't check it.
    /// </summary>
    bool m_playerDestroyed = false;


    #endregion PrivateVariables


    /// <summary>
    /// Is called when player hits the wall with items or when the player jumps onto the wall to destroy it. 
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {   
        //For item hits
        if (UtilityFunctions.LayerInMask( m_collisionMask, collision.gameObject.layer) &&
            m_collisionMask == LayerMask.GetMask("Items") &&
            collision.GetComponent<PickupItem>().Size != (int)PickupItem.SizeSteps.Small)
        {
            // Compared centre to centre: with the arm centre at y 2, an item centred at 2.5 counts
            // as a hit and one centred at 1.5 doesn't.
            Vector2 m_wallUpperBounds = m_damageableArmColliderItems.bounds.center;

            //Item hits under arms to cause damage to wall
            if (collision.bounds.center.y > m_wallUpperBounds.y)
            {
                m_destroyPunchWall.Invoke();
            }
        }
    }

    /// <summary>
    /// Is called when the player collides with the wall; landing on top of it destroys the wall. 
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {   
        //For player feet
        if (UtilityFunctions.LayerInMask(m_collisionMask, collision.gameObject.layer) &&
            m_collisionMask == LayerMask.GetMask("Player"))
        {
            //Gets player controller
            Character character = collision.gameObject.GetComponent<Character>();

            // m_isFistCollider picks which collider's top the landing is measured against.
            if (m_isFistCollider)
            {
                CheckCollision(collision, character, m_damageableFistColliderPlayer);
            }
            else
            {
                CheckCollision(collision, character, m_damageableArmColliderPlayer);
            }
        }
    }

    /// <summary>
    /// Checks if the colliders' minimum in y are above the collider of the damageable type. Applies necessary force and damages player.
    /// </summary>
    /// <param name="collision">Collided value</param>
    /// <param name="m_character">The current player character, should not be null</param>
    /// <param name="collider">Collider of the punch wall</param>
    private void CheckCollision(Collision2D collision, Character m_character, BoxCollider2D collider)
    {
        // collision.collider is the incoming player's collider, so its lowest point must clear the
        // top of the wall part; for example, a bottom at 3.1 over a top at 3 counts as landing on
        // it.
        Vector2 m_damageableCollider = collider.bounds.max;

        //Player hits under feet/fist to cause damage to wall
        if (collision.collider.bounds.min.y > m_damageableCollider.y)
        {
            if (m_character != null && !m_playerDestroyed)
            {
                m_playerDestroyed = true;
                //Cause player to fly up
                m_character.Actions.AddForce(m_damageCausedKnockbackForce, true);
                //Will play the anim of wall damaged
                m_destroyPunchWall.Invoke();
            }
        }
    }
}
