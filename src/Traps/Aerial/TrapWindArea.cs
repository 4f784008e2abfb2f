/*
 * Runs a wind vent that pushes whatever is in its BoxCollider2D trigger each physics step. Trigger
 * enter and exit keep m_bodiesInArea, which FixedUpdate walks: characters get a stored
 * AreaTrapVelocity scaled by player weight, hammer guys change speed, powder kegs are dismantled
 * and other bodies gain velocity by weight. Activate starts WindRoutine, which alternates random
 * on and off spells with vent animation and fading sound until Deactivate ends it. Start also
 * shows one weighted platform element when there are any.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower.Traps
{
    /// <summary>
    /// Deals with all WindArea related code 
    /// </summary>
    public class TrapWindArea : Trap
	{
		#region Properties

		[SerializeField]
		private UnityEngine.Animator m_ventAnimator;
		[SerializeField]
		private ControlBlowingDirection m_controlBlowingDirection = ControlBlowingDirection.None;
		/// <summary>
		/// Pushes added to velocity; only the sign of x changes at runtime, for items once in
		/// Start, for characters in SetBlowingDirection.
		/// </summary>
		[SerializeField]
		private Vector2 m_areaEffectOnItems = new Vector2(1f, 0.2f);
		[SerializeField]
		private Vector2 m_areaEffectOnCharacters = new Vector2(2f, 0.2f);
		/// <summary>
		/// Offset player weight at or above which the 0.2 modifier applies; also the curve key
		/// added in Start.
		/// </summary>
		[SerializeField]
		private int m_windWeightIntersection = 14;

		[Space]
		[SerializeField]
		private LevelElement m_parentElement;
		[SerializeField]
		private LayerMask m_characterLayer;
		[SerializeField]
		private LayerMask m_trapLayer;
		[SerializeField]
		private LayerMask m_ignoredLayers;
		[SerializeField]
		private AnimationCurve m_weightModifierOnCharacters;

		[Space]
		[SerializeField]
		private float m_viewDistance = 5f;
		/// <summary>
		/// Each spell length is drawn once in Start, so every cycle of a vent reuses the same two
		/// durations.
		/// </summary>
		[SerializeField]
		[MinMaxSlider(0f, 5f)]
		private Vector2 m_offRange = new Vector2(2f, 3f);
		[SerializeField]
		[MinMaxSlider(0f, 5f)]
		private Vector2 m_onRange = new Vector2(2f, 3f);

		[Space]
		[SerializeField]
		private List<Utilities.WeightedElement<GameObject>> m_elementsOnPlatform = new List<Utilities.WeightedElement<GameObject>>();
		[SerializeField]
		private List<GameObject> m_onlyBottomTraps = new List<GameObject>();
		[SerializeField]
		private List<GameObject> m_deactivateWithBottomTraps = new List<GameObject>();
		[SerializeField]
		private List<GameObject> m_onlyTopTraps = new List<GameObject>();

		[SerializeField]
		private Enemy m_enemy;

		[Header("SFX")]
		[SerializeField]
		private AudioSource m_source;
		[SerializeField]
		private Sound.AdjustableAudioClip[] m_windSounds;

		private Vector2 m_characterEffect;
        private BoxCollider2D m_windArea = null;

        /// <summary>
        /// Filled by OnTriggerEnter2D without duplicates; emptied by exits, hiding, RemoveCharacter
        /// and the door handler.
        /// </summary>
        private List<Rigidbody2D> m_bodiesInArea = new List<Rigidbody2D>();

        private float m_offTime = 0f;
        private float m_onTime = 0f;

        private Vector2 m_distanceVector = Vector2.zero;
        public bool PlayerInArea { get; set; }

		/// <summary>
		/// Null means no on/off cycle is running; FixedUpdate and WindRoutine both test it.
		/// </summary>
		private Coroutine m_windRoutine = null;
		private bool m_dismantled = false;
		private bool m_onExit = false;
		/// <summary>
		/// Door handler for the last non-player character pushed, held so it can unsubscribe
		/// itself.
		/// </summary>
		private Action<Door> m_fallbackAction;

		private const float m_weightMediumModifier = 7f / 10f;
		private const float m_weightHeavyModifier = 5f / 10f;
		private const float m_weightSuperHeavyModifier = 2f / 10f;

		private const float m_maxCharacterWeight = 23;


		public enum ControlBlowingDirection
		{
			None,
			Right,
			Left
		}

		#endregion


		#region Unity Events

		private void Start()
		{
			// Hiding every variant first keeps the filtered-out ones hidden; only the chosen one
			// is shown.
			if (m_elementsOnPlatform.Count > 0)
			{
				foreach (Utilities.WeightedElement<GameObject> weightedElementObject in m_elementsOnPlatform)
					weightedElementObject.Element.SetActive(false);

				// Bottom-only traps remain candidates only when the parent sits on the room's
				// DepthLayers layer, and top-only ones only on layer 0; a chosen bottom-only trap
				// also hides m_deactivateWithBottomTraps.
				if (m_parentElement.Layer != GameManager.Instance.CurrentRoom.DepthLayers)
				{
					foreach (GameObject trap in m_onlyBottomTraps)
					{
						if (m_elementsOnPlatform.Any(a => a.Element == trap))
							m_elementsOnPlatform.RemoveAll(a => a.Element == trap);
					}
				}
                if (m_parentElement.Layer != 0)
                {
					foreach (GameObject trap in m_onlyTopTraps)
					{
						if (m_elementsOnPlatform.Any(a => a.Element == trap))
							m_elementsOnPlatform.RemoveAll(a => a.Element == trap);
					}
				}
				GameObject randomTile = Utilities.WeightedElement<GameObject>.GetRandomElement(m_elementsOnPlatform);
				randomTile.SetActive(true);
				if(m_onlyBottomTraps.Contains(randomTile))
                {
					foreach (GameObject trap in m_deactivateWithBottomTraps)
					{
						trap.SetActive(false);
					}
				}
			}

			SetBlowingDirection(m_controlBlowingDirection);
			if (m_parentElement)
			{
				// Items blow against the parent's x scale: scale 1 turns x 1 into -1.
				m_areaEffectOnItems.x *= m_parentElement.transform.localScale.x * -1;
				m_offTime = UnityEngine.Random.Range(m_offRange.x, m_offRange.y);
				m_onTime = UnityEngine.Random.Range(m_onRange.x, m_onRange.y);
				// Pins the curve at the intersection weight with the super-heavy modifier, so
				// curve values just below it lead into the 0.2 used from there up.
				if (m_weightModifierOnCharacters.length >= 2)
					m_weightModifierOnCharacters.AddKey(m_windWeightIntersection, m_weightSuperHeavyModifier);
                // Example: a vent at (10, 4) with scale x 1 and view distance 5 gives (5, 3.5), so
                // WindRoutine's check box spans x 5 to 10 and y 3.5 to 4.
                m_distanceVector = transform.position;
                m_distanceVector.x += (m_viewDistance * m_parentElement.transform.localScale.x * -1);
                m_distanceVector.y -= 0.5f;
            }
		}

		private void OnEnable()
		{
			// Cached here because OnEnable runs before Start, and Deactivate below needs the
			// collider.
			if (!m_windArea)
				m_windArea = GetComponent<BoxCollider2D>();

			if (m_enemy != null && !m_enemy.Stats.Dead)
			{

				GetComponentInChildren<UseTrapSpot>().AddToTrap(m_enemy);

            }
			// A dismantled vent stays off when re-enabled, and its enemy dies.
			if (m_dismantled)
            {
				Deactivate();
				if (m_enemy != null) m_enemy.Actions.Die();
            }
		}

		private void OnDisable()
        {
			m_onExit = true;
			Deactivate();
		}

        private void FixedUpdate()
        {
			// Auto-start needs an idle vent, no cycle, the player in the area as Wanst and a
			// manned trap spot; every other step runs the push loop, idle or not.
			if (!Active && m_windRoutine == null && PlayerInArea && Player.CurrentPlayer.CharacterName == LocaDatabase.Characters.Wanst && TrapSpot?.SpotManned == true)
			{
				if(!m_dismantled)
					Activate();
			}
			else
            {
				// Body velocities are added every step, so they build up while a body stays
				// listed; characters instead get one stored push.
				for (int i = 0; i < m_bodiesInArea.Count; i++)
				{
					Rigidbody2D body = m_bodiesInArea[i];

					Character character;

					//		Blow on Character
					if (m_characterLayer == (m_characterLayer | (1 << body.gameObject.layer)) && body.TryGetComponent(out character) && character.Stats.Health > 0) //	Character is on the hit layer( Player & Enemy )
					{
						//		Determine what effect to use (character)
						m_characterEffect = m_areaEffectOnCharacters;

						if (character.Stats.CharacterType == CharacterTypes.Player)
						{
							// With push (2, 0.2) and intersection 14: weight 40 gives 20, so 0.2
							// and a push of (0.4, 0.04); weight 21 gives 1, the full push; weight
							// 30 gives 10, read off the curve.
							float modifiedWeight = UnityEngine.Mathf.Clamp(character.Stats.Weight - 20, 0, m_maxCharacterWeight);
							if (modifiedWeight >= m_windWeightIntersection)
								modifiedWeight = m_weightSuperHeavyModifier;
							else if (modifiedWeight <= 1)
								modifiedWeight = 1;
							else if (m_weightModifierOnCharacters != null)
								modifiedWeight = m_weightModifierOnCharacters.Evaluate(modifiedWeight);
							else
								modifiedWeight = UnityEngine.Mathf.Lerp(m_weightMediumModifier, m_weightHeavyModifier, modifiedWeight / m_maxCharacterWeight);

							m_characterEffect *= modifiedWeight;
						}

						//will double the force if the character is not close to stairs & is in the air
						if (!character.Utilities.IsGrounded() && !character.Stats.CloseToStairs)
                        {
							m_characterEffect.x *= 2f;
						}

						// Stored only while the value is zero, so the push is fixed on the first
						// step inside; weight or grounding changes apply only after an exit or
						// handler zeroes it.
						if (character.Stats.AreaTrapVelocity == Vector2.zero)   //	Check to make sure that the character isn't already in this area
						{
							character.Stats.AreaTrapVelocity = m_characterEffect;

							//These two lines will unassign the vent if a character is not it's owner, & make it go back to normal after the character exits the room.
							//The line below will hit when the character is not it's owner
							if (character.Stats.CharacterType != CharacterTypes.Player)
                            {
								// When the player next enters a door, this zeroes the character's
								// push, stops tracking its body and unsubscribes.
								m_fallbackAction = (x) =>
								{
									character.Stats.AreaTrapVelocity = Vector2.zero;
									m_bodiesInArea.Remove(body);
									Player.CurrentPlayer.Actions.OnEnterDoor -= m_fallbackAction;
								};

								Player.CurrentPlayer.Actions.OnEnterDoor += m_fallbackAction;
							}
						}
					}
					else
					{
						// For the traps
						if (body.TryGetComponent(out Trap trap))
						{
							//		Blow on Trap
							if (trap.GetType() == typeof(TrapHammerGuy))
							{
								// The wind's direction is the sign of the character push: against
								// it a hammer guy runs at half StartSpeed, with it at double,
								// until ResetEffect restores it.
								if (Mathf.Sign((trap as TrapHammerGuy).Speed) != Mathf.Sign(m_areaEffectOnCharacters.x))
								{
									(trap as TrapHammerGuy).Speed = (trap as TrapHammerGuy).StartSpeed * .5f;
								}
								else
								{
									(trap as TrapHammerGuy).Speed = (trap as TrapHammerGuy).StartSpeed * 2f;
								}
							}
							else if (trap.GetType() == typeof(TrapPowderKeg))
							{
								(trap as TrapPowderKeg).Dismantle();
							}
						}
						// Pickups scale by weight: 0–1 full, 2 by 0.7, 3 by 0.5, 4–5 by 0.2, 6–10
						// none; weight 3 with item push (-1, 0.2) gains (-0.5, 0.1) per step.
						// Every pickup skips the half push meant for other bodies.
						if (body.TryGetComponent<PickupItem>(out PickupItem item1))
						{
							switch (item1.Weight)
							{
								case 0:
								case 1:
									if (body.GetComponent<Character>() != null)
									{
										body.velocity += m_areaEffectOnCharacters;
									}
									else
									{
										body.velocity += m_areaEffectOnItems;
									}
									break;
								case 2:
									if (body.GetComponent<Character>() != null)
									{
										body.velocity += m_areaEffectOnCharacters * m_weightMediumModifier;
									}
									else
									{
										body.velocity += m_areaEffectOnItems * m_weightMediumModifier;
									}
									break;
								case 3:
									if (body.GetComponent<Character>() != null)
									{
										body.velocity += m_areaEffectOnCharacters * m_weightHeavyModifier;
									}
									else
									{
										body.velocity += m_areaEffectOnItems * m_weightHeavyModifier;
									}
									break;
								case 4:
								case 5:
									if (body.GetComponent<Character>() != null)
									{
										body.velocity += m_areaEffectOnCharacters * m_weightSuperHeavyModifier;
									}
									else
									{
										body.velocity += m_areaEffectOnItems * m_weightSuperHeavyModifier;
									}
									break;
								case 6:
								case 7:
								case 8:
								case 9:
								case 10:
									continue;
							}
							continue;
						}
						// For other items
						body.velocity += m_areaEffectOnItems * .5f;
					}
				}
			}
        }

		private void OnTriggerEnter2D(Collider2D collision)
		{
			if (m_ignoredLayers == (m_ignoredLayers | (1 << collision.gameObject.layer)))
				return;

			// Trigger colliders on damage or player objects are skipped, so only solid colliders
			// register.
			if (collision.CompareTag("Damage") || collision.CompareTag("Player") || collision.gameObject.layer == LayerMask.NameToLayer("Player"))
			{
				if (collision.isTrigger)
					return;
			}

            if (collision.TryGetComponent(out PickupItem weighted))
            {
				// Pickups heavier than 5 are never tracked.
				if (weighted.Weight > 5)
					return;
            }

			if (collision.GetComponentInChildren<Trap>() != null && collision.GetComponentInChildren<Trap>().GetType() == typeof(LuckyTower.Traps.Sleeper) && collision.attachedRigidbody != null)
			{
				// Drag is 16 times the item push, e.g. 16 for x -1, slowing a sleeper in the wind.
				collision.attachedRigidbody.drag = Mathf.Abs(16 * m_areaEffectOnItems.x);
			}

			// Colliders on one body share its rigidbody, which is listed once.
			if (!m_bodiesInArea.Contains(collision.attachedRigidbody))
				m_bodiesInArea.Add(collision.attachedRigidbody);

			if (collision.TryGetComponent(out Player player))
			{
				player.Components.CurrentTrap = this;

                // Hiding drops the player from the wind and zeroes its push; unhiding re-adds it
                // only while active. These handlers accumulate per entry until OnTriggerExit2D
                // nulls both events.
                player.Actions.OnHide += () =>
                {
					m_bodiesInArea.Remove(collision.attachedRigidbody);
					player.Stats.AreaTrapVelocity = Vector2.zero;
					player.Components.CurrentTrap = null;
				};
				player.Actions.OnUnHide += () =>
				{
					if (Active)
					{
						m_bodiesInArea.Add(collision.attachedRigidbody);
						player.Components.CurrentTrap = this;
					}
				};

				if (player.Stats.Hidden)
					m_bodiesInArea.Remove(collision.attachedRigidbody);
			}
		}

		private void OnTriggerExit2D(Collider2D collision)
		{
			if (m_ignoredLayers == (m_ignoredLayers | (1 << collision.gameObject.layer)))
				return;

			if (collision.CompareTag("Damage") || collision.CompareTag("Player") || collision.gameObject.layer == LayerMask.NameToLayer("Player"))
			{
				if (collision.isTrigger)
					return;
			}

			// For the characters
			if (m_characterLayer == (m_characterLayer | (1 << collision.gameObject.layer)) && collision.TryGetComponent(out Character character))
			{
				// Zeroing lets the next area entered store its own push, per the zero check in
				// FixedUpdate.
				character.Stats.AreaTrapVelocity = Vector2.zero;
			}
			// For the traps
			if (collision.attachedRigidbody.TryGetComponent(out Trap trap))
			{
				ResetEffect(trap);
			}
			else if(UtilityFunctions.LayerInMask(m_trapLayer, collision.attachedRigidbody.gameObject.layer))
            {
				collision.attachedRigidbody.velocity = Vector2.zero;
			}

            m_bodiesInArea.Remove(collision.attachedRigidbody);
			if (collision.TryGetComponent(out Player player))
			{
				player.Components.CurrentTrap = null;
				// Assigning null removes every handler on both events, not only this vent's.
				player.Actions.OnHide = null;
				player.Actions.OnUnHide = null;
			}
		}

        #endregion

        #region Public Methods

        public override void Activate()
		{
			// Nothing starts without a player in the area, whoever calls.
			if (!PlayerInArea)
				return;

			m_windRoutine = StartCoroutine(WindRoutine(true));
		}

		public override void Deactivate()
		{
			// Stopping coroutines first ends the cycle and any fade; the fade-out starts
			// afterwards so it survives, and Cleared is set unless m_onExit marks a stop from
			// OnDisable.
			StopAllCoroutines();
			FadeWind(false);
			m_windRoutine = null;

			Active = false;
			m_windArea.enabled = false;

			if(!m_onExit)
				Cleared = true;

			if (m_ventAnimator)
				m_ventAnimator.SetBool("Active", false);

			m_onExit = false;
		}

		public void RemoveCharacter(Character c)
        {
			m_bodiesInArea.Remove(c.Components.Rigidbody);
        }
		/// <summary>
		/// Puts a hammer guy back to StartSpeed whichever way it moves, undoing FixedUpdate's
		/// scaling; other traps are untouched.
		/// </summary>
		private void ResetEffect(Trap trap)
        {
			if (trap.GetType() == typeof(TrapHammerGuy))
			{
				if (Mathf.Sign((trap as TrapHammerGuy).Speed) != Mathf.Sign(m_areaEffectOnCharacters.x))
				{
					(trap as TrapHammerGuy).Speed = (trap as TrapHammerGuy).StartSpeed;
				}
				else
				{
					(trap as TrapHammerGuy).Speed = (trap as TrapHammerGuy).StartSpeed;
				}
			}
		}
        public override void Dismantle()
        {
            base.Dismantle();
			// Keeps FixedUpdate from restarting the wind and makes OnEnable switch it off.
			m_dismantled = true;
        }

        #endregion

        private void FadeWind(bool active)
		{
			if (active)
			{
				// Any clip may be picked; the fade rises to that clip's own volume.
				Sound.AdjustableAudioClip windClip = m_windSounds[UnityEngine.Random.Range(0, m_windSounds.Length)];

				m_source.clip = windClip.Clip;
				StartCoroutine(FadeWindRoutine(windClip.Volume));
			}
			else
			{
				StartCoroutine(FadeWindRoutine(0f));
			}
		}
		private IEnumerator FadeWindRoutine(float fadeTo)
		{
			float time = 0;
			float startVol = m_source.volume;
			if (fadeTo > 0)
				m_source.Play();

			// Time runs at double speed, so a fade lasts about half a second; from 0 to 0.8 the
			// volume is 0.4 after a quarter second. Only a fade to zero stops the source.
			while (time <= 1)
			{
				yield return null;
				time += Time.deltaTime * 2f;
				m_source.volume = Mathf.Lerp(startVol, fadeTo, time);
			}

			if (fadeTo == 0)
				m_source.Stop();
		}

		/// <summary>
		/// One spell: on for m_onTime, then off for m_offTime, each starting the next as a new
		/// coroutine kept in m_windRoutine.
		/// </summary>
		private IEnumerator WindRoutine(bool active)
		{
			Active = active;
			m_windArea.enabled = active;
			FadeWind(active);
			if (m_ventAnimator)
				m_ventAnimator.SetBool("Active", active);

			yield return new WaitForSeconds(active ? m_onTime : m_offTime);

			if (m_windRoutine == null)
				yield break;

			if (!active)
			{
				// After an off spell the wind returns only if the first character collider in the
				// view box is tagged Player; otherwise Deactivate ends the cycle.
				Collider2D playerOutOfRange = Physics2D.OverlapArea(m_distanceVector, transform.position, m_characterLayer);
				if (playerOutOfRange?.CompareTag("Player") == true)
				{
					m_windRoutine = StartCoroutine(WindRoutine(true));
					yield break;
				}
			}
			if (active)
				m_windRoutine = StartCoroutine(WindRoutine(false));
			else
				Deactivate();
		}


		private IEnumerator WindFadesOff(Rigidbody2D r)
		{
			float start = 1;
			while (start > 0)
			{
				yield return null;
				start -= Time.deltaTime * 2;
			}
			start = 0;
		}

		private IEnumerator WindFadesIn(Rigidbody2D r)
		{
			float start = 0;
			while (start < 1)
			{
				yield return null;
				start += Time.deltaTime;
			}
			start = 1;
		}

		public void SetBlowingDirection(ControlBlowingDirection newControlBlowingDirection)
		{
			// Made positive first so repeated calls don't flip it; None follows the parent's
			// facing like items do, e.g. scale x -1 turns the default 2 into +2.
			m_areaEffectOnCharacters.x = Mathf.Abs(m_areaEffectOnCharacters.x);
			switch (newControlBlowingDirection)
			{
				case ControlBlowingDirection.None:
				m_areaEffectOnCharacters.x *= m_parentElement.transform.localScale.x * -1;
					break;
				case ControlBlowingDirection.Right:
				m_areaEffectOnCharacters.x *= 1;
					break;
				case ControlBlowingDirection.Left:
				m_areaEffectOnCharacters.x *= -1;
					break;
				default:
					break;
			}
		}
	}
}
