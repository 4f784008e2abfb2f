/*
 * Runs an oven trap. When a collider on a masked layer enters its trigger while it is ready, a
 * coroutine closes the door through the animator, turns on the damage collider shortly after,
 * reopens the door after a set time, and finally turns damage off and rearms. OnDisable cuts the
 * cycle short and restores the open, harmless, ready state.
 */
using System.Collections;
using UnityEngine;

public class Oven : MonoBehaviour
{
    [SerializeField] private LayerMask m_collisionMask;

    [SerializeField] private float m_coolDownAfterOpened = 0.2f;

    [Space]
    [SerializeField] private float m_closedDuration = default;

    private bool m_canBeTriggered = true;
    private float m_timeUntilFireEnabled = 0.5f;

    private Collider2D m_damageOnTouch;
    private Animator m_animator;

    private const string m_closeDoorBool = "closeDoor";

    private void Start()
    {   
        m_damageOnTouch = GetComponentInChildren<DamageOnTouch>().GetComponent<Collider2D>();
        m_animator = GetComponent<Animator>();
        m_damageOnTouch.enabled = false;
    }

    private void OnDisable()
    {
        StopAllCoroutines();

        // Skips the reset when the components were never cached or no longer exist.
        if (!m_animator || !m_damageOnTouch)
            return;

        m_animator.SetBool(m_closeDoorBool, false);
        m_damageOnTouch.enabled = false;
        m_canBeTriggered = true;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (UtilityFunctions.LayerInMask(m_collisionMask, collision.gameObject.layer) && m_canBeTriggered)
        {
            StartCoroutine(ActivateOven());
        }
    }

    private IEnumerator ActivateOven()
    {   
        //plays animation for oven door closing
        m_animator.SetBool(m_closeDoorBool, true);

        // Cleared right away so repeated trigger entries during a cycle don't start further
        // coroutines. With the defaults, one cycle lasts 0.5 s + m_closedDuration + 0.2 s.
        m_canBeTriggered = false;

        yield return new WaitForSeconds(m_timeUntilFireEnabled);

        //enables trap damage
        m_damageOnTouch.enabled = true;

        //waits
        yield return new WaitForSeconds(m_closedDuration);

        //opens oven door
        m_animator.SetBool(m_closeDoorBool, false);
        
        //waits
        yield return new WaitForSeconds(m_coolDownAfterOpened);

        // trap cool down
        m_damageOnTouch.enabled = false;
        m_canBeTriggered = true;
    }
}
