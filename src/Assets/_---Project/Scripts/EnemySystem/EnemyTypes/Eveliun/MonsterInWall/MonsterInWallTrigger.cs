/*
 * Detects a living player entering the monster's hit zone, fires the inspector event and records
 * the player's transform in EnterTransform, which MonsterInWall.SetHitHandPos uses to pick the
 * hand point.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;

public class MonsterInWallTrigger : MonoBehaviour
{
    [SerializeField] UnityEvent m_onTriggerEnter2D;

    [SerializeField] private LayerMask m_playerMask;

    private Character m_character;
    private Transform m_enterTransform;
    public Transform EnterTransform { get { return m_enterTransform; } set { m_enterTransform = value; } }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (UtilityFunctions.LayerInMask(m_playerMask, collider.gameObject.layer))
        {
            m_character = collider.GetComponent<Character>();
            
            if (m_character != null && m_character.Stats.Dead ==  false &&
                m_character.CharacterName != LocaDatabase.Characters.Monster &&
                m_character.Stats.CharacterType == LuckyTower.CharacterSystem.CharacterTypes.Player)
            {
                // The event fires before EnterTransform is updated, so listeners that run right
                // away still see the previous entrant's transform.
                m_onTriggerEnter2D.Invoke();
                m_enterTransform = m_character.transform;
            }
        }
    }
}
