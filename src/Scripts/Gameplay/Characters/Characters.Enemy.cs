/*
 * Runs the per-frame life of a generic enemy. Start sets up equipment, the tag, the parent room
 * and the saved position. Update runs the AI while the enemy is alive and has input, and otherwise
 * lets it idle. FixedUpdate handles collision and air time, then makes the enemy either look or
 * move. OnDisable and OnEnable store the time the enemy was switched off and, once ResetTime has
 * passed, put it back at its saved spot. InitializeEquipment either spends a difficulty budget on
 * weighted random gear or draws from the enemy's own lists.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
	public class
		Enemy: Character, IHonkHandler
	{
		public SpriteRenderer
			skin;
		public Color
			skinColor;

		private EnemyPlatform
			m_platform;
		public EnemyPlatform
			Platform { get { return m_platform; } set { m_platform = value; } }

		/// <summary>
		/// Set to Time.time in OnDisable. OnEnable compares it with ResetTime and passes it on when
		/// status routines restart.
		/// </summary>
		protected float
			playerLeaveTime;
		/// <summary>
		/// Copy of Stats.UsingSomething taken when the enemy is disabled. While true, re-enabling
		/// does not move the enemy back.
		/// </summary>
		protected bool
			usedSomething;
		/// <summary>
		/// Taken in Start after the enemy is reparented, so it is relative to the room.
		/// </summary>
		private Vector2
			originalLocalPosition;

		/// <summary>
		/// The values are powers of two, so several picks can be OR-ed into one value and each can
		/// be tested with HasFlag.
		/// </summary>
		[System.Flags]
		public enum EquipmentTypes { Helmet = 1, Armor = 2, LightWeapon = 4, ToughWeapon = 8, Evade = 16 }
		/// <summary>
		/// One piece of gear that can be picked, with its cost against the difficulty budget and
		/// its relative weight in the random draw.
		/// </summary>
		public struct Equipment
		{
			EquipmentTypes
				m_type;
			int
				m_difficultyIncrement;
			float
				m_probability;


			public EquipmentTypes
				Type { get { return m_type; } }
			public int
				DifficultyIncrement { get { return m_difficultyIncrement; } }
			public float
				Probability { get { return m_probability; } }


			public Equipment(EquipmentTypes type, int difficultyIncrement, float probability)
			{
				m_type = type;
				m_difficultyIncrement = difficultyIncrement;
				m_probability = probability;
			}
		}
		/// <summary>
		/// Work list that GetEquipmentForDifficulty fills with candidates and then drains as it
		/// picks or prunes them.
		/// </summary>
		private List<Equipment>
			m_potentialEquipment = new List<Equipment>();

		private bool
			m_initializedEquipment;


		private void
			Start()
		{
			if (skin != null) skinColor = skin.color;

			// Runs the difficulty-0 path, which uses the enemy's own weapon, armor and helmet
			// lists.
			if (m_initializedEquipment == false) InitializeEquipment();
			if (Stats.CurrentWeapon != null) Stats.CurrentWeapon.transform.localScale = Vector3.one;
			else DebugX.LogError(Stats.CharacterName + " has no standard weapon set", DebugX.Team.All);

			Stats.Waypoints = new Stack<Waypoint>();
			if (Stats.Health > 0) Components.Animator.SetAnimatorParameter("Alive", true);
			if (Stats.StartInactive == true) Stats.InputAllowed = false;

			gameObject.tag = "Enemy";
			// Reparenting must happen before the next line, so the saved position is local to the
			// room. In the village the parent is left unchanged.
			if (GameManager.Instance.SceneName != GameData.SceneName.Village) transform.parent = GameManager.Instance.CurrentRoom.transform;
			else DebugX.Log(gameObject.name + " is not reparented to room, as current scene is village", DebugX.Team.All);
			originalLocalPosition = transform.localPosition;
			Components.Animator.SetAnimatorParameter("Initialized", true);

			// Stops looking at the player once the enemy dies.
			actions.OnDeath += () => { utilities.StopLookAtNearPlayer(); };
		}

		private void
			Update()
		{
			if (Stats.InputAllowed
				&& Stats.Health > 0)
			{
				utilities.HandleAI();
			}
			else
			{
				// While sliding, the walk state, direction and inactive AI are all left untouched
				// until the slide ends.
				if (Components.Animator.GetAnimationBool("Sliding") == false)
				{
					if (Components.Animator.GetAnimationBool("Walking") == true)
					{
						Components.Animator.SetAnimatorParameter("Idle", true);
						Components.Animator.SetAnimatorParameter("Walking", false);
					}
					Stats.Direction = Vector2.zero;

					utilities.HandleInactiveAI();
				}
			}
		}

		private void
			FixedUpdate()
		{
			// A dead enemy, or one using something, gets no movement or collision handling at all.
			if (Stats.WalkBehaviour == WalkBehaviours.Dead
				|| Stats.WalkBehaviour == WalkBehaviours.UsingSomething)
			{
				return;
			}

			// Stays in PickedUp until it is both grounded and released, then goes back to the
			// behaviour it had before.
			if (Stats.WalkBehaviour == WalkBehaviours.PickedUp)
			{
				if (Utilities.IsGrounded() == false || Stats.IsPickedUp == true) return;
				else Stats.WalkBehaviour = Stats.LastBehaviour;
			}

			utilities.HandleCollision();
			utilities.HandleAirTime();

			// A waiting enemy on the player's layer whose move direction differs from its view
			// direction goes back to its last behaviour. If that behaviour was also WaitForPlayer,
			// it chases the player instead, so it cannot stay stuck waiting.
			if (Stats.WalkBehaviour == WalkBehaviours.WaitForPlayer
				&& LuckyTower.LevelLayers.LayerManager.CurrentPlayerLayer == Stats.CurrentLayer
				&& Stats.Direction != Stats.ViewDirection)
			{
				if (Stats.LastBehaviour != WalkBehaviours.WaitForPlayer)
				{
					Stats.WalkBehaviour = Stats.LastBehaviour;
				}
				else Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
			}
			else if ((Stats.WalkBehaviour == WalkBehaviours.Stay
				|| Stats.WalkBehaviour == WalkBehaviours.WaitForPlayer
				|| Stats.InputAllowed == false)
				&& Stats.Turning == false)
			{
				actions.Look(transform);
			}
			else actions.Move(transform);
		}

		private void
			OnApplicationQuit()
		{
			if (LuckyTower.Combat.CombatManager.ContainsEnemy(this)) LuckyTower.Combat.CombatManager.RemoveEnemy(this);
		}
		protected override void
			OnDisable()
		{
			base.OnDisable();
			playerLeaveTime = Time.time;
			if (LuckyTower.Combat.CombatManager.ContainsEnemy(this)) LuckyTower.Combat.CombatManager.RemoveEnemy(this);
			if (Stats.UsingSomething)
			{
				usedSomething = true;
			}
			else
			{
				usedSomething = false;
			}
		}
		private void
			OnEnable()
		{
			// The position resets only for an enemy that is alive and idle and was away longer
			// than ResetTime. For example, disabled at 10 s with a ResetTime of 5, it resets when
			// re-enabled at 16 s but not at 14 s. The type test is exact, so only PatrolingEnemy
			// itself is skipped.
			if (!usedSomething
				&& playerLeaveTime + Stats.ResetTime < Time.time
				&& Stats.Health > 0
				&& GetType() != typeof(PatrolingEnemy))
			{
				// A zero vector is taken to mean no position has been saved yet, so the current
				// one is used.
				if (originalLocalPosition == Vector2.zero) originalLocalPosition = transform.localPosition;
				transform.localPosition = originalLocalPosition;
			}

			// Status routines resume from the leave time unless the enemy is dead or
			// m_headroomActive is set.
			if (Stats.Dead == false && m_headroomActive == false)
			{
				StatusEffects.ReenableStatusRoutines(playerLeaveTime);
			}
		}

		public override void
			InitializeEquipment(float difficulty = 0f)
		{
			// Used when no helmet is equipped. It removes the hat sprite resolver, gives its
			// renderer to the skin and colour lists, and picks a random head sprite. Unity
			// destroys the component only at the end of the frame, so the GetComponent calls right
			// after Destroy still find it.
			void UseSpriteRandomizer()
			{
				if (Components.Animator.HatSpriteResolver == null) return;
				Destroy(Components.Animator.HatSpriteResolver);
				Components.SkinSpriteRenderers.Add(Components.Animator.HatSpriteResolver.GetComponent<SpriteRenderer>());
				Components.ColorReplacer.BodyRenderers.Add(Components.Animator.HatSpriteResolver.GetComponent<Renderer>());
				Components.HeadRandomizer.SetRandomSprite();
			}


			// Set at the end of this method, so equipment is rolled only once per enemy.
			if (Stats.InitializedEquipment == true) return;

			Stats.CurrentWeaponType = WeaponType.None;
			if (Stats.StandardWeapon != null) Actions.EquipWeapon(Stats.StandardWeapon, true, true);

			// Requires the actions object to be a BlobAction.
			if (Stats.EnemyType == CharacterStats.EnemyTypes.Blob)
			{
				(Actions as BlobAction).AddToLootLog(); 
			}
			if (Stats.EnemyType == CharacterStats.EnemyTypes.Witch)
			{
				// A ranged witch swaps the broom arm for the potion arm and keeps its current
				// weapon as the kick weapon. It starts in Waiting combat style with its ranged
				// cooldown already running, and any objects its drop component carries are
				// cleared.
				if (Stats.RangedWitch)
				{
					Components.BroomArm.SetActive(false);
					Components.PotionArm.SetActive(true);
					Components.KickWeapon = Stats.CurrentWeapon;
					Actions.EquipThrowItem(true);
					Utilities.CurrentRangeCooldown = Stats.RangedAttackCooldown;
					Stats.CombatStyle = Combat.CombatStyles.Waiting;
					if (Components.Animator.TryGetComponent(out DropItem drop)) drop.CarriedObjects.Clear();
				}
				else
				{
					Components.BroomArm.SetActive(true);
					Components.PotionArm.SetActive(false);
				}
			}

			if (difficulty > 0f)
			{
				// Any weapon, armor or helmet picked here replaces the defaults equipped above.
				var equipmentTypes = GetEquipmentForDifficulty(difficulty);
				
				// At most one of the two weapon flags can be set, because picking one removes the
				// other from the candidates.
				if (equipmentTypes.HasFlag(EquipmentTypes.LightWeapon)) Stats.StartWeapon = Stats.EquipmentConfig.GetRandomEasyWeapon();
				else if (equipmentTypes.HasFlag(EquipmentTypes.ToughWeapon)) Stats.StartWeapon = Stats.EquipmentConfig.GetRandomToughWeapon();
				if (Stats.StartWeapon != null) Actions.EquipWeapon(Stats.StartWeapon, true, true);

				if (equipmentTypes.HasFlag(EquipmentTypes.Evade))
				{
					Stats.UseEvadeBehaviour = true;
					Stats.OriginalStopDistance = 3.5f;
					Stats.RetreatDistance = 0.3f;
					Stats.OriginalAttackDistance = 1.4f;
				}

				// The nude armor is the baseline. It is replaced only when Armor was picked and a
				// current armor exists.
				if (Stats.NudeArmorItem != null) Stats.CurrentArmor = Stats.NudeArmorItem;
				if (equipmentTypes.HasFlag(EquipmentTypes.Armor) && Stats.CurrentArmor != null)
				{
					var armorObject = Stats.EquipmentConfig.GetRandomArmor()?.ArmorObject;
					if (armorObject != null && armorObject.TryGetComponent(out Armor armor))
					{
						armor = Instantiate(armor);
						Actions.EquipArmor(armor, true, true);
						Stats.CurrentArmorInstance.Initialize();
					}
				}

				if (Stats.NudeHelmetItem != null) Stats.CurrentHelmet = Stats.NudeHelmetItem;
				if (equipmentTypes.HasFlag(EquipmentTypes.Helmet) && Stats.CurrentHelmet != null)
				{
					var helmetObject = Stats.EquipmentConfig.GetRandomHelmet()?.HelmetObject;
					if (helmetObject != null && helmetObject.TryGetComponent(out Helmet helmet))
					{
						helmet = Instantiate(helmet);
						Actions.EquipHelmet(helmet, true, true);
						Stats.CurrentHelmetInstance.Initialize();
					}
					else UseSpriteRandomizer();
				}
				else UseSpriteRandomizer();
			}
			else
			{
				// With no difficulty given, the enemy draws from its own lists. An empty weapon
				// list leaves any StartWeapon that is already set.
				if (Stats.PotentialWeapons.Count > 0)
				{
					Stats.StartWeapon = Stats.GetRandomWeapon();
				}
				if (Stats.StartWeapon != null) Actions.EquipWeapon(Stats.StartWeapon, true, true);

				if (Components.HatSpriteRenderer != null) Components.OriginalHatSprite = Components.HatSpriteRenderer.sprite;


				if (Stats.NudeArmorItem != null)
				{
					Stats.CurrentArmor = Stats.NudeArmorItem;
					if (Stats.PotentialArmors.Count > 0)
					{
						var armorObject = Stats.GetRandomArmor()?.ArmorObject;
						if (armorObject != null && armorObject.TryGetComponent(out Armor armor))
						{
							armor = Instantiate(armor);
							Actions.EquipArmor(armor, true, true);
							Stats.CurrentArmorInstance.Initialize();
						}
					}
				}


				if (Stats.NudeHelmetItem != null)
				{
					Stats.CurrentHelmet = Stats.NudeHelmetItem;
					if (Stats.PotentialHelmets.Count > 0)
					{
						var helmetObject = Stats.GetRandomHelmet()?.HelmetObject;
						if (helmetObject != null && helmetObject.TryGetComponent(out Helmet helmet))
						{
							helmet = Instantiate(helmet);
							Actions.EquipHelmet(helmet, true, true);
							Stats.CurrentHelmetInstance.Initialize();
						}
						else UseSpriteRandomizer();
					}
					else UseSpriteRandomizer();
				}
				else UseSpriteRandomizer();

				// The same evade distances as the difficulty path, applied when the flag was
				// already set on the stats.
				if (Stats.UseEvadeBehaviour)
				{
					Stats.OriginalStopDistance = 3.5f;
					Stats.RetreatDistance = 0.3f;
					Stats.OriginalAttackDistance = 1.4f;
				}
			}

			Stats.InitializedEquipment = true;
		}

		public override void
			DestroyOnDeath()
		{
			Destroy(gameObject);
		}

		public void
			HonkReaction(Vector3 pos)
		{
			// A living enemy joins combat on a honk, except when the player is the Monster
			// character, or when the enemy is a blob whose Iteration has reached NumberOfScales.
			if (Stats.Health > 0 && Player.CurrentPlayer.CharacterName != LocaDatabase.Characters.Monster)
			{
				if (Stats.EnemyType == CharacterStats.EnemyTypes.Blob
					&& Stats.Iteration == Stats.NumberOfScales) return;

				LuckyTower.Combat.CombatManager.AddEnemy(this, true, false);
			}
		}

		/// <summary>
		/// Spends a difficulty budget on random gear. For example, with all five candidates the
		/// costs add up to 2+1+1+2+3 = 9. The budget is 9 - 1 = 8, scaled by difficulty, so 0.5
		/// rounds to 4. If Armor is picked first (cost 2), 2 points remain, and Evade (cost 3) is
		/// pruned on the next draw.
		/// </summary>
		private EquipmentTypes
			GetEquipmentForDifficulty(float difficulty)
		{
			if (Stats.EquipmentConfig.Armors.Count > 0 && Stats.EquipmentConfig.ArmorProbability > 0f) m_potentialEquipment.Add(new Equipment(EquipmentTypes.Armor, 2, Stats.EquipmentConfig.ArmorProbability));
			if (Stats.EquipmentConfig.Helmets.Count > 0 && Stats.EquipmentConfig.HelmetProbability > 0f) m_potentialEquipment.Add(new Equipment(EquipmentTypes.Helmet, 1, Stats.EquipmentConfig.HelmetProbability));
			if (Stats.EquipmentConfig.EasyWeapons.Count > 0 && Stats.EquipmentConfig.EasyWeaponsProbability > 0f) m_potentialEquipment.Add(new Equipment(EquipmentTypes.LightWeapon, 1, Stats.EquipmentConfig.EasyWeaponsProbability));
			if (Stats.EquipmentConfig.ToughWeapons.Count > 0 && Stats.EquipmentConfig.ToughWeaponsProbability > 0f) m_potentialEquipment.Add(new Equipment(EquipmentTypes.ToughWeapon, 2, Stats.EquipmentConfig.ToughWeaponsProbability));
			if (Stats.EnemyType == CharacterStats.EnemyTypes.MeleeChar && Stats.EquipmentConfig.EvadeProbability > 0f) m_potentialEquipment.Add(new Equipment(EquipmentTypes.Evade, 3, Stats.EquipmentConfig.EvadeProbability));
			// With more than one candidate, one point is taken off, so even difficulty 1 cannot
			// pay for every candidate. With a single candidate there is no deduction: one Helmet
			// at difficulty 0.4 rounds to 0 and gives nothing, while 0.6 rounds to 1 and gives the
			// helmet.
			difficulty = Mathf.RoundToInt(difficulty * (m_potentialEquipment.Select(e => e.DifficultyIncrement).Sum() - (m_potentialEquipment.Count == 1 ? 0 : 1)));

			EquipmentTypes difficultyType = 0;
			int currentValue = 0;

			EquipmentTypes GetNextType()
			{
				// First drops every candidate that costs more than the remaining budget and adds
				// up the weights of the rest. It then draws a number in that range and walks the
				// list in the same order, taking the first candidate whose running weight reaches
				// the draw. That candidate's cost is charged and it is removed. Returns 0 when
				// nothing is affordable.
				float maxProbability = 0f;
				for (int i = m_potentialEquipment.Count - 1; i > -1; i--)
				{
					if (m_potentialEquipment[i].DifficultyIncrement <= difficulty - currentValue) maxProbability += m_potentialEquipment[i].Probability;
					else m_potentialEquipment.RemoveAt(i);
				}
				if (m_potentialEquipment.Count == 0) return 0;

				maxProbability = Random.Range(0f, maxProbability);
				float probability = 0f;
				for (int i = m_potentialEquipment.Count - 1; i > -1; i--)
				{
					probability += m_potentialEquipment[i].Probability;
					if (maxProbability <= probability)
					{
						currentValue += m_potentialEquipment[i].DifficultyIncrement;
						EquipmentTypes type = m_potentialEquipment[i].Type;
						m_potentialEquipment.RemoveAt(i);
						return type;
					}
				}
				return 0;
			}

			// Stops when the budget is spent or no candidates remain. OR-ing the picks builds the
			// flag set that InitializeEquipment reads.
			while (currentValue < difficulty && m_potentialEquipment.Count > 0)
			{
				var equipment = GetNextType();
				if (equipment == EquipmentTypes.LightWeapon)
				{
					m_potentialEquipment.RemoveAll(e => e.Type == EquipmentTypes.ToughWeapon);
				}
				else if (equipment == EquipmentTypes.ToughWeapon)
				{
					m_potentialEquipment.RemoveAll(e => e.Type == EquipmentTypes.LightWeapon);
				}
				difficultyType |= equipment;
			}
			return difficultyType;
		}
	}
}
