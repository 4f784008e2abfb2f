/*
 * Makes a banana peel slip a character who moves onto it while it lies on the ground.
 * Trigger(Character) starts Slip, which hands over the character's movement multiplier to an
 * animation curve for m_slideDuration, carries the peel along, then restores input and speed.
 * Trigger(GameObject) attaches the peel to a hammer guy until his slip ends and nudges it away
 * from dropped items, dead characters or other peels. A peel slips only once until it is picked up
 * again; OnDisable and OnDestroy give control back to the player if a slide is cut short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.Items
{
  [RequireComponent(typeof(Animator))]
  [RequireComponent(typeof(AudioSource))]
  public class TrapItemBananaPeel : NutritiousSpecialItem
  {
    [SerializeField] private AudioClip m_slipSound;
    [SerializeField] private AudioSource m_audioSource;
    [SerializeField] private AnimationCurve m_animationCurve;
    [SerializeField] private AnimationCurve m_enemyAnimationCurve;
    [SerializeField] private float m_slideDuration = 0.25f;
    [SerializeField] private float m_targetSpeed = 10.0f;
    /// <summary>
    /// When set, the peel starts out spent: it shows the used state and can't trigger until it is
    /// picked up.
    /// </summary>
    [SerializeField] private bool usedBanana = false;
    [SerializeField] private GameObject bananaFX;
    private bool m_slipping;
    private Vector2 m_slipDirection;
    private const string m_slideParam = "trigger";
    private const string m_usedParam = "used";
    private bool m_useable = true;
    private Vector2 m_dropPushForce = new Vector2(5.0f, 7.0f);
    private GameObject bananaTrail;

    protected override void Start()
    {
      base.Start();
      // The sibling AudioSource replaces the serialized one; RequireComponent makes sure it
      // exists.
      m_audioSource = GetComponent<AudioSource>();
      m_audioSource.clip = m_slipSound;
      if (usedBanana)
      {
        m_animator.SetBool(m_usedParam, true);
        m_useable = false;
        // m_triggered also blocks the base class's NPC trigger paths, which all check it.
        m_triggered = true;
        m_parentItem.ShowOutline = false;
      }
    }

    protected override void Pickup()
    {
      base.Pickup();
      // Picking the peel up re-arms it.
      m_useable = true;
      m_triggered = false;
      m_parentItem.ShowOutline = true;
      m_animator.SetBool(m_usedParam, false);
    }

    protected override void Trigger(Character character)
    {
      // A dead character doesn't slip; it just pushes the peel.
      if (character.Stats.Dead)
      {
        m_parentItem.Rigidbody.AddForce(m_dropPushForce);
        return;
      }

      // The character may be at most 0.2 below the peel. For a peel at y 1.0, a character at 0.85
      // gives 1.05 > 1.0 and slips; one at 0.7 gives 0.9 and doesn't. The character must also be
      // moving, and no door entry may be in progress.
      if (m_onGround && m_useable && character.transform.position.y + 0.2f > transform.position.y && character.Components.Rigidbody.velocity != Vector2.zero && !GameManager.Instance.InEnterDoor)
      {
        if (character.Stats.CharacterType == CharacterTypes.Player)
        {
          GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Slide);
        }

        StartCoroutine(Slip(character));
        m_triggered = true;
        m_parentItem.ShowOutline = false;
      }
    }

    protected override void Trigger(GameObject collisionObject)
    {
      if (m_useable && collisionObject.GetComponentInParent<TrapHammerGuy>() != null)
      {
        TrapHammerGuy hammerguy = collisionObject.GetComponentInParent<TrapHammerGuy>();
        hammerguy.Slip();
        Action reparentBanana;
        // The empty first value gives the variable a definite assignment, so the real lambda can
        // refer to itself and unsubscribe after one call.
        reparentBanana = () => { };
        reparentBanana = () =>
        {
          hammerguy.OnSlipEnd -= reparentBanana;
          // When the hammer guy's slip ends, the peel moves under his ParentElement, becomes
          // dynamic again, can be picked up and shows as used.
          gameObject.transform.parent.SetParent(hammerguy.ParentElement.transform);
          ParentItem.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
          ParentItem.EnablePickup = true;
          m_animator.SetBool(m_usedParam, true);
          Debug.Log("Hammerguy slip ended");
        };
        hammerguy.OnSlipEnd += reparentBanana;
        // transform.parent is the pickup object. Placing it at zero local position under the
        // hammer guy and making it kinematic lets the peel ride with him.
        gameObject.transform.parent.SetParent(collisionObject.transform);
        ParentItem.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
        ParentItem.EnablePickup = false;
        gameObject.transform.parent.transform.localPosition = Vector3.zero;
        m_useable = false;
        m_animator.SetTrigger(m_slideParam);
      }
      else if (m_useable && (collisionObject.TryGetComponent(out PickupItem pickupItem) && pickupItem.DroppedByPlayer || UtilityFunctions.TryGetComponentInParent(collisionObject, out Character owner) && owner.Stats.Health <= 0))
      {
        m_parentItem.Rigidbody.AddForce(m_dropPushForce);
      }
      else if (m_useable && collisionObject.TryGetComponent(out PickupItem pickupItem2) && pickupItem2.GetComponentInChildren<TrapItemBananaPeel>())
      {
        m_parentItem.Rigidbody.AddForce(m_dropPushForce);
        Collider2D ground = m_parentItem.GetCurrentGround();
        // On a one-way platform the peel ignores that platform so the push can carry it through.
        // Marking it as loot also makes ShouldPlayGroundAnimation play the landing animation.
        if (ground != null && ground.gameObject.layer == LayerMask.NameToLayer("OneWayPlatforms"))
        {
          m_parentItem.AddIgnoredCollider(ground);
          m_parentItem.DroppedAsLoot = true;
        }
      }
    }

    private IEnumerator Slip(Character character)
    {
      // The trail is spawned 0.05 s later by SpawnBanana.
      StartCoroutine(SpawnBanana(character));
      m_useable = false;
      m_slipping = true;
      m_parentItem.EnablePickup = false;
      m_audioSource.Play();
      m_animator.SetTrigger(m_slideParam);
      character.Components.Animator.SetAnimatorParameter("Sliding", true);
      character.Stats.InputAllowed = false;
      if (character.Stats.CharacterType == CharacterTypes.Player && character.CharacterName == LocaDatabase.Characters.Monster)
      {
        character.Actions.UnequipArmor();
      }
      // The multiplier at slide start is the starting point of the interpolation below.
      float original = character.Stats.CalculateMovementMultiplier();

      float elapsed = 0.0f;
      // A character with no horizontal direction slides toward its facing (localScale.x) if it has
      // movement input. Otherwise it slides away from its last damage source: an attacker at x 3
      // and a character at x 5 give direction 1.
      if (character.Stats.Direction.x == 0)
      {
        if (character.Actions.AllowMovementInput)
        {
          character.Stats.Direction = m_slipDirection = new Vector2(character.transform.localScale.x, 0);
        }
        else if (character.Stats.LastDamageReceivedFrom != null)
        {
          character.Stats.Direction = m_slipDirection = new Vector2(character.Stats.LastDamageReceivedFrom.transform.position.x < character.transform.position.x ? 1 : -1, 0);
        }
      }

      // Enemies slide their current way, reversed if an area trap pushes against it.
      if (character.Stats.CharacterType == CharacterTypes.Enemy)
      {
        m_slipDirection = character.Stats.Direction;
        if (character.Stats.AreaTrapVelocity != Vector2.zero && Mathf.Sign(character.Stats.AreaTrapVelocity.x) != Mathf.Sign(character.Stats.Direction.x))
        {
          m_slipDirection.x *= -1;
        }
      }

      while (elapsed <= m_slideDuration)
      {
        elapsed += Time.deltaTime;
        float t = elapsed / m_slideDuration;

        if (character.Utilities.OnStairsUp)
        {
          // Setting elapsed to the duration still passes the <= check once more, so the slide ends
          // after one further frame.
          elapsed = m_slideDuration;
          character.Components.Rigidbody.velocity = Vector2.zero;
        }

        if (character.Stats.CharacterType != CharacterTypes.Player)
        {
          character.Stats.Direction = m_slipDirection;
        }

        // Mathf.Lerp clamps t to 0..1. For an original multiplier of 1, a curve value of 0.5, a
        // target of 10 and t 0.5, the result is Lerp(1, 5, 0.5) = 3.
        character.Stats.MovementSpeedMultiplier = Mathf.Lerp(
          original,
          character.Stats.CharacterType == CharacterTypes.Enemy
          ? m_enemyAnimationCurve.Evaluate(t) * m_targetSpeed
          : m_animationCurve.Evaluate(t) * m_targetSpeed,
          t
        );
        if (character.Stats.CharacterType == CharacterTypes.Player)
        {
          // For the player the multiplier takes the sign from GetSlipDirection, so a negative
          // value reverses it.
          character.Stats.MovementSpeedMultiplier *= GetSlipDirection(character);
        }
        // The peel's pickup object follows the character at 0.1 above its position.
        gameObject.transform.parent.transform.position = character.transform.position + (Vector3.up * 0.1f);
        yield return null;
      }

      // Control is handed back only after any open menu closes.
      yield return new WaitUntil(() => { return !UIManager.Instance.MenuOpen; });

      if (character.Stats.CharacterType == CharacterTypes.Player)
      {
        ReEnablePlayer();
      }
      else
      {
        ReEnableCharacter(character);
      }
      m_animator.SetBool(m_usedParam, true);
      if (character.Stats.CharacterType != CharacterTypes.Player)
      {
        character.Components.Animator.SetAnimatorParameter("Sliding", false);
      }
      m_slipping = false;
      m_parentItem.EnablePickup = true;
      // The trail was spawned under the peel; moving it to the current room keeps it in place
      // after the peel moves on.
      bananaTrail.transform.parent = GameManager.Instance.CurrentRoom.transform;
    }

    private void OnDisable()
    {
      // Disabling the object stops the Slip coroutine, so the player's input and speed are
      // restored here. NPCs are not restored on this path.
      if (m_slipping && GameManager.Instance.Player)
      {
        ReEnablePlayer();
      }
    }

    private void OnDestroy()
    {
      if (m_slipping && GameManager.Instance.Player)
      {
        ReEnablePlayer();
      }
    }

    private static void ReEnablePlayer()
    {
      // A dead player is left without input.
      if (GameManager.Instance.Player.Stats.Health <= 0)
      {
        return;
      }

      GameManager.Instance.Player.Stats.InputAllowed = true;
      GameManager.Instance.Player.Stats.MovementSpeedMultiplier = GameManager.Instance.Player.Stats.CalculateMovementMultiplier();
    }

    private static void ReEnableCharacter(Character character)
    {
      if (character.Stats.Health <= 0)
      {
        return;
      }

      character.Stats.InputAllowed = true;
      character.Stats.MovementSpeedMultiplier = character.Stats.CalculateMovementMultiplier();
    }

    private float GetSlipDirection(Character character)
    {
      // Horizontal speeds of 0.1 or less keep the sign at 1. Otherwise the signs are multiplied: a
      // velocity x of -3 against a direction x of 1 gives -1.
      if (Mathf.Abs(m_collider.attachedRigidbody.velocity.x) <= 0.1f)
      {
        return 1f;
      }

      return Mathf.Sign(m_collider.attachedRigidbody.velocity.x) * Mathf.Sign(character.Stats.Direction.x);
    }

    private IEnumerator SpawnBanana(Character character)
    {
      yield return new WaitForSeconds(0.05f);
      // The ray goes straight down from the peel with no length limit, against the player's ground
      // layers. The trail is placed at the hit point only if the character is grounded.
      RaycastHit2D platform = Physics2D.Raycast(transform.position, Vector2.down, Mathf.Infinity, (int)GameManager.Instance.Player.Components.GroundLayer);
      if (platform && character.Utilities.IsGrounded())
      {
        bananaTrail = Instantiate(bananaFX, platform.point, Quaternion.identity, transform);
      }
    }
  }
}
