/*
 * Drives a wall trap whose fist bursts out to punch, optionally holding a random weapon that sets
 * the fist's damage and drops as loot when the wall is destroyed. OnEnable arms the fist with a
 * weapon once, then restores its spawn look and re-enables the punch trigger after a delay.
 * PlayWarnAnim starts the warn, punch and retreat sequence, while PlayDestroyAnim and
 * DropAttachedWeapon handle destruction. Flags remember whether the wall already has a hole or was
 * destroyed, so later warns skip the warn animation and a destroyed wall never rearms.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Utilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PunchWall : Trap
{
    #region SerializedVariables
    [Header("Weapon Weighted")]
    [SerializeField] private List<WeightedElement<GameObject>> m_randomWeapon = null;

    [SerializeField] private GameObject m_mostParentObject;

    [Space]
    [Header("Warn Interval")]
    [SerializeField] private float m_warnIntervalMin = 1f;
    [SerializeField] private float m_warnIntervalMax = 2f;

    [Header("Fist Stay Punched")]
    [SerializeField] private float m_punchedIntervalMin = 1f;
    [SerializeField] private float m_punchedIntervalMax = 1.5f;

    [Header("Waypoints")]
    [SerializeField] private GameObject m_wayPoints;

    [Space]
    [Header("Fist Sprite")]
    [SerializeField] private Sprite m_noWeaponFistSprite;
    [SerializeField] private Sprite m_weaponFistSprite;

    [SerializeField] private SpriteRenderer m_wall;
    [SerializeField] private Sprite m_wallHole;
    [SerializeField] private Sprite m_wallDefault;

    [SerializeField] private Vector2 m_weaponDropForce = new Vector2(5, 1);

    [SerializeField] private int m_enablePunchTriggerColliderDuration = 2;

    [Space]
    [SerializeField] private DamageOnTouch m_damageOnTouch;

    [Space]
    [SerializeField] private GameObject m_weaponAttachment;

    [Space]
    [SerializeField] private Animator m_punchWallAnimator;
    [SerializeField] private Animator m_punchWallArmAnimator;

    [Space]
    [SerializeField] private BoxCollider2D m_damageCollider;
    [SerializeField] private BoxCollider2D m_damageable;
    [SerializeField] private SpriteRenderer m_fist;
    [SerializeField] private BoxCollider2D m_armCollider;
    [SerializeField] private BoxCollider2D m_punchTriggerCollider;

    [Header("PlayAnimationSound")]
    [SerializeField] private PlayAnimationSound m_playAnimationSound;

    [Header("For testing")]
    [SerializeField] private bool m_attachWeapon = false;
    [SerializeField] private bool m_dontAttachWeapon = false;
    #endregion SerializedVariables

    #region PrivateVariables
    private GameObject m_currentWeapon;
    private Vector3 m_currentWeaponTransform;

    /// <summary>
    /// Set once the wall has a hole, either by the punch or by SetHoleInWall. After that, warns
    /// skip the warn animation and OnEnable shows the hole sprite instead of the idle fist.
    /// </summary>
    private bool m_playedWarnAnim = false;
    /// <summary>
    /// Set after the first punch, so every later punch sequence starts from the already-punched
    /// animation.
    /// </summary>
    private bool m_playerTiggeredFist = false;
    /// <summary>
    /// Set by PlayDestroyAnim. It stops the punch trigger from being re-enabled and lets
    /// DropAttachedWeapon release the weapon.
    /// </summary>
    private bool m_destroyedTrap = false;
    private bool m_isDestroyable = false;

    private bool m_hasPlayedSound = false;

    /// <summary>
    /// Makes the weapon roll happen only on the first enable, not on each later one.
    /// </summary>
    private bool m_weaponAttachedOnce = false;
    private bool m_isWeaponAttached = false;

    private const string IDLE_ANIM = "punchWallTrap_idleFist";
    private const string ALREADY_PUNCH_ANIM = "punchWallTrap_alreadyPunched";
    private const string WARN_ANIM = "punchWallTrap_warnFist";
    private const string ANT_ANIM = "punchWallTrap_anticipation";
    private const string PUNCH_ANIM = "punchWallTrap_punchFist";
    private const string RETREAT_ANIM = "punchWallTrap_retreatFist";
    private const string HIT_ANIM = "punchWallTrapArm_hit";

    private Coroutine m_enablePunchTriggerColliderCoroutine;

    #endregion PrivateVariables

    private void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// Attaches a random weapon provided by m_randomWeapon to the fist
    /// </summary>
    private void AttachWeaponToFist()
    {

        // A weapon is attached half the time, or always when m_attachWeapon is set;
        // m_dontAttachWeapon overrides both.
        if (UnityEngine.Random.Range(0, 2) == 0 || m_attachWeapon)
        {
            if (!m_dontAttachWeapon)
            {
                // From here the fist shows the weapon sprite, and the weapon is created as a child
                // of the attachment point with a static body that can't be picked up or pushed,
                // until DropAttachedWeapon releases it.
                m_isWeaponAttached = true;
                //Changes the sprite of the fist to have a weapon attacched
                m_fist.sprite = m_weaponFistSprite;

                //Randomly selects a weapon from m_randomWeapon
                GameObject m_weapon = WeightedElement<GameObject>.GetRandomElement(m_randomWeapon);

                //Saves the transform before placing weapon on the attachment position
                m_currentWeaponTransform = new Vector3(m_weaponAttachment.transform.position.x * m_mostParentObject.transform.localScale.x, m_weaponAttachment.transform.position.y, m_weaponAttachment.transform.position.z);

                //Initializes the weapon attachment position and rotation
                m_currentWeapon = Instantiate(
                    m_weapon,
                    m_weaponAttachment.transform.position,
                    m_weaponAttachment.transform.rotation,
                    m_weaponAttachment.transform
                );

                //Sets the weapon to be static, so it does not move on its own
                m_currentWeapon.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;

                //Sets whether the player can pick up the weapon
                m_currentWeapon.GetComponent<PickupItem>().EnablePickup = false;
                m_currentWeapon.GetComponent<PickupItem>().EnableItemPush = false;
            }
        }
    }

    /// <summary>
    /// Changes the weapon damage, status, and statusDuration if weapon is of type weapon
    /// </summary>
    private void ChangeTrapDamage()
    {
        // Without a weapon the DamageOnTouch keeps its own settings. With one, the weapon's damage
        // type, status damage and status duration are copied onto it.
        if (m_damageOnTouch != null && m_currentWeapon != null)
        {
            //Checks for weapon behaviour script
            var weapon = m_currentWeapon.GetComponent<Weapon>();

            m_damageOnTouch.DamageType = weapon.DamageType;
            m_damageOnTouch.SetStatusDamage(weapon.StatusDamage, weapon.StatusDuration);
        }
    }

    /// <summary>
    /// Used to trigger the wall animator, to warn the player. Fist is about to punch out of wall.
    /// </summary>
    public void PlayWarnAnim()
    {
        // Cancels any running punch or rearm coroutine and disables the trigger, so the sequence
        // can't start again while it runs. The delay before the punch is drawn from the warn
        // interval, 1 to 2 seconds by default.
        StopAllCoroutines();
        m_punchTriggerCollider.enabled = false;
        float duration = Random.Range(m_warnIntervalMin, m_warnIntervalMax);
        if (!m_playedWarnAnim)
        {
            m_punchWallAnimator.Play(WARN_ANIM);
        }

        StartCoroutine(PlayPunchAnim(duration));
    }

    /// <summary>
    /// Plays the hit animation when player damages wall
    /// </summary>
    public void PlayDestroyAnim()
    {
        // Marks the trap destroyed, so OnEnable and EnablePunchTriggerCollider never rearm it and
        // DropAttachedWeapon can release the weapon. The trigger and waypoints are switched off
        // right away.
        m_destroyedTrap = true;
        m_punchWallArmAnimator.Play(HIT_ANIM);
        m_punchTriggerCollider.enabled = false;
        m_wayPoints.SetActive(false);
    }

    /// <summary>
    /// Drops the weapon from the fist of the trap when it is destroyed
    /// </summary>
    public void DropAttachedWeapon()
    {
        //Gets the localscale of the most parent game object
        Vector3 localScale = m_mostParentObject.transform.localScale;

        //Sets the weapon attachment to the correct scale
        m_weaponAttachment.transform.localScale = localScale;


        // Only a destroyed trap that actually holds a weapon drops it, though the attachment scale
        // is synced either way.
        if (m_destroyedTrap && m_isWeaponAttached && m_currentWeapon != null)
        {
            Rigidbody2D m_weaponRigidbody = m_currentWeapon.GetComponent<Rigidbody2D>();

            //Sets the weapon to be dynamic, so it moves when player destroys wall.
            m_weaponRigidbody.bodyType = RigidbodyType2D.Dynamic;

            // Reparented beside the trap's topmost object so the weapon moves on its own. The drop
            // force is flipped against the facing, so with the default force a scale.x of 1 adds
            // (-5, -1) and a scale.x of -1 adds (5, 1).
            m_currentWeapon.transform.parent = m_mostParentObject.transform.parent;

            //gives the weapon a force, so it is dropped to the ground
            m_weaponRigidbody.velocity += m_weaponDropForce * (localScale.x * -1);

            //Allows the player to pick up the weapon after it has been dropped
            PickupItem pickup = m_currentWeapon.GetComponent<PickupItem>();
            pickup.EnablePickup = true;
            pickup.EnableItemPush = true;

            //Allows the weapon to despawn like other dropped items should
            pickup.DroppedAsLoot = true;
        }
    }

    //Used by unity events in prefab wall
    public void ToggleDamageCollider(int i)
    {
        // Animation events pass 0 to disable the collider and any other value to enable it; the
        // two toggles below follow the same rule.
        if (i == 0)
        {
            m_damageCollider.enabled = false;
        }
        else
        {
            m_damageCollider.enabled = true;
        }
    }


    //Used by unity events in prefab wall
    public void ToggleDamageable(int i)
    {
        if (i == 0)
        {
            m_damageable.enabled = false;
        }
        else
        {
            m_damageable.enabled = true;
        }
    }

    //Used by unity events in prefab wall
    public void ToggleArmCollider(int i)
    {
        if (i == 0)
        {
            m_armCollider.enabled = false;
        }
        else
        {
            m_armCollider.enabled = true;
        }
    }

    //Used by unity event in prefab wall
    public void SetHoleInWall()
    {
        // Records the hole so later warns skip the warn animation and re-enabling shows the holed
        // wall sprite.
        m_playedWarnAnim = true;
    }

    private IEnumerator PlayPunchAnim(float duration)
    {
        // A repeat punch starts from the already-punched pose. A first punch after the hole exists
        // plays sound 0 instead, and a first-ever punch relies on the warn animation started by
        // PlayWarnAnim.
        if (m_playerTiggeredFist)
        {
            m_punchWallAnimator.Play(ALREADY_PUNCH_ANIM);
        }
        else if (!m_playerTiggeredFist && m_playedWarnAnim)
        {
            m_playAnimationSound.PlayAnimationAudio(0);
        }

        yield return new WaitForSeconds(duration);

        // After the delay, the damage collider becomes an enabled trigger, the wall shows its hole
        // and the punch plays. The fist then stays out for a random 1 to 1.5 seconds by default
        // before retreating.
        m_damageCollider.enabled = true;
        m_damageCollider.isTrigger = true;

        m_wall.sprite = m_wallHole;

        m_playedWarnAnim = true;
        m_punchWallAnimator.Play(PUNCH_ANIM);

        m_playerTiggeredFist = true;

        float t_stayedPunchedDuration = Random.Range(m_punchedIntervalMin, m_punchedIntervalMax);

        yield return new WaitForSeconds(t_stayedPunchedDuration);

        m_punchWallAnimator.Play(RETREAT_ANIM);
    }

    /// <summary>
    /// Coroutine responsible for toggling the punch wall trigger 
    /// </summary>
    public IEnumerator EnablePunchTriggerCollider()
    {
        //Prevents player from causing punch wall to punch when re-init,
        //Occurs when player enters wall trigger but does not leave before wall and arm repair.
        m_punchTriggerCollider.enabled = false;

        //If the trap was destroyed, the wall should not repair.
        if (m_destroyedTrap)
        {
            yield break;
        }

        //After wait, enables trigger, in the case player is underneath wall, the trigger will be caused stuck punch
        yield return new WaitForSeconds(m_enablePunchTriggerColliderDuration);
        // The wait is in whole seconds, since the duration is an int, and is 2 by default.
        m_punchTriggerCollider.enabled = true;
    }
    private void OnEnable()
    {
        //Attaches a weapon to the punching fist
        if (!m_weaponAttachedOnce)
        {
            // The flag is set before attaching, so weapon setup and damage copying run only on the
            // first enable.
            m_weaponAttachedOnce = true;
            AttachWeaponToFist();
            ChangeTrapDamage();
        }

        //Repairs the trap when player leaves room, binds it to spawn state
        StopAllCoroutines();
        // A wall with a hole keeps its hole sprite on re-enable, and only a wall without one is
        // reset to the idle fist animation.
        if (m_playedWarnAnim)
        {
            m_wall.sprite = m_wallHole;
        }

        if (m_punchWallAnimator && !m_playedWarnAnim)
        {
            m_punchWallAnimator.Play(IDLE_ANIM);
        }

        // StopAllCoroutines above ended any earlier rearm, so this starts a fresh delayed rearm
        // unless the trap was destroyed.
        if (!m_destroyedTrap)
        {
            m_enablePunchTriggerColliderCoroutine = StartCoroutine(EnablePunchTriggerCollider());
        }
    }
}
