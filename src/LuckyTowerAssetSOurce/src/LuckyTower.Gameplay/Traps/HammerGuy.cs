/*
 * Drives a hammer-carrying runner trap that sprints sideways through a room, catches a character
 * it touches, carries them on top of itself and plays a strike animation whose events kill them.
 * FixedUpdate moves it each physics step, climbs stairs, decides when to strike and counts steps
 * without motion. DetectPlayer events on the push colliders feed OnPlayerDetected, Pushplayer and
 * OnWallDetected. Shared flags such as run, doneRunning, hammerguyCaughtPlayer and hitAllowed gate
 * every path, and hitCooldown delays strikes. After a kill, RestartRun waits for a live target
 * ahead and Restart runs again; room exit, walls, gaps, anvils and potions end it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.RoomGeneration;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

/// <summary>
/// Acts as an IDamageSource so caught characters can record it as LastDamageSource; its damage
/// properties are fixed, and their setters discard any value.
/// </summary>
public class TrapHammerGuy : Trap, IDamageSource
{
    [Header("Movement")]
    [SerializeField] float speed = 0.1f;
    /// <summary>
    /// Overwritten in Start and OnPlayerExit from the sign of the parent element's x scale, where
    /// positive means left.
    /// </summary>
    [SerializeField] bool runLeft = true;
    /// <summary>
    /// Offset WalkStairsUp applies per physics step while a stair is just ahead, e.g. 0.06 right
    /// and 0.23 up when running right.
    /// </summary>
    [SerializeField] Vector2 stepStep = new Vector2(0.06f, 0.23f);

    [SerializeField] LayerMask groundLayer;
    [SerializeField] LayerMask stairMask;
    /// <summary>
    /// Compared with a hit collider's layer index in CheckCollision; a match makes that collider
    /// ignored instead of climbed.
    /// </summary>
    [SerializeField] float slopeLayer;

    [Header("Hitting")]
    [SerializeField] float hitDistance = 0.5f;
    /// <summary>
    /// Height of the window above the runner's pivot in which a character counts as hittable.
    /// </summary>
    [SerializeField] float hitHeight = 2f;
    /// <summary>
    /// Multiplier on the unit direction from this runner to the character in Pushplayer.
    /// </summary>
    [SerializeField] float fallPushStrength = 10f;
    /// <summary>
    /// Touching wallMask with this collider counts as being crushed against a wall and kills the
    /// runner.
    /// </summary>
    [SerializeField] Collider2D squishCollider;

    Vector2 velocity = Vector2.zero;
    Vector2 gapMiddle = Vector2.zero;

    /// <summary>
    /// Min and max seconds, picked at random, waited before each turnaround while the cooldown
    /// lasts.
    /// </summary>
    [SerializeField] [MinMaxSlider(0, 20)] Vector2 m_turnAroundWaitTime;

    [SerializeField] LayerMask wallMask;
    [SerializeField] LayerMask m_targetMask;

    /// <summary>
    /// Cleared during slips and briefly by WaitWithHit; HammerguyReadyToHit requires it.
    /// </summary>
    bool hitAllowed = true;

    /// <summary>
    /// Invoked when a slip ends and on every ending path, so listeners hear about it even when
    /// WaitForEndOfSlip is cut short.
    /// </summary>
    public Action OnSlipEnd;

    /// <summary>
    /// Must be set before Start, which reads its scale; DestroyHammerguy also compares its Room
    /// with the current room.
    /// </summary>
    public LevelElement ParentElement { get; set; }

    public float Speed
    {
        get { return speed; }
        set { speed = value; }
    }

    /// <summary>
    /// Signed speed recorded by StartRunning; separate from the private startSpeed that Slip saves
    /// and restores.
    /// </summary>
    public float StartSpeed { get; set; }

    [SerializeField] Collider2D pushCollider;

    /// <summary>
    /// Fallback blood pool, replaced in KillPlayer by the victim's own pool when it has one.
    /// </summary>
    [SerializeField] GameObject m_poolOfBlood;
    [SerializeField] Collider2D playerPushTrigger;
    [Header("Death and reparenting")]
    [SerializeField] GameObject hammer;
    [SerializeField] GameObject corpse;
    [SerializeField] GameObject hammerguyFall;

    [Header("Graphics/Sound")]
    [SerializeField] SortingGroup sortingGroup;
    [SerializeField] AudioSource m_audioSource;
    [SerializeField] AudioClip m_scream;

    [Header("Potion Stuff")]
    [SerializeField] PickupItem m_transformToObject;

    GameObject player;
    Animator animator;

    Rigidbody2D rigidBody;

    Collider2D m_collision;
    Action exitAction;

    Vector2 raycastStartpoint;
    Vector2 m_checkForPlayerStart;
    Damagable m_damagable;
    /// <summary>
    /// Live characters found ahead by RestartRun, which loops until this is non-empty; Restart
    /// clears it so the next wait starts empty.
    /// </summary>
    List<RaycastHit2D> m_potentialCharacters = new List<RaycastHit2D>();

    bool foundGap;
    /// <summary>
    /// Stops all movement logic in FixedUpdate; set by strikes, deaths and room exit, cleared only
    /// by Restart.
    /// </summary>
    bool doneRunning;
    /// <summary>
    /// Makes StartRunning apply its sign flip once per run; Restart clears it just before calling
    /// StartRunning again.
    /// </summary>
    bool run;

    float distToPlayer;
    float m_distToTargetCharacter;

    /// <summary>
    /// Latched once the player comes within 0.5 units horizontally; picks the "almost killed" line
    /// over the "beat" line.
    /// </summary>
    bool hammerguyWasClose = false;
    bool hammerguyCaughtPlayer = false;
    float timeSinceSpawn;
    /// <summary>
    /// Seconds before a strike is allowed; counts down in FixedUpdate and RestartRun, and a strike
    /// needs it to be exactly 0.
    /// </summary>
    float hitCooldown;
    /// <summary>
    /// Speed before a slip, restored by WaitForEndOfSlip.
    /// </summary>
    float startSpeed;

    Vector2 lastPos;
    Vector2 m_scale;
    /// <summary>
    /// Consecutive physics steps with under 0.01 units of x movement.
    /// </summary>
    int notMovingCount;

    Coroutine m_turnAroundRoutine;
    Character m_detectedCharacter;
    /// <summary>
    /// Non-null while a RestartRun is pending; OnEnable relies on it to resume the wait.
    /// </summary>
    Coroutine m_restartRunRoutine;

    /// <summary>
    /// Selects the "smashed" death animation over "dead" in HammerGuyDies.
    /// </summary>
    bool m_smashed;
    /// <summary>
    /// When set before Start, the runner waits in RestartRun instead of sprinting straight away.
    /// </summary>
    bool m_companionKilled;
    bool m_killedPlayer;
    /// <summary>
    /// Set by RestartRun; while it lasts, FixedUpdate keeps scheduling random turnarounds.
    /// </summary>
    bool m_inCooldown;

    public bool KilledPlayer
    {
        get { return m_killedPlayer; }
        set { m_killedPlayer = value; }
    }

    public GameObject GameObject { get { return gameObject; } }

    public IDamageSource.DamageInstigators DamageInstigator { get { return IDamageSource.DamageInstigators.Hammerguy; } }

    public Character DamagingCharacter { get { return null; } }

    public DamageOnTouch.DamageTypes DamageType
    {
        get { return DamageOnTouch.DamageTypes.Instakill; }

        set
        {
        }
    }

    public DamageOnTouch.DamageAnimationTypes DamageAnimationType
    {
        get { return DamageOnTouch.DamageAnimationTypes.Destruction; }

        set
        {
        }
    }

    public int NumberOfHitTargets
    {
        get { return 1; }

        set
        {
        }
    }

    public bool FoundGap { get { return foundGap; } }

    /// <summary>
    /// Caches components, takes the run direction from ParentElement, wires the DetectPlayer events
    /// and the room exit callback, and hides the Damagable child, whose damage event restarts the
    /// run early.
    /// </summary>
    void Start()
    {
        animator = GetComponent<Animator>();
        // Keeps the animator's state when the object is disabled, so re-enabling does not reset a
        // strike or turn mid-way.
        animator.keepAnimatorStateOnDisable = true;

        player = Player.CurrentPlayer?.gameObject;

        rigidBody = GetComponent<Rigidbody2D>();

        m_collision = GetComponent<Collider2D>();
        m_damagable = GetComponentInChildren<Damagable>(true);

        runLeft = ParentElement.transform.localScale.x > 0 ? true : false;
        m_scale = transform.localScale;

        // Stored in a field so the same delegate instance can later be removed from OnPlayerExits;
        // a fresh lambda would not match.
        exitAction = () => { OnPlayerExit(); };

        pushCollider.GetComponent<DetectPlayer>().DetectPlayerEvent.AddListener(OnPlayerDetected);
        playerPushTrigger.GetComponent<DetectPlayer>().DetectPlayerEvent.AddListener(Pushplayer);
        pushCollider.GetComponent<DetectPlayer>().DetectWall.AddListener(OnWallDetected);

        GameManager.Instance.CurrentRoom.OnPlayerExits += exitAction;

        // The Damagable child is active only during RestartRun's cooldown, when hitting it calls
        // Restart.
        m_damagable.gameObject.SetActive(false);
        m_damagable.DamageEvent.AddListener(() => { Restart(); });

        if (!m_companionKilled)
        {
            StartRunning();
        }

        if (m_companionKilled)
        {
            rigidBody.velocity = Vector2.zero;

            if (m_restartRunRoutine == null)
            {
                m_restartRunRoutine = StartCoroutine(RestartRun());
            }
        }
    }

    /// <summary>
    /// Unity stops coroutines when an object is disabled, so a still-set handle means RestartRun
    /// was cut off and is started again. On the first enable Start has not run yet and the handle
    /// is null.
    /// </summary>
    void OnEnable()
    {
        if (m_restartRunRoutine != null)
        {
            m_restartRunRoutine = StartCoroutine(RestartRun());
        }
    }

    /// <summary>
    /// Expects speed to hold its positive magnitude, which Restart restores; negates it for a left
    /// runner, records it, and starts the run animation and scream.
    /// </summary>
    void StartRunning()
    {
        if (run == true)
            return;

        run = true;

        if (runLeft)
        {
            speed *= -1;
        }

        StartSpeed = speed;
        animator.SetBool("Run", true);

        m_audioSource.clip = m_scream;
        m_audioSource.Play();
        // Set after Play so the scream skips its first 0.3 seconds.
        m_audioSource.time = 0.3f;
    }

    void FixedUpdate()
    {
        // When stopped, only schedules turnarounds during cooldown; the handle resets itself
        // inside the callback, so one turnaround is pending at a time.
        if (!run || doneRunning)
        {
            if (m_inCooldown && m_turnAroundRoutine == null)
            {
                m_turnAroundRoutine = StartCoroutine(UtilityFunctions.Wait(UnityEngine.Random.Range(m_turnAroundWaitTime.x, m_turnAroundWaitTime.y), () =>
                {
                    animator.Play("turn");
                    runLeft = !runLeft;
                    speed *= -1;
                    // Mirrors the sprite by negating the x scale, keeping visuals in line with the
                    // flipped runLeft and speed.
                    m_scale = transform.localScale;
                    m_scale.x *= -1;
                    transform.localScale = m_scale;
                    m_turnAroundRoutine = null;
                }));
            }

            return;
        }

        timeSinceSpawn += Time.fixedDeltaTime;
        // Counts down and clamps at 0, so the exact-zero check in HammerguyReadyToHit can pass.
        hitCooldown = Math.Max(0, hitCooldown -= Time.fixedDeltaTime);


        if (player != null)
        {
            distToPlayer = Mathf.Abs(player.transform.position.x - transform.position.x);
        }
        else
        {
            // Without a player, 10 keeps the distance beyond both the 0.5 closeness check and the
            // default hitDistance.
            distToPlayer = 10;
        }

        if (m_detectedCharacter != null)
        {
            m_distToTargetCharacter = Mathf.Abs(m_detectedCharacter.transform.position.x - transform.position.x);
        }

        if (distToPlayer < 0.5f)
        {
            hammerguyWasClose = true;
        }

        // Carrying branch: strikes once the carried character meets every readiness check.
        if (m_detectedCharacter != null && hammerguyCaughtPlayer && HammerguyReadyToHit(m_detectedCharacter))
        {
            if (!hammerguyCaughtPlayer && m_detectedCharacter.transform.parent != null && m_detectedCharacter.transform.parent.GetComponent<TrapHammerGuy>() != null) // The player was caught by another hammerguy in the meantime
            {
            }
            else
            {
                HammerGuyHit(false);
            }
        }
        else if (m_detectedCharacter == null && distToPlayer < hitDistance && HammerguyReadyToHit(Player.CurrentPlayer))
        {
            if (!hammerguyCaughtPlayer && Player.CurrentPlayer.transform.parent != null && Player.CurrentPlayer.transform.parent.GetComponent<TrapHammerGuy>() != null) // The player was caught by another hammerguy in the meantime
            {
            }
            else
            {
                m_detectedCharacter = Player.CurrentPlayer;
                HammerGuyHit(false);
            }
        }
        else
        {
            // Otherwise keeps running: steps up stairs first, then sets only x velocity so gravity
            // keeps acting on y.
            if (CheckCollision(stairMask))
                WalkStairsUp();

            velocity = rigidBody.velocity;
            velocity.x = speed;

            rigidBody.velocity = velocity;
        }

        // If the hammerguy is not moving, then something is likely going wrong
        if (Mathf.Abs(transform.position.x - lastPos.x) < 0.01f)
        {
            notMovingCount++;

            // Equality fires the fallback once per stall; with Unity's default 0.02 s fixed step,
            // ten steps are about 0.2 s without motion.
            if (notMovingCount == 10)
            {
                // For now, just make him hit a player if he has one in his hand
                // Otherwise he gets destroyed
                if (hammerguyCaughtPlayer)
                {
                    if (m_detectedCharacter == null)
                        m_detectedCharacter = Player.CurrentPlayer;

                    HammerGuyHit(false);
                }
                else
                {
                    HammerGuyDies();
                }
            }
        }
        else
        {
            notMovingCount = 0;
        }

        // Stored after the stall check, so the next step compares against this step's position.
        lastPos = transform.position;

        // Draws behind the player when the player is on a higher level layer, otherwise in front.
        if (LuckyTower.LevelLayers.LayerManager.CurrentPlayerLayer > this.LevelLayer)
        {
            sortingGroup.sortingLayerName = "BehindPlayer";
        }
        else
        {
            sortingGroup.sortingLayerName = "BeforePlayer";
        }
    }

    /// <summary>
    /// IgnoreHammerGuy objects get collision switched off for good. Wall-mask hits resolve in
    /// order: an anvil smashes it, grounded or squished dies, and an airborne runner carrying
    /// nobody falls at the highest contact point.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("IgnoreHammerGuy"))
        {
            Physics2D.IgnoreCollision(m_collision, collision.collider);
        }
        else
        {
            // OR-ing the object's layer bit leaves the mask unchanged only when that bit is
            // already set, e.g. layer 8 passes if wallMask holds 256.
            if ((wallMask | (1 << collision.gameObject.layer)) == wallMask)
            {
                if (collision.gameObject.tag == "Anvil")
                {
                    m_smashed = true;
                    HammerGuyDies();
                }
                else if (IsGrounded() || squishCollider.IsTouchingLayers(wallMask))
                {
                    HammerGuyDies();
                }
                else if (!hammerguyCaughtPlayer && !collision.gameObject.CompareTag("IgnoreHammerGuy"))
                {
                    ContactPoint2D[] m_contactPoints = new ContactPoint2D[collision.contactCount];
                    collision.GetContacts(m_contactPoints);
                    // Keeps the highest contact and its x, e.g. contacts at y 1.2 and 1.5 give
                    // 1.5, where the falling object is then placed.
                    float maxY = float.NegativeInfinity;
                    float xForY = 0f;

                    foreach (ContactPoint2D m_contactPoint in m_contactPoints)
                    {
                        if (maxY < m_contactPoint.point.y)
                        {
                            maxY = m_contactPoint.point.y;
                            xForY = m_contactPoint.point.x;
                        }
                    }

                    Debug.DrawLine(new Vector3(xForY - 0.1f, maxY), new Vector3(xForY + 0.1f, maxY), Color.red);
                    Debug.DrawLine(new Vector3(xForY, maxY - 0.1f), new Vector3(xForY, maxY + 0.1f), Color.red);

                    hammerguyFall.transform.position = new Vector3(xForY, maxY);
                    HammerGuyDiesGap();
                }
            }
        }

    }

    /// <summary>
    /// Unsubscribes the detection and room-exit handlers; GameManager is checked because it may
    /// already be destroyed during teardown.
    /// </summary>
    void OnDestroy()
    {
        foundGap = true;
        pushCollider.GetComponent<DetectPlayer>().DetectPlayerEvent.RemoveListener(OnPlayerDetected);

        if (GameManager.Instance)
        {
            GameManager.Instance.CurrentRoom.OnPlayerExits -= exitAction;
        }
    }

    /// <summary>
    /// Ready means all of these: the target is in height range; it is vulnerable, or invulnerable
    /// only because it hides where hammerguys can damage; this runner is grounded; the target is
    /// not near stairs; the target's layer is not below this one; hits are allowed; more than 0.2 s
    /// have passed since spawn; the cooldown is zero.
    /// </summary>
    bool HammerguyReadyToHit(Character c)
    {
        if (PlayerIsInHeightRange(c))
        {
            if (!c.Stats.IsInvulnerable || (c.Stats.IsInvulnerable && c.Stats.HiddenInHideout && c.Stats.CurrentHideOut.DamagedBy.HasFlag(HideOut.HideoutDamageTypes.Hammerguy)))
            {
                if (IsGrounded() && !c.Stats.CloseToStairs && c.Stats.CurrentLayer >= LevelLayer && hitAllowed && timeSinceSpawn > 0.2f)
                {
                    return hitCooldown == 0;
                }
            }
        }

        return false;
    }

    bool PlayerIsInHeightRange(Character c)
    {
        if (c == null)
            return false;

        // With the runner at y 0 and hitHeight 2, the target's y must lie strictly between -0.1
        // and 2.
        return c.transform.position.y < transform.position.y + hitHeight && c.transform.position.y + 0.1f > transform.position.y;
    }

    /// <summary>
    /// Pushes away from the runner along the normalized offset, and deals one damage only to
    /// characters on the same layer that are not hidden.
    /// </summary>
    void Pushplayer(Collider2D playerCollider)
    {
        Vector2 forceDir = (playerCollider.transform.position - transform.position).normalized;
        
        if (playerCollider.TryGetComponent(out Character c))
        {
            if (c.Stats.CurrentLayer == LevelLayer && !c.Stats.HiddenInHideout)
            {
                c.Actions.AddForce(forceDir * fallPushStrength, true, true);
                c.Actions.GetDamaged(1, 0, DamageOnTouch.DamageTypes.Regular, DamageOnTouch.DamageAnimationTypes.Normal, null, true);
            }
        }
    }

    /// <summary>
    /// Catches a character if it gets past a chain of early exits: already carrying, no Character,
    /// hidden where hammerguys can't reach, already carried by another runner, or on a higher layer
    /// more than hitHeight below. The catch attaches the character to this transform and takes away
    /// its control.
    /// </summary>
    void OnPlayerDetected(Collider2D playerCollider)
    {
        if (hammerguyCaughtPlayer)
            return;

        if (!playerCollider.TryGetComponent(out Character c))
            return;

        if (c.Stats.HiddenInHideout && c.Stats.CurrentHideOut.DamagedBy.HasFlag(HideOut.HideoutDamageTypes.Hammerguy) == false)
            return;

        if (c.transform.parent != null && c.transform.parent.GetComponent<TrapHammerGuy>() != null)
            return;

        if (LevelLayer < c.Stats.CurrentLayer && c.transform.position.y + hitHeight < transform.position.y)
            return;

        // There are some scenarios where the player collider gets detected but the player does not get caught because it is not in his "hitboxrange" or it is close to stairs
        // In that case we start a coroutine to still kill him, if he is in the scene at that specific point somehow
        if (!PlayerIsInHeightRange(c) || c.Stats.CloseToStairs)
        {
            StartCoroutine(WaitWithHit());
        }

        if (LevelLayer > c.Stats.CurrentLayer)
            return;

        bool grounded = IsGrounded();

        DebugX.Log(String.Format("hammerguy on layer {0} detected {1} after {2} and is grounded {3}", LevelLayer, c.Stats.CharacterName, timeSinceSpawn, grounded), DebugX.Team.Braretra);

        // The condition on the time is a bug fix
        // When the hammerguy is spawned on a layer above the player layer and at that specific second the player is jumping below the hammerguy he gets caught
        if (LevelLayer < c.Stats.CurrentLayer & grounded && timeSinceSpawn > 0.2f)
            return;


        if (!grounded && !IsOverStairs())
            return;


        // Near stairs while grounded, the strike waits 0.2 s through hitCooldown.
        if (c.Stats.CloseToStairs && grounded)
        {
            hitCooldown = 0.2f;
        }

        // Workaround to place the player on top of the hammerguy, does not work the other way around because Unity!
        playerCollider.attachedRigidbody.gameObject.transform.SetParent(transform);
        // Zeroing local y sets the character at the runner's pivot height and keeps its x offset.
        Vector2 tmp = playerCollider.attachedRigidbody.gameObject.transform.localPosition;
        tmp.y = 0;
        playerCollider.attachedRigidbody.gameObject.transform.localPosition = tmp;

        // Kinematic with zero velocity, so physics does not pull the carried character off the
        // runner.
        playerCollider.attachedRigidbody.bodyType = RigidbodyType2D.Kinematic;
        playerCollider.attachedRigidbody.velocity = Vector2.zero;

        c.Utilities.StopInputImmediately();

        c.Stats.AllowMovement = false;
        c.Stats.CarriedByHammerguy = true;

        m_detectedCharacter = c;
        hammerguyCaughtPlayer = true;

        // Stops further detections while carrying; Restart turns it back on.
        pushCollider.enabled = false;

        m_detectedCharacter.Stats.LastDamageSource = this;

        Debug.LogError("hammerguy caught " + c.Stats.CharacterName);
    }

    /// <summary>
    /// Ends the run when the player leaves the room: it picks a resting spot ahead, either the
    /// nearest wall or a gap in the previous room, then leaves a corpse and hammer and destroys
    /// itself.
    /// </summary>
    public void OnPlayerExit()
    {
        if (doneRunning)
            return;

        if (Player.CurrentPlayer != null && Player.CurrentPlayer.Stats.Dead)
            return;

        if (hammerguyWasClose)
            Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("hammerguy_almostkilled");

        int tries = 0;
        foundGap = false;

        if (m_collision == null)
        {
            m_collision = GetComponent<Collider2D>();
        }

        // Starts half a collider height above the pivot; on a miss it retries up to eight more
        // times, each 0.5 higher, reaching 4 units above the start.
        raycastStartpoint = transform.position + Vector3.up * m_collision.bounds.size.y / 2;
        runLeft = ParentElement.transform.localScale.x > 0 ? true : false;

        RaycastHit2D raycastHit = Physics2D.Raycast(raycastStartpoint, runLeft ? Vector2.left : Vector2.right, Mathf.Infinity, wallMask);

        while (raycastHit.collider == null && tries++ < 8)
        {
            raycastStartpoint.y += 0.5f;
            raycastHit = Physics2D.Raycast(raycastStartpoint, runLeft ? Vector2.left : Vector2.right, Mathf.Infinity, wallMask);
        }

        foreach (LevelElement element in GameManager.Instance.PreviousRoom.LevelElements)
        {
            // Uses the first gap on this layer in the previous room; crumbling gaps that have not
            // yet given way are skipped.
            if (element.Layer == LevelLayer && element.name.Contains("GapInFloor"))
            {
                if (element.GetComponentInChildren<TrapCrumblingGap>() != null && element.GetComponentInChildren<TrapCrumblingGap>().Activated == false)
                    continue;

                foundGap = true;
                gapMiddle = element.transform.position;
                // X is the midpoint of the gap's in and out points, and y is one unit below the
                // element; the runner is then turned 90 degrees to lie down.
                gapMiddle.x = (element.InPointWorld.x + element.OutPointWorld.x) / 2.0f;
                gapMiddle.y -= 1;

                transform.position = gapMiddle;

                transform.Rotate(0f, 0f, 90f);
                break;
            }
        }

        if (raycastHit.collider != null)
        {
            // The wall wins only if it is horizontally nearer than the gap, e.g. a wall 3 units
            // away beats a gap 5 units away.
            if (foundGap && Mathf.Abs(raycastHit.point.x - raycastStartpoint.x) < Mathf.Abs(transform.position.x - raycastStartpoint.x))
            {
                transform.position = raycastHit.point;
            }
            else if (!foundGap)
            {
                transform.position = raycastHit.point;
            }
        }

        doneRunning = true;

        foreach (Character c in Player.CurrentPlayer.Stats.GetCurrentPlayerGroup())
        {
            c.Stats.RunFromHammerguy = false;
        }

        if (rigidBody == null)
        {
            rigidBody = GetComponent<Rigidbody2D>();
        }

        rigidBody.velocity = Vector2.zero;

        pushCollider.GetComponent<DetectPlayer>().DetectPlayerEvent.RemoveListener(OnPlayerDetected);
        GameManager.Instance.CurrentRoom.OnPlayerExits -= exitAction;

        DestroyHammerguy();
    }

    /// <summary>
    /// Triples speed and blocks catching and hits until WaitForEndOfSlip restores them. A repeat
    /// call while Slip plays returns early, so startSpeed is never overwritten with the tripled
    /// value.
    /// </summary>
    public void Slip()
    {
        // If we already slip we just replay the animation as it is not interruptable
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Slip"))
        {
            animator.Play("Slip", 0, 0);
            OnSlipEnd?.Invoke();
            return;
        }

        pushCollider.GetComponent<DetectPlayer>().DetectPlayerEvent.RemoveListener(OnPlayerDetected);

        startSpeed = speed;
        speed *= 3;

        animator.SetTrigger("Slip");
        hitAllowed = false;

        StartCoroutine(WaitForEndOfSlip());
    }

    /// <summary>
    /// When carrying and grounded, it strikes without the wall check, since the wall is the reason
    /// to strike. When only grounded, it waits until squished and dies, unless the squish collider
    /// is destroyed first.
    /// </summary>
    void OnWallDetected()
    {
        if (hammerguyCaughtPlayer && IsGrounded())
        {
            if (m_detectedCharacter == null)
                m_detectedCharacter = Player.CurrentPlayer;

            HammerGuyHit(true);
        }
        else if (IsGrounded())
        {
            UtilityFunctions.WaitUntil(() => squishCollider == null || squishCollider.IsTouchingLayers(wallMask), () =>
            {
                if (squishCollider != null)
                {
                    HammerGuyDies();
                }
            });
        }
    }

    /// <summary>
    /// Starts the strike animation; the kill itself comes later from KillPlayer as an animation
    /// event. m_detectedCharacter must be set, which every caller ensures.
    /// </summary>
    void HammerGuyHit(bool ignoreWall = false)
    {
        // If he hit someone that was behind him (can happen rarely when turning around), we do nothing
        if ((runLeft && transform.position.x - m_detectedCharacter.transform.position.x < 0) || (!runLeft && transform.position.x - m_detectedCharacter.transform.position.x > 0))
            return;

        // The wall ray starts 0.5 above the pivot; a wall nearer than the target, e.g. 1.0 against
        // 1.5, cancels the strike and the run goes on.
        Vector3 wallRaySource = transform.position;
        wallRaySource.y += 0.5f;

        if (!ignoreWall)
        {
            RaycastHit2D raycastHit2D = Physics2D.Raycast(wallRaySource, runLeft ? Vector2.left : Vector2.right, Mathf.Infinity, wallMask);

            if (raycastHit2D && Mathf.Abs(raycastHit2D.point.x - transform.position.x) < m_distToTargetCharacter)
            {
                return;
            }
        }

        doneRunning = true;

        if (Player.CurrentPlayer != null)
        {
            foreach (Character c in Player.CurrentPlayer.Stats.GetCurrentPlayerGroup())
            {
                c.Stats.RunFromHammerguy = false;
            }
        }

        rigidBody.velocity = Vector2.zero;
        pushCollider.enabled = false;

        animator.SetBool("hit", true);
        m_audioSource.Stop();
    }

    /// <summary>
    /// Only sets the flag; Start reads it, so it must be called before Start to replace the opening
    /// sprint with a wait.
    /// </summary>
    public void HammerguyKillCompanion()
    {
        m_companionKilled = true;
    }

    // This is an animation event
    public void KillPlayer()
    {
        if (m_detectedCharacter != null)
        {
            if (m_detectedCharacter.Stats.HiddenInHideout)
            {
                m_detectedCharacter.Stats.CurrentHideOut.UnHide();
            }

            KilledPlayer = true;
            m_detectedCharacter.Stats.Health = 0;

            if (m_detectedCharacter.Stats.Health == 0)
            {
                m_detectedCharacter.Components.Animator.Duplicate(DamageOnTouch.DamageAnimationTypes.Destruction);
                m_detectedCharacter.Components.Animator.gameObject.SetActive(false);

                if (m_detectedCharacter.Components.PoolOfBlood != null)
                {
                    m_poolOfBlood = m_detectedCharacter.Components.PoolOfBlood;
                }

                // Searches up to 100 units down on groundLayer; with no ground, the pool stays
                // inactive where it was.
                RaycastHit2D raycastHit = Physics2D.Raycast(m_poolOfBlood.transform.position, Vector2.down, 100, groundLayer);

                if (raycastHit)
                {
                    Vector2 newPos = new Vector2(m_poolOfBlood.transform.position.x, raycastHit.point.y);

                    m_poolOfBlood.transform.position = newPos;
                    m_poolOfBlood.transform.SetParent(null);
                    m_poolOfBlood.SetActive(true);
                }

                if (m_detectedCharacter.Stats.CharacterType != CharacterTypes.Player)
                    Destroy(m_detectedCharacter.gameObject);
            }
            else
            {
                animator.Play("hammerguy_run");
            }


        }
    }

    /// <summary>
    /// After a kill, it starts RestartRun unless one is pending, when the victim is not the player
    /// or whenever respawn is on; with respawn on, it also makes another destruction copy of the
    /// victim's animator.
    /// </summary>
    public void AnimationEnd()
    {
        if (m_restartRunRoutine == null && KilledPlayer)
        {
            if ((m_detectedCharacter.Stats.CharacterType != CharacterTypes.Player && !GameManager.Instance.RespawnSettings.Respawn) || GameManager.Instance.RespawnSettings.Respawn)
            {
                m_restartRunRoutine = StartCoroutine(RestartRun());
            }
        }

        if (GameManager.Instance.RespawnSettings.Respawn)
        {
            m_detectedCharacter.Components.Animator.Duplicate(DamageOnTouch.DamageAnimationTypes.Destruction);
        }
    }

    // This is also called from animation events
    public void HammerGuyDies()
    {
        DebugX.Log("hammerguy dies normally", DebugX.Team.Galnefen);
        DebugX.Log(String.Format("{0}: hammerguy dies", Time.frameCount), DebugX.Team.Braretra);

        doneRunning = true;

        if (Player.CurrentPlayer != null)
        {
            foreach (Character c in Player.CurrentPlayer.Stats.GetCurrentPlayerGroup())
            {
                c.Stats.RunFromHammerguy = false;
            }
        }

        rigidBody.velocity = Vector2.zero;
        m_audioSource.Stop();

        if (m_smashed)
        {
            animator.SetBool("smashed", true);
        }
        else
        {
            animator.SetBool("dead", true);
        }

        // Cancels pending turnarounds, RestartRun and slip waits; OnSlipEnd is raised here because
        // WaitForEndOfSlip no longer will.
        StopAllCoroutines();
        OnSlipEnd?.Invoke();

        if (Player.CurrentPlayer != null)
        {
            if (hammerguyWasClose)
                Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("hammerguy_almostkilled");
            else
                Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("hammerguy_beat");
        }

        // Prevent hammerguy going through the floor
        Destroy(rigidBody);
    }

    /// <summary>
    /// Shows the falling object, which OnCollisionEnter2D placed, and throws the hammer. Both are
    /// moved to the room first, so they outlive Destroy(gameObject).
    /// </summary>
    public void HammerGuyDiesGap()
    {
        hammerguyFall.SetActive(true);
        hammerguyFall.transform.SetParent(GameManager.Instance.CurrentRoom.transform);

        doneRunning = true;

        foreach (Character c in Player.CurrentPlayer.Stats.GetCurrentPlayerGroup())
        {
            c.Stats.RunFromHammerguy = false;
        }

        run = false;

        StopAllCoroutines();
        OnSlipEnd?.Invoke();

        if (Player.CurrentPlayer != null)
        {
            if (hammerguyWasClose)
                Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("hammerguy_almostkilled");
            else
                Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("hammerguy_beat");
        }

        OnSlipEnd?.Invoke();

        hammer.SetActive(true);
        hammer.transform.SetParent(GameManager.Instance.CurrentRoom.transform);

        hammer.transform.localScale = Vector3.Scale(hammer.transform.localScale, new Vector3(-1, 1, 1));
        // dirMult is the hammer's flipped x scale over the runner's x magnitude, e.g. 1 flipped to
        // -1 against 1 gives -1, a -80 degree turn and a launch at (-10, 3).
        float dirMult = hammer.transform.localScale.x / Mathf.Abs(transform.localScale.x);

        hammer.transform.Rotate(new Vector3(0, 0, 80 * dirMult));
        hammer.GetComponent<Rigidbody2D>().velocity = new Vector2(10 * dirMult, 3);

        m_audioSource.Stop();

        Destroy(gameObject);
    }

    /// <summary>
    /// Shows the hammer and corpse and moves them to the room that holds this element, so they
    /// outlive this object. In the current room, the hammer stays put if the player wields it.
    /// </summary>
    public void DestroyHammerguy()
    {
        OnSlipEnd?.Invoke();

        hammer.SetActive(true);
        corpse.SetActive(true);
        corpse.GetComponent<Animator>().SetTrigger("ground");

        if (ParentElement.Room != GameManager.Instance.CurrentRoom)
        {
            hammer.transform.SetParent(GameManager.Instance.PreviousRoom.transform);
            corpse.transform.SetParent(GameManager.Instance.PreviousRoom.transform);
        }
        else
        {
            if (Player.CurrentPlayer && Player.CurrentPlayer.Stats.CurrentWeapon.gameObject != hammer)
                hammer.transform.SetParent(GameManager.Instance.CurrentRoom.transform);

            corpse.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Probes ahead from the leading bottom corner, 0.01 above the collider's bottom edge. When
    /// that point is above the player, a 0.25-unit probe finds slope colliders and ignores them
    /// instead of climbing them; otherwise a 0.1-unit probe decides.
    /// </summary>
    bool CheckCollision(LayerMask layer)
    {
        raycastStartpoint = m_collision.bounds.center;
        raycastStartpoint.x += (runLeft ? -1 : 1) * m_collision.bounds.size.x / 2;
        raycastStartpoint.y -= m_collision.bounds.size.y / 2 - 0.01f;

        Debug.DrawRay(raycastStartpoint, runLeft ? Vector2.left : Vector2.right);

        RaycastHit2D raycastHit;

        if (Player.CurrentPlayer != null && raycastStartpoint.y > Player.CurrentPlayer.transform.position.y)
        {
            raycastHit = Physics2D.Raycast(raycastStartpoint, runLeft ? Vector2.left : Vector2.right, 0.25f, layer);

            if (raycastHit.collider != null && raycastHit.collider.gameObject.layer == slopeLayer)
            {
                Physics2D.IgnoreCollision(m_collision, raycastHit.collider);
                return false;
            }
        }

        raycastHit = Physics2D.Raycast(raycastStartpoint, runLeft ? Vector2.left : Vector2.right, 0.1f, layer);
        return raycastHit.collider != null;
    }

    /// <summary>
    /// Casts 0.2 down from the leading bottom corner, so the runner reads as airborne as soon as
    /// its front passes a ledge; it shares the raycastStartpoint field with CheckCollision and
    /// OnPlayerExit.
    /// </summary>
    bool IsGrounded()
    {
        raycastStartpoint = m_collision.bounds.center;
        raycastStartpoint.x += (runLeft ? -1 : 1) * m_collision.bounds.size.x / 2;
        raycastStartpoint.y -= m_collision.bounds.size.y / 2 - 0.01f;

        RaycastHit2D raycastHit = Physics2D.Raycast(raycastStartpoint, Vector2.down, 0.2f, groundLayer);

        if (raycastHit.collider != null && !raycastHit.collider.CompareTag("IgnoreHammerGuy"))
        {
            return true;
        }

        return false;
    }

    bool IsOverStairs()
    {
        Vector3 position = transform.position;
        position.y += 0.1f;

        // Looks for stairs within 2 units below a point 0.1 above the pivot.
        RaycastHit2D hit = Physics2D.Raycast(position, Vector2.down, 2f, stairMask);
        if (hit)
        {
            Debug.DrawLine(position, hit.point, Color.green);

            return true;
        }
        else
        {
            Debug.DrawLine(position, (Vector2)position + Vector2.down, Color.red);
        }

        return false;
    }

    /// <summary>
    /// Moves the transform directly each physics step while a stair is ahead, so the climb rate is
    /// stepStep per step.
    /// </summary>
    public void WalkStairsUp()
    {
        Vector2 step = transform.position;
        step.x += stepStep.x * (runLeft ? -1 : 1);
        step.y += stepStep.y;

        transform.position = step;
    }

    /// <summary>
    /// Blocks strikes for 0.1 s so a detection outside the height window or near stairs does not
    /// strike at once.
    /// </summary>
    IEnumerator WaitWithHit()
    {
        hitAllowed = false;
        yield return new WaitForSeconds(0.1f);
        hitAllowed = true;
    }

    IEnumerator WaitForEndOfSlip()
    {
        // The 0.1 s delay gives the animator time to enter Slip after the trigger; polling at once
        // could see the old state and end the slip early.
        yield return new WaitForSeconds(0.1f);
        yield return new WaitUntil(() => !animator.GetCurrentAnimatorStateInfo(0).IsName("Slip"));

        speed = startSpeed;
        hitAllowed = true;

        pushCollider.GetComponent<DetectPlayer>().DetectPlayerEvent.AddListener(OnPlayerDetected);
        OnSlipEnd?.Invoke();
    }

    /// <summary>
    /// Makes the runner hittable and turnable, adds 0.5 s to hitCooldown and counts it down by
    /// frame time. Then, once per frame, it scans 16 units ahead from 1 unit up and 1 ahead until a
    /// live target remains. It scans on the side runLeft points to, so turnarounds during the wait
    /// change the scanned side.
    /// </summary>
    IEnumerator RestartRun()
    {
        m_damagable.gameObject.SetActive(true);
        m_inCooldown = true;

        hitCooldown += 0.5f;
        while (hitCooldown > 0)
        {
            hitCooldown -= Time.deltaTime;
            yield return null;
        }

        while (m_potentialCharacters.Count == 0)
        {
            m_checkForPlayerStart = transform.position + Vector3.up * 1f + (runLeft ? Vector3.left : Vector3.right);

            m_potentialCharacters = Physics2D.RaycastAll(m_checkForPlayerStart, (runLeft ? Vector2.left : Vector2.right), 16f, m_targetMask).ToList();
            DebugX.DrawRay(m_checkForPlayerStart, (runLeft ? Vector2.left : Vector2.right), 16f, 0);
            m_potentialCharacters.RemoveAll((RaycastHit2D a) => {
                // Drops hits without a Character, dead characters, and characters on a higher
                // layer within 0.5 units of height that have not just jumped.
                return !a.collider.TryGetComponent(out Character cha) || cha.Stats.Dead || (cha.Stats.CurrentLayer > LevelLayer && Mathf.Abs(cha.transform.position.y - transform.position.y) <= 0.5f && !cha.Stats.JustJumped);
            });
            yield return null;
        }

        m_restartRunRoutine = null;
        Restart();
    }

    void Restart()
    {
        m_potentialCharacters.Clear();
        m_companionKilled = false;

        doneRunning = false;

        hammerguyCaughtPlayer = false;
        hitAllowed = true;

        m_detectedCharacter = null;
        run = false;
        // Turns speed back into its positive magnitude because its sign matches runLeft, e.g. -0.1
        // when running left becomes 0.1, and StartRunning makes it -0.1 again.
        speed *= runLeft ? -1 : 1;
        notMovingCount = 0;

        // Tracks the player only while alive; a null player makes FixedUpdate use its distance
        // fallback of 10.
        player = Player.CurrentPlayer != null && !Player.CurrentPlayer.Stats.Dead ? Player.CurrentPlayer.gameObject : null;
        pushCollider.enabled = true;

        m_inCooldown = false;

        m_damagable.gameObject.SetActive(false);
        animator.SetBool("hit", false);
        animator.SetTrigger("Restart");

        StartRunning();
    }

    /// <summary>
    /// Transform replaces the runner with an item. Kill plays only the death animation if the
    /// runner has already stopped, and otherwise runs the full death path.
    /// </summary>
    public override void AddPotionEffect(Status effect, float effectTime)
    {
        switch (effect)
        {
            case Status.Transform:
                TransformAction();
                break;
            case Status.Kill:
                if (doneRunning)
                    animator.SetBool("dead", true);
                else
                    HammerGuyDies();
                break;
            default:
                break;
        }
    }

    void TransformAction()
    {
        // Spawns the item 0.6 up and 0.4 left of the runner, as a child of the current room,
        // before destroying itself.
        Instantiate(GameManager.Instance.ItemLibrary.GetItem(m_transformToObject.ItemID), transform.position + Vector3.up * .6f + Vector3.left * .4f, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
        Destroy(gameObject);
    }
}
