/*
 * Trigger collider on a hook that reports a grab to its Hook when a living, vulnerable Character
 * on a layer in the mask enters it. Companion characters that are not drunk jump instead of being
 * grabbed. m_hookedPlayer latches after a grab, so no other character can be caught until the Hook
 * clears HookedPlayer on release.
 */
using System;
using LuckyTower;
using LuckyTower.CharacterSystem;
using UnityEngine;

public class HookOnTouch : MonoBehaviour
{
    #region FIELDS
    [SerializeField] private LayerMask m_collisionMask;
    [SerializeField] private Hook m_hook;

    private Character m_character;
    private bool m_hookedPlayer;
    
    public Character Character { get => m_character; set => m_character = value; }
    public bool HookedPlayer { get => m_hookedPlayer; set => m_hookedPlayer = value; }
    #endregion
    #region UNITY METHODS
    private void Start()
    {
    }

    private void Update()
    {
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (UtilityFunctions.LayerInMask(m_collisionMask, collision.gameObject.layer) && !m_hookedPlayer)
        {
            // continue doing stuff with the hook
            m_character = collision.gameObject.GetComponent<Character>();
            
            if (m_character != null && !m_character.Stats.Dead && !m_character.Stats.IsInvulnerable)
            {
                if (m_character.Stats.CharacterType == CharacterTypes.Companion && !m_character.StatusEffects.CurrentStatus.Contains(Status.Drunk))
                {
                    m_character.Actions.Jump();
                }
                else
                {
                    // This trigger's own height is stored before the grab is invoked, because Hook
                    // uses it to compute the lift distance back to its forced start position.
                    m_hook.PlayerPosAtTrigger = transform.position.y;
                    m_hookedPlayer = true;
                    m_hook.GrabPlayerAction?.Invoke();
                }
            }
        }
    }
    #endregion
}
