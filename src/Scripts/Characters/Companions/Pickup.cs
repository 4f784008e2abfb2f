/*
 * Watches a character's trigger for items and decides what that character takes. With
 * LookAtPickupCheck off it acts: blob enemies absorb items, and companions equip special
 * equipment, better armor or helmets, or higher-damage weapons. With it on, it only records the
 * candidate in Utilities.PickupCompanion, which OnTriggerExit2D clears again. Items the character
 * just dropped are ignored for five seconds through the OnDrop hook set up in Start.
 */
using LuckyTower.Combat;
using LuckyTower.Items;
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    public class PickupCheck : MonoBehaviour
    {
        /// <summary>
        /// Falls back to the Character in a parent when not assigned.
        /// </summary>
        [SerializeField] private Character m_character;
        [SerializeField] private bool LookAtPickupCheck;
        /// <summary>
        /// Object last recorded as a candidate in look mode, used to recognise it on exit.
        /// </summary>
        private GameObject m_item;
        /// <summary>
        /// Items dropped by this character within the last five seconds.
        /// </summary>
        private List<PickupItem> m_ignoreItems = new List<PickupItem>();

        private void Start()
        {
            if (m_character == null)
                m_character = GetComponentInParent<Character>();

            // Only the acting check subscribes, so in look mode the ignore list stays empty.
            if (!LookAtPickupCheck)
            {
                // Kept in a variable so the same delegate can be removed on death, after which the
                // check destroys its own object.
                System.Action<PickupItem> dropAction = (x) => HandleDropCooldown(x);
                m_character.Actions.OnDrop += dropAction;
                m_character.Actions.OnDeath += () =>
                {
                    m_character.Actions.OnDrop -= dropAction;
                    Destroy(gameObject);
                };
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Hidden characters pick up nothing.
            if (m_character.Stats.Hidden) return;

            ISpecialEquip specialEquip = null;

            // Requires the collider's layer to be in PickUpLayer, plus either a PickupItem on its
            // rigidbody or an ISpecialEquip below it. The non-short-circuit | runs both lookups,
            // so both out values are set.
            if (UtilityFunctions.LayerInMask(m_character.Components.PickUpLayer, collision.gameObject.layer) && collision.attachedRigidbody.TryGetComponent(out PickupItem itemInTrigger) | UtilityFunctions.TryGetComponentInChildren<ISpecialEquip>(collision.attachedRigidbody.gameObject, out specialEquip))
            {
                if (itemInTrigger == null)
                {
                    // Special equipment without a PickupItem is equipped straight away by acting
                    // companions, except during door transitions.
                    if (specialEquip != null && !LookAtPickupCheck && !GameManager.Instance.InEnterDoor && m_character.Stats.CharacterType == CharacterTypes.Companion)
                        specialEquip.Equip(m_character);
                    return;
                }
                if (m_ignoreItems.Contains(itemInTrigger)) return;
                if (!itemInTrigger.EnablePickup) return;
                if (itemInTrigger.OnTriggerPlate) return;
                if (itemInTrigger.ItemWeapon.WeaponWasThrown) return;
                // Loot, potions the player dropped and coins the player dropped are never taken.
                if (itemInTrigger.DroppedAsLoot || itemInTrigger.DroppedByPlayer && itemInTrigger.ItemType == PickupItem.ItemTypes.Potion || itemInTrigger.DroppedByPlayer && itemInTrigger.CompareTag("Coin")) return;
                if (!itemInTrigger.AllowRandoPickup && specialEquip == null) return;
                if (GameManager.Instance.InEnterDoor) return;

                // Blob enemies absorb any passing item without the value checks below.
                if (m_character.Stats.CharacterType == CharacterTypes.Enemy && m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Blob)
                {
                    (m_character.Actions as BlobAction).AddItemToBlob(itemInTrigger, false);
                    return;
                }

                if (m_character.Stats.CharacterType == CharacterTypes.Companion)
                {
                    if (specialEquip != null && !LookAtPickupCheck)
                    {
                        specialEquip.Equip(m_character);
                        return;
                    }

                    switch (itemInTrigger.ItemType)
                    {
                        case PickupItem.ItemTypes.Armor:
                            // Armor is taken only if the character has none or the new piece has a
                            // strictly higher armor value; equal values are skipped.
                            if (!itemInTrigger.TryGetComponent(out Armor armor) || (m_character.Stats.HasArmor && armor.CurrentArmorValue <= m_character.Stats.CurrentArmorInstance.CurrentArmorValue)) break;

                            if (!LookAtPickupCheck)
                                m_character.Actions.EquipArmor(armor);
                            else
                            {
                                m_character.Utilities.PickupCompanion = itemInTrigger;
                                m_item = itemInTrigger.gameObject;
                            }
                            break;

                        case PickupItem.ItemTypes.Helmet:
                            if (!itemInTrigger.TryGetComponent(out Helmet helmet) || (m_character.Stats.HasHelmet && helmet.CurrentArmorValue <= m_character.Stats.CurrentHelmetInstance.CurrentArmorValue)) break;

                            if (UtilityFunctions.TryGetComponentInChildren(itemInTrigger.gameObject, out HiveSpecialItem hiveItem))
                            {
                                // Hive helmets with bees left are refused. Otherwise equipping
                                // switches sounds to muffled, and unequipping switches them back
                                // and clears both handlers so they don't stack if the helmet is
                                // reused.
                                if (hiveItem.BeeCount > 0) return;

                                if (!LookAtPickupCheck)
                                {
                                    helmet.OnEquipEvent += () => m_character.Sounds.TransitionToMuffle();
                                    helmet.OnUnequipEvent += () => 
                                    {
                                        m_character.Sounds.TransitionToStandard();
                                        helmet.OnEquipEvent = null;
                                        helmet.OnUnequipEvent = null;
                                    };
                                }
                            }

                            if (!LookAtPickupCheck)
                                m_character.Actions.EquipHelmet(helmet);
                            else
                            {
                                m_character.Utilities.PickupCompanion = itemInTrigger;
                                m_item = itemInTrigger.gameObject;
                            }
                            break;

                        default:
                            // A weapon must do more damage than the current one to be taken.
                            if (m_character.Stats.HasWeapon && itemInTrigger.Damage <= m_character.Stats.CurrentWeapon.DamageCaused) return;
                            if (!LookAtPickupCheck)
                            {
                                m_character.Actions.PickUpAnimation(itemInTrigger);
                                itemInTrigger.ItemWeapon.PreventAllMovementWhileInUse = true;
                            }
                            else
                            {
                                m_character.Utilities.PickupCompanion = itemInTrigger;
                                m_item = itemInTrigger.gameObject;
                            }
                            break;
                    }
                }
            }
        }

        private void HandleDropCooldown(PickupItem droppedItem)
        {
            // Example: an item dropped at t = 20 is ignored until the five-second wait ends.
            DebugX.Log("adding " + droppedItem.ItemName + " to ignore items", DebugX.Team.Braretra);
            m_ignoreItems.Add(droppedItem);
            StartCoroutine(UtilityFunctions.Wait(5f, () =>
            {
                m_ignoreItems.Remove(droppedItem);
            }));
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            // The candidate is kept if it is also the object near the character.
            if (collision.gameObject == m_item && m_character.Utilities.PickupCompanion != m_character.Utilities.ObjectNearCharacter)
                m_character.Utilities.PickupCompanion = null;
        }
    }
}
