/*
 * Fires the punch-wall event when a character on a masked layer enters the trigger, but only if
 * that character is alive and not hidden in a hideout. Colliders without a Character component are
 * ignored.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;

public class PunchWallTrigger : MonoBehaviour
{
    [SerializeField] private LayerMask m_collisionMask;
    [SerializeField] private UnityEvent m_triggerPunchWall;
    
    private Character m_character;

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (UtilityFunctions.LayerInMask(m_collisionMask, collider.gameObject.layer))
        {
            m_character = collider.GetComponent<Character>();

            if (m_character != null)
            {
                if (!m_character.Stats.Dead && !m_character.Stats.HiddenInHideout)
                {
                    m_triggerPunchWall.Invoke();
                }
            }
        }
    }
}
