/*
 * A monster whose eye container follows the player within a small radius around its start
 * position. When touched by an object on the player layer, it raises OnTouchPlayer and plays its
 * eat animation. AttackPlayer waits for a delay, then moves the monster towards a point above the
 * player. HonkReaction makes it retreat briefly at higher speed before the chase resumes.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightsOutMonster : MonoBehaviour, IHonkHandler
{
    [SerializeField] private float m_radius = 0.05f;
    [SerializeField] private GameObject m_eyeContainer;
    [SerializeField] private GameObject m_mouth;
    [SerializeField] private Animator m_animator;
    [SerializeField] private float m_maxEyePosY = 0f;
    [SerializeField] private LayerMask m_playerLayer;

    /// <summary>
    /// The chase in AttackPlayerRoutine ends once the monster is within this distance of the aim
    /// point.
    /// </summary>
    private float m_playerDistance = 0.5f;

    [SerializeField] private Vector3 m_defaultPosition = new Vector3(0f, 0.0f, 0.0f);
    /// <summary>
    /// The monster aims at a point 1.5 units above the player's position.
    /// </summary>
    private Vector3 m_playerOffset = new Vector3(0, 1.5f, 0);

    bool m_pushBack = false;
    Vector3 m_lastPos;
    Vector3 m_targetPos;

    private float m_speed = 1f;

    private Vector3 m_startPosition;
    private Player m_currentPlayer;

    public float Radius { get { return m_radius; } set { m_radius = value; } }
    public Vector3 StartPosition { get { return m_startPosition; } set { m_startPosition = value; } }
    public Vector3 DefaultPosition { get { return m_defaultPosition; } set { m_defaultPosition = value; } }
    public GameObject EyeContainer { get { return m_eyeContainer; } set { m_eyeContainer = value; } }
    public Action OnTouchPlayer;

    private void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        m_startPosition = m_eyeContainer.transform.localPosition;
        m_currentPlayer = Player.CurrentPlayer;
        // Keeps the tracked player current when GameManager reports a player change.
        GameManager.Instance.PlayerUpdateAction += (x) => { m_currentPlayer = x; };
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if(UtilityFunctions.LayerInMask(m_playerLayer, collision.gameObject.layer))
        {
            OnTouchPlayer?.Invoke();
            m_animator.SetTrigger("eat");
        }
    }

    private void FixedUpdate()
    {
        if (m_currentPlayer == null)
        {
            // Destroys only this component, not the game object.
            Destroy(this);
            return;
        }
        // A unit direction from the eye container towards the aim point.
        Vector3 newPos = (m_currentPlayer.transform.position + m_playerOffset - m_eyeContainer.transform.position).normalized;
        if(m_eyeContainer.transform.lossyScale.x < 0)
        {
            // Reflect against the right vector negates x, because local positions are mirrored
            // when the world scale is negative.
            newPos =  Vector3.Reflect(newPos, Vector3.right);
        }
        // For a direction of (0.6, 0.8) and a radius of 0.05, the eyes sit 0.03 right and 0.04 up
        // from the start.
        Vector3 moveTo = m_startPosition + newPos * m_radius;
        // A cap of 0 means no cap.
        if(moveTo.y > m_maxEyePosY && m_maxEyePosY != 0)
        {
            moveTo.y = m_maxEyePosY;
        }

        m_eyeContainer.transform.localPosition = moveTo;
    }

    public void AttackPlayer(float delay = 0f)
    {
        StartCoroutine(AttackPlayerRoutine(delay));
    }

    IEnumerator AttackPlayerRoutine(float delay = 0f)
    {
        m_currentPlayer = GameManager.Instance.Player;
        m_animator.SetBool("hunt", true);

        float elapsed = 0f; ;
        while (elapsed <= delay)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }

        while (Vector2.Distance(transform.position, m_currentPlayer.transform.position + m_playerOffset) > m_playerDistance)
        {
            m_lastPos = transform.position;
            // While pushed back, the target stays fixed at the retreat point instead of following
            // the player.
            if (!m_pushBack)
            {
                m_targetPos = m_currentPlayer.transform.position + m_playerOffset;
            }
            transform.position = Vector2.MoveTowards(transform.position, m_targetPos, Time.deltaTime * m_speed);
            // On reaching the retreat point, normal speed and the chase resume.
            if (Vector2.Distance(transform.position, m_targetPos) <= 0.1f)
            {
                m_speed = 1f;
                m_pushBack = false;
            }

            yield return null;
        }
    }

    public void HonkReaction(Vector3 pos)
    {
        // The target is one unit against the last frame's movement. Moving from (0,0) to (0.02,0)
        // gives a target of (-0.98,0). With no movement the target is the current position, so the
        // next frame resets the push.
        m_targetPos = transform.position - (transform.position - m_lastPos).normalized;
        m_speed = 5f;
        m_pushBack = true;
        m_animator.SetTrigger("scared");
    }

}
