/*
 * Raises its UnityEvent when a body on a layer in m_collisionMask collides with it, or whenever a
 * honk reaches it; the honk position is ignored.
 */
using UnityEngine;
using UnityEngine.Events;

public class MonsterInGapTrigger : MonoBehaviour, IHonkHandler
{

    #region FIELDS
    [SerializeField] LayerMask m_collisionMask;
    [SerializeField] UnityEvent m_triggerMonsterInGap;

    private LuckyTower.CharacterSystem.Character m_character;
    #endregion
    #region INTERFACE
    public void HonkReaction(Vector3 pos)
    {
        m_triggerMonsterInGap?.Invoke();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (UtilityFunctions.LayerInMask(m_collisionMask, collision.gameObject.layer))
        {
            m_triggerMonsterInGap.Invoke();
        }
    }

    #endregion
}
