/*
 * Ties a wearable helmet object to its Helmet component so that equipping, unequipping and
 * breaking it behave correctly. Start finds the Helmet among the parents, hooks its destroy event
 * and, when an animator exists, keeps the sprite index in step with deterioration. Use equips the
 * helmet on a character (Monkey is refused), drops any price tag and records the wearer, attaching
 * the equip and unequip handlers once as tracked by m_eventSetup. When the helmet is destroyed,
 * InstantiateDestroyedHelmet spawns the broken pieces and gives them the helmet's material.
 */
using UnityEngine;
using LuckyTower.CharacterSystem;

namespace LuckyTower.Items
{
    public class HelmetSpecialItem : SpecialItem
    {
        /// <summary>
        /// True while the equip and unequip handlers are attached to m_helmet. It stops them being
        /// added twice, and HandleUnequip clears it when it detaches them.
        /// </summary>
        protected bool m_eventSetup = false;
        protected System.Action OnDestroyHandler = null;
        protected System.Action OnEquipHandler = null;
        protected System.Action OnUnequipHandler = null;

        protected Helmet m_helmet = null;
        /// <summary>
        /// Character that equipped this helmet through Use; it is preferred over the helmet's Owner
        /// when choosing where broken pieces appear.
        /// </summary>
        protected LuckyTower.CharacterSystem.Character m_wearingHelmet = null;
        /// <summary>
        /// Makes InitializeEvents run only once, so the destroy handler is not subscribed a second
        /// time when it is called both from Start and from elsewhere.
        /// </summary>
        protected bool m_initializedEvents = false;

        private SpriteRenderer[] m_Sprites;
        protected override void Start()
        {
            base.Start();
            m_helmet = GetComponentInParent<Helmet>();

            if(m_helmet != null)
            {
                InitializeEvents(m_helmet);
            }

            if (m_animator != null)
            {
                m_helmet.OnDetoriationChange += (int x) => { 
                    AdjustAnimator(x); };
                AdjustAnimator(m_helmet.HelmetItem.armorValue);
            }
        }

        /// <summary>
        /// May run before Start, which then skips the work through m_initializedEvents; a Helmet
        /// already stored in m_helmet takes precedence over h.
        /// </summary>
        public void InitializeEvents(Helmet h)
        {
            if(m_initializedEvents)
            {
                return;
            }

            if(m_helmet == null)
            {
                m_helmet = h;
            }

            if (OnDestroyHandler == null)
            {
                OnDestroyHandler += () => { 
                    InstantiateDestroyedHelmet(); };
            }

            if (OnEquipHandler == null)
            {
                OnUnequipHandler += () => { 
                    HandleUnequip(); };
            }

            // Only the destroy handler is subscribed here; the equip and unequip handlers are
            // attached later by SetupEvents or Use.
            m_helmet.OnDestroyEvent += OnDestroyHandler;

            m_initializedEvents = true;
        }

        public void SetupEvents()
        {
            if(m_helmet != null && !m_eventSetup)
            {
                m_helmet.OnEquipEvent += OnEquipHandler;
                m_helmet.OnUnequipEvent += OnUnequipHandler;
                m_eventSetup = true;
            }
        }

        public override bool Use(LuckyTower.CharacterSystem.Character character)
        {
            if (character.CharacterName == LocaDatabase.Characters.Monkey)
            {
                return false;
            }

            if (m_helmet != null)
            {
                if (!m_eventSetup)
                {
                    m_helmet.OnEquipEvent += OnEquipHandler;
                    m_helmet.OnUnequipEvent += OnUnequipHandler;
                    m_eventSetup = true;

                }

                PickupItem item = null;
                if (GetComponent<PickupItem>() != null)
                {
                    item = GetComponent<PickupItem>();
                }
                else if (GetComponentInParent<PickupItem>() != null)
                {
                    item = GetComponentInParent<PickupItem>();
                }

                if (item != null && item.HasPriceTag)
                {
                    item.DropPriceTag();
                }


                m_wearingHelmet = character;
                character.Actions.EquipHelmet(m_helmet);
                if (character.Stats.ItemInSecondHand != null)
                {
                    character.Actions.SwapItemsInHand(false);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        void AdjustAnimator(int value)
        {
            if (m_animator != null)
            {
                m_animator.SetFloat("SpriteIndex", m_helmet.HelmetItem.GetCurrentDamageSpriteIndex(value));
            }
        }
        void HandleUnequip()
        {
            if(m_eventSetup)
            {
                // Assigning null removes every subscriber to these events, not only this item's
                // handlers; resetting m_eventSetup lets a later Use add them again.
                m_helmet.OnEquipEvent = null;
                m_helmet.OnUnequipEvent = null;
                m_eventSetup = false;
            }

            m_wearingHelmet = null;
        }

        void InstantiateDestroyedHelmet()
        {
            Vector2 position;
            Vector2 dropVelocity;
            // With no broken-helmet prefabs nothing is spawned, and the break sound below is
            // skipped as well.
            if (m_helmet.HelmetItem.DestroyedHelmet.Count == 0)
            {
                return;
            }

            // Spawn position is chosen in this order: the character recorded by Use, then the
            // helmet's Owner, then this object's own position.
            if (m_wearingHelmet != null)
            {
                position = m_wearingHelmet.Components.ArmorInventory.position;
                dropVelocity = new Vector2(m_wearingHelmet.transform.localScale.x * -1, 1) * m_wearingHelmet.Components.ItemDropForce;
                float m_rand = m_wearingHelmet.Components.MaxItemDropRotationForce;
            }
            else if (m_helmet.Owner != null)
            {
                position = m_helmet.Owner.Components.ArmorInventory.position;
                dropVelocity = new Vector2(m_helmet.Owner.transform.localScale.x * (m_helmet.Owner.Stats.FacingDirection == LuckyTower.CharacterSystem.FacingDirections.right ? -1 : 1), 1) * m_helmet.Owner.Components.ItemDropForce;
                float m_rand = m_helmet.Owner.Components.MaxItemDropRotationForce;
            }
            else
            {
                position = transform.position;
                dropVelocity = Vector2.zero;
            }

            m_Sprites = m_helmet.HelmetItem.DestroyedHelmet[0].GetComponentsInChildren<SpriteRenderer>(true);

            foreach (GameObject helmetPiece in m_helmet.HelmetItem.DestroyedHelmet)
            {
                GameObject newHelmet = Instantiate(helmetPiece, position, Quaternion.identity, m_helmet.Owner != null ? m_helmet.Owner.transform.parent : GameManager.Instance.CurrentRoom.transform);
                Rigidbody2D rb = newHelmet.GetComponent<Rigidbody2D>();

                // Each spawned piece takes the helmet renderer's current material, so the pieces
                // match the worn helmet's look.
                ApplyDestroyedMaterials(newHelmet);
            }
            if (GameManager.Instance.EnableFoleySounds)
            {
                // The break sound comes from a PickupItem on the helmet object itself, and it
                // plays only when foley sounds are enabled.
                if (m_helmet.TryGetComponent(out PickupItem pickupItem))
                {
                    pickupItem.PlaySound(ItemActionTypes.Break);
                }
            }
        }
        /// <summary>
        /// Gives every SpriteRenderer under the given object, inactive ones included, the helmet
        /// renderer's material; if that material is null, the pieces keep their own.
        /// </summary>
        void ApplyDestroyedMaterials(GameObject m_destroyedHelmetParts)
        {
            m_Sprites = m_destroyedHelmetParts.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (SpriteRenderer spriteRenderer in m_Sprites)
            {
                if (m_helmet.Renderer.material != null)
                {
                    spriteRenderer.material = m_helmet.Renderer.material;
                }
            }
        }
    }
}
