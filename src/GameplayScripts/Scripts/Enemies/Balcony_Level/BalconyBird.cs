/*
 * Moves a bird back and forth horizontally between a left and a right margin. When it passes the
 * end margin, it snaps back onto that margin at a height rolled from a pool and reverses
 * direction. A spawner calls Initialize to fill the pool and set the margins and speed, while the
 * debug flag uses the current position instead. A hit reported by the damage child, or damage
 * taken, pauses movement through coroutines that drive animator bools and move the damage child
 * between the Traps and GraphicsOnly layers; the player's protected state toggles that same layer.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class BalconyBird : MonoBehaviour
{
    /// <summary>
    /// Speed range; Initialize picks one value between x and y for each bird.
    /// </summary>
    [SerializeField] [MinMaxSlider(0f, 5f)] private Vector2 m_flyingSpeed;
    [SerializeField] [Range(0f, 5f)] private float m_birdCoolDownTime;

    [Space]
    [Header("Debug")]
    [SerializeField] private bool m_takeCurrentPositionAsStartPoint = false;

    private float m_leftMargin;
    private float m_rightMargin;
    /// <summary>
    /// Candidate flying heights filled by Initialize; every pass rolls one entry, so the pool must
    /// not be empty when a roll happens.
    /// </summary>
    private List<float> m_flyingHeightPool = new List<float>();
    private float m_currentFlyingHeight;
    private float m_startPointX;
    private float m_endPointX;
    private float m_directionMultiplier;
    private float m_setFlyingSpeed;
    /// <summary>
    /// Added to every tower height, placing the bird half a unit below each row position.
    /// </summary>
    private float m_yOffset = -0.5f;
    private bool m_isMovementBlocked;
    private bool m_isFlyingToLeft;

    const string m_hurtBool = "isHurt";
    const string m_angryBirdBool = "AngryBird";
    private const string m_isHurtBool = "isHurt";
    private const string m_isDeadBool = "isDead";
    private const string m_layerTraps = "Traps";
    private const string m_layerGraphicsOnly = "GraphicsOnly";


    private Animator m_animator;
    private DamageOnTouch m_damageOnTouch;
    private Damagable m_damageable;
    private Rigidbody2D m_rigidbody2D;

    private UnityEngine.Events.UnityAction m_OnBirdHit;
    private UnityEngine.Events.UnityAction m_OnBirdDeath;

    private void Awake()
    {
        m_animator = GetComponent<Animator>();
        m_damageOnTouch = GetComponentInChildren<DamageOnTouch>();
        m_rigidbody2D = GetComponent<Rigidbody2D>();
        m_damageable = GetComponentInChildren<Damagable>();
        m_OnBirdHit += SetBirdDamaged;
        m_OnBirdDeath += BirdDeath;

        // Debug path: flies from the spawn point to 5 units to its right at the current height,
        // without a spawner.
        if (m_takeCurrentPositionAsStartPoint)
        {
            m_leftMargin = transform.position.x;
            m_rightMargin = transform.position.x + 5f;
            Initialize(transform, 0, 0f, m_leftMargin, m_rightMargin);
        }
    }

    private void OnEnable()
    {
        // Removing before adding leaves a single subscription when the object is enabled again.
        LuckyTower.GameManager.Instance.Player.Stats.OnPlayerProtectedChanged.RemoveListener(EnableDamageCollider);
        m_damageable?.DamageEvent.AddListener(m_OnBirdHit);
        m_damageable?.DeadEvent.AddListener(m_OnBirdDeath);
        LuckyTower.GameManager.Instance.Player.Stats.OnPlayerProtectedChanged.AddListener(EnableDamageCollider);
        EnableDamageCollider(true);
    }

    private void OnDisable()
    {
        LuckyTower.GameManager.Instance.Player.Stats.OnPlayerProtectedChanged.RemoveListener(EnableDamageCollider);
        m_damageable?.DamageEvent.RemoveAllListeners();
        m_damageable?.DeadEvent.RemoveAllListeners();
    }

    void Update()
    {
        if (m_isMovementBlocked) return;
        
        // Distance per frame is speed times 2 times deltaTime, e.g. speed 2 moves 4 units per
        // second; velocity is then cleared so the rigidbody adds no motion of its own.
        transform.Translate(Vector2.right * m_setFlyingSpeed * m_directionMultiplier * Time.deltaTime * 2f);
        m_rigidbody2D.velocity = new Vector2(0, 0);

        // Reached or passed the end margin: the end becomes the new start, the direction flips and
        // a new height is rolled.
        if ((m_isFlyingToLeft && transform.position.x < m_endPointX) ||
            (!m_isFlyingToLeft && transform.position.x > m_endPointX))
        {
            SetNewStartValues(!m_isFlyingToLeft, m_leftMargin, m_rightMargin, RollNewHeightFromPool(), m_setFlyingSpeed);
        }
    }

    void SetNewStartValues(bool newIsFlyingToLeft, float newLeftMargin, float newRightMargin, float newHeight, float newFlyingSpeed = 0)
    {
        m_isFlyingToLeft = newIsFlyingToLeft;
        m_startPointX = m_isFlyingToLeft ? newRightMargin : newLeftMargin;
        m_endPointX = m_isFlyingToLeft ? newLeftMargin : newRightMargin;
        m_currentFlyingHeight = newHeight;
        m_directionMultiplier = m_isFlyingToLeft ? -1 : 1;
        // A zero speed argument keeps the current speed.
        m_setFlyingSpeed = newFlyingSpeed == 0 ? m_setFlyingSpeed : newFlyingSpeed;

        // Mirrors the sprite by direction: x scale is 1 when flying left and -1 when flying right.
        transform.localScale = new Vector3(m_isFlyingToLeft ? 1 : -1, 1, 1);
        transform.position = new Vector3(m_startPointX, m_currentFlyingHeight, 0);
    }

    void AddTowerHeights(Transform gridTransform, int m_gridHeight, float gridOffset)
    {
        // Adds gridHeight - 1 heights stepping down from the grid transform; e.g. y 10, offset 3,
        // 4 rows and yOffset -0.5 give 9.5, 6.5 and 3.5.
        for (int i = 0; i < m_gridHeight-1; i++)
        {
            m_flyingHeightPool.Add(gridTransform.position.y - (gridOffset * i) + m_yOffset);
        }
    }

    float RollNewHeightFromPool()
    {
        if (!m_takeCurrentPositionAsStartPoint)
        {
            int height = Random.Range(0, m_flyingHeightPool.Count);
            return m_flyingHeightPool[height];
        }
        // Debug mode keeps the current height.
        return transform.position.y;
    }

    private void EnableDamageCollider(bool isEnabled)
    {
        if (isEnabled)
        {
            // Damage is switched by moving the child between the two named layers, not by
            // disabling the component.
            m_damageOnTouch.gameObject.layer = LayerMask.NameToLayer(m_layerTraps);
        }
        else
        {
            m_damageOnTouch.gameObject.layer = LayerMask.NameToLayer(m_layerGraphicsOnly);
        }
    }

    private void BirdDeath()
    {
        // Stopping running hurt or attack coroutines keeps them from unblocking movement or
        // restoring the damage layer after death.
        StopAllCoroutines();
        m_animator.SetBool(m_isDeadBool, true);
    }

    public void Initialize(Transform startPos, int balconyRows, float balconyOffset, float newLeftMargin, float newRightMargin)
    {
        // A hit reported by the damage child starts the angry pause.
        m_damageOnTouch.OnEnemyHitEvent += () => { SetBirdAttacked(); };
        m_damageable.DamageEvent.AddListener(m_OnBirdHit);
        m_damageable.DeadEvent.AddListener(m_OnBirdDeath);
        if (m_takeCurrentPositionAsStartPoint)
        {
            m_flyingHeightPool.Add(transform.position.y);
        }
        else
        {
            AddTowerHeights(startPos, balconyRows, balconyOffset);
        }
        m_setFlyingSpeed = Random.Range(m_flyingSpeed.x, m_flyingSpeed.y);
        m_leftMargin = newLeftMargin;
        m_rightMargin = newRightMargin;
        // Keeps the current direction, which is false by default so the first pass starts at the
        // left margin heading right.
        SetNewStartValues(m_isFlyingToLeft, m_leftMargin, m_rightMargin, RollNewHeightFromPool(), m_setFlyingSpeed);
    }

    void SetBirdAttacked()
    {
        StartCoroutine(BirdAttacked());
    }

    public void SetBirdDamaged()
    {
        StartCoroutine(BirdDamaged());
    }

    IEnumerator BirdAttacked()
    {
        // Movement and damage stay off for the cooldown time, then both resume.
        m_isMovementBlocked = true;
        m_animator.SetBool(m_angryBirdBool, true);
        EnableDamageCollider(false);
        yield return new WaitForSeconds(m_birdCoolDownTime);
        m_isMovementBlocked = false;
        m_animator.SetBool(m_angryBirdBool, false);
        EnableDamageCollider(true);
    }

    IEnumerator BirdDamaged()
    {
        m_isMovementBlocked = true;
        m_animator.SetBool(m_isHurtBool, true);
        // Going non-kinematic lets physics act on the body for 0.2 s; it is then frozen again for
        // another 0.5 s before flight resumes.
        m_rigidbody2D.isKinematic = false;
        EnableDamageCollider(false);
        yield return new WaitForSeconds(0.2f);
        m_rigidbody2D.isKinematic = true;
        yield return new WaitForSeconds(0.5f);
        m_animator.SetBool(m_isHurtBool, false);
        m_isMovementBlocked = false;
        m_rigidbody2D.isKinematic = true;
        // Clears any velocity left over from the non-kinematic window before flight resumes.
        m_rigidbody2D.velocity = new Vector2(0, 0);
        EnableDamageCollider(true);
        m_damageable.ReenableDamagable(1);
    }

    public void DestroyBirdFinal()
    {
        // Turns the bird into a pickup: movement and damage stop, the body is handed to physics,
        // the pickup and collision check are enabled, animation freezes, and only this script is
        // destroyed while the object stays.
        m_isMovementBlocked = true;
        EnableDamageCollider(false);
        m_rigidbody2D.isKinematic = false;
        GetComponent<LuckyTower.PickupItem>().enabled = true;
        GetComponentInChildren<LuckyTower.Items.CollisionCheck>(true).gameObject.SetActive(true);
        m_animator.enabled = false;
        Destroy(this);
    }
}
