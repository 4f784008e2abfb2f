/*
 * Base class for puzzle potions. It decides from two ingredients whether this is the potion being
 * brewed, and delivers its status by drinking, by a direct hit, or by breaking and splashing every
 * affected target within m_potionRadius. Hits meet at WaitForBreak, which waits one frame,
 * re-equips the owner's weapon and breaks the bottle; the break event then calls
 * ActOnAllCharacters. The shared m_destroyed flag makes the first hit or splash the only one that
 * acts. Every effect is skipped in the Village scene, and subclasses override the per-target
 * PotionEffect overloads.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Potions
{
    public class PuzzlePotion : SpecialItem
    {
        [Header("Ingredients for potion")]
        [SerializeField] PickupItem.Ingredient m_ingredientNeededOne;
        [SerializeField] PickupItem.Ingredient m_ingredientNeededTwo;

        /// <summary>
        /// Status given to targets. None also blocks drinking through Use and the break-time area
        /// effect set up in Start.
        /// </summary>
        [SerializeField] protected Status m_statusEffect;
        [SerializeField] protected float m_effectTime = 30;

        [Header("References")]
        [SerializeField] protected SpriteRenderer m_liquidInBottle;
        [SerializeField] protected GameObject m_emptyBottle;

        /// <summary>
        /// Looked up in Start on the same object. WaitForBreak dereferences it, so potions that
        /// break on hit need this component.
        /// </summary>
        protected BreakFromFall m_breakFromFall;

        [SerializeField] protected bool m_breakOnDrink = true;

        protected List<IAffectedByPotion> m_toBeUsedOn = new List<IAffectedByPotion>();

        /// <summary>
        /// Set by the first hit or splash. ActOnAllCharacters returns early while it is set, so the
        /// effect lands only once.
        /// </summary>
        private bool m_destroyed = false;

        /// <summary>
        /// Stored in a field so the same delegate instance can later be removed from the break
        /// event, as GooPotion does.
        /// </summary>
        protected UnityAction m_actingOnAllCharactersAction;


        public Status PotionStatusEffect
        {
            get { return m_statusEffect; }
            set { m_statusEffect = value; }
        }
        public SpriteRenderer LiquidInBottle { get { return m_liquidInBottle; } }

        public BreakFromFall BreakFromFall { get { return m_breakFromFall; } }
        public bool BreakOnDrink { get => m_breakOnDrink; }

        /// <summary>
        /// Assigned through the Cauldron setter. When it stays null, TellCauldronDoneFilling only
        /// re-enables the item.
        /// </summary>
        private PuzzleCauldron cauldron;

        /// <summary>
        /// Radius of the OverlapCircleAll splash in GetAllCharacters.
        /// </summary>
        [SerializeField] float m_potionRadius = 1f;
        public PuzzleCauldron Cauldron { set => cauldron = value; }

        /// <summary>
        /// Single-ingredient recipes are tried first, then two-ingredient recipes in either order.
        /// </summary>
        public bool MakeThisPotion(PickupItem.Ingredient ingredient1, PickupItem.Ingredient ingredient2)
        {
            if (MakeThisPotion_SingleIngredient(ingredient1, ingredient2))
            {
                return true;
            }

            if (MakeThisPotion_DualIngredient(ingredient1, ingredient2))
            {
                return true;
            }

            return false;
        }

        private bool MakeThisPotion_SingleIngredient(PickupItem.Ingredient ingredient1, PickupItem.Ingredient ingredient2)
        {
            // Example: with needed (None, B), the inputs (B, C) and (C, B) both match. The
            // non-short-circuit & and | give the same result as && and || here, because every
            // operand is a plain comparison.
            if (m_ingredientNeededOne.Equals(PickupItem.Ingredient.None) & (m_ingredientNeededTwo.Equals(ingredient1) | m_ingredientNeededTwo.Equals(ingredient2)))
            {
                return true;
            }

            if (m_ingredientNeededTwo.Equals(PickupItem.Ingredient.None) & (m_ingredientNeededOne.Equals(ingredient1) | m_ingredientNeededOne.Equals(ingredient2)))
            {
                return true;
            }

            return false;
        }

        private bool MakeThisPotion_DualIngredient(PickupItem.Ingredient ingredient1, PickupItem.Ingredient ingredient2)
        {
            // Example: needed (A, B) matches the inputs (A, B) and (B, A), but not (A, A).
            if (ingredient1.Equals(m_ingredientNeededOne) & ingredient2.Equals(m_ingredientNeededTwo))
            {
                return true;
            }

            if (ingredient2.Equals(m_ingredientNeededOne) & ingredient1.Equals(m_ingredientNeededTwo))
            {
                return true;
            }

            return false;
        }

        protected override void Start()
        {
            // The status check below sees m_statusEffect as it is when this runs. A subclass that
            // sets its status before base.Start therefore decides whether the listener is added.
            InitializeSpecialItem();

            m_actingOnAllCharactersAction = () => ActOnAllCharacters();

            m_breakFromFall = GetComponent<BreakFromFall>();

            if (m_breakFromFall && m_statusEffect != Status.None)
            {
                m_breakFromFall.OnBreak.AddListener(m_actingOnAllCharactersAction);
            }

            // A potion that starts unpickable plays its DisablePickup animation;
            // TellCauldronDoneFilling enables pickup later.
            if(!m_parentItem.EnablePickup)
            {
                m_animator.SetTrigger("DisablePickup");
            }
        }

        /// <summary>
        /// Using the potion means drinking it.
        /// </summary>
        public override bool Use(Character character)
        {
            // Monkey never drinks, and a potion with no status cannot be drunk here. Otherwise
            // only the drink animation is started.
            if (character.CharacterName == LocaDatabase.Characters.Monkey)
            {
                return false;
            }

            if (m_statusEffect == Status.None)
            {
                return false;
            }

            character.Actions.StartDrinkPotionAnimation(this);
            return true;
        }

        /// <summary>
        /// Sends one target to every matching overload, so a single target can receive several
        /// effects. An EveliusHunter or Trap on ObjectToAffect or its parents is affected, and so
        /// is the target itself when its exact runtime type is Player, NPC, Enemy or Weapon;
        /// subclasses of those types match none of these direct branches.
        /// </summary>
        protected void PotionEffect(IAffectedByPotion affected)
        {
            if (GameManager.Instance.SceneName == GameData.SceneName.Village)
            {
                return;
            }

            LuckyTower.Evelius.EveliusHunter evelius = null;
            if (affected.ObjectToAffect.GetComponentInParent<LuckyTower.Evelius.EveliusHunter>() != null)
            {
                evelius = affected.ObjectToAffect.GetComponentInParent<LuckyTower.Evelius.EveliusHunter>();
            }
            if (evelius != null)
            {
                PotionEffect(evelius);
            }

            Character character = null;
            if (affected.GetType() == typeof(Player) || affected.GetType() == typeof(NPC) || affected.GetType() == typeof(Enemy))
            {
                character = (Character)affected;
            }
            if (character != null)
            {
                PotionEffect(character);
            }

            Weapon weapon = null;
            if (affected.GetType() == typeof(Weapon))
            {
                weapon = (Weapon)affected;
            }
            if (weapon != null)
            {
                PotionEffect(weapon);
            }

            Trap trap = null;
            if (affected.ObjectToAffect.GetComponentInParent<Trap>() != null)
            {
                trap = affected.ObjectToAffect.GetComponentInParent<Trap>();
            }
            if (trap != null)
            {
                PotionEffect(trap);
            }
        }

        /// <summary>
        /// Default overloads apply m_statusEffect to the target. Each repeats the Village check
        /// because hit handlers and subclasses call them directly.
        /// </summary>
        protected virtual void PotionEffect(LuckyTower.Evelius.EveliusHunter evelius)
        {
            if (GameManager.Instance.SceneName == GameData.SceneName.Village)
            {
                return;
            }
            evelius.Actions.AddPotionEffect(m_statusEffect);
        }

        protected virtual void PotionEffect(Character character)
        {
            if (GameManager.Instance.SceneName == GameData.SceneName.Village)
            {
                return;
            }
            character.StatusEffects.AddStatusEffect(m_statusEffect, m_effectTime);
        }

        protected virtual void PotionEffect(Weapon weapon)
        {
            if (GameManager.Instance.SceneName == GameData.SceneName.Village)
            {
                return;
            }
            weapon.AddEffect(m_statusEffect);
        }

        protected virtual void PotionEffect(Trap trap)
        {
            if (GameManager.Instance.SceneName == GameData.SceneName.Village)
            {
                return;
            }
            trap.AddPotionEffect(m_statusEffect, m_effectTime);
        }


        /// <summary>
        /// Makes the item pickable, pushable and collidable again, then lets the cauldron accept
        /// ingredients if one was assigned.
        /// </summary>
        public void TellCauldronDoneFilling()
        {
            m_parentItem.EnablePickup = true;
            m_parentItem.EnableItemPush = true;
            m_parentItem.Collider.enabled = true;
            if (cauldron)
            {
                cauldron.StartIngredientInput();
            }
        }


        // Methods about potion Hit:

        protected override void Attack()
        {
            // Only a player-held potion checks for NPCs. It casts a ray from the last hit's start
            // point, in the facing direction given by the sign of localScale.x, over the last hit
            // length, against a single-layer mask.
            base.Attack();

            if (m_parentWeapon.Owner != null && m_parentWeapon.Owner.Stats.CharacterType == CharacterTypes.Player)
            {
                RaycastHit2D hit = Physics2D.Raycast(m_parentWeapon.LastHitStartPoint,
                    Player.CurrentPlayer.transform.localScale.x > 0 ? Vector2.right : Vector2.left, m_parentWeapon.LastHitLength, 1 << 23);
                if (hit && hit.rigidbody.gameObject.TryGetComponent(out NPC NPC) && IsAffectedByPotion(NPC))
                {
                    DebugX.Log("potion attack hitting: " + NPC.Stats.CharacterName, Color.green, DebugX.Team.Braretra);
                    // The splash excludes the player and runs before the delayed break.
                    // m_destroyed is therefore already set when OnBreak fires, and the area effect
                    // is not repeated.
                    StartCoroutine(WaitForBreak());
                    ActOnAllCharacters(false);
                }
            }
        }

        protected override void EnemyHit(Character c)
        {
            // Stops repeated contacts from acting during the frame before the bottle breaks.
            if (m_destroyed)
            {
                return;
            }
            m_destroyed = true;

            StartCoroutine(WaitForBreak());

            // Damage potions splash everyone around instead of only the hit enemy. The flag is
            // cleared first because ActOnAllCharacters would otherwise return at once; it sets the
            // flag again itself.
            if (PotionStatusEffect == Status.Damage)
            {
                m_destroyed = false;
                ActOnAllCharacters();
                return;
            }

            // Other potions affect only the enemy that was hit, and only if it can take this
            // status.
            if (IsAffectedByPotion(c))
            {
                PotionEffect(c);
            }
        }

        protected override void DamagableHit(Damagable d)
        {
            // Here the flag is set only when the target can take the status, so an unaffected
            // Damagable neither breaks the potion nor blocks a later hit.
            if (IsAffectedByPotion(d))
            {
                if (m_destroyed)
                {
                    return;
                }
                m_destroyed = true;

                StartCoroutine(WaitForBreak());

                PotionEffect(d);
            }
        }

        protected override void ItemHit(PickupItem i)
        {
            // Items are checked through their weapon component, with the same once-only guard as
            // DamagableHit.
            if (IsAffectedByPotion(i.ItemWeapon))
            {
                if (m_destroyed)
                {
                    return;
                }
                m_destroyed = true;
                DebugX.Log("potion hitting item: " + i.ItemName, Color.green, DebugX.Team.Braretra);
                StartCoroutine(WaitForBreak());
                PotionEffect(i.ItemWeapon);
            }
        }

        public virtual PickupItem DrinkPotion(Character c)
        {
            // The effect goes to the drinker only, with no splash. An empty bottle replaces the
            // destroyed potion, and its PickupItem is returned to the caller.
            PotionEffect(c);

            // Spawn Bottle
            GameObject bottle = Instantiate(m_emptyBottle);
            bottle.transform.position = transform.position;

            // Destroy Potion
            Destroy(gameObject);

            return bottle.GetComponent<PickupItem>();
        }

        IEnumerator WaitForBreak()
        {
            // Waiting one frame lets the current hit finish. The owner's throw state is then
            // cleared and their weapon re-equipped before the bottle breaks and OnBreak fires.
            yield return null;
            if (m_parentWeapon.Owner != null)
            {
                m_parentWeapon.Owner.Actions.ThrowItem = false;
                m_parentWeapon.Owner.Actions.EquipWeapon();
            }
            m_breakFromFall.ObjectBreak();
        }

        /// <summary>
        /// With inculePlayer false, Player.CurrentPlayer is left out. The flag is set before
        /// gathering targets, so it stays set even when nothing in range is affected.
        /// </summary>
        void ActOnAllCharacters(bool inculePlayer = true)
        {
            if (m_destroyed)
            {
                return;
            }
            m_destroyed = true;

            List<IAffectedByPotion> affectedList = GetAllCharacters(inculePlayer);
            if (affectedList.Count == 0)
            {
                return;
            }


            foreach (IAffectedByPotion affected in affectedList)
            {
                PotionEffect(affected);
            }
        }

        /// <summary>
        /// Maps the potion's status to the target's matching capability flag. Example: a Fast
        /// potion affects the target only when PotionEffects.CanBeFast is true. None, and any
        /// status not listed, returns false.
        /// </summary>
        private bool IsAffectedByPotion(IAffectedByPotion character)
        {
            switch (PotionStatusEffect)
            {
                case Status.Drunk:
                    if (character.PotionEffects.CanBeDrunk)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                case Status.Fast:
                    if (character.PotionEffects.CanBeFast)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                case Status.InLove:
                    if (character.PotionEffects.CanBeInLove)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                case Status.Poisoned:
                    if (character.PotionEffects.CanBePoisoned)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                case Status.Silent:
                    if (character.PotionEffects.CanBeSilenced)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                case Status.Strong:
                    if (character.PotionEffects.CanBeStrengthened)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                case Status.Weird:
                    if (character.PotionEffects.CanBeWeirdened)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                case Status.Transform:
                    if (character.PotionEffects.CanBeTransformed)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                case Status.Kill:
                    if (character.PotionEffects.CanBeKilled)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                case Status.Damage:
                    if (character.PotionEffects.CanBeDamaged)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                case Status.Anti:
                    if (character.PotionEffects.CanBeCleansed)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                case Status.Water:
                    if (character.PotionEffects.CanBeWatered)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                case Status.Gold:
                    if (character.PotionEffects.CanBeGoldened)
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                case Status.None:
                    return false;
                default:
                    break;
            }

            return false;
        }

        private List<IAffectedByPotion> GetAllCharacters(bool includePlayer)
        {
            List<IAffectedByPotion> list = new List<IAffectedByPotion>();

            // Every collider within m_potionRadius of the potion is considered; a TargetMask of 0
            // accepts every layer.
            Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, m_potionRadius);
            DebugX.DrawCircle(transform.position, m_potionRadius, DebugX.Team.Braretra);

            foreach (Collider2D hit in hits)
            {
                if(TargetMask.value == 0 || UtilityFunctions.LayerInMask(TargetMask, hit.gameObject.layer))
                {
                    IAffectedByPotion target = null;
                    List<IAffectedByPotion> allTargets = hit.gameObject.GetComponents<IAffectedByPotion>().ToList();
                    // When one object has several IAffectedByPotion components, a living Character
                    // wins, then a Weapon, then a Damagable. A dead Character falls through to the
                    // later choices.
                    if(allTargets != null && allTargets.Count > 1)
                    {
                        if(hit.gameObject.TryGetComponent(out Character character) && character.Stats.Health > 0)
                        {
                            target = character;
                        }
                        else if(hit.gameObject.GetComponent<Weapon>() != null)
                        {
                            target = hit.gameObject.GetComponent<Weapon>();
                        }
                        else
                        {
                            target = hit.gameObject.GetComponent<Damagable>();
                        }
                    }
                    else if(allTargets != null && allTargets.Count == 1)
                    {
                        target = allTargets[0];
                    }

                    if(target != null)
                    {
                        // A Damage potion always takes weapons even without CanBeDamaged, so the
                        // splash can push them. Contains drops duplicates when several colliders
                        // lead to the same target.
                        if(IsAffectedByPotion(target) || (target.GetType() == typeof(Weapon) && PotionStatusEffect == Status.Damage))
                        {
                            if(!list.Contains(target))
                            {
                                list.Add(target);
                            }
                        }
                    }
                }
            }

            // The player is removed after gathering; Remove does nothing when the player was not
            // in range.
            if (!includePlayer)
            {
                list.Remove(Player.CurrentPlayer);
            }

            return list;
        }

        /// <summary>
        /// Euclidean distance between two points, the same value Vector2.Distance gives.
        /// </summary>
        private float GetDistance(Vector2 p1, Vector2 p2)
        {
            float x = Mathf.Pow(p1.x - p2.x, 2);
            float y = Mathf.Pow(p1.y - p2.y, 2);

            return Mathf.Sqrt(x + y);
        }
    }
}
