/*
 * Watches a 2D trigger for objects dropped into it and sorts each one that enters. When enabled,
 * the player raises OnPlayerEntered; objects on the drop layers that carry a PickupItem are
 * checked against a demanded item, a companion list and a corpse rule. The result fires
 * OnCorrectItemDropped or OnWrongItemDropped. The public properties set what counts as correct and
 * whether later drops are still handled, while Dropped, DroppedItem and ItemsInArea record what
 * has happened so far.
 */
namespace LuckyTower.Evelius
{
    using CharacterSystem;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>
    /// RequireComponent makes Unity add a Collider2D alongside this script; OnTriggerEnter2D is
    /// only called through a trigger collider.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class EveliusDropArea : MonoBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// Tested bitwise in OnTriggerEnter2D: an object on layer n passes when bit 1 &lt;&lt; n is
        /// set, so an object on layer 9 needs the bit with value 512 in the mask.
        /// </summary>
        [SerializeField] private LayerMask m_dropLayerMask;

        private bool m_onlyPickCorrect = false;
        private bool m_takeAnyItem = false;
        private bool m_dropped = false;
        private bool m_playerTrigger = false;
        private bool m_eatMultiple = false;
        private bool m_eatCorpses = false;

        private PickupItem m_demandedItem;
        /// <summary>
        /// Overwritten on every entry that reaches judging, before the item is checked, so after an
        /// entry that raises no event it still points at that item.
        /// </summary>
        [SerializeField, ReadOnly]
        private PickupItem m_droppedItem;

        /// <summary>
        /// Filled only when EatMultiple is on, so the duplicate check in the wrong-item branch only
        /// finds entries in that mode.
        /// </summary>
        [SerializeField, ReadOnly]
        private List<PickupItem> m_itemsInArea = new List<PickupItem>();
        private List<PickupItem> m_companionList = new List<PickupItem>();

        public UnityEvent OnCorrectItemDropped;
        public UnityEvent OnWrongItemDropped;
        public UnityEvent OnPlayerEntered;

        #endregion

        #region Fields

        private const string m_itemLayer = "Items";
        private const string m_playerLayer = "Player";

        /// <summary>
        /// Holds the item to match; the trigger compares it by ItemID and also accepts any item
        /// that this item's IsItemBetter approves.
        /// </summary>
        public PickupItem DemandedItemName { 
            get 
            {
                return m_demandedItem;
            } 
            set 
            {
                m_demandedItem = value;
            }
        }

        public PickupItem DroppedItem 
        { 
            get 
            {
                return m_droppedItem;
            }
            set 
            { 
                m_droppedItem = value; 
            } 
        }

        public bool Dropped 
        { 
            get 
            {
                return m_dropped;
            }
            set 
            { 
                m_dropped = value;
            } 
        }

        public bool OnlyPickCorrect 
        { 
            get 
            {
                return m_onlyPickCorrect;
            }
            set 
            { 
                m_onlyPickCorrect = value;
            } 
        }
        /// <summary>
        /// With nothing demanded and an empty companion list, TakeAnyItem only lets an entry be
        /// judged; the item then lands in the wrong-item branch, or nothing happens if
        /// OnlyPickCorrect is set.
        /// </summary>
        public bool TakeAnyItem 
        { 
            get 
            {
                return m_takeAnyItem;
            }
            set 
            { 
                m_takeAnyItem = value; 
            } 
        }

        public bool PlayerTrigger 
        { 
            get 
            { 
                return m_playerTrigger; 
            }
            set 
            {
                m_playerTrigger = value;
            }
        }

        public bool EatMultiple 
        { 
            get 
            { 
                return m_eatMultiple; 
            }
            set 
            { 
                m_eatMultiple = value;
            }
        }

        public bool EatCorpses
        {
            get
            {
                return m_eatCorpses;
            }
            set
            {
                m_eatCorpses = value;
            }
        }

        public List<PickupItem> ItemsInArea 
        { 
            get 
            { 
                return m_itemsInArea;
            } 
            set 
            { 
                m_itemsInArea = value;
            } 
        }

        /// <summary>
        /// Items in this list count as correct drops, and a non-empty list alone is enough to let
        /// entries be judged.
        /// </summary>
        public List<PickupItem> CompanionList 
        { 
            get 
            {
                return m_companionList;
            } 
            set 
            { 
                m_companionList = value;
            } 
        }

        #endregion

        #region Functions

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // The player check runs before the Dropped check, so the player still raises
            // OnPlayerEntered after an item was taken and is never judged as an item.
            if (m_playerTrigger && collision.gameObject.layer == LayerMask.NameToLayer(m_playerLayer)) 
            {
                OnPlayerEntered?.Invoke();
                return;
            }  
            else if (m_dropped && !m_eatMultiple)
            {
                // Both branches below set Dropped, so with EatMultiple off, the first judged item
                // closes the area to later entries, whether it was right or wrong.
                return;
            } else if (collision.gameObject.GetComponentInChildren<SpellHelper>() != null)
            {
                // Anything with a SpellHelper among its children is skipped before the layer test.
                return;
            }
            else if ((m_dropLayerMask.value & (1 << collision.gameObject.layer)) > 0)
            {
                if (m_demandedItem != null || m_takeAnyItem || m_companionList.Count > 0)
                {
                    bool isBetter = false;
                    m_droppedItem = collision.gameObject.GetComponentInChildren<PickupItem>();

                    if (m_droppedItem && m_demandedItem != null)
                    {
                        isBetter = m_demandedItem.IsItemBetter(m_droppedItem);
                    }

                    // An item is correct when its ID matches the demanded item, when IsItemBetter
                    // approves it, when EatCorpses is on and its ItemName is the literal
                    // "Monster", or when it is in CompanionList.
                    if ((m_demandedItem != null && m_droppedItem.ItemID == m_demandedItem.ItemID || isBetter) || 
                        ((m_eatCorpses && m_droppedItem.ItemName == "Monster") || (m_companionList != null && m_companionList.Contains(m_droppedItem))))
                    {
                        var baseAnimal = m_droppedItem.GetComponentInChildren<BaseAnimal>();
                        var animal = m_droppedItem.GetComponentInChildren<Character>();
                        
                        if (baseAnimal)
                        {
                            baseAnimal.GetComponent<BaseAnimalMovement>().Velocity = Vector2.zero;
                        }

                        if (animal && animal.Stats.CharacterType == CharacterTypes.Companion)
                        {
                            animal.Actions.Stay();
                            animal.Stats.WalkBehaviour = WalkBehaviours.Wait;
                            // Destroy on a component removes only the Character component and
                            // leaves the object in the area; companions in the wrong-item branch
                            // keep theirs.
                            Destroy(animal);
                        }

                        m_droppedItem.EnablePickup = false;
                        m_dropped = true;
                        OnCorrectItemDropped?.Invoke();
                        return;
                    }
                    else if (!m_onlyPickCorrect && !m_itemsInArea.Contains(m_droppedItem))
                    {
                        if (m_eatMultiple && m_droppedItem != null)
                        {
                            m_itemsInArea.Add(m_droppedItem);
                        }
                        
                        var followingCharacter = m_droppedItem.GetComponentInChildren<Character>();

                        if (followingCharacter && followingCharacter.Stats.CharacterType == CharacterTypes.Companion)
                        {
                            followingCharacter.Actions.Stay();
                            followingCharacter.Stats.WalkBehaviour = WalkBehaviours.Wait;
                        }

                        // Turning off both pickup and push keeps the taken item where it landed.
                        m_droppedItem.EnablePickup = false;
                        m_droppedItem.EnableItemPush = false;
                        
                        m_dropped = true;
                        OnWrongItemDropped?.Invoke();
                    }
                }
            }
        }

        #endregion
    }
}
