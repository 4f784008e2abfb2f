/*
 * Runs a sleeping monster trap as a small state machine. Start scatters a random number of
 * honk-horn and snail pickups around its platform. Honks or pushes wake it, and trigger enter and
 * exit events keep lists of the characters, eatable items and any Evelius hunter within reach.
 * Each call to AnimationEnd moves it from Asleep or Awake to Attacking, then to Eating, and from
 * there to EndlessSleeping, Awake or an armor reaction, depending on what the bite caught. Damage
 * and poison lower its health until Die plays the death animation, and the following AnimationEnd
 * activates a corpse weapon that can be picked up. Potion statuses are kept in m_activeStati, so
 * poison resumes after the object is disabled and every status carries over to the corpse.
 */
using UnityEngine;
using LuckyTower.RoomGeneration;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.Combat;
using UnityEngine.Events;

namespace LuckyTower.Traps
{
	/// <summary>
	/// The class that controls the Sleeper trap.
	/// </summary>
	public class Sleeper : Trap, IHonkHandler, IDamageSource
	{
		#region Variables
		#region Serialized Variables
		/// <summary>
		/// Inclusive min (x) and max (y) number of honk horns spawned at Start. SpawnLoudItems adds
		/// 1 to y because the int overload of Random.Range excludes its upper bound.
		/// </summary>
		[Header("Balancing"), SerializeField, MinMaxSlider(0f, 10f)]
		private Vector2Int m_numberOfHonks;
		/// <summary>
		/// Scales the throw given to an armored player who is bitten: (facing x-scale, 1.2) times
		/// this value times the player's rigidbody mass. A 2 kg player facing right with 6 gets
		/// (12, 14.4).
		/// </summary>
		[SerializeField]
		private float m_knockbackMultiplier = 6f;
		/// <summary>
		/// Chance, rolled once at Start, that any snails spawn at all. With 0.3, a Random.Range(0,
		/// 1) draw below 0.3 spawns them.
		/// </summary>
		[SerializeField, Range(0f, 1f)]
		private float m_snailProbability;
		/// <summary>
		/// Inclusive snail count range, drawn only when the probability roll succeeds.
		/// </summary>
		[SerializeField, MinMaxSlider(0f, 10f)]
		private Vector2Int m_numberOfSnails;
		/// <summary>
		/// Half-width of the band around the platform's x position where horns and snails are
		/// placed. A value of 2 gives offsets between -2 and 2.
		/// </summary>
		[SerializeField]
		private float m_maxTrapItemDistance;
		/// <summary>
		/// Starting and maximum health. Init copies it into m_currentHealth and the Damagable,
		/// Sleep restores it, and Hurt divides by it to pick the damage sprite.
		/// </summary>
		[SerializeField]
		private int m_sleeperHealth;

		[Header("Components")]
		[SerializeField]
		private GameObject m_sleeperPlatform;
		[SerializeField]
		private Animator m_animator;
		[SerializeField]
		private Damagable m_damagable;
		[SerializeField]
		private Enemy m_sleeperEnemy;
		[SerializeField]
		private AudioSource m_audioSource;
		/// <summary>
		/// Init falls back to a component on this object when the field is left empty.
		/// </summary>
		[SerializeField]
		private ActivateGameObjects m_activateOnDeath;
		/// <summary>
		/// Item types the sleeper swallows. Init copies their ItemIDs into m_eatableIDList, so
		/// trigger checks compare IDs, not instances.
		/// </summary>
		[SerializeField]
		private PickupItem[] m_eatableItems;
		/// <summary>
		/// Point where the impact effect plays every time the Damagable reports damage.
		/// </summary>
		public Transform ImpactFxTarget; 
		
		/// <summary>
		/// Sprite put on the corpse the first time it is picked up.
		/// </summary>
		[SerializeField]
		private Sprite m_corpseSprite;
		/// <summary>
		/// Anchor for the eat effect played whenever a character is swallowed.
		/// </summary>
		[SerializeField]
		private GameObject mouthPosition;

		/// <summary>
		/// State names passed straight to Animator.Play, so each must match a state in m_animator's
		/// controller.
		/// </summary>
		[Header("Animation Names"), SerializeField]
		private string m_sleepAnimation;
		[SerializeField]
		private string m_idleAnimation;
		[SerializeField]
		private string m_attackAnimation;
		[SerializeField]
		private string m_surpriseAttackAnimation;
		[SerializeField]
		private string m_eatAnimation;
		[SerializeField]
		private string m_endlessSleepAnimation;
		[SerializeField]
		private string m_deathAnimation;
		[SerializeField]
		private string m_hurtAnimation;
		[SerializeField]
		private string m_standupAnimation;
		[SerializeField]
		private string m_armorReactionAnimation;

		[Header("Sound"), SerializeField]
		private AudioClip m_startSleepSound;
		[SerializeField]
		private AudioClip m_endlessSleepSound;
		[SerializeField]
		private AudioClip m_damagedSound;
		[SerializeField]
		private AudioClip m_attackSound;
		[SerializeField]
		private AudioClip m_awakenSound;
		[SerializeField]
		private AudioClip m_eatSound;
		[SerializeField]
		private AudioClip m_dieSound;
		[SerializeField]
		private AudioClip m_caughtNothingSound;

		/// <summary>
		/// Weapon enabled by SpawnCorpse after the death animation. It receives this object's
		/// material, damage state and active statuses.
		/// </summary>
		[Header("Death Enable Objects"), SerializeField]
		private Weapon m_corpse;
		/// <summary>
		/// Its parent becomes the new parent of the corpse and the stool, and it is hidden on the
		/// first corpse pickup.
		/// </summary>
		[SerializeField]
		private Transform m_rigidbody;
		/// <summary>
		/// Reparented and shown once the sleeper leaves, either on the first corpse pickup or after
		/// a Transform potion.
		/// </summary>
		[SerializeField]
		private Transform m_stool;

		/// <summary>
		/// Its ItemID is looked up in the item library and spawned in the sleeper's place by the
		/// Transform potion.
		/// </summary>
		[Header("Potion Stuff"), SerializeField]
		private PickupItem m_transformToObject;

		/// <summary>
		/// Their TrapMovementModifier is 1.25 while the sleeper is awake and 1 while it sleeps
		/// endlessly. All are deactivated on death.
		/// </summary>
		[Header("Waypoints/Pathfinding"), SerializeField]
		private Waypoint[] m_waypoints;
		#endregion

		/// <summary>
		/// Seconds between the bite on the armor and its broken pieces being thrown up by
		/// SpawnDestroyedArmor.
		/// </summary>
		private float m_destroyedArmorThrowUpDelay = 0.89f;
		private Vector3 m_destroyedArmorThrowUpOffset = new Vector3(0.0f, 1.4f, 0.0f);
		private Vector3 m_destroyedArmorThrowUpForce =  new Vector3(0.0f, 100.0f, 0.0f);

		/// <summary>
		/// Drives AnimationEnd. It starts as Asleep only if the trap was neither dismantled nor has
		/// eaten a companion, and Activate wakes it only from Asleep.
		/// </summary>
		private SleeperStates m_currentState;
		/// <summary>
		/// Statuses added by potions, each stored once. Poisoned in this list makes OnEnable resume
		/// the countdown, and the whole list is copied onto the corpse.
		/// </summary>
		private List<Status> m_activeStati = new List<Status>();
		/// <summary>
		/// Characters inside the bite trigger, excluding a protected hidden player. Eat empties it
		/// and refills it only with the armored players it spared.
		/// </summary>
		private List<Character> m_nearbyCharacters = new List<Character>();
		/// <summary>
		/// Armored players who lost their armor in the current bite. Eat puts them back into
		/// m_nearbyCharacters after the others are eaten, so they remain targets.
		/// </summary>
		private List<Character> m_removedCharacters = new List<Character>();
		/// <summary>
		/// Eatable items inside the trigger, all destroyed by the next bite.
		/// </summary>
		private List<PickupItem> m_nearbyItems = new List<PickupItem>();
		private int[] m_eatableIDList;
		/// <summary>
		/// Set either by a player carrying the Evelius weapon or by a collider tagged
		/// EveliusHunter. A bite hurts and hides the hunter, and Sleep then lets it kill the
		/// sleeper.
		/// </summary>
		private EveliusHunter m_hunterInRange;
		/// <summary>
		/// True while an unprotected player is in the trigger. Decides between Attack and Idle
		/// after most states.
		/// </summary>
		private bool m_playerInAttackRange;
		/// <summary>
		/// Set by Eat when a target or the hunter was swallowed. AnimationEnd and OnDisable then
		/// choose endless sleep instead of idle.
		/// </summary>
		private bool m_caughtSomething;
		/// <summary>
		/// Set when a bite only hit armor. AnimationEnd then plays the armor reaction once, and the
		/// reaction clears it.
		/// </summary>
		private bool m_caughtArmor;
		/// <summary>
		/// Set when armor was bitten, or the player hid or left during an attack. Eat then plays
		/// the near-miss one-liner when the player was not eaten.
		/// </summary>
		private bool m_almostCaught;
		/// <summary>
		/// Health tracked by the sleeper itself and checked by Hurt, separate from the Damagable's
		/// own Health.
		/// </summary>
		private int m_currentHealth;
		private int m_numHonks;
		private int m_numSnails;

		#region Effects
		public GameObject drunkParticles;
        /// <summary>
        /// Time.time when the object was disabled. OnEnable subtracts the time since then from the
        /// remaining poison.
        /// </summary>
        private float m_leaveTime;
        /// <summary>
        /// Full poison length in seconds. It is the countdown's start value and the length passed
        /// to the color replacer's poison progress.
        /// </summary>
        private float m_totalPoisonDuration = 60f;
		#endregion

		/// <summary>
		/// Set by Dismantle so OnEnable replays Die when the object returns. It also stops Init
		/// from resetting the state to Asleep.
		/// </summary>
		private bool m_dismantled;
        /// <summary>
        /// Set after a companion is eaten through KillCompanion, so OnEnable returns the sleeper to
        /// endless sleep.
        /// </summary>
        private bool m_killedCompanion;
        private float dmgTextureLength;
        /// <summary>
        /// Index into the damage sprite arrays: 0 near full health and rising as health falls,
        /// forced to 6 by Die. Also written to the corpse material.
        /// </summary>
        public float m_damageState;
        /// <summary>
        /// Whether the character being eaten was following the player. Decides whether it is
        /// removed from the player group first.
        /// </summary>
        private bool m_followInPlayerGroup;
        private ReplaceColor m_colorReplacer;
        /// <summary>
        /// Handle of the poison countdown. While it is non-null, Sleep restarts poison after
        /// stopping all coroutines.
        /// </summary>
        private Coroutine m_poisonTimer;
        /// <summary>
        /// Seconds of poison left. PoisonTime calls Die when it reaches zero.
        /// </summary>
        private float m_curretPoisonDuration;
        #endregion

        #region Properties
        //IDamageSource:
        public GameObject GameObject => gameObject;
        /// <summary>
        /// Identifies damage from this trap. Eaten characters get this object as their
        /// LastDamageSource.
        /// </summary>
        public IDamageSource.DamageInstigators DamageInstigator => IDamageSource.DamageInstigators.Sleeper; 
        /// <summary>
        /// No character deals this damage, so the value is null.
        /// </summary>
        public Character DamagingCharacter => null;

        /// <summary>
        /// Fixed types: the setters discard any assigned value, so the reported type never changes.
        /// </summary>
        public DamageOnTouch.DamageTypes DamageType
        {
            get => DamageOnTouch.DamageTypes.TwoHitDrop; 
            set { }
        }

        public DamageOnTouch.DamageAnimationTypes DamageAnimationType
        {
            get => DamageOnTouch.DamageAnimationTypes.Destruction;
            set { }
        }

        public int NumberOfHitTargets { get; set; }
        #endregion
        
        #region MonoBehaviour
        /// <summary>
        /// Start runs once per object, so the loud items are spawned and the Damagable listeners
        /// registered only once.
        /// </summary>
        private void Start()
		{
			SpawnLoudItems();
			Init();
		}

		/// <summary>
		/// Init values.
		/// </summary>
		private void Init()
		{
			// Keeps the animator's current state when the object is disabled, so the same pose
			// resumes when it is enabled again.
			m_animator.keepAnimatorStateOnDisable = true;
			// A dismantled or companion-eating sleeper keeps its outcome. Otherwise it starts
			// asleep.
			if (!m_dismantled && !m_killedCompanion)
			{
				m_currentState = SleeperStates.Asleep;
				WalkNow=true;
			}
			m_colorReplacer = GetComponent<ReplaceColor>();
			m_currentHealth = m_sleeperHealth;
			m_damagable.Health = m_sleeperHealth;
			// Damage and pushes from the Damagable go to GetDamaged and GetPushed. OnDestroy and
			// Dismantle remove these listeners.
			m_damagable.DamageEvent.AddListener(GetDamaged);
			m_damagable.PushedEvent.AddListener(GetPushed);
			if (!m_activateOnDeath)
			{
				m_activateOnDeath = GetComponent<ActivateGameObjects>();
			}
			// Caches the IDs so the trigger callbacks can test eatability with Contains.
			m_eatableIDList = new int[m_eatableItems.Length];
			for(int i = 0; i < m_eatableItems.Length; i++)
			{
				m_eatableIDList[i] = m_eatableItems[i].ItemID;
			}
        }

		private void OnEnable()
		{
			// Disabling the object stopped its coroutines. Time spent away is deducted, so poison
			// keeps counting down while inactive: 40 s left and 15 s away leaves 25 s.
			if(m_activeStati.Contains(Status.Poisoned))
			{
				m_curretPoisonDuration -= Time.time - m_leaveTime;
				m_poisonTimer = StartCoroutine(PoisonTime());
				m_colorReplacer.PoisonRoutine = StartCoroutine(m_colorReplacer.PoisonProgressNew(m_totalPoisonDuration));
				m_colorReplacer.UpdatePoisonRoutine(m_curretPoisonDuration);
            }
			// Replays death or endless sleep so the visuals match the stored outcome.
			if(m_dismantled)
			{
				Die();
			}
			if(m_killedCompanion)
			{
				Sleep();
			}
		}

		private void OnDisable()
		{
			// A bite still in Eating is resolved the way AnimationEnd would, except that an
			// armor-only bite becomes plain Idle.
			if (m_currentState == SleeperStates.Eating)
			{
				if(m_caughtSomething)
				{
					Sleep();
				}
				else
				{
					Idle();
				}
            }
			// Stored for the poison catch-up in OnEnable.
			m_leaveTime = Time.time;
		}

		private void OnDestroy()
		{
			m_damagable.DamageEvent.RemoveListener(GetDamaged);
			m_damagable.PushedEvent.RemoveListener(GetPushed);
		}
		#endregion

		/// <summary>
		/// Spawns snails and honk horns
		/// </summary>
		private void SpawnLoudItems()
		{
			// The int Random.Range excludes the max, hence the +1: a range of (2, 4) spawns 2, 3
			// or 4 horns.
			m_numHonks = UnityEngine.Random.Range(m_numberOfHonks.x, m_numberOfHonks.y + 1);
			for (int i = 0; i < m_numHonks; i++)
			{
				float offset = UnityEngine.Random.Range(-m_maxTrapItemDistance, m_maxTrapItemDistance);
				// Looks up the prefab by name in the item library and makes a new copy for each
				// horn.
				PickupItem honkHorn = Instantiate(GameManager.Instance.ItemLibrary.GetItem("HonkHorn"));
				// Placed slightly above the platform at z 0.
				honkHorn.transform.position = new Vector3(m_sleeperPlatform.transform.position.x + offset, m_sleeperPlatform.transform.position.y + 0.05f, 0);

				// Parented to the platform's room when it has one. Otherwise the item stays at the
				// scene root, where Instantiate put it.
				Room currentRoom = m_sleeperPlatform.GetComponent<LevelElement>().Room;

				if (currentRoom != null)
				{
					honkHorn.transform.parent = currentRoom.transform;
				}
			}

			// One roll decides whether any snails appear. Only after it succeeds is their count
			// drawn.
			if (UnityEngine.Random.Range(0.0f, 1.0f) < m_snailProbability)
			{
				m_numSnails = UnityEngine.Random.Range(m_numberOfSnails.x, m_numberOfSnails.y + 1);
				for (int i = 0; i < m_numSnails; i++)
				{
					float offset = UnityEngine.Random.Range(-m_maxTrapItemDistance, m_maxTrapItemDistance);
					PickupItem snail = Instantiate(GameManager.Instance.ItemLibrary.GetItem("Snail"));
					snail.transform.position = new Vector3(m_sleeperPlatform.transform.position.x+offset, m_sleeperPlatform.transform.position.y + 0.05f, 0);

					Room currentRoom = m_sleeperPlatform.GetComponent<LevelElement>().Room;

					if (currentRoom != null)
					{
						snail.transform.parent = currentRoom.transform;
					}
				}
			}
		}

		#region IHonkHandler
		/// <summary>
		/// Any honk reaches Activate, and the honk position is ignored.
		/// </summary>
		public void HonkReaction(Vector3 pos)
		{
			Activate();
		}
		#endregion
		#region Base Class Functions
		public override void Activate()
		{
			// Only a sleeper in the Asleep state reacts. Awake, dead and endlessly sleeping
			// sleepers ignore activation.
			if (m_currentState != SleeperStates.Asleep)
				return;

			WakeUp();
		}

		public override void Dismantle()
		{
			// UpdateStateManually runs AnimationEnd at once, which spawns the corpse before the
			// listeners are removed and Die plays the death animation. m_dismantled lets OnEnable
			// repeat Die.
			UpdateStateManually(SleeperStates.Dead);
			m_damagable.DamageEvent.RemoveListener(GetDamaged);
			m_damagable.PushedEvent.RemoveListener(GetPushed);
			Die();
			m_dismantled = true;
        }
        #endregion


        /// <summary>
        /// Kills a given companion
        /// </summary>
        /// <param name="_character"></param>
        public override void KillCompanion(Character _character, LevelElement _deathElement)
        {
			// After the base handling, the sleeper falls into endless sleep and the companion
			// object is destroyed. The flag makes OnEnable restore the sleep.
			base.KillCompanion(_character, _deathElement);
			Sleep();
			Destroy(_character.gameObject);
			m_killedCompanion = true;
        }

        #region Animation
        public void UpdateStateManually(SleeperStates state)
		{
			// Forces a state and resolves it at once, as if its animation had ended. For example,
			// Dead spawns the corpse immediately.
			m_currentState = state;
			AnimationEnd();
		}

		/// <summary>
		/// Decides what to do after the current animation.
		/// </summary>
		public void AnimationEnd()
		{
			// Asleep, Awake and EndlessSleeping all lead to Attack if a player is in reach, else
			// to Idle. Attacking always continues into Eat, and Dead spawns the corpse.
			switch(m_currentState)
			{
				case SleeperStates.Asleep:
					if (m_playerInAttackRange)
					{
						Attack();
					}
					else
					{
						Idle();
					}
					break;
				case SleeperStates.Awake:
					if (m_playerInAttackRange)
					{
						Attack();
					}
					else
					{
						Idle();
					}
					break;
				case SleeperStates.Dead:
					SpawnCorpse();
					break;
				case SleeperStates.Attacking:
					Eat();
					break;
				case SleeperStates.Eating:
					// Priority order: a swallowed target means endless sleep, an armor-only bite
					// means the armor reaction, and otherwise the sleeper goes back to idle.
					if (m_caughtSomething)
					{
						Sleep();
					}
					else if(m_caughtArmor)
					{
						ReactToEatenArmor();
					}
					else
					{
						Idle();
					}
					break;
				case SleeperStates.EndlessSleeping:
					if (m_playerInAttackRange)
					{
						Attack();
					}
					else
					{
						Idle();
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Pulls nearby characters towards the sleeper.
		/// </summary>
		public void PullNearbyCharacters()
        {
			if (m_nearbyCharacters.Count > 0)
            {
				// The warning plays when any player is among the targets and the current player
				// has no armor. The pull itself moves targets only while the state stays
				// Attacking.
				if (m_nearbyCharacters.Any(character => character.Stats.CharacterType == CharacterTypes.Player) && !Player.CurrentPlayer.Stats.HasArmor)
                {
					Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("sleeper_certaindeath", -1, true, null, false, false);
                }
            }
			StartCoroutine(PullNearbyCharactersAction());
		}

		/// <summary>
		/// Activates, when the sleeper gets pushed.
		/// </summary>
		public void GetPushed()
		{
			// A push during an attack with the player in reach goes to SurpriseAttack. Any other
			// push on a living sleeper wakes it, even from endless sleep.
			if (m_currentState == SleeperStates.Attacking && m_playerInAttackRange)
			{
				SurpriseAttack();
			}
            else if (m_currentState != SleeperStates.Dead)
			{
				WakeUp();
			}
		}

		/// <summary>
		/// Activates, when the sleeper gets damaged.
		/// </summary>
		public void GetDamaged()
		{
			// The event carries no argument, so the amount is read from what the Damagable
			// recorded last.
			GetDamaged(m_damagable.LastDamageAmount);
			FXManager.Instance.ItemImpactFX.PlaySleeperImpactFXAt(ImpactFxTarget);
		}
		
		/// <summary>
		/// Activates, when the sleeper gets damaged.
		/// </summary>
		/// <param name="damage">The damage amount.</param>
		public void GetDamaged(int damage)
		{
            // Hits after death are ignored, so the death sequence cannot restart from damage.
            if (m_currentState != SleeperStates.Dead)
            {
                Hurt(damage);
            }
		}

		/// <summary>
		/// Stuff to do, when the sleeper dies.
		/// </summary>
		public void Die()
		{
			// With the state set to Dead, later pushes and damage do nothing. StopAllCoroutines
			// also ends any poison countdown or pull in progress.
			m_currentState = SleeperStates.Dead;
			StopAllCoroutines();
			m_animator.Play(m_deathAnimation);
			Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("sleeper_beat", -1, false, null, false, false);
			// Marks the trap as cleared and switches its waypoints off.
			Cleared = true;
			foreach (Waypoint wp in m_waypoints)
			{
				wp.gameObject.SetActive(false);
			}
			// Death always shows damage sprite 6, whatever health remains.
			m_damageState = 6f;
			ReplaceColor replacer = GetComponent<ReplaceColor>();
			foreach (SpriteRenderer sr in replacer.DamageTexture)
			{
				sr.sprite = (replacer.DamageSprites[(int)m_damageState]);
			}
		}

		/// <summary>
		/// Transition from sleep to awake state.
		/// </summary>
		private void WakeUp()
		{
			m_currentState = SleeperStates.Awake;
			// Idle decides immediately between attacking and idling.
			Idle();
		}

		/// <summary>
		/// Transition to idle state.
		/// </summary>
		private void StandUp()
		{
			StopAllCoroutines();
			m_animator.Play(m_standupAnimation);
		}

		/// <summary>
		/// Transition to attack state.
		/// </summary>
		private void Attack()
		{
			//only for monster player
            if (Player.CurrentPlayer.CharacterName == LocaDatabase.Characters.Monster)
            {
				// When the current player is the Monster character, the sleeper never bites: it
				// stays awake, speeds up its waypoints and idles.
				m_currentState = SleeperStates.Awake;

				foreach (Waypoint waypoint in m_waypoints)
				{
					waypoint.TrapMovementModifier = 1.25f;
				}
				m_animator.Play(m_idleAnimation);
				return;

            }
            
			// WalkNow is cleared for the bite and set again at the end of Eat. AnimationEnd then
			// continues Attacking into Eat.
			WalkNow = false;
			m_currentState = SleeperStates.Attacking;
			m_animator.Play(m_attackAnimation);
		}

		/// <summary>
		/// Attacks a hidden character.
		/// </summary>
		private void SurpriseAttack()
		{

		}

		/// <summary>
		/// Transition to eat state.
		/// </summary>
		private void Eat()
		{
			// Resolves the whole bite in one call while the eat animation starts. The order is
			// armor, bookkeeping, evasion or death for each target, items, hunter, then restoring
			// spared players.
			m_currentState = SleeperStates.Eating;
			m_animator.Play(m_eatAnimation);
			int numInteractions = 0;
			// A lone armored player loses the armor instead of their life: they are thrown back,
			// the armor is dropped and destroyed, its pieces spawn later, and the player moves to
			// m_removedCharacters.
			if (m_nearbyCharacters.Count == 1 && m_nearbyCharacters[0].Stats.CharacterType == CharacterTypes.Player && m_nearbyCharacters[0].Stats.HasArmor)
			{
				m_almostCaught = true;
				// Example of the force: x-scale -1, multiplier 6 and mass 1 give (-6, 7.2).
				m_nearbyCharacters[0].Actions.AddForce(new Vector2(m_nearbyCharacters[0].transform.localScale.x, 1.2f) * m_knockbackMultiplier * m_nearbyCharacters[0].Components.Rigidbody.mass);
				m_nearbyCharacters[0].Actions.UnequipArmor();
				// The armor that was just unequipped is read back through LastDroppedItem, so
				// UnequipArmor must set it first.
				GameObject armor = m_nearbyCharacters[0].Stats.LastDroppedItem.gameObject;
				// The coroutine reads the armor's components before its first wait. Destroy takes
				// effect only at the end of the frame, so those components are still there.
				StartCoroutine(SpawnDestroyedArmor(armor, m_destroyedArmorThrowUpDelay));
				Destroy(armor);
				numInteractions++;
				CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeUltraCrazyDamage, 0f, 0f, 0f, gameObject);
				m_caughtArmor = true;
				m_removedCharacters.Add(m_nearbyCharacters[0]);
				m_nearbyCharacters.Clear();

			}
			else if (m_nearbyCharacters.Count == 0)
			{
				Debug.Log($"caught nothing with {m_nearbyCharacters.Count} characters and Evelius {m_hunterInRange != null} close");
            }
            else
            {
				// With several targets, every armored player is stripped the same way. Removal
				// waits until after the foreach, and only the last index found is removed.
				int playerIndex = -1;
                foreach (var character in m_nearbyCharacters)
                {
                    if (character.Stats.CharacterType == CharacterTypes.Player && character.Stats.HasArmor)
                        {
							m_almostCaught = true;
							character.Actions.AddForce(new Vector2(character.transform.localScale.x, 1.2f) * m_knockbackMultiplier * character.Components.Rigidbody.mass);
							character.Actions.UnequipArmor();
							GameObject armor = character.Stats.LastDroppedItem.gameObject;
							StartCoroutine(SpawnDestroyedArmor(armor, m_destroyedArmorThrowUpDelay));
							Destroy(armor);
							numInteractions++;
							CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeUltraCrazyDamage, 0f, 0f, 0f, gameObject);
							m_caughtArmor = true;
							playerIndex = m_nearbyCharacters.IndexOf(character);
							m_removedCharacters.Add(character);
						}
                }
                if (playerIndex != -1)
                {
					m_nearbyCharacters.RemoveAt(playerIndex);
				}
			}
			
            #region YummyPart
            // Any remaining target or a hunter counts as a catch, which leads to endless sleep
            // after the animation.
            if (m_nearbyCharacters.Count > 0 || m_hunterInRange != null)
            {
				m_caughtSomething = true;
			}
            else
            {
				m_caughtSomething = false;
            }
			// Moves the player to index 0 so the reverse loop below reaches the player last.
			if (m_nearbyCharacters.Contains(Player.CurrentPlayer))
            {
				FXManager.Instance.ItemImpactFX.PlaySleeperEatFX(mouthPosition);
				if (Player.CurrentPlayer.Components.SpeedLinesInstance != null)
                {
					Destroy(Player.CurrentPlayer.Components.SpeedLinesInstance);

				}
				m_nearbyCharacters.Remove(Player.CurrentPlayer);
				m_nearbyCharacters.Insert(0, Player.CurrentPlayer);
			}
            else if (m_almostCaught)
            {
				Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("sleeper_almostkilled", -1, false, null, false, false);
            }

            // Walks a copy from the back, so removing companions that evade never shifts the
            // indexes still to be visited.
            List<Character> copy = new List<Character>(m_nearbyCharacters);
            for (int i = copy.Count - 1; i > -1; i--)
            {
                // A living companion that is not drunk jumps clear and survives. If that empties
                // the copy, the bite counts as a miss.
                if (!copy[i].Stats.Dead && copy[i].Stats.CharacterType == CharacterTypes.Companion && !(copy[i].StatusEffects.CurrentStatus.Contains(Status.Drunk)))
                {
                    DebugX.Log(copy[i].Stats.CharacterName + " evaded sleeper");
                    copy[i].Actions.Jump();
                    copy.RemoveAt(i);
                    if (copy.Count == 0)
                    {
                        m_caughtSomething = false;
                    }
                }
                else
                {
                    DebugX.Log(copy[i].Stats.CharacterName + " DID NOT evade sleeper");
                    if ((copy.Count - 1) > i)
                    {
                        Debug.LogError("the characters changed while the sleeper was eating");
                        if (copy[copy.Count-1].Stats.CharacterType != CharacterTypes.Player)
                        {
                            copy[copy.Count - 1].Stats.Health = 0;
                            if(copy[copy.Count - 1].Stats.CharacterType == CharacterTypes.Companion && Player.CurrentPlayer.Stats.GetFollowingCompanions().Contains(copy[copy.Count - 1]))
                            {
                                Player.CurrentPlayer.Stats.RemoveNPCFromPlayerGroup(copy[copy.Count - 1]);
                            }
                            Destroy(copy[copy.Count - 1].gameObject);
                        }
                    }
                    numInteractions++;

                    // Read before the character is killed, while its group membership can still be
                    // checked.
                    m_followInPlayerGroup = Player.CurrentPlayer.Stats.GetFollowingCompanions().Contains(copy[i]);

					// Credits this trap as the killer before health is set to zero.
					copy[i].Stats.LastDamageSource = this;
                    copy[i].Stats.Health = 0;
                    if (copy[i].Stats.CharacterType == CharacterTypes.Player)
                    {
                        // With respawning on, the player's animator is duplicated with the
                        // Destruction animation type before the original animator object is
                        // hidden. The player object itself is never destroyed here.
                        if (GameManager.Instance.RespawnSettings.Respawn)
                        {
                            copy[i].Components.Animator.Duplicate(DamageOnTouch.DamageAnimationTypes.Destruction);
                        }
                        copy[i].Components.Animator.gameObject.SetActive(false);

                        FXManager.Instance.ItemImpactFX.PlaySleeperEatFX(mouthPosition);
                        if (Player.CurrentPlayer != null && Player.CurrentPlayer.Components.SpeedLinesInstance != null)
                        {
                            Destroy(Player.CurrentPlayer.Components.SpeedLinesInstance);
                        }
                    }
                    else if (copy[i].Stats.CharacterType == CharacterTypes.Companion && m_followInPlayerGroup)
                    {
                        Player.CurrentPlayer.Stats.RemoveNPCFromPlayerGroup(copy[i]);
                        FXManager.Instance.ItemImpactFX.PlaySleeperEatFX(mouthPosition);
                        if (copy[i].Components.SpeedLinesInstance != null)
                        {
                            Destroy(copy[i].Components.SpeedLinesInstance);
                        }
                        Destroy(copy[i].gameObject);
                    }
                    else
                    {
                        FXManager.Instance.ItemImpactFX.PlaySleeperEatFX(mouthPosition);
                        if (copy[i].Components.SpeedLinesInstance != null)
                        {
                            Destroy(copy[i].Components.SpeedLinesInstance);
                        }
                        Destroy(copy[i].gameObject);
                    }
                }
            }
            // Every eatable item in reach is destroyed and counted as an interaction.
            for(int i=0; i<m_nearbyItems.Count; i++)
            {
				Destroy(m_nearbyItems[i].gameObject);
				numInteractions++;
			}
			if(m_hunterInRange != null)
            {
				// The hunter loses 5 health but is never brought to zero here: 12 becomes 7, 5 or
				// 4 become 1, and 0 stays 0. It is then taken from a player holding it and hidden.
				if (m_hunterInRange.Actions.Health > 5)
				{
					m_hunterInRange.Actions.Health -= 5;
				}
				else if (m_hunterInRange.Actions.Health > 0)
				{
					m_hunterInRange.Actions.Health = 1;
				}
				if (Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.Evelius)
				{
					Player.CurrentPlayer.Actions.EquipWeapon(null, false);
				}
				m_hunterInRange.Actions.DeactivateAndHide();
			}
            #endregion
            // Spared armored players return to the target list, so they stay in reach for the next
            // attack without entering the trigger again.
            m_nearbyCharacters.Clear();
			m_nearbyCharacters.AddRange(m_removedCharacters);
			m_removedCharacters.Clear();
			// Reports how many armor hits, kills and items this bite produced.
			AchievementManager.Instance.TrackSleeper(numInteractions);
			WalkNow=true;
		}

		/// <summary>
		/// Transition to the sleep state.
		/// </summary>
		private void Sleep()
		{
			// StopAllCoroutines also ends the poison countdown, so poison is restarted below if
			// its handle is set.
			StopAllCoroutines();
			// A hunter that is still alive gets its delayed kill of the sleeper.
			if (m_hunterInRange != null && m_hunterInRange.Actions.Health > 0)
            {
				StartCoroutine(EveliusKillsSleeper());
			}
			if (m_poisonTimer != null)
            {
                m_poisonTimer = StartCoroutine(PoisonTime());
                m_colorReplacer.PoisonRoutine = StartCoroutine(m_colorReplacer.PoisonProgressNew(m_totalPoisonDuration));
                m_colorReplacer.UpdatePoisonRoutine(m_curretPoisonDuration);
            }
			m_currentState = SleeperStates.EndlessSleeping;
			m_animator.Play(m_endlessSleepAnimation);
			// Health returns to full, and the waypoints drop back to normal speed during endless
			// sleep.
			m_currentHealth = m_sleeperHealth;
			Cleared = true;
			foreach (Waypoint waypoint in m_waypoints)
			{
				waypoint.TrapMovementModifier = 1f;
			}
		}

		/// <summary>
		/// Transition to idle/awake state.
		/// </summary>
		private void Idle()
		{
			// Keeps the waypoints at 1.25 while awake, and attacks at once if a player is in
			// reach.
			m_currentState = SleeperStates.Awake;
			foreach (Waypoint waypoint in m_waypoints)
			{
				waypoint.TrapMovementModifier = 1.25f;
			}
			if (m_playerInAttackRange)
			{
				Attack();
			}
			else
			{
				m_animator.Play(m_idleAnimation);
			}
		}

		/// <summary>
		/// Used, when the sleeper bit on armor.
		/// </summary>
		private void ReactToEatenArmor()
		{
			// Cleared first so the next time Eating ends, the reaction is not repeated.
			m_caughtArmor = false;
			m_currentState = SleeperStates.Awake;
			foreach (Waypoint waypoint in m_waypoints)
			{
				waypoint.TrapMovementModifier = 1.25f;
			}
			if (m_playerInAttackRange)
			{
				Attack();
			}
			else
			{
				m_animator.Play(m_armorReactionAnimation);
			}
		}

		/// <summary>
		/// Transition to hurt state.
		/// </summary>
		/// <param name="damage">Damage amount.</param>
		private void Hurt(int damage)
		{
			// Lethal damage calls Die without lowering m_currentHealth: 3 health and 5 damage go
			// straight to death.
			if (m_currentHealth - damage <= 0)
			{
				Die();
				return;
			}
			else
			{
				// The hurt animation is skipped during an attack on a player in reach, so the bite
				// plays on.
				if (m_currentState != SleeperStates.Attacking || !m_playerInAttackRange)
				{
					m_animator.Play(m_hurtAnimation);
				}
				m_currentHealth-=damage;
			}
			ReplaceColor replacer = GetComponent<ReplaceColor>();
			dmgTextureLength = replacer.mStandard.GetFloat("DamageTextureLength");
			float newMaxHp = m_sleeperHealth;
			// With max 10, current 4 and a texture length of 6, the index is round(2.4) = 2 and
			// the state is 6 - 2 - 1 = 3. At full health the result is -1, clamped to 0.
			int damageIndex = Mathf.RoundToInt(m_currentHealth / newMaxHp * dmgTextureLength);
			m_damageState = Mathf.Max(0f, dmgTextureLength - damageIndex - 1);
			List<Renderer> bodySprites = replacer.BodyRenderers;
			// The global blood setting decides which sprite set is used.
			if (GameManager.Instance.Blood)
			{
				foreach (SpriteRenderer sr in replacer.DamageTexture)
				{
					sr.sprite = (replacer.DamageTextureBlood[(int)m_damageState]);
				}
			}
			else
			{
				foreach (SpriteRenderer sr in replacer.DamageTexture)
				{
					sr.sprite = replacer.DamageSprites[(int)m_damageState];
				}
			}
		}

		/// <summary>
		/// Spawns the corpse, if the sleeper is dead.
		/// </summary>
		private void SpawnCorpse()
		{
			// Enables the corpse. The pickup handler below runs on the first pickup: it swaps in
			// the corpse sprite, hides the body, shows the stool and disables the sleeper.
			m_corpse.gameObject.SetActive(true);

			// Declared before it is assigned, so the lambda can refer to itself and unsubscribe on
			// its first run.
			Action<Character> OnFirstPickup = null;
			OnFirstPickup = c =>
			{
				m_rigidbody.gameObject.SetActive(false);
				m_corpse.GetComponentInChildren<SpriteRenderer>().sprite = m_corpseSprite;
				m_corpse.GetComponentInChildren<SpriteRenderer>().enabled = true;
				m_stool.SetParent(m_rigidbody.parent);
				m_stool.gameObject.SetActive(true);
				gameObject.SetActive(false);
				m_corpse.GetComponent<PickupItem>().EnableItemPush = true;
				m_corpse.GetComponent<PickupItem>().OnPickupEvent -= OnFirstPickup;
			};
			m_corpse.GetComponent<PickupItem>().OnPickupEvent += OnFirstPickup;

			// Every active potion status carries over to the corpse weapon.
			foreach (Status stat in m_activeStati)
            {
				m_corpse.AddEffect(stat, 0);
            }

			// Placed next to the body rigidbody, so the corpse remains when the sleeper object is
			// deactivated.
			m_corpse.transform.parent = m_rigidbody.parent;

			// The corpse's first child takes this object's material and then its blood flag,
			// damage state and a zero texture offset, so it looks like the sleeper at death.
			m_corpse.transform.GetChild(0).gameObject.GetComponent<Renderer>().material = GetComponent<Renderer>().material;
			if (GameManager.Instance.Blood)
			{
				m_corpse.transform.GetChild(0).gameObject.GetComponent<Renderer>().material.SetFloat("_Blood", 1f);
			}
			else
			{
				m_corpse.transform.GetChild(0).gameObject.GetComponent<Renderer>().material.SetFloat("_Blood", 0);
			}
            
			m_corpse.transform.GetChild(0).gameObject.GetComponent<Renderer>().material.SetFloat("DamageState", m_damageState);
			m_corpse.transform.GetChild(0).gameObject.GetComponent<Renderer>().material.SetVector("_DamageTextureOffset", new Vector2(0, 0));
		}
		#endregion
		#region Collision Functions

		private void OnTriggerEnter2D(Collider2D collision)
		{
			// Records characters, eatable items and hunters that enter. It then attacks if awake
			// and either a player is in reach or a dead character arrived.
			bool wasDead = false;
			Character character = collision.GetComponent<Character>();
			if (character != null)
			{
                m_nearbyCharacters.Add(character);
                if (character.Stats.Dead)
                {
					wasDead = true;
                }
				if (character.Stats.CharacterType == CharacterTypes.Player)
				{
					m_playerInAttackRange = true;
                    // A player carrying the Evelius weapon brings its hunter component into range.
                    if (character.Stats.CurrentWeaponType == WeaponType.Evelius)
                    {
						m_hunterInRange = character.Stats.CurrentWeapon.GetComponent<EveliusHunter>();
					}


                    #region OnHideActions
					// Hiding in a hideout the sleeper does not damage takes the player out of
					// reach, and unhiding brings them back and attacks if awake. Each handler
					// subscribes the other, so the two alternate.
					m_onHide = () =>
					{
						if (character.Stats.CurrentHideOut.DamagedBy.HasFlag(RoomGeneration.HideOut.HideoutDamageTypes.Sleeper))
						{
							return;
						}
						m_nearbyCharacters.Remove(character);
						m_playerInAttackRange = false;
						if (m_currentState == SleeperStates.Attacking)
						{
							m_almostCaught = true;
						}
                        character.Actions.OnUnHide += m_onUnhide;
                    };
					m_onUnhide = () =>
					{
						if (character.Stats.CurrentHideOut.DamagedBy.HasFlag(RoomGeneration.HideOut.HideoutDamageTypes.Sleeper))
						{
							return;
						}
						m_nearbyCharacters.Add(character);
						m_playerInAttackRange = true;
						if (m_currentState == SleeperStates.Awake)
						{
							Attack();
						}
						character.Actions.OnHide += m_onHide;
                    };
					character.Actions.OnHide += m_onHide;
					// A player who enters already hidden in such a hideout starts out of reach.
					if (character.Stats.Hidden && !character.Stats.CurrentHideOut.DamagedBy.HasFlag(RoomGeneration.HideOut.HideoutDamageTypes.Sleeper))
					{
						m_nearbyCharacters.Remove(character);
						m_playerInAttackRange = false;
						if (m_currentState == SleeperStates.Attacking)
						{
							m_almostCaught = true;
						}
					}
                    #endregion
                }
			}
			PickupItem item;
			if (collision.TryGetComponent(out item))
			{
				// Only items whose ID is in the eatable list are tracked.
				if (m_eatableIDList.Contains(item.ItemID))
                {
					m_nearbyItems.Add(item);
				}
			}
			// A collider tagged EveliusHunter also sets the hunter, replacing any earlier one.
			if(collision.CompareTag("EveliusHunter"))
			{
				Debug.Log("adding hunter to range");
				m_hunterInRange = collision.GetComponent<EveliusHunter>();
			}
			if (m_currentState == SleeperStates.Awake && (m_playerInAttackRange || wasDead))
			{
				Attack();
			}
		}

		private void OnTriggerExit2D(Collider2D collision)
		{
			// Undoes the bookkeeping done on enter. For a player, assigning null clears every
			// subscriber of OnHide and OnUnHide at once.
			Character character = collision.GetComponent<Character>();
			if (character != null)
			{
				m_nearbyCharacters.Remove(character);
				if (character.Stats.CharacterType == CharacterTypes.Player)
				{
                    if (character.Stats.CurrentWeaponType == WeaponType.Evelius)
                    {
						m_hunterInRange = null;
					}

					character.Actions.OnHide = null;
					character.Actions.OnUnHide = null;
				}
			}

			PickupItem item;
			if (collision.TryGetComponent(out item))
			{
				if (m_eatableIDList.Contains(item.ItemID))
				{
					m_nearbyItems.Remove(item);
				}
			}
			if (collision.CompareTag("EveliusHunter"))
			{
				Debug.Log("removing hunter from range");
				m_hunterInRange = null;
			}

			// Reach is lost when no player remains, and a player leaving during an attack counts
			// as a near miss.
			if (!m_nearbyCharacters.Any(c => c.Stats.CharacterType == CharacterTypes.Player))
			{
				m_playerInAttackRange = false;
				if (m_currentState == SleeperStates.Attacking)
				{
					m_almostCaught = true;
				}
			}
		}
		#endregion

		#region Corotuines

		/// <summary>
		/// The animation of sucking the characters in.
		/// </summary>
		/// <returns></returns>
		private IEnumerator PullNearbyCharactersAction()
		{
			// Records the start positions of every target and the hunter and gives each target
			// speed lines once.
			List<NearbyCharacter> startPositions = new List<NearbyCharacter>();
			foreach (Character nearbyChar in m_nearbyCharacters)
			{
				startPositions.Add(new NearbyCharacter() {startPos = nearbyChar.transform.position, obj = nearbyChar.gameObject});
				if (nearbyChar.Components.TeleportSpeedLines != null && nearbyChar.Components.SpeedLinesInstance == null)
				{
					nearbyChar.Components.SpeedLinesInstance = Instantiate(nearbyChar.Components.TeleportSpeedLines, nearbyChar.transform.position + Vector3.up, Quaternion.identity).gameObject;
				}
			}
			if (m_hunterInRange != null)
            {
				startPositions.Add(new NearbyCharacter() { startPos = m_hunterInRange.transform.position, obj = m_hunterInRange.gameObject });
			}
			
			float moveCounter = 0f;
            // Lerps the recorded objects toward the sleeper over about 0.2 s, since the counter
            // grows by 5 per second. It stops early if the state leaves Attacking.
            while (m_currentState == SleeperStates.Attacking && moveCounter < 1f)
            {
				moveCounter += Time.deltaTime * 5f;
				foreach(NearbyCharacter nearbyChar in startPositions)
                {
					nearbyChar.obj.transform.position = Vector2.Lerp(nearbyChar.startPos, transform.position, moveCounter);
				}
				yield return null;
            }
		}
		
        /// <summary>
        /// Let's evelius catch the sleeper, if close
        /// </summary>
        /// <returns></returns>
        private IEnumerator EveliusKillsSleeper()
		{
			// Waits out the hunter's stun, or 1 second if it is not stunned, then shows the hunter
			// and kills the sleeper. Sleep starts this after its StopAllCoroutines, so that call
			// does not cancel it.
			Debug.Log($"Waiting {(m_hunterInRange.Movement.Stunned ? m_hunterInRange.Movement.CurrentStunDuration : 1f)} seconds until evelius kills sleeper");
			yield return new WaitForSeconds(m_hunterInRange.Movement.Stunned ? m_hunterInRange.Movement.CurrentStunDuration : 1f);
			m_hunterInRange.Actions.ActivateAndShow();
			Die();
		}

		/// <summary>
		/// Gets from the armor the prefab with the destroyed armor and their materials and spawns a prefab after a specific delay.
		/// </summary>
		/// <param name="armor">the prefab with the armor and destroyed armor</param>
		/// <param name="delay">the throwbackdelay</param>
		/// <returns></returns>
		private IEnumerator SpawnDestroyedArmor(GameObject armor, float delay)
        {
			// Reads the broken-armor prefabs and the armor's materials before waiting, because the
			// caller destroys the armor in the same frame.
			List<GameObject> destroyedArmorPrefabs = armor.GetComponent<Armor>().ArmorItem.DestroyedArmors;
			Material[] destroyedArmorMaterials = armor.GetComponent<PickupItem>().Renderer.materials;
			yield return new WaitForSeconds(delay);
			foreach (GameObject destroyedArmor in destroyedArmorPrefabs)
            {
				// Each piece spawns at the offset above the sleeper and takes the armor's
				// materials. If it has a Rigidbody2D, it also gets an upward push.
				GameObject newDestroyedArmor = Instantiate(destroyedArmor, transform.position + m_destroyedArmorThrowUpOffset, transform.rotation);
				foreach(SpriteRenderer spriteR in newDestroyedArmor.GetComponentsInChildren<SpriteRenderer>())
                {
					spriteR.materials = destroyedArmorMaterials;
				}
				Rigidbody2D destroyedArmorRB = newDestroyedArmor.GetComponent<Rigidbody2D>();
				if (destroyedArmorRB != null)
                {
					destroyedArmorRB.AddForce(m_destroyedArmorThrowUpForce);
				}
			}
		}

		public override void AddPotionEffect(Status effect, float effectTime)
		{
			// firstEffect is true only the first time a status is added. PoisonAction uses it to
			// start the countdown instead of shortening it.
			bool firstEffect = false;
			if (!m_activeStati.Contains(effect))
			{
				firstEffect = true;
				m_activeStati.Add(effect);
			}
			switch (effect)
			{
				case Status.Drunk:
					DrunkAction(effectTime);
					break;
				case Status.Fast:
					SpeedAction(effectTime);
					break;
				case Status.Poisoned:
					PoisonAction(effectTime, firstEffect);
					break;
				case Status.Weird:
					WeirdAction();
					break;
				case Status.Transform:
					TransformAction();
					break;
				case Status.Damage:
					// Damage potions pass their amount through effectTime, truncated to int: 7.9
					// becomes 7.
					GetDamaged((int)effectTime);
					break;
				case Status.Gold:
					GoldAction();
					break;
				case Status.Anti:
					ClearEffects();
					break;
				default:
					break;
			}
		}

		private void PoisonAction(float time, bool first)
		{
			// The first dose starts the countdown at the full duration. Each later dose shortens
			// the remaining time by its effect time: 25 s left and a 10 s dose leaves 15 s.
			if (first)
			{
				m_curretPoisonDuration = m_totalPoisonDuration;
                m_poisonTimer = StartCoroutine(PoisonTime());
                m_colorReplacer.PoisonRoutine = StartCoroutine(m_colorReplacer.PoisonProgressNew(m_totalPoisonDuration));
            }
            else
            {
				m_curretPoisonDuration -= time;
				m_colorReplacer.UpdatePoisonRoutine(m_curretPoisonDuration);
			}
		}
		
		IEnumerator PoisonTime()
		{
			// Counts down once per frame and kills the sleeper at zero. Disabling the object
			// pauses the countdown, and OnEnable deducts the gap.
			while (m_curretPoisonDuration > 0)
            {
				m_curretPoisonDuration -= Time.deltaTime;
				yield return null;
            }
			
            m_colorReplacer.UpdatePoison(1f);
            Die();
        }

		private void WeirdAction()
		{
			m_colorReplacer.ReColor();
		}

		private void DrunkAction(float duration)
		{
			StartCoroutine(ClearDrunkEffects(duration));
			drunkParticles.SetActive(true);
			m_colorReplacer.AddDrunkFace(duration);
		}

		private void GoldAction()
		{
			m_colorReplacer.Golden();
		}

		private void TransformAction()
		{
			// Spawns the replacement item slightly up and to the left inside the current room,
			// leaves the stool behind and destroys the sleeper.
			Instantiate(GameManager.Instance.ItemLibrary.GetItem(m_transformToObject.ItemID), transform.position + Vector3.up * 0.6f + Vector3.left * 0.4f, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
			m_stool.SetParent(m_rigidbody.parent);
			m_stool.gameObject.SetActive(true);
			Destroy(gameObject);
		}

		private void ClearEffects()
		{
			// Ends the drunk visuals and the poison. Removing Poisoned from the list keeps
			// OnEnable from restarting it.
			drunkParticles.SetActive(false);
			if (m_poisonTimer != null)
			{
				StopCoroutine(m_poisonTimer);
			}
			m_poisonTimer = null;
			m_activeStati.Remove(Status.Poisoned);
			m_colorReplacer.RemoveDrunkFace();
		}

		private IEnumerator ClearDrunkEffects(float time)
		{
			// Drunk visuals end after the given number of seconds, unless the coroutine is stopped
			// first.
			yield return new WaitForSeconds(time);
			drunkParticles.SetActive(false);
			m_colorReplacer.RemoveDrunkFace();
		}

		private IEnumerator ClearSpeedEffects(float time){
			yield return new WaitForSeconds(time);
			m_colorReplacer.RemoveSpeedFX();
		}

		private void SpeedAction(float duration)
		{
			StartCoroutine(ClearSpeedEffects(duration));
			m_colorReplacer.AddSpeedFX(duration);
		}

		/// <summary>
		/// Hide and unhide handlers for the player currently in reach. Each closure captures that
		/// player.
		/// </summary>
		private System.Action m_onHide;
		private System.Action m_onUnhide;
		#endregion

		/// <summary>
		/// Start position and object of one pulled target, used by the lerp in
		/// PullNearbyCharactersAction.
		/// </summary>
		private struct NearbyCharacter
		{
			public Vector2 startPos;
			public GameObject obj;
		}
	}

}
