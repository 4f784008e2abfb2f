/*
 * Runs a monster set into a wall that cycles between idle and watch animations on random timers,
 * grabs items that enter its grab zone, hits the player and can be destroyed. A grab begins in
 * TriggerGrabItem, waits m_grabDuration in StartGrabItemAnim, then plays a hit or grab animation;
 * the public methods in the Animation CrashRelays region then attach, wiggle or destroy the item
 * and switch colliders. All steps share m_currentGrabingItem, the state bools and the coroutine
 * handles, and most phases begin with StopAllCoroutines so that only one loop drives the animator.
 * Update restarts the idle loop if the idle clip stays on screen too long.
 */
using System;
using LuckyTower;
using UnityEngine;

public class MonsterInWall : MonoBehaviour
{
    #region Inspector variables
    [Space()]
    [Header("Duration Times")]
    [SerializeField] private float m_idleIntervalWaitTimeMin = 1f;
    [SerializeField] private float m_idleIntervalWaitTimeMax = 3f;
    /// <summary>
    /// Bounds for the watch phase; after this wait the watch-end clip plays for a fixed 0.5 s
    /// before idling again.
    /// </summary>
    [SerializeField] private float m_watchIntervalWaitTimeMin = 3f;
    [SerializeField] private float m_watchIntervalWaitTimeMax = 5f;
    /// <summary>
    /// Delay between TriggerGrabItem and the choice of hit or grab animation; during this window
    /// the player can still trigger a hit.
    /// </summary>
    [SerializeField] private float m_grabDuration = 1f;
    /// <summary>
    /// Used twice: it is added to the next idle wait and it is the wait in SetMonsterActive, so
    /// both clear m_monsterNotActive after the same time.
    /// </summary>
    [SerializeField] private float m_monsterInactiveDuration = 3f;
    /// <summary>
    /// Length of the position lerp, the rotation slerp and the wiggle, all of which measure elapsed
    /// time with Time.deltaTime.
    /// </summary>
    [SerializeField] private float m_itemRepositioningDuration = .8f;

    [SerializeField] Animator m_animator;
    /// <summary>
    /// Turned on and off only through ToggleDamageCollider, SetPlayerHitable and
    /// SetPlayerUnhitable, and off in Start.
    /// </summary>
    [SerializeField] BoxCollider2D m_damageCollider;
    [SerializeField] BoxCollider2D m_damageableCollider;
    /// <summary>
    /// Enabled when a grab begins or the player becomes hitable, and disabled again by
    /// SetPlayerUnhitable.
    /// </summary>
    [SerializeField] BoxCollider2D m_triggerCollider;
    /// <summary>
    /// Disabled while an item is held and re-enabled when that item is destroyed; its x position
    /// also decides which side bulk items are knocked to.
    /// </summary>
    [SerializeField] BoxCollider2D m_grabItemCollider;

    [SerializeField] private MonsterInWallGrab m_monsterInWallGrab;
    [SerializeField] private MonsterInWallTrigger m_monsterInWallTrigger;

    /// <summary>
    /// Deactivated as a whole on destruction, so no trigger can reach the monster afterwards.
    /// </summary>
    [SerializeField] private GameObject m_colliders;

    // Used for adding an animation, while the item is being moved to the monsters hand
    [SerializeField] private Animation m_grabItem;
    [SerializeField] private AnimationClip m_grabItemIdle;
    [SerializeField] private AnimationClip m_grabItemWatch;

    [Space()]
    [Header("Grab Hand Points")]
    [SerializeField] private GameObject m_hand;
    [SerializeField] private GameObject m_itemAttachment;

    [Space()]
    [Header("Picking Up Items")]
    [SerializeField] private float m_itemPositionWiggleStrength = 6f;
    [SerializeField] private float m_itemRotationWiggleStrength = 80f;

    [Space()]
    [Header("Knockback Bulk Item")]
    [SerializeField] private float knockForce = 10f;
    private Vector3 knockDirection = Vector3.right;

    [Header("Hit Hand Points")]
    [SerializeField] private Transform m_default;
    [SerializeField] private Transform m_flip;
    #endregion

    #region Animations
    /// <summary>
    /// Animator state names passed to Play and also compared with clip names, so each state must
    /// use a clip with the same name for those comparisons to match.
    /// </summary>
    private const string IDLE_ANIM = "monsterInWall_idle";
    private const string WATCH_ANIM = "monsterInWall_watchOut";
    private const string WATCHEND_ANIM = "monsterInWall_watchOut_end";
    private const string HIT_ANIM = "monsterInWall_hit";
    private const string GRABITEM_ANIM = "monsterInWall_grabItem";
    private const string GRABITEM_IDLE_ANIM = "monsterInWall_grabItemIdle";
    private const string GRABITEM_WATCH_ANIM = "monsterInWall_grabItemWatch";
    private const string DESTROY_ANIM = "monsterInWall_destroy";
    #endregion

    #region State bools
    /// <summary>
    /// TriggerMonsterInWall acts only while this is true and clears it, so one hitable window gives
    /// at most one hit.
    /// </summary>
    private bool m_isPlayerHitable = false;
    /// <summary>
    /// Set by DestroyItem; while true new grabs and stuck detection are ignored. SetMonsterActive,
    /// the end of an idle wait and OnEnable clear it.
    /// </summary>
    private bool m_monsterNotActive = false;
    /// <summary>
    /// Set when the grab target is a bulk item, read and cleared by SetHitHandPos.
    /// </summary>
    private bool m_bulkItem = false;
    /// <summary>
    /// True once an item has been taken into the hand; TriggerDestroyMonster releases the item only
    /// in that case.
    /// </summary>
    private bool m_monsterGrabedItem = false;
    /// <summary>
    /// Once true, the stuck fallback, StopGrab and OnEnable no longer restart the idle loop.
    /// </summary>
    private bool m_monsterDestroyed = false;
    #endregion

    #region Reference variables
    /// <summary>
    /// Refreshed every frame by Update and again when a grab is resolved.
    /// </summary>
    private string m_clipName;
    private AnimatorClipInfo[] m_currentClipInfo;

    /// <summary>
    /// Idle and watch each stop the other through these handles before playing; m_grabCoroutine
    /// lets StopGrab cancel only the grab timer.
    /// </summary>
    private Coroutine m_idleCoroutine;
    private Coroutine m_watchCoroutine;
    private Coroutine m_grabCoroutine;

    /// <summary>
    /// Grandparent of this object; released items are reparented to it and the sign of its
    /// localScale.x gives the facing used in SetHitHandPos.
    /// </summary>
    private GameObject m_mostParentObject;
    private GameObject m_parentObject;
    private GameObject m_currentGrabingItem;

    /// <summary>
    /// Local pose saved when an item is taken, restored when the monster is destroyed while holding
    /// it.
    /// </summary>
    private Vector3 m_currentItemBeforePosition;
    private Quaternion m_currentItemBeforeRotation;
    #endregion



    #region Accessors
    /// <summary>
    /// Read by MonsterInWallGrab's pickup handler to check whether the picked-up item is the one
    /// being grabbed.
    /// </summary>
    public GameObject CurrentGrabingItem
    {
        get { return m_currentGrabingItem; }
        set { m_currentGrabingItem = value; }
    }

    public bool MonsterDestroyed
    {
        get { return m_monsterDestroyed; }
        set { m_monsterDestroyed = value; }
    }
    #endregion

    /// <summary>
    /// Get the current parent GameObjects
    /// </summary>
    private void Start()
    {
        // Needs both a parent and a grandparent; at the hierarchy root transform.parent is null
        // and this line throws.
        m_parentObject = gameObject.transform.parent.gameObject;
        m_mostParentObject = m_parentObject.transform.parent.gameObject;

        // on start the damage colliders are off
        m_damageCollider.enabled = false;
        // Both colliders start off and are only enabled later by the ToggleDamage methods called
        // during animations.
        m_damageableCollider.enabled = false;
    }

    /// <summary>
    /// If the monster stops but it isn't destroyed, restart the idle coroutine.
    /// </summary>
    private void Update()
    {
        MonsterStopsButNotDestroyedFallback();
    }

    private void GetCurrentClipsInfos()
    {
        // Reads animator layer 0 only and takes the name of the first clip in the returned array.
        m_currentClipInfo = m_animator.GetCurrentAnimatorClipInfo(0);
        m_clipName = m_currentClipInfo[0].clip.name;
    }

    /// <summary>
    /// Set the Monster into the idle animation.
    /// Eveliun is always idling back and forth, after a random interval he will look around him, after a while he will go back into the idling state.
    /// </summary>
    private void StartIdleWatchOutAnims()
    {
        // Starts a new idle coroutine and stores its handle; the idle coroutine then chains to
        // watch and back.
        m_idleCoroutine = StartCoroutine(StartIdleAnim());
    }

    /// <summary>
    /// A fallback, if the monster stops but he isn't destroyed, restart the idle coroutine.
    /// </summary>
    private void MonsterStopsButNotDestroyedFallback()
    {
        GetCurrentClipsInfos();

        // Time accumulates only while the idle clip plays on an active, living monster; a healthy
        // loop leaves idle within m_idleIntervalWaitTimeMax, 3 s by default.
        if (m_clipName == IDLE_ANIM && !m_monsterDestroyed && !m_monsterNotActive)
        {
            idleStuckTime += Time.deltaTime;
            // After 6 s of unbroken idle the loop counts as stopped and is restarted; the timer
            // resets so the next check needs another 6 s.
            if (idleStuckTime >= idleStuckThreshold)
            {
                isIdleStuck = true;
                RestartIdleIfStuck();
                idleStuckTime = 0f;
            }
        }
        else
        {
            // Any other clip, or an inactive or destroyed monster, resets detection, because a
            // longer idle is expected while inactive.
            idleStuckTime = 0f;
            isIdleStuck = false;
        }
    }

    private bool isIdleStuck;
    private float idleStuckTime = 0f;
    /// <summary>
    /// Must stay above m_idleIntervalWaitTimeMax plus any extra idle time, or a working loop would
    /// be restarted in the middle of its wait.
    /// </summary>
    private const float idleStuckThreshold = 6f;

    /// <summary>
    /// After the stuck is detected, set the monster in the proper animation.
    /// </summary>
    private void RestartIdleIfStuck()
    {
        if (isIdleStuck)
        {
            // Cancels every running coroutine, including grab timers and item movement, before the
            // idle loop starts fresh.
            StopAllCoroutines();
            RestartIdleAndWatchLoop();
            isIdleStuck = false;
        }
    }

    /// <summary>
    /// While using the already set animation, it is necessary to set individual transform positions for the hand during different animations.
    /// The CrashRelay functions are in the hand animation.
    /// Which allows for precise control, and removing parts of the body from the animation, is still possible.
    /// Also when using "turn around" animation, we don't have to set new animations for the hand.
    /// </summary>>
    private void SetHandTransform(Transform transform)
    {
        // Only a reference point named "right" mirrors the hand sprite; every other point resets
        // flipX.
        if (transform.gameObject.name == "right")
        {
            m_hand.GetComponent<SpriteRenderer>().flipX = true;
        }
        else
        {
            m_hand.GetComponent<SpriteRenderer>().flipX = false;
        }

        // Local values are copied directly, so the reference points give the intended pose only
        // when they sit in the same local space as m_hand.
        m_hand.transform.localPosition = transform.localPosition;
        m_hand.transform.localRotation = transform.localRotation;
        m_hand.transform.localScale = transform.localScale;
    }

    /// Animations
    // idle loop
    private System.Collections.IEnumerator StartIdleAnim()
    {
        // Stops the watch loop first so the two loops never run at the same time.
        if (m_watchCoroutine != null)
        {
            StopCoroutine(m_watchCoroutine);
            m_watchCoroutine = null;
        }

        m_animator.Play(IDLE_ANIM);

        var idleTime = UnityEngine.Random.Range(m_idleIntervalWaitTimeMin, m_idleIntervalWaitTimeMax);

        if (m_monsterNotActive)
        {
            // when grabing an item, longer idle pause
            idleTime += m_monsterInactiveDuration;
        }

        yield return new WaitForSeconds(idleTime);
        // The extended wait after an item was destroyed has passed, so grabs are accepted again.
        m_monsterNotActive = false;
        // Each loop starts the other, giving an endless idle, watch, idle cycle until
        // StopAllCoroutines or a destroy ends it.
        m_watchCoroutine = StartCoroutine(StartWatchOutAnim());
    }

    // watch loop
    private System.Collections.IEnumerator StartWatchOutAnim()
    {
        if (m_idleCoroutine != null)
        {
            StopCoroutine(m_idleCoroutine);
            m_idleCoroutine = null;
        }

        m_animator.Play(WATCH_ANIM);

        var watchTime = UnityEngine.Random.Range(m_watchIntervalWaitTimeMin, m_watchIntervalWaitTimeMax);
        yield return new WaitForSeconds(watchTime);
        // The end clip gets a fixed 0.5 s before idle resumes.
        m_animator.Play(WATCHEND_ANIM);
        yield return new WaitForSeconds(.5f);
        m_idleCoroutine = StartCoroutine(StartIdleAnim());
    }

    // grab anim
    public System.Collections.IEnumerator StartGrabItemAnim()
    {
        // If the player triggers a hit during this wait, TriggerMonsterInWall's StopAllCoroutines
        // cancels this coroutine and no grab animation plays.
        yield return new WaitForSeconds(m_grabDuration);

        // The clip playing when the wait ends decides which grab variant follows.
        GetCurrentClipsInfos();

        // Proceeds only while an item is current and the grab zone list is not empty; otherwise
        // the coroutine ends and the running loop carries on.
        if (m_currentGrabingItem != null && m_monsterInWallGrab.ItemsToGrab.Count > 0)
        {
            // Stops idle and watch so they cannot replace the grab or hit animation.
            StopAllCoroutines();

            // Bulk items are never taken into the hand; the hit animation plays instead and
            // m_bulkItem tells SetHitHandPos to aim at the item.
            if (m_currentGrabingItem.GetComponent<PickupItem>() != null && m_currentGrabingItem.GetComponent<PickupItem>().AnimationSheet != null &&
               m_currentGrabingItem.GetComponent<PickupItem>().AnimationSheet.AnimationType == ItemAnimationSheet.AnimationSheetType.Bulk)
            {
                m_bulkItem = true;
                m_animator.Play(HIT_ANIM);
            }
            else
            {
                // If the clip is neither idle nor a watch clip, no animation is started here.
                if (m_clipName == IDLE_ANIM)
                {
                    m_animator.Play(GRABITEM_IDLE_ANIM);
                }
                if (m_clipName == WATCH_ANIM || m_clipName == WATCHEND_ANIM)
                {
                    m_animator.Play(GRABITEM_WATCH_ANIM);
                }
            }
        }
    }

    // set the monster back to active after reset
    private System.Collections.IEnumerator SetMonsterActive()
    {
        yield return new WaitForSeconds(m_monsterInactiveDuration);
        m_monsterNotActive = false;
    }

    /// The following functions are positioning and wiggling the item,
    /// to move to the monsters hand.
    private System.Collections.IEnumerator PositionItemInHand()
    {
        // Needs a Weapon component on the item for the target offset; t = elapsed / duration, so
        // with 0.8 s at 0.4 s elapsed the item is halfway.
        var startPosition = m_currentGrabingItem.transform.localPosition;
        var targetPosition = m_currentGrabingItem.GetComponent<Weapon>().EveliusDropOffset;

        var elapsedTime = 0f;

        while (elapsedTime < m_itemRepositioningDuration)
        {
            var t = elapsedTime / m_itemRepositioningDuration;
            m_currentGrabingItem.transform.localPosition = Vector3.Lerp(startPosition, targetPosition, t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The loop stops before t reaches 1, so the exact target is set at the end unless the item
        // was destroyed meanwhile.
        if (m_currentGrabingItem != null)
        {
            m_currentGrabingItem.transform.localPosition = targetPosition;
        }
    }

    private System.Collections.IEnumerator RotateItemInHand()
    {
        var startRotation = m_currentGrabingItem.transform.localRotation;
        // The target is a rotation about z only, taken from the weapon's drop rotation in degrees.
        var targetRotation = Quaternion.Euler(0, 0, m_currentGrabingItem.GetComponent<Weapon>().EveliusDropRotation);

        var elapsedTime = 0f;

        while (elapsedTime < m_itemRepositioningDuration)
        {
            var t = elapsedTime / m_itemRepositioningDuration;
            m_currentGrabingItem.transform.localRotation = Quaternion.Slerp(startRotation, targetRotation, t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        if (m_currentGrabingItem != null)
        {
            m_currentGrabingItem.transform.localRotation = targetRotation;
        }
    }

    private System.Collections.IEnumerator WiggleItem()
    {
        // Offsets are applied to this saved start pose each step rather than added up, so the item
        // jitters around where it was.
        var startPosition = m_currentGrabingItem.transform.localPosition;
        var startRotation = m_currentGrabingItem.transform.localRotation.eulerAngles.z;

        var elapsedTime = 0f;
        var frameCounter = 0;

        while (elapsedTime < m_itemRepositioningDuration)
        {
            // Step every two frames not every frame to reduce frame drops
            if (frameCounter % 2 == 0)
            {
                yield return null;
            }
            // z is forced to 0, so any local depth the item had is dropped during the wiggle.
            m_currentGrabingItem.transform.localPosition = new Vector3(startPosition.x + UnityEngine.Random.Range(-m_itemPositionWiggleStrength, m_itemPositionWiggleStrength) * Time.deltaTime, startPosition.y + UnityEngine.Random.Range(-m_itemPositionWiggleStrength, m_itemPositionWiggleStrength) * Time.deltaTime, 0);
            m_currentGrabingItem.transform.localRotation = Quaternion.Euler(0, 0, startRotation + (UnityEngine.Random.Range(-m_itemRotationWiggleStrength, m_itemRotationWiggleStrength)) * Time.deltaTime);
            elapsedTime += Time.deltaTime;
            frameCounter++;

            yield return null;
        }
    }


    #region Animation CrashRelays
    /// <summary>
    /// Called by the stuck fallback and by StopGrab; resets the hand to m_default before idling
    /// starts.
    /// </summary>
    public void RestartIdleAndWatchLoop()
    {
        ResetHandPos();
        StartIdleWatchOutAnims();
    }

    public void TriggerMonsterInWall()
    {
        if (m_isPlayerHitable)
        {
            m_isPlayerHitable = false;
            // Cancels the grab timer and the idle and watch loops so the hit animation is not
            // replaced.
            StopAllCoroutines();
            m_animator.Play(HIT_ANIM);
        }
    }

    public void TriggerDestroyMonster()
    {
        // Releases the item only if it was taken into the hand; a current item that was never
        // attached stays where it is.
        if (m_currentGrabingItem != null && m_monsterGrabedItem)
        {
            // The item goes back under the grandparent with unit scale and the local pose saved
            // when it was grabbed.
            m_currentGrabingItem.transform.parent = m_mostParentObject.transform;
            m_currentGrabingItem.gameObject.GetComponent<PickupItem>().EnablePickup = true;
            m_currentGrabingItem.gameObject.GetComponent<PickupItem>().EnableItemPush = true;

            m_currentGrabingItem.transform.localScale = new Vector3(1f, 1f, 1f);
            m_currentGrabingItem.transform.localPosition = m_currentItemBeforePosition;
            m_currentGrabingItem.transform.localRotation = m_currentItemBeforeRotation;

            // Make the object movable
            m_currentGrabingItem.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
        }

        // set the monster destroyed bool
        m_monsterDestroyed = true;

        // Disabling all colliders stops every further trigger before the destroy animation runs.
        m_colliders.SetActive(false);
        StopAllCoroutines();
        m_animator.Play(DESTROY_ANIM);
    }

    /// <summary>
    /// Marks the monster destroyed and stops its coroutines without playing the destroy animation
    /// or releasing a held item.
    /// </summary>
    public void DestroyMonsterFallback()
    {
        m_monsterDestroyed = true;
        StopAllCoroutines();
    }

    public void TriggerGrabItem()
    {
        // Ignored while the list is empty or the monster is inactive after destroying an item.
        if (m_monsterInWallGrab.ItemsToGrab.Count > 0 && !m_monsterNotActive)
        {
            // The first entry, the one that entered the grab zone earliest and is still listed,
            // becomes the target.
            m_currentGrabingItem = m_monsterInWallGrab.ItemsToGrab[0];

            if (m_currentGrabingItem.TryGetComponent(out PickupItem itemToGrab))
            {
                // If a character holds the item, it is made to drop the weapon without a random
                // drop vector or a throw; a ranged witch enemy also gets its "GetPotion" animator
                // trigger.
                if (itemToGrab.ItemWeapon.Owner != null)
                {
                    if (itemToGrab.ItemWeapon.Owner.Stats.CharacterType == LuckyTower.CharacterSystem.CharacterTypes.Enemy &&
                        itemToGrab.ItemWeapon.Owner.Stats.RangedWitch)
                    {
                        itemToGrab.ItemWeapon.Owner.Components.Animator.SetAnimatorTrigger("GetPotion");
                    }
                    
                    itemToGrab.ItemWeapon.Owner.Actions.AddRandomDropVector = false;
                    itemToGrab.ItemWeapon.Owner.Actions.ThrowItem = false;
                    itemToGrab.ItemWeapon.Owner.Actions.EquipWeapon(null, false, true);
                }
            }
            
            // Opens the hit window for the grab delay, so a player entering now can turn the grab
            // into a hit.
            m_triggerCollider.enabled = true;
            m_isPlayerHitable = true;
            m_grabCoroutine = StartCoroutine(StartGrabItemAnim());
        }
    }

    public void DestroyItemIfStillInCollider()
    {
        // Simply retries the grab; nothing happens if the item has left and the list is empty.
        TriggerGrabItem();
    }

    public void DestroyItem()
    {
        // A current item without a PickupItem is left untouched.
        if (m_currentGrabingItem != null && m_currentGrabingItem.gameObject.GetComponent<PickupItem>() == null)
        {
            return;
        }

        if (m_currentGrabingItem != null)
        {
            if (m_monsterInWallGrab.ItemsToGrab.Count > 0)
            {
                m_monsterInWallGrab.ItemsToGrab.Remove(m_currentGrabingItem);
            }

            // set monster inactive, when destroying the item
            m_monsterNotActive = true;

            m_currentGrabingItem.gameObject.GetComponent<PickupItem>().EnablePickup = false;
            if (m_currentGrabingItem.gameObject.GetComponent<PickupItem>().EnablePickup == false)
            {
                // Destroying the item clears the held flag, so TriggerDestroyMonster will not try
                // to release it, and re-enables the grab zone.
                Destroy(m_currentGrabingItem);
                m_monsterGrabedItem = false;
                m_grabItemCollider.enabled = true;
            }
            // Only the inactivity timer is left running; after m_monsterInactiveDuration it clears
            // m_monsterNotActive so grabs are accepted again.
            StopAllCoroutines();
            StartCoroutine(SetMonsterActive());
        }
    }

    /// <summary>
    /// Used for the explosive weapons and items, to let them get past Eveliuns hands area.
    /// </summary>
    public void MoveBulkItems()
    {
        // Every listed item needs a PickupItem on itself, because both checks dereference the
        // result without a null test.
        foreach (GameObject item in m_monsterInWallGrab.ItemsToGrab)
        {
            bool firstBulkItemCheck = item.GetComponent<PickupItem>().AnimationSheet != null
            && item.GetComponent<PickupItem>().AnimationSheet.AnimationType == ItemAnimationSheet.AnimationSheetType.Bulk;

            // GetComponentInChildren also looks at the object itself, so this check also covers a
            // PickupItem on the item's own GameObject.
            bool secondBulkItemCheck = item.GetComponentInChildren<PickupItem>().AnimationSheet != null
            && item.GetComponentInChildren<PickupItem>().AnimationSheet.AnimationType == ItemAnimationSheet.AnimationSheetType.Bulk;

            if (firstBulkItemCheck || secondBulkItemCheck)
            {
                var rigidbody = item.GetComponent<Rigidbody2D>();

                // Items left of the grab collider are pushed left (-1), all others right (1), away
                // from the hand.
                var knockItemsDirection = item.transform.position.x < m_grabItemCollider.transform.position.x ? -1 : 1;
                if (secondBulkItemCheck)
                {
                    // Only items found bulk by this check are made dynamic first, so the impulse
                    // can move a body that may have been kinematic.
                    rigidbody.bodyType = RigidbodyType2D.Dynamic;
                }
                rigidbody.AddForce(knockDirection * knockItemsDirection * knockForce, ForceMode2D.Impulse);
            }
        }
    }

    public void SetHitHandPos()
    {
        // For the player the hand point depends on which half of the trigger collider the player
        // entered, mirrored by facing: with localScale.x of -1 and the player left of centre
        // m_flip is used, otherwise m_default.
        if (!m_bulkItem)
        {
            var middle = m_triggerCollider.bounds.center.x; // the middle of the box collider bounds
            // Set by MonsterInWallTrigger when the player enters; it holds the last player that
            // entered.
            var centerVector = m_monsterInWallTrigger.EnterTransform.transform.position.x;
            var isLookingRight = m_mostParentObject.transform.localScale.x == -1f;

            SetHandTransform(isLookingRight
                ? centerVector < middle ? m_flip : m_default
                : centerVector < middle ? m_default : m_flip);
        }
        else
        {
            if (m_bulkItem && m_currentGrabingItem != null)
            {
                var itemPickUpScript = m_currentGrabingItem.GetComponent<PickupItem>();
                if (itemPickUpScript.AnimationSheet != null
                    && itemPickUpScript.AnimationSheet.AnimationType == ItemAnimationSheet.AnimationSheetType.Bulk)
                {
                    // Same side rule as MoveBulkItems: an item left of the grab collider gives -1.
                    var knockItemsDirection = m_currentGrabingItem.transform.position.x < m_grabItemCollider.transform.position.x ? -1 : 1;

                    // In this branch a localScale.x of 1 counts as looking right, and the hand
                    // point is chosen from that and the item's side.
                    var isLookingRight = m_mostParentObject.transform.localScale.x == 1f;

                    SetHandTransform(knockItemsDirection == -1
                        ? isLookingRight ? m_flip : m_default
                        : isLookingRight ? m_default : m_flip);
                }
                // Cleared after any bulk hit so the next hit aims at the player again.
                m_bulkItem = false;
            }
        }
    }

    public void SetEnablePickupItem()
    {
        if (m_currentGrabingItem != null)
        {
            m_currentGrabingItem.gameObject.GetComponent<PickupItem>().EnablePickup = false;
        }
    }

    public void SetGrabHandOffset()
    {
        if (m_currentGrabingItem != null)
        {
            m_monsterGrabedItem = true;
            m_grabItemCollider.enabled = false;
            m_currentGrabingItem.gameObject.GetComponent<PickupItem>().EnablePickup = false;
            m_currentGrabingItem.gameObject.GetComponent<PickupItem>().EnableItemPush = false;
            // The pose is saved before reparenting, so it is relative to the item's previous
            // parent.
            m_currentItemBeforePosition = m_currentGrabingItem.transform.localPosition;
            m_currentItemBeforeRotation = m_currentGrabingItem.transform.localRotation;
            m_currentGrabingItem.transform.parent = m_itemAttachment.transform;

            // Some weapons could be too heavy, which prompts the player to drop them.
            // Stop the wiggling effect by changing the gravity on the weapon. 
            m_currentGrabingItem.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;

            // Position and rotation run in parallel over the same duration and finish together.
            StartCoroutine(PositionItemInHand());
            StartCoroutine(RotateItemInHand());
        }
    }

    /// <summary>
    /// Same setup as SetGrabHandOffset, but the item is not reparented; it only wiggles in place.
    /// </summary>
    public void StartItemWiggling()
    {
        if (m_currentGrabingItem == null)
        {
            return;
        }

        m_monsterGrabedItem = true;
        m_grabItemCollider.enabled = false;
        m_currentGrabingItem.gameObject.GetComponent<PickupItem>().EnablePickup = false;
        m_currentGrabingItem.gameObject.GetComponent<PickupItem>().EnableItemPush = false;
        m_currentItemBeforePosition = m_currentGrabingItem.transform.localPosition;
        m_currentItemBeforeRotation = m_currentGrabingItem.transform.localRotation;

        // Some weapons could be too heavy, which prompts the player to drop them.
        // Stop the wiggling effect by changing the gravity on the weapon. 
        m_currentGrabingItem.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;

        StartCoroutine(WiggleItem());
    }

    /// <summary>
    /// Unlike SetHandTransform this leaves the sprite's flipX unchanged.
    /// </summary>
    public void ResetHandPos()
    {
        m_hand.transform.localPosition = m_default.localPosition;
        m_hand.transform.localRotation = m_default.localRotation;
        m_hand.transform.localScale = m_default.localScale;
    }

    public void ToggleDamageCollider(int active)
    {
        // 1 enables the collider, any other value disables it.
        if (active == 1)
        {
            m_damageCollider.enabled = true;
        }
        else
        {
            m_damageCollider.enabled = false;
        }
    }

    public void ToggleDamageableCollider(int active)
    {
        if (active == 1)
        {
            m_damageableCollider.enabled = true;
        }
        else
        {
            m_damageableCollider.enabled = false;
        }
    }

    public void SetPlayerHitable()
    {
        // Opens the hit window and enables the trigger collider while keeping the damage collider
        // off.
        m_isPlayerHitable = true;
        m_damageCollider.enabled = false;
        m_triggerCollider.enabled = true;
    }

    public void SetPlayerUnhitable()
    {
        m_isPlayerHitable = false;
        m_damageCollider.enabled = false;
        m_triggerCollider.enabled = false;
    }
    #endregion


    /// <summary>
    /// When setting the transition of animations, the grab coroutine might not stop.
    /// Thus stop it when some other event of this Monster calls the function.
    /// </summary>
    public void StopGrab()
    {
        // Once destroyed, the idle loop is never restarted from here.
        if (!m_monsterDestroyed)
        {
            if (m_grabCoroutine != null)
            {
                StopCoroutine(m_grabCoroutine);
                m_grabCoroutine = null;
            }
            // Other coroutines are not stopped here, so the new idle loop starts alongside
            // anything still running.
            RestartIdleAndWatchLoop();
        }
    }

    /// <summary>
    /// When the monster gets activated again and isn't destroyed, restart the idle loop.
    /// </summary>
    private void OnEnable()
    {
        // On first activation this runs before Start, so the idle loop starts before the damage
        // colliders are switched off.
        if (!m_monsterDestroyed)
        {
            m_monsterNotActive = false;
            StartIdleWatchOutAnims();
        }
    }
}
