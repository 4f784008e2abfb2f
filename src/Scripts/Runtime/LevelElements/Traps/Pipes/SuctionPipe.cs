/*
 * Pulls physics objects inside a trigger up into a pipe and destroys them, either on a fixed timer
 * or when triggered from outside. Overlapping rigidbodies on m_collisionMask are tracked in
 * m_currentStoredItems. ActivatePipe runs anticipation and then suction, where each tracked object
 * is parented under m_itemStorage and moved by the SetXPosition and SetYPosition coroutines. Every
 * finished lift, and the end of the suction window, calls CheckForRemainingItems, which returns
 * the pipe to idle through ResetPipe. A player who survives the damage collider is held instead of
 * destroyed and is released on reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LuckyTower;
using LuckyTower.Utilities;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;

public class SuctionPipe : MonoBehaviour
{
    #region State
    public enum SuctionPipeState
    {
        idle,
        anticipation,
        suction
    }

    public enum SuctionPipeType
    {
        automatic,
        lever
    }
    #endregion

    #region Variables
    [Header("Universal variables")]
    [SerializeField] private Transform m_itemStorage;
    [SerializeField] private Collider2D m_pipeCollider;
    [SerializeField] private LayerMask m_collisionMask;
    [Space]
    [SerializeField] private SuctionPipeType m_suctionPipeType = SuctionPipeType.lever;
    [Space]
    [SerializeField] private float m_suctionDuration = 2;
    [SerializeField] private float m_suctionAnticipation = 2;
    [SerializeField] private AnimationCurve m_suctionProgression;
    [SerializeField] private float m_rattleAfterSuction;
    [SerializeField, Range(0.01f, 20)] private float m_suctionSpeed; // speed an item is moving upwards

    [Header("Automatic pipe specific variables")]
    [SerializeField] private float m_suctionIntervall;


    // privat variables
    private Animator m_animator;
    private Collider2D m_collider;
    private Collider2D m_destroyItemsCollider;
    private DestroyItems m_destroyItems;
    private Collider2D m_damageOnPlayerCol;
    private Damagable m_leverDamagable;
    private DamageOnTouch m_damageOnTouch;
    private List<Rigidbody2D> m_currentStoredItems = new List<Rigidbody2D>();
    private bool m_isSunctionTimer;
    private float m_travelHeight;
    private float m_moveToCenterDuration = 0.2f;
    private SuctionPipeState m_suctionPipeState;
    private UnityEngine.Events.UnityAction<Collider2D> m_CheckForKilledCharacter;
    Coroutine m_playerCoroutine;
    private bool m_isPlayerStoredInside;
    #endregion

    #region Functions
    private void Start()
    {
        m_animator = GetComponent<Animator>();
        m_collider = GetComponent<Collider2D>();
        m_destroyItems = GetComponentInChildren<DestroyItems>();
        m_destroyItemsCollider = m_destroyItems.GetComponent<Collider2D>();
        m_leverDamagable = GetComponentInChildren<Damagable>();
        m_damageOnTouch = GetComponentInChildren<DamageOnTouch>();
        m_damageOnPlayerCol = m_damageOnTouch.GetComponent<Collider2D>();
        // This is the height items rise during suction. With m_suctionDuration 2 and
        // m_suctionSpeed 5 they travel 10 units, plus the fixed 2 added in SetObjectToPipe.
        m_travelHeight = m_suctionDuration * m_suctionSpeed;
        // The destroy and damage colliders stay off until the suction phase of ActivatePipe
        // enables them.
        m_destroyItemsCollider.enabled = false;
        m_damageOnPlayerCol.enabled = false;
        m_damageOnTouch.OnEnemyHitEvent += CheckForPlayerHealth;
    }

    private void OnEnable()
    {
        m_suctionPipeState = SuctionPipeState.idle;

        if (m_suctionPipeType == SuctionPipeType.automatic)
        {
            // The period covers a whole cycle plus the pause. With interval 3, duration 2 and
            // rattle 1, a suction is attempted every 6 seconds.
            InvokeRepeating("TriggerSuction", 0, m_suctionIntervall + m_suctionDuration + m_rattleAfterSuction);
        }
    }

    private void OnDisable()
    {
        if (m_suctionPipeType == SuctionPipeType.automatic)
        {
            CancelInvoke();
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        Rigidbody2D rigidbody;

        if (UtilityFunctions.LayerInMask(m_collisionMask, collision.gameObject.layer) && collision.gameObject.TryGetComponent(out rigidbody))
        {
            // Tracked objects are all pulled in together when suction starts. An object that
            // enters during suction is pulled in right away.
            m_currentStoredItems.Add(collision.gameObject.GetComponent<Rigidbody2D>());
            if (m_suctionPipeState == SuctionPipeState.suction)
            {
                SetObjectToPipe(rigidbody, true);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        // Removal is skipped during suction, so objects lifted out of the trigger stay tracked.
        // The list is emptied in ResetPipe.
        if (UtilityFunctions.LayerInMask(m_collisionMask, collision.gameObject.layer) && collision.gameObject.GetComponent<Rigidbody2D>() != null && m_suctionPipeState != SuctionPipeState.suction)
        {
            m_currentStoredItems.Remove(collision.GetComponent<Rigidbody2D>());
        }
    }

    [ContextMenu("TriggerPipe")]
    public void TriggerSuction()
    {
        // Only an idle pipe starts a cycle, so calls during anticipation or suction do nothing.
        if (m_suctionPipeState == SuctionPipeState.idle)
        {
            StartCoroutine(ActivatePipe());
        }
    }

    private IEnumerator ActivatePipe()
    {
        if (m_suctionPipeType == SuctionPipeType.lever)
        {
            m_leverDamagable.Invincible = true;
        }

        m_animator.SetBool("isSuctionAnticipation", true);
        m_suctionPipeState = SuctionPipeState.anticipation;
        yield return new WaitForSeconds(m_suctionAnticipation);
        // While this flag is set, CheckForRemainingItems never resets the pipe, even if every
        // lifted object is already gone.
        m_isSunctionTimer = true;
        m_destroyItemsCollider.enabled = true;
        m_damageOnPlayerCol.enabled = true;
        m_animator.SetBool("isSuctionAnticipation", false);
        m_animator.SetBool("isSuction", true);
        m_suctionPipeState = SuctionPipeState.suction;
        for (int i = 0; i < m_currentStoredItems.Count; i++)
        {
            if (m_currentStoredItems[i] != null)
            {
                SetObjectToPipe(m_currentStoredItems[i], true);
            }
        }
        yield return new WaitForSeconds(m_suctionDuration + m_rattleAfterSuction);
        m_isSunctionTimer = false;
        CheckForRemainingItems();
    }
    private void ResetPipe()
    {
        // Several lift coroutines and the end of ActivatePipe can all call this, so later calls on
        // an already idle pipe return early.
        if (m_suctionPipeState == SuctionPipeState.idle)
        {
            return;
        }

        if (m_suctionPipeType == SuctionPipeType.lever)
        {
            m_leverDamagable.DeadEvent?.Invoke();
            m_leverDamagable.Invincible = false;
        }

        // Turning the trigger off and on makes the physics engine report objects still overlapping
        // it again, so they are tracked anew after the list is cleared below.
        m_collider.enabled = false;
        m_collider.enabled = true;
        m_destroyItemsCollider.enabled = false;
        m_damageOnPlayerCol.enabled = false;
        m_suctionPipeState = SuctionPipeState.idle;
        m_itemStorage.transform.position = new Vector3(transform.position.x, m_itemStorage.transform.position.y, transform.position.z);
        m_animator.SetBool("isSuction", false);
        m_currentStoredItems.Clear();

        // A held player is the only object released rather than destroyed: their parent is
        // removed, and gravity and movement are restored.
        if (m_isPlayerStoredInside)
        {
            SetObjectToPipe(GameManager.Instance.Player.GetComponent<Rigidbody2D>(), false);
            m_isPlayerStoredInside = false;
        }
    }

    private void SetObjectToPipe(Rigidbody2D rigidbody, bool isPipeActive)
    {
        if (isPipeActive)
        {
            rigidbody.transform.SetParent(m_itemStorage);
            StartCoroutine(SetXPosition(rigidbody.transform, m_itemStorage.transform.position.x));
            // The target height is measured from the storage: 2 units above it plus
            // m_travelHeight. Only the player's coroutine handle is kept, so that
            // CheckForPlayerHealth can stop that lift.
            Coroutine playerCoroutine = StartCoroutine(SetYPosition(rigidbody.transform, m_itemStorage.transform.position.y + 2 + m_travelHeight));
            Enemy enemy;

            if (rigidbody.TryGetComponent(out enemy))
            {
                enemy.Utilities.StopInputImmediately();
                enemy.Components.Animator.ActivateAlertBool();
            }
            if (rigidbody.CompareTag("Player"))
            {
                m_playerCoroutine = playerCoroutine;
            }
        }
        else
        {
            rigidbody.transform.SetParent(null);
            Enemy enemy;

            if (rigidbody.TryGetComponent(out enemy))
            {
                enemy.Stats.InputAllowed = true;
            }
        }

        // Both branches end here. Gravity is off and velocity is zeroed while the object is held.
        // Collisions with the pipe body are ignored, using the CollisionCheck child's collider
        // when the object has one.
        rigidbody.gravityScale = isPipeActive ? 0 : 1;
        rigidbody.velocity = new Vector2(0, 0);
        CollisionCheck check = rigidbody.GetComponentInChildren<CollisionCheck>();

        if (check)
        {
            Physics2D.IgnoreCollision(check.GetComponent<Collider2D>(), m_pipeCollider, isPipeActive);
        }
        else
        {
            Physics2D.IgnoreCollision(rigidbody.GetComponent<Collider2D>(), m_pipeCollider, isPipeActive);
        }

        if (rigidbody.CompareTag("Player"))
        {
            GameManager.Instance.Player.Stats.AllowMovement = !isPipeActive;
        }
    }

    private IEnumerator SetXPosition(Transform t, float newPos)
    {
        float currentTime = 0;
        float startPos = t.position.x;
        float distance = newPos - startPos;

        // Eases the object onto newPos over m_moveToCenterDuration. Starting at x 1 and heading
        // for 3, a curve value of 0.5 at 0.1 seconds gives x 2. A destroyed transform ends the
        // loop.
        while (currentTime < m_moveToCenterDuration)
        {
            if (t != null)
            {
                currentTime += Time.deltaTime;
                t.transform.position = new Vector3(startPos + distance * m_suctionProgression.Evaluate(currentTime / m_moveToCenterDuration), t.position.y, t.position.z);
                yield return null;
            }
            else
            {
                currentTime = m_moveToCenterDuration;
            }
        }
    }

    private IEnumerator SetYPosition(Transform t, float newPos)
    {
        float currentTime = 0;
        float startPos = t.position.y;
        float distance = newPos - startPos;

        while (currentTime < m_suctionDuration)
        {
            if (t != null)
            {
                currentTime += Time.deltaTime;
                t.transform.position = new Vector3(t.position.x, startPos + distance * m_suctionProgression.Evaluate(currentTime / m_suctionDuration), t.position.z);
                yield return null;
            }
            else
            {
                currentTime = m_suctionDuration;
            }
        }

        // Detaching before Destroy matters because Destroy takes effect only at the end of the
        // frame. Without it, the check below would still count this object under m_itemStorage.
        if (t)
        {
            t.SetParent(null);
            Destroy(t.gameObject);
        }

        CheckForRemainingItems();
    }

    private void CheckForRemainingItems()
    {
        Rigidbody2D[] rigidbodys = m_itemStorage.GetComponentsInChildren<Rigidbody2D>();

        // Resets only after the suction window has ended, and only when the storage holds no
        // rigidbodies or the player is being held.
        if ((m_isPlayerStoredInside && !m_isSunctionTimer) || (rigidbodys.Length == 0 && !m_isSunctionTimer))
        {
            ResetPipe();
        }
    }

    private void CheckForPlayerHealth()
    {
        // A player who survives the hit stops being damaged, is marked as held and has their lift
        // stopped. They are therefore not destroyed, but stay until ResetPipe frees them.
        if (GameManager.Instance.Player.Stats.TeethCount > 0)
        {
            m_damageOnPlayerCol.enabled = false;
            m_isPlayerStoredInside = true;
            StopCoroutine(m_playerCoroutine);
            CheckForRemainingItems();
            m_playerCoroutine = null;
        }
        else
        {
            // On a hit that leaves no teeth, the damage component is switched to the destruction
            // animation type.
            m_isPlayerStoredInside = false;
            m_damageOnTouch.DamageAnimationType = DamageOnTouch.DamageAnimationTypes.Destruction;
        }
    }
    #endregion
}
