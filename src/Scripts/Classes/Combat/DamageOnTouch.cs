/*
 * Three inputs feed TryDamage: trigger enter, trigger stay when m_damageOnStay is on, and a single
 * overlap scan in the FixedUpdate after EnableDamage. TryDamage drops hits while damage is off,
 * ignored colliders, targets outside the layer mask, the owning character and that character's
 * sensor triggers. It then sends characters to HitCharacter, other Damagables to their own
 * GetDamaged, and anything else to a plain physics push. The per-target last-hit times only
 * throttle stay hits, and EnableDamage clears them. Knockback is mirrored by the sign of the
 * collider's world x scale.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Damage collider on traps, items and characters: a character or a damagable on the target layers that touches
/// this trigger gets damaged and knocked back.
/// </summary>
public class DamageOnTouch : MonoBehaviour
{
	#region Enums
	public enum DamageTypes
	{
		None,
		Regular,
		NudeOnly,
		TwoHit,
		TwoHitSolid,
		TwoHitDrop,
		HatsOff,
		Instakill,
		TeethOnly,
	}

	/// <summary>Cast to float for the animator parameter "DamageType", so the order matters.</summary>
	public enum DamageAnimationTypes
	{
		Normal,
		Regular,
		Destruction,
		Gap,
		Spikes,
		Plunger,
		PlungerMetal,
	}
	#endregion

	#region Serialized Fields
	[Header("Damage")]
	[SerializeField]
	private int						m_damageCaused				= 1;
	[SerializeField]
	private DamageTypes				m_damageType				= DamageTypes.Regular;
	[SerializeField]
	private DamageAnimationTypes	m_damageAnimationType		= DamageAnimationTypes.Normal;
	[SerializeField, Tooltip("Time the hit character stays invincible after the hit")]
	private float					m_invincibilityDuration		= 0.5f;
	[SerializeField]
	private LayerMask				m_targetLayerMask;
	[SerializeField]
	private bool					m_damageEnabled				= true;
	[SerializeField, Tooltip("Also damage what stays inside the trigger, once its invincibility is over")]
	private bool					m_damageOnStay;

	[Header("Knockback")]
	[SerializeField]
	private Vector2					m_damageCausedKnockbackForce;
	[SerializeField, Tooltip("Push every rigidbody on the target layers, not only characters")]
	private bool					m_applyKnockbackToEverything = true;

	[Header("Status")]
	[SerializeField]
	private Status					m_statusDamage				= Status.None;
	[SerializeField]
	private float					m_statusDuration;

	[SerializeField]
	private List<Collider2D>		m_ignoredColliders			= new List<Collider2D>();
	#endregion

	#region Private Fields
	private Collider2D				m_collider;
	/// <summary>
	/// Set by EnableDamage and cleared by the next FixedUpdate, so the overlap scan runs exactly
	/// once.
	/// </summary>
	private bool					m_checkOverlaps;
	/// <summary>
	/// Keyed by the character, damagable or collider object that was hit, so several colliders of
	/// one body share one timer.
	/// </summary>
	private readonly Dictionary<GameObject, float> m_lastHitTimes = new Dictionary<GameObject, float>();
	#endregion

	#region Events
	/// <summary>Invoked after a character was hit (LastCharacterHit is that character).</summary>
	public Action OnEnemyHitEvent;
	/// <summary>Invoked whenever something on the target layers touches the trigger, damaged or not.</summary>
	public Action OnEnemyCollision;
	#endregion

	#region Properties
	public int DamageCaused { get => m_damageCaused; set => m_damageCaused = value; }
	public DamageTypes DamageType { get => m_damageType; set => m_damageType = value; }
	public DamageAnimationTypes DamageAnimationType { get => m_damageAnimationType; set => m_damageAnimationType = value; }
	public LayerMask TargetLayerMask { get => m_targetLayerMask; set => m_targetLayerMask = value; }
	public Vector2 DamageCausedKnockbackForce { get => m_damageCausedKnockbackForce; set => m_damageCausedKnockbackForce = value; }
	public bool ApplyKnockbackToEverything { get => m_applyKnockbackToEverything; set => m_applyKnockbackToEverything = value; }
	public Status StatusDamage => m_statusDamage;
	public float StatusDuration => m_statusDuration;
	public Character LastCharacterHit { get; private set; }
	#endregion

	#region Unity Functions
	private void Awake()
	{
		m_collider = GetComponent<Collider2D>();
	}

	private void FixedUpdate()
	{
		// Targets that were already inside the trigger when damage got enabled send no enter message
		if (!m_checkOverlaps)
			return;

		// Cleared before the collider check, so a disabled collider skips this scan; the scan is
		// not retried.
		m_checkOverlaps = false;
		if (m_collider == null || !m_collider.enabled)
			return;

		Bounds bounds = m_collider.bounds;
		// Uses the axis-aligned world bounds, so for a rotated or round collider the box can reach
		// past the actual shape.
		foreach (Collider2D other in Physics2D.OverlapBoxAll(bounds.center, bounds.size, 0f, m_targetLayerMask))
		{
			TryDamage(other, false);
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		TryDamage(collision, false);
	}

	private void OnTriggerStay2D(Collider2D collision)
	{
		if (m_damageOnStay)
			TryDamage(collision, true);
	}
	#endregion

	#region Public Functions
	public void EnableDamage()
	{
		m_damageEnabled = true;
		// Cleared so targets from before the last disable can be hit by stay contacts right away.
		m_lastHitTimes.Clear();
		m_checkOverlaps = true;
	}

	public void DisableDamage()
	{
		m_damageEnabled = false;
		// Also cancels an overlap scan that has not run yet.
		m_checkOverlaps = false;
	}

	/// <summary>The given collider is never damaged by this (for instance the owner's own pickup collider).</summary>
	public void IgnoreCollider(Collider2D collider)
	{
		if (collider != null && !m_ignoredColliders.Contains(collider))
			m_ignoredColliders.Add(collider);
	}

	/// <summary>The status a hit character gets, and for how long (taken over from a weapon, see PunchWall).</summary>
	public void SetStatusDamage(Status status, float duration)
	{
		m_statusDamage = status;
		m_statusDuration = duration;
	}
	#endregion

	#region Damage
	private void TryDamage(Collider2D collision, bool stay)
	{
		// The enabled test is needed because Unity still sends trigger messages to a disabled
		// behaviour.
		if (!enabled || !m_damageEnabled || collision == null)
			return;

		if (m_ignoredColliders.Contains(collision))
			return;

		// Trigger messages arrive for every layer, so the mask is applied here.
		if (!UtilityFunctions.LayerInMask(m_targetLayerMask, collision.gameObject.layer))
			return;

		// Searched upward, so a hit on a limb or child collider counts as a hit on its character.
		Character character = collision.GetComponentInParent<Character>();
		// Never hurt the character this collider belongs to (for instance its push knockback area)
		if (character != null && character == GetComponentInParent<Character>())
			return;
		// A character is hit through its body, not through the trigger ranges it senses with (talk, pickup, detection)
		if (character != null && collision.isTrigger)
			return;

		// A Damagable is only looked up when no character owns the collider, so a character is
		// handled only as a character.
		Damagable damagable = character == null ? collision.GetComponentInParent<Damagable>() : null;
		GameObject target = character != null ? character.gameObject : (damagable != null ? damagable.gameObject : collision.gameObject);

		// Example: invincibility 0.5 and a hit at t = 2.0, so stay contacts return here until t =
		// 2.5. With invincibility 0 the floor is fixedDeltaTime (0.02 by default), which allows
		// one hit per physics step. Targets that are only pushed record no time and are pushed on
		// every stay message.
		if (stay)
		{
			// Staying targets get hit again once the invincibility of the last hit is over
			if (m_lastHitTimes.TryGetValue(target, out float lastHit) && Time.time - lastHit < Mathf.Max(m_invincibilityDuration, Time.fixedDeltaTime))
				return;
		}

		// Raised before the branches, so it also fires for pushed-only targets and for disabled
		// damagables.
		OnEnemyCollision?.Invoke();

		if (character != null)
		{
			HitCharacter(character);
			// Recorded even when HitCharacter returns early for a dead character.
			m_lastHitTimes[target] = Time.time;
		}
		else if (damagable != null)
		{
			// A disabled damagable gets no damage, no push and no recorded hit time.
			if (!damagable.enabled)
				return;

			IDamageSource source = GetComponentInParent<IDamageSource>();
			if (source != null)
				damagable.LastDamageSource = source;

			if (m_damageCaused > 0)
				damagable.GetDamaged(m_damageCaused, m_invincibilityDuration);

			if (m_applyKnockbackToEverything)
				PushRigidbody(collision.attachedRigidbody);

			m_lastHitTimes[target] = Time.time;
		}
		else if (m_applyKnockbackToEverything)
		{
			PushRigidbody(collision.attachedRigidbody);
		}
	}

	private void HitCharacter(Character character)
	{
		// A character at zero health or below is not hit again: no hit counter, no status and no
		// hit event.
		if (character.Stats.Health <= 0)
			return;

		// A trap or a weapon above this collider is what the character remembers as its killer
		IDamageSource source = GetComponentInParent<IDamageSource>();
		if (source != null)
		{
			character.Stats.LastDamageSource = source;
			// Counted before damage is applied, so invulnerable characters are counted too.
			source.NumberOfHitTargets++;
		}

		// Invulnerability only blocks the push here; damage is still passed to GetDamaged.
		if (m_damageCausedKnockbackForce != Vector2.zero && !character.Stats.IsInvulnerable)
			character.Actions.AddForce(GetKnockback(), true, true);

		if (m_damageCaused > 0)
			character.Actions.GetDamaged(m_damageCaused, m_invincibilityDuration, m_damageType, m_damageAnimationType, gameObject, true);

		if (m_statusDamage != Status.None && character.StatusEffects != null)
			character.StatusEffects.AddStatusEffect(m_statusDamage, m_statusDuration);

		// Set before the event so subscribers can read which character was hit.
		LastCharacterHit = character;
		OnEnemyHitEvent?.Invoke();
	}

	private void PushRigidbody(Rigidbody2D body)
	{
		// Only dynamic bodies are pushed; kinematic and static bodies ignore forces.
		if (body == null || body.bodyType != RigidbodyType2D.Dynamic || m_damageCausedKnockbackForce == Vector2.zero)
			return;

		// Scaled by mass so every body gets the same change in velocity: a force of (3, 2) on a
		// body with mass 2 gives an impulse of (6, 4), which is a velocity change of (3, 2).
		body.AddForce(GetKnockback() * body.mass, ForceMode2D.Impulse);
	}

	/// <summary>
	/// The knockback as set, its x mirrored when this collider is flipped (a push area on a character facing left).
	/// Callers that are not flipped set the sign themselves (TrapTrashWindow).
	/// </summary>
	private Vector2 GetKnockback()
	{
		// Example: a force of (4, 3) with lossyScale.x of -1 gives (-4, 3); Mathf.Sign(0) is 1, so
		// a zero scale keeps the sign.
		return new Vector2(m_damageCausedKnockbackForce.x * Mathf.Sign(transform.lossyScale.x), m_damageCausedKnockbackForce.y);
	}
	#endregion
}
