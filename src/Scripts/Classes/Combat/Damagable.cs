/*
 * Tracks hit points for a game object and turns hits into damage animations, events and a death
 * state. GetDamaged filters a hit through required-item gating, invincibility windows and the
 * activate-on-any-damage mode, then writes the result through the Health setter. The setter picks
 * animator values, raises DamageEvent, can restore health right away, and on zero or less runs the
 * death path. LastDamageSource must be set before a hit whenever a required item is configured,
 * because both paths read it. ReenableDamagable undoes activation and restores the layer that
 * Start recorded.
 */
using LuckyTower;
using LuckyTower.Combat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Damagable : MonoBehaviour, IAffectedByPotion
{
	[SerializeField]
	private bool		m_triggerHitEvent		= true;

	/// <summary>
	/// Starts true, so the object is immune until Start clears it or the summoning timer runs out.
	/// </summary>
	[SerializeField, ReadOnly]
	private bool		_invincible				= true;
	/// <summary>
	/// Seconds of immunity after Start; zero or less turns immunity off at once.
	/// </summary>
	[SerializeField]
	private float		m_summoningInvincibility= 1f;

	[SerializeField]
	private bool		m_stopWeaponThrownAtThis= true;

	[SerializeField]
	private bool		_activateOnAnyDamage	= true;
	[SerializeField, Tooltip("If activate on any damage is set to true and if damagable should only be activated once before reset")]
    private bool		_activateOnce			= true;

	[Header("Damage States")]
	[SerializeField]
	private Animator								m_animator;
	[SerializeField]
	private string									m_damageFloatInAnimator;
	[SerializeField]
	private string									m_damagedAnimationName;
	[SerializeField]
	private string									m_destroyAnimationName;
	/// <summary>
	/// GetDamageThreshold picks a HealthThreshold; SetDamageAnimatorValue then writes that entry's
	/// AnimatorValue into the m_damageFloatInAnimator parameter.
	/// </summary>
	[SerializeField]
	List<DamageThresholds>							m_animatorDamageThresholds;

	[SerializeField]
	private bool		m_camShake				= true;
	[SerializeField]
	private bool		m_hitFX					= true;

	[Header("Activation")]
	[Tooltip("To not get hit by itself")]
	[SerializeField] private Weapon			m_objectWeapon;
	[SerializeField] private bool			m_ignoreThrown;

	[SerializeField] private LocaDatabase.Characters m_onlyCharacter;
	[SerializeField] private bool			m_allowSpecialKnockback;

	[SerializeField] private PickupItem		m_requiredToKill;
	[SerializeField] private PickupItem		m_requiredToDamage;
	[SerializeField] private bool			m_destroyRequiredAfterActivation;
	[Tooltip("Reenables the damagable right after taking damage if it's not dead")]
	[SerializeField] private bool			m_reenableAfterHit;
	
	[Header("Get hit behaviour")]
	[SerializeField] private DamagableTypes m_damagableType	= DamagableTypes.Normal;
	[SerializeField] private int			_health;
	[SerializeField] private PotionEffectBools m_potionEffects;

	/// <summary>
	/// Set on the first counted activation hit and on death; it blocks repeat activation under
	/// _activateOnce and blocks lethal hits in GetDamaged.
	/// </summary>
	private bool			m_activated;
	private int				_initialLayer;
	/// <summary>
	/// True only while ReenableDamagable writes Health, so a lowered value takes the quiet animator
	/// path without DamageEvent.
	/// </summary>
	private bool			m_reable;
	private Coroutine		m_invicibleRoutine;

	public UnityEvent		DamageEvent;
	public UnityEvent		PushedEvent;
	public UnityEvent		DeadEvent;

	//-- PROPERTIES
	public bool TriggerHitEvent { get => m_triggerHitEvent; set => m_triggerHitEvent = value; }
	public bool	Invincible { get => _invincible; set { _invincible = value; } }
	public bool	StopWeaponThrownAtThis => m_stopWeaponThrownAtThis;

	public bool ActivateOnAnyDamage { get => _activateOnAnyDamage; set { _activateOnAnyDamage = value; } }
	public bool ActivateOnce { get => _activateOnce; set { _activateOnce = value; } }

	public bool ReenableAfterHit { get => m_reenableAfterHit; set => m_reenableAfterHit = value; }

	public int	Health
	{
		get => _health;
		set
		{
			// Only a positive drop takes this branch. Raising health, or writing the same value,
			// falls through to the plain assignment.
			if (value < _health && value > 0)
			{
				_health = value;

				if (!m_reable)
				{
					if (m_animator != null && !string.IsNullOrEmpty(m_damagedAnimationName))
						m_animator.Play(m_damagedAnimationName, 0, 0);


					// Picks the smallest threshold at or above the new health: with thresholds 1,
					// 3 and 5 and health dropping to 2, entry 3 is used.
					SetDamageAnimatorValue(GetDamageThreshold(true));
					DamageEvent?.Invoke();
				}
				else
				{
					// Picks the largest threshold at or below the new health instead.
					SetDamageAnimatorValue(GetDamageThreshold(false));
				}

				// ReenableDamagable writes a value above _health, so the nested setter call only
				// assigns it. For example, health 3 hit for 2 becomes 1, then returns to 3 with
				// m_activated cleared.
				if (m_reenableAfterHit)
				{
					// If activate on any damage is true, we need to calc one more damage as health is 1 and not 0 for instance if damage is 1
					ReenableDamagable(_health + (_activateOnAnyDamage ? 1 : LastDamageAmount));
				}
			}
			else if (value <= 0)
			{
				if(m_requiredToKill != null)
				{
					// Not the correct pick up. Jumps back to 1 health.
					if(!LastDamageSource.GameObject.TryGetComponent(out PickupItem pItem) || pItem.ItemID != m_requiredToKill.ItemID)
					{
						// Returning here skips the whole death path: no layer change, DeadEvent or
						// achievement tracking.
						_health = 1;
						return;
					}
					// Destroys pickupItem if right, can't drop
					else if(pItem.ItemID == m_requiredToKill.ItemID && m_destroyRequiredAfterActivation)
					{
						// The item is taken out of its owner's hands before its object is
						// destroyed.
						if(pItem.ItemWeapon.Owner != null)
							pItem.ItemWeapon.Owner.Actions.EquipWeapon(null);

						Destroy(pItem.gameObject);
					}

				}

                _health = 0;
				// Layer 0 is Unity's Default layer. ReenableDamagable later restores the layer
				// recorded in Start.
				gameObject.layer = 0;
				// Marking the object activated on death keeps later lethal hits in GetDamaged from
				// re-running this path.
				m_activated = true;
				DeadEvent?.Invoke();
                AchievementManager.Instance.TrackDeath(null, this, LastDamageSource);
				
				if (m_animator != null && !string.IsNullOrEmpty(m_destroyAnimationName))
					m_animator.Play(m_destroyAnimationName, 0, 0);

				if (gameObject.GetComponentInChildren<AudioTrigger>() != null)
					gameObject.GetComponentInChildren<AudioTrigger>().ObjectDies(false);
			}
			else
			{
				_health = value;
			}
		}
	}
	
	/// <summary>
	/// Filled from m_potionEffects in Start; EffectsToString reads this property, not the field.
	/// </summary>
	public PotionEffectBools PotionEffects { get; set; }

	public GameObject ObjectToAffect => gameObject;
	public bool Activated => m_activated;
	public int LastDamageAmount { get; set; }
	public IDamageSource LastDamageSource { get; set; }
	public bool AllowSpecialKnockback { get => m_allowSpecialKnockback; set => m_allowSpecialKnockback = value; }
	public int InitialLayer { get => _initialLayer; set => _initialLayer = value; }
	public DamagableTypes DamagableType => m_damagableType;
	public bool CamShake => m_camShake;
	public bool HitFX => m_hitFX;
	public bool IgnoreThrown => m_ignoreThrown;
	public LocaDatabase.Characters OnlyCharacter => m_onlyCharacter;
	public PickupItem RequiredToDamage => m_requiredToDamage;
	public PickupItem RequiredToKill => m_requiredToKill;

	//-- STRUCTS & STUFF
	public enum DamagableTypes
	{
		Normal,
		Decoration,
		Sleeper,
		Bat,
		Evelius,
	}
	[Serializable]
	public struct DamageThresholds
	{
		[SerializeField] private int m_healthThreshold;
		[SerializeField] private float m_animatorValue;

		public int HealthThreshold => m_healthThreshold;
		public float AnimatorValue => m_animatorValue;
	}

	//-- UNITY FUNCTIONS
	private void Start()
	{
		// Recorded before any death can move the object to layer 0.
		_initialLayer = gameObject.layer;
		m_activated = false;
        PotionEffects = m_potionEffects;

        if (m_animator != null)
			m_animator.keepAnimatorStateOnDisable = true;

		if (m_summoningInvincibility > 0)
		{
			m_invicibleRoutine = StartCoroutine(ImmuneCooldown(m_summoningInvincibility));
		}
		else _invincible = false;

		// Falls back to the nearest Weapon on this object or a parent, so that weapon ignores this
		// object's collider.
		if (m_objectWeapon == null)
			m_objectWeapon = GetComponentInParent<Weapon>();
		if(m_objectWeapon != null)
			m_objectWeapon.SetIgnoreCollider(GetComponent<Collider2D>());
	}


    private void OnDisable()
    {
		if (m_invicibleRoutine != null)
		{
			StopCoroutine(m_invicibleRoutine);
			m_invicibleRoutine = null;
			// A stopped timer never clears the flag itself, so without this the object could
			// return from being disabled still invincible.
			_invincible = false;
		}
    }

	//-- PUBLIC GET DA DAMAGES
	public void SetHealthWithoutEvent(int health) => _health = health;
	public void GetDamaged(int damage) => GetDamaged(damage, 0.5f);
    public void GetDamaged(int damage, float invincible)
	{
		// Coroutines cannot start on an inactive object, and the immunity timers below need them.
		if (!gameObject.activeInHierarchy)
		{
			Debug.LogWarning(gameObject.name + " (damagable) is not active in hierarchy and couldn't get damaged by " + (LastDamageSource?.GameObject.name ?? "nothing"));
			return;
		}

		PickupItem gotPickupWeapon = null;
		// Evelius hunter specific
		if (m_requiredToDamage == null || !LastDamageSource.GameObject.TryGetComponent(out gotPickupWeapon) || gotPickupWeapon.ItemID != m_requiredToDamage.ItemID)
		{
			if (m_requiredToDamage != null)
			{
				_invincible = true;
				StartCoroutine(ImmuneCooldown(invincible));
				damage = 0;
			}
		}

		if (!_invincible)
		{
			if(gameObject.transform.parent != null && gameObject.transform.parent.CompareTag("EveliusHunter"))
				damage = Mathf.Clamp(damage, 1, 10); // Evelius hunter specific

			// Dampening to not go into negative
			LastDamageAmount = damage > Health ? Health : damage;

			// A non-lethal hit restarts the immunity window, replacing any running timer so only
			// the newest one clears the flag.
			if(Health - damage > 0)
			{
				// Immune for some time
				_invincible = true;

				if (m_invicibleRoutine != null)
					StopCoroutine(m_invicibleRoutine);

				m_invicibleRoutine = StartCoroutine(ImmuneCooldown(invincible));

				// If not 0 health...
				// Damagable that's only affacted by anything but only once before reset (for instance first damage will begin activation animation, for an fence maybe a valve movement), only activated once until reset
				// Activated only 1 health here since the reset jumps into initial health, using 1 health as 0 outputs the bad dead state
				if (_activateOnAnyDamage && !(m_activated && _activateOnce))
				{
					m_activated = true;
					Health -= 1;
				}
				// Minusing a normal damage
				else if (!_activateOnAnyDamage)
				{
					Health -= damage;
				}

                //-- SPECIFIC DAMAGABLES
                // Evelius hunter
                if (m_requiredToDamage != null && m_destroyRequiredAfterActivation && m_activated && gotPickupWeapon != null)
				{
					if(gotPickupWeapon.ItemWeapon.Owner != null)
						gotPickupWeapon.ItemWeapon.Owner.Actions.EquipWeapon(null);

					Destroy(gotPickupWeapon.gameObject);
				}
			}
			else if(Health > 0 && !m_activated) // For instance bridge has health of 1, can't be critically hit, when activated, health is 1, no more damage allowed (no less than 0 health!) unless idol is used which sets invincible off
			{
				Health -= damage;
			}
		}
		else
		{
			DebugX.Log(string.Format("{0}: {1} is invincible.", Time.frameCount, gameObject.name), Color.white, DebugX.Team.All, gameObject);
		}

		// Fires for zeroed hits, including gated ones, but not for hits blocked by invincibility
		// while damage was above zero.
		if(damage == 0)
			PushedEvent?.Invoke();
	}

	//-- REENABLE
	public void ReenableDamagable(int health = 1)
	{
		// Restoring the layer comes before the health write. A value of 0 or less would still run
		// the setter's death path, though m_activated is cleared after it.
		m_reable = true;

		gameObject.layer = _initialLayer;
		
		Health = health;
		m_activated = false;
		m_reable = false;
	}

	//-- DAMAGE ANIMATIONS
	public void SetDamageAnimatorValue(float damageValue)
	{
		if(m_animator == null)
			return;

		// Checks if value is defined
		if (!m_animatorDamageThresholds.Any(a => a.HealthThreshold == damageValue))
			return;

		m_animator.SetFloat(m_damageFloatInAnimator, m_animatorDamageThresholds.First(a => a.HealthThreshold == damageValue).AnimatorValue);
	}

	private float GetDamageThreshold(bool lowest)
	{
		// The lowest mode returns the smallest threshold at or above _health, otherwise the
		// largest at or below it. With thresholds 1 and 4 and health 2, the results are 4 and 1.
		float	t_lastThreshold;
		if(lowest)
		{
			t_lastThreshold = float.MaxValue;
			foreach(DamageThresholds damageUntil in m_animatorDamageThresholds)
			{
				if(damageUntil.HealthThreshold <= t_lastThreshold && damageUntil.HealthThreshold >= _health)
				{
					t_lastThreshold = damageUntil.HealthThreshold;
				}
			}
		}
		else
		{
			t_lastThreshold = 0;
			foreach (DamageThresholds damageUntil in m_animatorDamageThresholds)
			{
				if (damageUntil.HealthThreshold >= t_lastThreshold && damageUntil.HealthThreshold <= _health)
				{
					t_lastThreshold = damageUntil.HealthThreshold;
				}
			}
		}

		return t_lastThreshold;
	}


	//-- COOLDOWN INVINCIBLE ROUTINE
	IEnumerator ImmuneCooldown(float invincible)
	{
		// WaitForSeconds follows scaled game time, so a paused time scale also lengthens the
		// immunity.
		yield return new WaitForSeconds(invincible);
		_invincible = false;
		// Clearing the handle tells GetDamaged and OnDisable that no tracked timer is running.
		m_invicibleRoutine = null;
	}

	//-- UI
	public string EffectsToString()
	{
		// Every line, including the last, ends with a comma and a newline.
		string showEffects =
		string.Format("Can be drunk: {0}, \n", PotionEffects.CanBeDrunk) +
		string.Format("Can be fast: {0}, \n", PotionEffects.CanBeFast) +
		string.Format("Can be in love: {0}, \n", PotionEffects.CanBeInLove) +
		string.Format("Can be killed: {0}, \n", PotionEffects.CanBeKilled) +
		string.Format("Can be poisoned: {0}, \n", PotionEffects.CanBePoisoned) +
		string.Format("Can be silenced: {0}, \n", PotionEffects.CanBeSilenced) +
		string.Format("Can be strengthened: {0}, \n", PotionEffects.CanBeStrengthened) +
		string.Format("Can be transformed: {0}, \n", PotionEffects.CanBeTransformed) +
		string.Format("Can be wierd: {0}, \n", PotionEffects.CanBeWeirdened) +
		string.Format("Can be cleansed: {0}, \n", PotionEffects.CanBeCleansed) +
		string.Format("Can be watered: {0}, \n", PotionEffects.CanBeWatered) +
		string.Format("Can be golden: {0}, \n", PotionEffects.CanBeGoldened);

		return showEffects;
	}
	
	public void TrackDamagableAlternateDestruction()
	{
		// Records the same death entry as the zero-health path, without touching health, layer,
		// events or animations.
		AchievementManager.Instance.TrackDeath(null, this, LastDamageSource);
	}
}
