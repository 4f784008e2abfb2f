/*
 * Animates a clothesline found through its parent objects. It wiggles while a target-layer
 * collider is inside its trigger, and it plays the bounce clip when the parent's DamageOnTouch
 * reports an enemy collision.
 */
using System;
using LuckyTower;
using UnityEngine;

public class Clothesline : MonoBehaviour
{
    private Animator m_animator;
    private DamageOnTouch m_damageOnTouch;
    private LayerMask m_layerMask;
    private Action OnBounceAnimation;

    private const string m_bounceTrigger = "Bounce";
    private const string m_clotheslineAnimation = "clothesline bounce";
    private const string m_wiggle = "Wiggle";
    private void Awake()
    {
        m_animator = GetComponentInParent<Animator>();
        m_damageOnTouch = GetComponentInParent<DamageOnTouch>();
        m_layerMask = m_damageOnTouch.TargetLayerMask;

        OnBounceAnimation = () => ObjectBounce();
        m_damageOnTouch.OnEnemyCollision += OnBounceAnimation;
    }
    /// <summary>
    /// Restarts the bounce clip from its beginning on layer 0, then clears both triggers so neither
    /// fires again later.
    /// </summary>
    private void ObjectBounce()
    {
        m_animator.SetTrigger(m_bounceTrigger);
        m_animator.Play(m_clotheslineAnimation, 0, 0f);
        m_animator.ResetTrigger(m_bounceTrigger);
        m_animator.ResetTrigger(m_wiggle);
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (UtilityFunctions.LayerInMask(m_layerMask, collision.gameObject.layer))
        {
            m_animator.SetTrigger(m_wiggle);
        }
    }

    /// <summary>
    /// Reads the mask from DamageOnTouch each time, rather than the copy taken in Awake.
    /// </summary>
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (UtilityFunctions.LayerInMask(m_damageOnTouch.TargetLayerMask, collision.gameObject.layer))
        {
            m_animator.ResetTrigger(m_wiggle);
        }
    }
}
