/*
 * Holds serializable data for one balcony wind trap: the trap object and wind duration are set in
 * the inspector, alongside runtime-only fields that are hidden from it.
 */
using LuckyTower;
using LuckyTower.Traps;
using System;
using UnityEngine;

[Serializable]
public class BalconyWindProfile
{
    [SerializeField]
    private GameObject m_WindTrap;
    public GameObject WindTrap { get => m_WindTrap; set => m_WindTrap = value; }
    //the object that  deals with collision and all specific values for wind

    [SerializeField]
    private float m_windDuration;
    public float windDuration { get => m_windDuration; set => m_windDuration = value; }

    [HideInInspector]
    public SpriteRenderer m_spriteRenderer;//needed to check if it is visible

    [HideInInspector]
    public BoxCollider2D m_playerDetectionCollider;//needed to check if the player is inside

    [HideInInspector]
    public TrapWindArea m_trapWindArea;//need it to adjust some things

    /// <summary>
    /// Hidden from the inspector, so it starts at zero, and m_isEnabled starts true, whatever the
    /// inspector shows.
    /// </summary>
    [HideInInspector]
    public float m_internalTimer;

    [HideInInspector]
    public bool m_isEnabled = true;
}
