/*
 * Opens or closes a hatch lid. ChangeHatchLid sets the Animator's isOpen flag, records the state,
 * disables the blocking box collider while the lid is open, and raises OnHatchOpen only when
 * opening. It relies on the components cached in Start.
 */
using System;
using UnityEngine;

public class BalconyHatch : MonoBehaviour
{
    [SerializeField]
    private Collider2D m_rooftopCollider;
    
    private bool m_open;
    public bool IsOpen { get => m_open; }

    private Animator m_animator;
    private BoxCollider2D m_collider;

    public Action OnHatchOpen;

    void Start()
    {
        m_animator = GetComponent<Animator>();
        m_collider = GetComponent<BoxCollider2D>();
    }

    public void ChangeHatchLid(bool willOpen)
    {
        m_animator.SetBool("isOpen", willOpen);
        m_open = willOpen;
        m_collider.enabled = !willOpen;

        if(willOpen)
        {
            OnHatchOpen?.Invoke();
        }
    }
}
