/*
 * Makes a snail that dies on contact with a wall, with a Stomper coming from above, or with a
 * moving player on its own layer, and slows non-player characters that walk over it. A death
 * resets any wall climb through SnailMovement, plays the honk and notifies every IHonkHandler
 * within m_honkReceiverRadius. It then hides the pickup indicator for m_pickUpIndicatorDelay
 * seconds. StopFX detaches and fades the trail objects and sets pickedUp. SnailMovement reads
 * pickedUp and isDead to decide whether a new trail may spawn, while this class reads IsOnWall and
 * MovingToWall back from it.
 */
using System.Collections;
using LuckyTower.CharacterSystem;
using LuckyTower.LevelLayers;
using LuckyTower.RoomGeneration;
using UnityEngine;
using System;
using System.Linq;
using LuckyTower;

public class Snail : BaseAnimal
{
    [SerializeField]
    PlayAnimationSound m_playAnimationSound;
    /// <summary>
    /// Radius in world units of the circle whose colliders hear the honk on death.
    /// </summary>
    [SerializeField] private float m_honkReceiverRadius = 7f;
    /// <summary>
    /// Value passed to Stats.AddMultiplier for waypoint-less NPCs while they overlap the snail.
    /// OnTriggerExit2D removes it again, keyed by this game object.
    /// </summary>
    [SerializeField] private int m_npcSpeedModifier = 40;
    /// <summary>
    /// Seconds after death before the pickup indicator is shown again.
    /// </summary>
    [SerializeField] private float m_pickUpIndicatorDelay = 2.5f;
    protected SnailMovement m_snailMovement;
    readonly int c_honkSoundInt;

    protected const string c_moveUpWall = "WallUp";
    private Action<Character> StopFXAction;

    /// <summary>
    /// Set by Die only when a trail existed at the time. SpawnTrail in SnailMovement refuses to
    /// spawn while it is true.
    /// </summary>
    public bool isDead;
    /// <summary>
    /// Set by StopFX and cleared by GetSetDown. While it is true SnailMovement spawns no trail.
    /// </summary>
    public bool pickedUp;

    protected override void Start()
    {
        base.Start();

        // The lambda is held in a field so the same delegate instance is subscribed. It ignores
        // the Character that the pickup event passes.
        StopFXAction = (c) => StopFX();

        gameObject.GetComponent<LuckyTower.PickupItem>().OnPickupEvent += StopFXAction;
    }

    protected override void OnEnable()
    {
        // References are refreshed first because m_snailMovement is read right below, and OnEnable
        // can run before Start.
        GetComponentReferences();

        // While the snail is climbing, the held and dead flags are not pushed, so the climb
        // animation is not overwritten.
        if (!m_snailMovement.IsOnWall)
        {
            m_animator.SetBool(c_heldByPlayerBool, m_heldByPlayer);
            m_animator.SetBool(c_deadBool, m_dead);
        }
    }

    protected override void GetComponentReferences()
    {
        base.GetComponentReferences();

        m_snailMovement = GetComponent<SnailMovement>();
    }

    protected override void OnTriggerEnter2D(Collider2D collision)
    {
        // A dead or climbing snail ignores every contact, including the NPC slowdown below.
        if (m_dead || m_snailMovement.IsOnWall)
        {
            return;
        }

        // A wall is recognised by a LevelElement tagged "Wall" above the collider's parent. The
        // null-conditional skips colliders that have no parent.
        var wall = collision.gameObject.transform.parent?.GetComponentInParent<LevelElement>();

        // MovingToWall excludes the approach in which SnailMovement deliberately steers into the
        // wall.
        if ((wall != null) && (wall.tag == "Wall") && !m_snailMovement.IsOnWall && !m_snailMovement.MovingToWall)
        {
            Die();
        }
        // A Stomper kills the snail only when its collider is above the snail's position.
        if ((collision.gameObject.transform.parent?.GetComponent<Stomper>() != null) && (collision.gameObject.transform.position.y > gameObject.transform.position.y))
        {
            Die();
        }

        // Enemy or player is walking into the snail
        var _character = collision.GetComponent<Character>();
        if (_character != null)
        {
            var rb = _character.GetComponentInChildren<Rigidbody2D>();
            if ((_character.Stats.CharacterType == CharacterTypes.Player) && (rb != null))
            {
                // The player kills it only while moving sideways or falling, and only on the same
                // layer. A velocity of (0, 2), a player jumping straight up, leaves it alive.
                if ((rb.velocity.x > 0f || rb.velocity.x < 0f || rb.velocity.y < 0f) && (LayerManager.GetOwnLayerWithPosition(gameObject) == _character.Stats.CurrentLayer))
                {
                    Die();
                }
            }
            if (_character.Stats.CharacterType != CharacterTypes.Player)
            {
                // The multiplier applies only to characters without waypoints. The exit handler
                // uses the same test, so adds and removes stay paired.
                if (_character.Stats.Waypoints.Count == 0)
                {
                    _character.Stats.AddMultiplier(gameObject, m_npcSpeedModifier);
                }
                _character.Components.Animator.SetAnimatorParameter("WalkCareful", 1f);

                // Once the careful walk is at least 70% through on layer 0, the "walk" state
                // restarts at time 0.
                if (_character.Components.Animator.IsAnimationState("walk careful", 0))
                {
                    if (_character.Components.Animator.GetAnimationStateProgress("walk careful", 0) >= 0.7f)
                    {
                        _character.Components.Animator.PlayAnimationState("walk", 0, 0f);
                    }
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        var c = collision.GetComponent<Character>();
        if (c != null && c.Stats.CharacterType != CharacterTypes.Player)
        {
            if (c.Stats.Waypoints.Count == 0)
            {
                c.Stats.RemoveMultiplier(gameObject, true);
            }
            c.Components.Animator.SetAnimatorParameter("WalkCareful", 0f);
        }
    }

    /// <summary>
    /// Returns early when the snail is already dead or immortal. If a trail exists, StopFX fades it
    /// and sets pickedUp, so the reset call below cannot spawn a fresh one. The wall state is
    /// cleared before base.Die so a climbing snail does not stay stuck to the wall. Afterwards the
    /// pickup indicator is hidden and the coroutine restores it later.
    /// </summary>
    public override void Die()
    {
        if (m_dead || m_immortal)
        {
            return;
        }

        if (m_snailMovement.snailTrail != null)
        {
            StopFX();
            isDead = true;
        }

        m_snailMovement.ResetSnailAfterWallLeave();
        Honk();
        base.Die();

        this.m_pickupItem.DisablePickupIndicator = true;
        StartCoroutine(EnablePickUpIndicatorWithDelay(this.m_pickUpIndicatorDelay));
    }

    /// <summary>
    /// Every collider in the circle whose own game object has an IHonkHandler gets the snail's
    /// position. A handler with several colliders in range is called once per collider.
    /// </summary>
    private void Honk()
    {
        m_playAnimationSound.PlayAnimationAudio(c_honkSoundInt);
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, m_honkReceiverRadius);
        foreach (Collider2D collider in hitColliders)
        {
            var honkHandler = collider.gameObject.GetComponent<IHonkHandler>();
            if (honkHandler != null)
            {
                honkHandler.HonkReaction(transform.position);
            }
        }
    }

    /// <summary>
    /// Setting the snail down clears any wall state and pickedUp, so SnailMovement may spawn trails
    /// again.
    /// </summary>
    protected override void GetSetDown()
    {
        base.GetSetDown();

        m_snailMovement.ResetSnailAfterWallLeave();
        pickedUp = false;
    }

    /// <summary>
    /// Each trigger is set and its counterpart reset, so a stale trigger cannot fire after the
    /// switch.
    /// </summary>
    public void InvokeMoveUpWallAnimation()
    {
        m_animator.SetTrigger(c_moveUpWall);
        m_animator.ResetTrigger(c_moveTrigger);
    }

    public void InvokeMovingFromWallAnimation()
    {
        m_animator.SetTrigger(c_moveTrigger);
        m_animator.ResetTrigger(c_moveUpWall);
    }

    /// <summary>
    /// Each child tagged "SnailTrail" holds SnailTrailFX on its first child. Each one is faded and
    /// reparented to the current room so the trail stays in place while it fades. Unlike
    /// PickedUpStopFX this sets pickedUp and leaves SnailMovement.snailTrail untouched.
    /// </summary>
    private void StopFX()
    {
        pickedUp = true;

        // ToArray takes a snapshot because reparenting changes the hierarchy during the loop.
        foreach (var inst in gameObject.GetComponentsInChildren<Transform>().Where(child => child.tag == "SnailTrail").ToArray())
        {
            if (inst != null)
            {
                inst.transform.GetChild(0).GetComponent<SnailTrailFX>().FadeOut();
                inst.transform.parent = GameManager.Instance.CurrentRoom.transform;
            }
        }

    }

    private IEnumerator EnablePickUpIndicatorWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        this.m_pickupItem.DisablePickupIndicator = false;
    }
}
