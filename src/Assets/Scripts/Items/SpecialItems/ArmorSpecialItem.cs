/*
 * Lets a character put on an armor piece by using it, and when that armor is destroyed, spawns its
 * broken pieces and throws them away from whoever wore it. InitializeSpecialItem finds the Armor,
 * subscribes the destroy handler once, and drives the damage sprite from deterioration changes.
 * Equip and unequip handlers are attached on the first Use and detached on unequip, with
 * m_eventSetup tracking this so they are never added twice. m_wearingArmor records the current
 * wearer for the break effect.
 */
using LuckyTower.CharacterSystem;
using System;
using UnityEngine;

namespace LuckyTower.Items
{
    public class ArmorSpecialItem : SpecialItem
    {
        /// <summary>
        /// True while the equip and unequip handlers are subscribed to m_armor.
        /// </summary>
        protected bool m_eventSetup;

        protected Armor m_armor;

        /// <summary>
        /// Set on Use and cleared on unequip; decides where broken pieces spawn.
        /// </summary>
        protected Character m_wearingArmor;

        protected Action<bool> OnDestroyHandler;

        protected Action OnEquipHandler;

        protected Action OnUnequipHandler;

        protected bool m_initializedEvents;

        private SpriteRenderer[] m_sprites;

        public Armor Armor { get => m_armor; set => m_armor = value; }

        public override void InitializeSpecialItem()
        {
            base.InitializeSpecialItem();
            // An armor that was already assigned, for example through InitializeEvents, is kept.
            if (m_armor == null)
            {
                m_armor = GetComponentInParent<Armor>();
            }

            if (m_armor != null)
            {
                InitializeEvents(m_armor);
            }

            if (m_animator != null)
            {
                m_armor.OnDetoriationChange += x => { AdjustAnimator(x); };
                // Applies the current armor value right away, so the sprite is correct before any
                // deterioration event fires.
                AdjustAnimator(m_armor.ArmorItem.armorValue);
            }
        }

        public void InitializeEvents(Armor a)
        {
            // Prevents a second destroy handler from stacking up when both initialization paths
            // run.
            if (m_initializedEvents) return;

            if (m_armor == null)
            {
                m_armor = a;
            }

            OnDestroyHandler += x => { InstantiateDestroyedArmor(x); };
            OnUnequipHandler += () => { HandleUnequip(); };
            m_armor.OnDestroyEvent += OnDestroyHandler;

            m_initializedEvents = true;
        }

        public void SetupEvents()
        {
            if (m_armor != null && !m_eventSetup)
            {
                m_armor.OnEquipEvent += OnEquipHandler;
                m_armor.OnUnequipEvent += OnUnequipHandler;
                m_eventSetup = true;
            }
        }

        public override bool Use(Character character)
        {
            // Monkey characters can't wear armor, so Use reports failure before anything is
            // subscribed.
            if (character.CharacterName == LocaDatabase.Characters.Monkey)
            {
                return false;
            }

            if (m_armor != null)
            {
                if (!m_eventSetup)
                {
                    m_armor.OnEquipEvent += OnEquipHandler;
                    m_armor.OnUnequipEvent += OnUnequipHandler;
                    m_eventSetup = true;
                }

                // Equipping an item that is for sale drops its price tag.
                if (UtilityFunctions.TryGetComponentInParent<PickupItem>(gameObject, out var item))
                {
                    if (item.HasPriceTag)
                    {
                        item.DropPriceTag();
                    }
                }

                character.Actions.EquipArmor(m_armor);

                m_wearingArmor = character;

                if (character.Stats.ItemInSecondHand != null)
                {
                    character.Actions.SwapItemsInHand(false);
                }

                return true;
            }
            return false;
        }

        private void AdjustAnimator(int value)
        {
            if (m_animator != null)
            {
                m_animator.SetFloat("SpriteIndex", m_armor.ArmorItem.GetCurrentDamageSpriteIndex(value));
            }
        }

        private void HandleUnequip()
        {
            // Detaching here lets the next Use subscribe again without creating duplicates.
            if (m_eventSetup)
            {
                m_armor.OnEquipEvent -= OnEquipHandler;
                m_armor.OnUnequipEvent -= OnUnequipHandler;
                m_eventSetup = false;
            }
            m_wearingArmor = null;
        }

        private void InstantiateDestroyedArmor(bool instantiate)
        {
            // When called with false, the armor breaks without leaving any pieces.
            if (!instantiate) return;
            if (m_armor.ArmorItem.DestroyedArmors.Count == 0) return;

            Vector2 pos;
            Vector2 direction;
            float itemDropRotation;
            // Pieces spawn from the current wearer first, then from the armor's owner, and
            // otherwise from this object with no throw.
            if (m_wearingArmor != null)
            {
                pos = m_wearingArmor.Components.ArmorInventory.position;
                // The x sign is opposite to the wearer's scale, so pieces are thrown backwards: a
                // scale of 1 with ItemDropForce 2 gives (-2, 2), and AddForce below scales this by
                // mass times 50, giving (-100, 100) times mass.
                direction = new Vector2(m_wearingArmor.transform.localScale.x * -1, 1) * m_wearingArmor.Components.ItemDropForce;
                itemDropRotation = m_wearingArmor.Components.MaxItemDropRotationForce;
            }
            else if (m_armor.Owner != null)
            {
                pos = m_armor.Owner.Components.ArmorInventory.position;
                // For an owner, the x sign also depends on FacingDirection: facing right uses
                // minus the scale, and any other direction uses the scale itself.
                direction = new Vector2(m_armor.Owner.transform.localScale.x * ((m_armor.Owner.Stats.FacingDirection == FacingDirections.right) ? -1 : 1), 1) * m_armor.Owner.Components.ItemDropForce;
                itemDropRotation = m_armor.Owner.Components.MaxItemDropRotationForce;
            }
            else
            {
                pos = transform.position;
                direction = Vector2.zero;
                itemDropRotation = 0;
            }
            foreach (GameObject item in m_armor.ArmorItem.DestroyedArmors)
            {
                // Pieces go under the owner's parent when there is one, otherwise under the
                // current room.
                GameObject destroyedItem = Instantiate(item, pos, Quaternion.identity, m_armor.Owner != null && m_armor.Owner.transform.parent != null ? m_armor.Owner.transform.parent : GameManager.Instance.CurrentRoom.transform);
                Rigidbody2D destroyedItemRigidbody = destroyedItem.GetComponent<Rigidbody2D>();

                ApplyDestroyedMaterials(destroyedItem);
                destroyedItemRigidbody.AddForce(direction * destroyedItemRigidbody.mass * 50);
                // Torque is a random 50 to 100 percent of the maximum rotation force, scaled by
                // mass.
                destroyedItemRigidbody.AddTorque(UnityEngine.Random.Range(0.5f, 1f) * itemDropRotation * destroyedItemRigidbody.mass);
            }

            if (GameManager.Instance.EnableFoleySounds && m_armor.TryGetComponent<PickupItem>(out var item2))
                item2.PlaySound(ItemActionTypes.Break);
        }

        private void ApplyDestroyedMaterials(GameObject m_destroyedArmorParts)
        {
            // Includes inactive children, so hidden sprites also get the armor's material.
            m_sprites = m_destroyedArmorParts.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (var item in m_sprites)
            {
                if (m_armor.Renderer.material != null)
                {
                    item.material = m_armor.Renderer.material;
                }
            }
        }
    }
}
