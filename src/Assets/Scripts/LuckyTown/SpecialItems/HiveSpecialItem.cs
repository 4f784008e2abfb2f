/*
 * Runs a helmet that carries a swarm of bees. The hive's bee count is set on Start. It grows when
 * the thrown helmet hits a target tagged Bee, and it shrinks by one bee on each attack or hit as
 * bees are shot toward the side the player faces. Poison bees are counted as part of the total and
 * always leave first. While the helmet is worn, a coroutine on the player deals repeated stings
 * that come faster with more bees, and the hive's hum and shake follow whether any bees remain.
 * Destroying the helmet releases every bee and spawns honeycombs.
 */
using DG.Tweening;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bee hive helmet - holds bees that can be caught and shot, releases them when destroyed
/// and stings the player who wears it.
/// </summary>
public class HiveSpecialItem : HelmetSpecialItem
{
	#region Serialize fields

	[SerializeField]
	private BeeHaviour m_beePrefab			= null;
	[SerializeField]
	private LayerMask m_enemyLayer			= 0;
	[SerializeField]
	private AudioClip m_shootBeeSound		= null;
	[SerializeField]
	private AudioSource m_beeHiveAudio		= null;
	[SerializeField]
	private AudioClip m_helmetSound			= null;
	[SerializeField]
	private GameObject m_hive				= null;

	[SerializeField]
	private RuntimeAnimatorController m_beeAnimationController = null;

	/// <summary>
	/// Bee count range used when RandomCount is set, with both ends included. Start adds one to the
	/// upper bound because the integer Random.Range excludes its maximum, so (3, 5) yields 3, 4 or
	/// 5.
	/// </summary>
	[SerializeField, MinMaxSlider(0, 10)]
	private Vector2 m_beeRange				= new Vector2(3, 5);

	/// <summary>
	/// When set, Start replaces any random or preset count with zero.
	/// </summary>
	[SerializeField]
	private bool m_noBees					= false;

	[SerializeField]
	private float m_shootDistance			= 5;

	[SerializeField]
	private float m_shotHeightOffset		= 0.5f;

	/// <summary>
	/// Seconds between stings when the hive holds one bee; the actual wait is this value divided by
	/// the current bee count.
	/// </summary>
	[SerializeField]
	private float m_damageInterval			= 6f;



	[SerializeField]
	private int m_shootDamage = 2;

	/// <summary>
	/// The damage the spawned bee prefab deals before a shot overrides it. Each shot writes it, and
	/// WaitUntilDone reads it back.
	/// </summary>
	private int m_defaultDamage;

	[SerializeField]
	private ParticleSystem m_honeyDrops		= null;

	public ShakeObject m_BeeShakeObject		= null;

	[SerializeField]
	private Vector2 m_frequencyShakeOnHead	= new Vector2(5f, 5f);

	[SerializeField]
	private Vector2 m_scaleShakeOnHead		= new Vector2(0.1f, 0.2f);

	[SerializeField]
	private GameObject[] m_honeyCombs		= null;

	[SerializeField]
	private ParticleSystem m_catchBeeFX		= null;

	#endregion
	#region private and protected fields
	Character m_character					= null;
	private AudioSource m_SoundHelmet		= null;

	private int m_beeCount					= 0;
	/// <summary>
	/// Part of m_beeCount, not added to it: catching a poison bee raises both counters, and
	/// shooting or releasing one lowers both.
	/// </summary>
	private int m_poisonBeeCount			= 0;
	[SerializeField]
	private int m_hiveLimit					= 5;

	/// <summary>
	/// The latest BeeDamage coroutine. It runs on the player's MonoBehaviour and is replaced on
	/// every cycle, so the unequip handler can stop the one that is running.
	/// </summary>
	private Coroutine m_damageRoutine		= null;

	/// <summary>
	/// Base shake amplitudes read from the shake object on Start. m_scaleShakeMore grows by 0.05
	/// for each bee caught and shrinks by 0.05 for each bee shot, and Update copies both values
	/// onto the axis that fits the hive's tilt.
	/// </summary>
	private float m_scaleShakeLess			= 0;
	private float m_scaleShakeMore			= 0;

	bool m_randomCount						= true;

	private bool m_throwing					= false;

	private const string c_beeString = "Bee";

	#endregion

	#region public properties

	public int BeeCount
	{
		get
		{
			return m_beeCount;
		}
		set
		{
			m_beeCount = value;
		}
	}

	public bool RandomCount
	{
		get
		{
			return m_randomCount;
		}
		set
		{
			m_randomCount = value;
		}
	}
	 
	#endregion

	#region Initialization method

	protected override void Start()
	{
		// Cached from the current player; the equip handlers registered below use them for the
		// helmet sound and the muffle transitions.
		m_SoundHelmet = Player.CurrentPlayer.Sounds.EquipmentSoundSource;
		m_character = Player.CurrentPlayer;

		m_scaleShakeLess = m_BeeShakeObject.m_scaleLess.x;
		m_scaleShakeMore = m_BeeShakeObject.m_scaleMore.y;

		base.Start();
		// A hit counts as a catch only while the item was thrown; a swing that touches a bee does
		// nothing here.
		ParentItem.ItemWeapon.OnDamagableHit += (x => 
		{ 
			if(ParentItem.ItemWeapon.WeaponWasThrown)
			{ 
				CatchBees(x); 
			}				
		});

		if(m_randomCount)
		{
			m_beeCount = UnityEngine.Random.Range((int)m_beeRange.x, (int)m_beeRange.y + 1);
		}

		// Checked after the random roll, so m_noBees always wins.
		if(m_noBees)
		{
			m_beeCount = 0;
		}

		if(m_beeCount > 0)
		{
			m_beeHiveAudio.Play();
			m_BeeShakeObject.Active = true;
		}

		// Both handlers subscribe to the helmet's destroy event, and the bees are released before
		// the combs are spawned.
		m_helmet.OnDestroyEvent += (() => { SpawnAllBees(); });
		m_helmet.OnDestroyEvent += (() => { SpawnCombs(); });

		OnEquipHandler += (() =>
		{
			// Started on the player rather than on this item, so the sting loop does not depend on
			// this object's active state; only the unequip handler stops it.
			m_damageRoutine = GameManager.Instance.Player.StartCoroutine(BeeDamage());
			m_character.Sounds.TransitionToMuffle();
			ShakeObjectActivate();
		});
		
		OnUnequipHandler += (() =>
		{
			DeactivateSound();
			m_character.Sounds.TransitionToStandard();
			if(m_damageRoutine != null)
			{ GameManager.Instance.Player.StopCoroutine(m_damageRoutine); }
		});
	}

	/// <summary>
	/// Re-enabling the object starts the hum and shake again when bees remain.
	/// </summary>
	private void OnEnable()
	{
		if(m_beeCount > 0)
		{
			m_beeHiveAudio.Play();
			m_BeeShakeObject.Active = true;
		}
	}

	private void Update()
	{
		// localEulerAngles.z lies in [0, 360), so the middle test only catches angles just above
		// zero. Near upright (above 275 or below 1) or upside down (160 to 200) the shake runs
		// along x; at any other tilt it runs along y. For example, z = 180 shakes horizontally and
		// z = 90 shakes vertically.
		if( m_hive.transform.localEulerAngles.z > 275f
			&& m_hive.transform.localEulerAngles.z < 360f ||
			m_hive.transform.localEulerAngles.z > -1f 
			&& m_hive.transform.localEulerAngles.z < 1f ||
			m_hive.transform.localEulerAngles.z > 160f 
			&& m_hive.transform.localEulerAngles.z < 200f
			)
		{
			m_BeeShakeObject.m_scaleLess = new Vector2(m_scaleShakeLess, 0);
			m_BeeShakeObject.m_scaleMore = new Vector2(m_scaleShakeMore, 0);
		}
		else
		{
			m_BeeShakeObject.m_scaleLess = new Vector2(0, m_scaleShakeLess);
			m_BeeShakeObject.m_scaleMore = new Vector2(0, m_scaleShakeMore);
		}
	}

	#endregion

	/// <summary>
	/// Delivers the bee to the hive and increases the bee count by one.
	/// </summary>
	/// <param name="damagable"></param>
	public void CatchBees(Damagable damagable)
	{	
		// Only objects tagged Bee are caught; other damagables are ignored.
		if(damagable.gameObject.CompareTag(c_beeString))
		{
			if(m_catchBeeFX != null)
			{
				m_catchBeeFX.Play();
			}

			// The first bee to enter an empty hive starts the hum and the shake.
			if(m_beeCount == 0)
			{
				m_beeHiveAudio.Play();
				m_BeeShakeObject.Active = true;
			}

			// When the hive is full, the catch effect and sound still play, but the bee stays
			// alive and is not counted.
			if(m_beeCount < m_hiveLimit)
			{
				if(damagable.gameObject.GetComponent<BeeHaviour>().PoisonBee)
				{
					m_poisonBeeCount++;
					m_beeCount++;
					m_scaleShakeMore += 0.05f;
				}

				else
				{
					m_beeCount++;
					m_scaleShakeMore += 0.05f;
				}
				// The caught bee is destroyed and lives on only as a count until it is shot or
				// released.
				Destroy(damagable.gameObject);
			}
		}
	}

	#region overridden methods of SpecialItem

	/// <summary>
	/// Looting empties the hive and stops the drop item from firing its event.
	/// </summary>
	protected override void Loot()
	{
		SpawnAllBees();
		m_dropItem.FireEvent = false;
	} 

	protected override void GetHit(PickupItem i)
	{
		ShootSingleBee();
		// Being hit fires one bee and switches the item's body to dynamic so that physics moves
		// it.
		ParentItem.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
	}

	protected override void Attack()
	{
		ShootSingleBee();
	}

	#endregion

	/// <summary>
	/// Spawns all bees that are currently in the hive.
	/// </summary>
	private void SpawnAllBees()
	{
		DebugX.Log($"spawning all bees", DebugX.Team.All);
		// Poison bees are spawned first with the poison animator, and the remaining m_beeCount -
		// m_poisonBeeCount are plain bees. For example, 5 bees with 2 poison gives 2 poison bees
		// and 3 plain ones.
		for(int i = 0; i < m_poisonBeeCount; i++)
		{
			BeeHaviour bee = Instantiate(m_beePrefab, transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
			bee.Initialize();
			// ReturnTarget points each released bee back at this hive.
			bee.ReturnTarget = transform;
			bee.GetComponent<Animator>().runtimeAnimatorController = m_beeAnimationController;
			bee.GetComponent<BeeHaviour>().PoisonBee = true;
		}

        for (int i = 0; i < m_beeCount - m_poisonBeeCount; i++)
		{
            BeeHaviour bee = Instantiate(m_beePrefab, transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            bee.Initialize();
            bee.ReturnTarget = transform;
        }
		// Both counters reset together, which keeps the poison count within the total.
		m_poisonBeeCount =  0;
		m_beeCount = 0;
		m_beeHiveAudio.Stop();
		m_BeeShakeObject.Active = false;
    }

	/// <summary>
	/// Shoots a single bee that the player is throwing.
	/// </summary>
	private void ShootSingleBee()
	{
		// Poison bees leave first; plain bees are only shot once no poison bees remain.
		if(m_poisonBeeCount > 0)
		{
			m_honeyDrops.Play();
			m_beeHiveAudio.PlayOneShot(m_shootBeeSound);
			BeeHaviour bee = Instantiate(m_beePrefab, transform.position + Vector3.up * m_shotHeightOffset, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);

			bee.Initialize();

			// The prefab's damage is stored before m_shootDamage replaces it, and the enemy layer
			// mask makes the shot bee hit enemies.
			m_defaultDamage = bee.DamageOnTouch.DamageCaused;
			bee.GetComponent<Animator>().runtimeAnimatorController = m_beeAnimationController;
			bee.GetComponent<BeeHaviour>().PoisonBee = true;
			bee.DamageOnTouch.DamageCaused = m_shootDamage;
			bee.BeeWasShot = true;
			bee.ReturnTarget = transform;
			bee.DamageOnTouch.TargetLayerMask = m_enemyLayer;
			bool viewRight = GameManager.Instance.Player.Stats.ViewDirection.x > 0;
			// The dash target is one unit toward the side the player faces, raised by the shot
			// height offset, and m_shootDistance is passed along with it.
			bee.SetDashTarget(transform.position + (viewRight ? Vector3.right : Vector3.left) + Vector3.up * m_shotHeightOffset, m_shootDistance);
			bee.DashAttack();
			bee.State = FlyingBehaviour.FlyingState.Dash;

			m_poisonBeeCount --;
			m_beeCount--;
			m_scaleShakeMore -= 0.05f;
			// The damage goes back to the stored value once this bee leaves the Dash state.
			StartCoroutine(WaitUntilDone(bee));
		}
		else if(m_beeCount > 0)
		{
			m_honeyDrops.Play();
			m_beeHiveAudio.PlayOneShot(m_shootBeeSound);
			BeeHaviour bee = Instantiate(m_beePrefab, transform.position + Vector3.up * m_shotHeightOffset, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);

			bee.Initialize();

			m_defaultDamage = bee.DamageOnTouch.DamageCaused;
			bee.DamageOnTouch.DamageCaused = m_shootDamage;
			bee.BeeWasShot = true;
			bee.ReturnTarget = transform;
			bee.DamageOnTouch.TargetLayerMask = m_enemyLayer;
			bool viewRight = GameManager.Instance.Player.Stats.ViewDirection.x > 0;
			bee.SetDashTarget(transform.position + (viewRight ? Vector3.right : Vector3.left) + Vector3.up * m_shotHeightOffset, m_shootDistance);
			bee.DashAttack();
			bee.State = FlyingBehaviour.FlyingState.Dash;

			m_beeCount--;
			m_scaleShakeMore -= 0.05f;
			StartCoroutine(WaitUntilDone(bee));
		}
		// This check also runs when the hive was already empty, so an attack with no bees still
		// plays honey drops and silences the hive.
		if(m_beeCount == 0)
		{
			m_honeyDrops.Play();
			m_beeHiveAudio.Stop();
			m_BeeShakeObject.Active = false;
		}
	}

	/// <summary>
	/// Waits until the dash has finished and resets the damage back to default.
	/// </summary>
	/// <param name="bee"></param>
	/// <returns></returns>
	private IEnumerator WaitUntilDone(BeeHaviour bee)
	{
		// Checked every frame until the bee's state moves off Dash.
		yield return new WaitUntil(() => !(bee.State == FlyingBehaviour.FlyingState.Dash));

		bee.DamageOnTouch.DamageCaused = m_defaultDamage;
	}

	/// <summary>
	/// Triggers the Helmet Indicator above the players head.
	/// </summary>
	private void ShakeObjectActivate()
	{
		if(m_beeCount > 0)
		{
			// With bees inside, the helmet is flagged Prio, the indicator above the player's head
			// shakes with the on-head frequency and scale, and the helmet sound plays; an empty
			// hive hides the indicator instead.
			m_character.Stats.CurrentHelmet.Prio = true;
			m_character.Components.UnequipHelmetIndicator.GetComponent<ShakeObject>().Frequency = m_frequencyShakeOnHead;
			m_character.Components.UnequipHelmetIndicator.GetComponent<ShakeObject>().Scale = m_scaleShakeOnHead;
			m_character.Components.UnequipHelmetIndicator.Active = true;
			m_SoundHelmet.clip = m_helmetSound;
			m_SoundHelmet.Play();
		}
		else
		{
			m_character.Components.UnequipHelmetIndicator.Active = false;
			m_character.Stats.CurrentHelmet.Prio = false;
		}
	}

	/// <summary>
	/// Deactivates the annoying sound when wearing the item.
	/// </summary>
	private void DeactivateSound()
	{
		if(m_SoundHelmet != null)
		{
			m_SoundHelmet.Stop();
		}
	}


	/// <summary>
	/// Makes a accumulative amount of damage to the player over time. The more bees inside the hive, the quicker the damage.
	/// </summary>
	/// <returns></returns>
	private IEnumerator BeeDamage()
	{
		// An empty hive ends the loop, which also keeps the division below from dividing by zero.
		if(m_beeCount <= 0)
			yield break;

		// For example, with m_damageInterval at 6 and 3 bees, the player is stung every 2 seconds.
		// The count is read again on each cycle, so catching or shooting bees changes the pace.
		yield return UtilityFunctions.Wait(m_damageInterval / m_beeCount);
		
		GameManager.Instance.Player.Actions.GetDamaged(1, 0.1f, DamageOnTouch.DamageTypes.TeethOnly, DamageOnTouch.DamageAnimationTypes.Normal, null , true);
		// Each sting starts a fresh coroutine and stores it, so m_damageRoutine always holds the
		// one that is currently waiting.
		m_damageRoutine = GameManager.Instance.Player.StartCoroutine(BeeDamage());
	}

	/// <summary>
	/// Spawns all available honeycombs.
	/// </summary>
	private void SpawnCombs()
	{
		// Expects at least three entries in m_honeyCombs; each one is spawned as a child of this
		// item.
		Instantiate(m_honeyCombs[0], transform);
		Instantiate(m_honeyCombs[1], transform);
		Instantiate(m_honeyCombs[2], transform);
	}
}
