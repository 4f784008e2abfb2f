/*
 * Drops a loot location's contents into the current room and keeps the shared LootLog in step with
 * what is still unlooted. OnEnable registers the location and builds a readable location string,
 * Awake picks prefab or scene-object mode, and Start fills objectsToLoot from the LootLog or from
 * a local roll. DropLoot releases one item per call, DropAllLoot empties everything, and
 * DropInventory throws out the carried objects. Every drop runs SetSpawnPositions first, then
 * shares the same spawn position, facing and impulse logic. The static gold sack flag is shared by
 * all instances, so the extra sack drops at most once until it is reset.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Works in two modes: with prefabs it spawns copies of the items in objectsToLoot, and without
    /// them it re-enables existing objects listed in LootObjects and hands them to the room.
    /// </summary>
    public class DropItem : MonoBehaviour, ILootLocation
    {
        #region Public Fields
        public PickupItem LootAttachedTo;
        public List<PickupItem> RequiredObjects = new List<PickupItem>();
        public List<GameObject> CarriedObjects = new List<GameObject>();

        /// <summary>
        /// Explicit ILootLocation members map straight onto the public fields, so the LootLog and
        /// the inspector see the same lists.
        /// </summary>
        List<PickupItem> ILootLocation.RequiredObjects
        {
            get { return RequiredObjects; }
            set { RequiredObjects = value; }
        }

        List<PickupItem> ILootLocation.AlwaysDropObjects
        {
            // ToList builds a new list, so adding to or removing from the returned list leaves
            // CarriedObjects unchanged; any entry without a PickupItem appears as null.
            get { 
                return CarriedObjects.Select(a => a.GetComponent<PickupItem>()).ToList(); 
            }
            set { 
                // Stores the items' GameObjects, which DropInventory later instantiates as
                // templates.
                CarriedObjects = value.Select(a => a.gameObject).ToList(); 
            }
        }

        /// <summary>
        /// In prefab mode this is replaced by RollForLoot with one element per rolled item, so it
        /// can differ from what the inspector showed.
        /// </summary>
        List<WeightedElement<PickupItem>> ILootLocation.PotentialLootObjects => LootObjects;

        public List<WeightedElement<PickupItem>> LootObjects;
        public LootObjects AdditionalLoot;

        [Tooltip("If this script is not on the gameobject that is looted")]
        public GameObject LootableObject;

        [Tooltip("Chance that a (one time per run) gold sack drops instead of a gold coin")]
        [Range(0f, 100f)]
        public float m_extraGoldSackChance;

        [Tooltip("Uses the direction but not the position of the LootableObject")]
        public bool JustUseDirection;

        /// <summary>
        /// Count of items still to drop; DropLoot and DropAllLoot decrement it, and Looted reports
        /// true once it reaches zero or below.
        /// </summary>
        public int NumberOfItemsDropped;
        public bool AddForce = true;
        public bool DropAdditionalLoot;
        [Tooltip("Use the direction of the parent object to throw items only in one direciton")]
        public bool UseDirection;
        [Tooltip("This used to be constant and forced to follow the formula y = 2 * x. Sp please don't just change this variable everywhere for no reason.")]
        [SerializeField] private Vector2 m_forceVector = new Vector2(2, 4);
        public bool LootWithUse = true;
        [SerializeField] bool m_unmodifiedForce;
        [Tooltip("Is this relevant to the loot log?")]
        public bool AddToLootLog = true;
        [SerializeField] private bool m_flipItems;
        [Tooltip("Makes it possible to loot this with spamming attack")]
        public bool Lootable;
        public bool LootWhenAlive;
        public bool CanDropMultipleRequiredItems;
        public bool DropMultipleRequired { get { return CanDropMultipleRequiredItems; } }
        public bool ForceRequiredItemDrop;
        public bool ForceRequiredDrop { get { return ForceRequiredItemDrop; } }
        /// <summary>
        /// Not read or written by any method here; it exists for users of ILootLocation.
        /// </summary>
        public bool DroppedRequired { get; set; }
        /// <summary>
        /// Filled in OnEnable only when the location is attached to a PickupItem and logged.
        /// </summary>
        public string LocationInTower { get; set; }
        public bool Looted
        {
            get
            {
                if (NumberOfItemsDropped <= 0) return true;
                return false;
            }
        }

        /// <summary>
        /// usePrefabs becomes false when the location starts without LootObjects or once it has
        /// been emptied, so a fully looted prefab location reports true here.
        /// </summary>
        public bool WasLootedOnce => !usePrefabs;

        /// <summary>
        /// Torque applied after every impulse so thrown items spin.
        /// </summary>
        const float c_rForce = 5.5f;
        const float c_animalStunDuration = 1f;
        const string c_GoldCoinItemName = "GoldCoin";
        #endregion Public Fields

        #region Private Fields
        [SerializeField]
        private bool m_fireEvent;
        
        /// <summary>
        /// Static, so one flag covers every DropItem. CheckForExtraGoldSack refuses once it is set.
        /// </summary>
        public static bool DroppedExtraGoldSack { get { return m_droppedExtraGoldSack; } set { m_droppedExtraGoldSack = value; } }
        /// <summary>
        /// Set when this location's own regular loot contained a GoldSackSpecialItem, which blocks
        /// the extra sack for this location only.
        /// </summary>
        private bool m_thisDropsGoldSack;
        private static bool m_droppedExtraGoldSack;

        [SerializeField]
        private Transform m_offset;
        public GameObject m_goldSack;
        public bool FireEvent { get => m_fireEvent; set => m_fireEvent = value; }
        /// <summary>
        /// Prefab mode drops from the end of this list: index NumberOfItemsDropped - 1, which is
        /// removed after the count is decremented.
        /// </summary>
        private List<PickupItem> objectsToLoot = new List<PickupItem>();
        /// <summary>
        /// True means objectsToLoot holds prefabs to instantiate; false means LootObjects holds
        /// live scene objects to release.
        /// </summary>
        private bool usePrefabs = true;

        public UnityEvent OnLootDropped;

        private Rigidbody2D dropItem;
        /// <summary>
        /// Remembers the element picked in scene-object mode so it can be removed from LootObjects
        /// after it has been thrown.
        /// </summary>
        private WeightedElement<PickupItem> randomObject;
        private WeightedElement<LootObjects> randomLootObject;

        /// <summary>
        /// Spawn values are written by SetSpawnPositions and ResetSpawnPosition and are read by
        /// every drop method.
        /// </summary>
        private Vector3 spawnPosition;
        private Quaternion spawnRotation;
        private Vector3 spawnScale;
        private float m_destroyDelay = 5.0f;
        [SerializeField] private GameObject[] m_destroyParticles;

        
        #endregion Private Fields

        private void OnEnable()
        {
            // Registration happens before LootAttachedTo is resolved, so it does not depend on the
            // parent item.
            if(AddToLootLog)
                LootLog.Instance.AddLootableObjectToLootLog(this,false);

            if (LootAttachedTo == null)
            {
                // With no explicit owner, the nearest PickupItem up the hierarchy becomes the item
                // whose Weight carries this loot.
                LootAttachedTo = GetComponentInParent<PickupItem>();
            }

            if(LootAttachedTo != null && AddToLootLog)
            {
                // Reads as "<item> in <place>". If the parent has a LevelElement, the place is the
                // name of the LevelElement's grandparent. A parent named extraLevelElements gives
                // "Unique Room", any other parent gives its own name, and no parent gives "not
                // parented under anything". Example: an item Key under a parent Shelf with no
                // LevelElement becomes "Key in Shelf".
                LocationInTower = LootAttachedTo.ItemName + " in " + (LootAttachedTo.transform.parent != null ? (LootAttachedTo.transform.parent.TryGetComponent<LevelElement>(out LevelElement a)) ? a.transform.parent.parent.name : (LootAttachedTo.transform.parent.name == "extraLevelElements" ? "Unique Room" : LootAttachedTo.transform.parent.name) : "not parented under anything");
            }
        }

        private void OnDestroy()
        {
            // Only unlooted, logged locations are removed. Emptied ones have already removed
            // themselves in DropLoot or DropAllLoot.
            if(!Looted && AddToLootLog)
            {
                // Skipped when the object's scene is no longer loaded, for example while the scene
                // is being torn down.
                if(gameObject.scene.isLoaded)
                    LootLog.Instance.RemoveLootLocation(this);
            }
        }

        private void Awake()
        {
            // An empty or missing LootObjects list at Awake means scene-object mode. AddLoot with
            // asPrefab can switch prefab mode back on later.
            if (LootObjects == null || LootObjects.Count == 0)
                usePrefabs = false;
        }

        private void Start()
        {

            // Logged locations outside the head let the LootLog choose their items. Unlogged
            // locations, and those spawned while the head is initializing or active, roll for
            // themselves.
            if (AddToLootLog && !VonWanstHeadManager.Instance.InitializingHead && !VonWanstHeadManager.Instance.InHead)
            {
                objectsToLoot = LootLog.Instance.GetItemsToLoot(LootObjects, NumberOfItemsDropped, this);
            }
            else {
                
                RollForLoot();
            }
            // The count is only ever raised to match the list, never lowered. Example: 3 items
            // chosen for a count of 2 gives a count of 3.
            if (objectsToLoot.Count > NumberOfItemsDropped)
            {
                NumberOfItemsDropped = objectsToLoot.Count;
            }

            if (LootAttachedTo != null)
            {
                // Adds each item's Weight to the owning PickupItem so it feels heavier while
                // loaded. DropLoot and DropAllLoot subtract the same amounts as items leave.
                foreach(PickupItem i in objectsToLoot)
                {
                    LootAttachedTo.Weight += i.GetComponent<PickupItem>().Weight;
                }
            }

        }

        /// <summary>
        /// Picks one weighted item from LootObjects. With an empty list it falls back to any random
        /// item from the ItemLibrary.
        /// </summary>
        PickupItem GetRandomAllowedItem()
        {
            if (LootObjects.Count == 0)
            {
                return GameManager.Instance.ItemLibrary.GetRandomItem();
            }

            var item = WeightedElement<PickupItem>.GetRandomElement(LootObjects, true);

            // In the scene with build index 2, an item already in LootLog.ItemsFound at least
            // MaximumAmountLooted times is rejected and the draw is repeated recursively.
            if (SceneManager.GetActiveScene().buildIndex == 2)
            {
                if(LootLog.Instance.ItemsFound.Where(e => e.ItemName.Equals(item.ItemName)).Count()
                    >= item.MaximumAmountLooted)
                {
                    return GetRandomAllowedItem();
                }
            }

            return item;
        }

        /// <summary>
        /// Draws NumberOfItemsDropped items, then replaces LootObjects with one element per drawn
        /// item. Later drops therefore work only from the rolled result.
        /// </summary>
        private void RollForLoot()
        {
            objectsToLoot.Clear();
            for (int i = 0; i < NumberOfItemsDropped; i++)
            {
                // With an empty LootObjects nothing is drawn, so objectsToLoot stays empty
                // whatever the count is.
                if (LootObjects.Count > 0)
                {
                    objectsToLoot.Add(GetRandomAllowedItem());
                }
            }
            LootObjects.Clear();
            foreach (PickupItem i in objectsToLoot)
            {
                LootObjects.Add(new WeightedElement<PickupItem>(i));
            }
        }

        /// <summary>
        /// Spawns a copy of every carried object at once and then clears the list, so a second call
        /// does nothing.
        /// </summary>
        public void DropInventory()
        {
            if (CarriedObjects.Count == 0) return;
            SetSpawnPositions();
            foreach (GameObject o in CarriedObjects)
            {
                // Each copy is parented under the current room, so it belongs to the room rather
                // than to this object.
                dropItem = Instantiate(o, spawnPosition, spawnRotation, GameManager.Instance.CurrentRoom.transform).GetComponent<Rigidbody2D>();
                dropItem.GetComponent<PickupItem>().DroppedAsLoot = true;

                dropItem.transform.localScale = spawnScale;
                // While in the head, dropped items also join the head manager's standard pool.
                if (VonWanstHeadManager.Instance.InHead)
                    VonWanstHeadManager.Instance.AddItemToStandardPool(dropItem.GetComponent<PickupItem>());
                var animal = dropItem.GetComponentInChildren<BaseAnimalMovement>();
                if (animal != null) animal.StunAnimal(c_animalStunDuration);
                // Balcony rooms need dropped items to use the balcony generator's material setup
                // so they match the room.
                if (GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony && dropItem.GetComponent<PickupItem>() != null)
                {
                    dropItem.GetComponent<PickupItem>().Renderer.material = GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().standardBalconyMaterial;
                    GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().SetBalconyMaterials(dropItem.GetComponent<PickupItem>().Renderer);
                }
                if (m_flipItems)
                {
                    dropItem.transform.localScale = new Vector3(dropItem.transform.localScale.x * -1f, dropItem.transform.localScale.y, dropItem.transform.localScale.z);
                }
                if (AddForce)
                {
                    // Sideways push follows the facing: a positive spawnScale.x keeps +x, a
                    // negative one uses -x.
                    Vector2 forceVector = new Vector2(spawnScale.x > 0f ? m_forceVector.x : -m_forceVector.x, m_forceVector.y);
                    if (!m_unmodifiedForce)
                    {
                        // Unlike DropLoot, the upward part here is doubled. Example: force (2,4),
                        // mass 1, facing right gives a lerp from (-2,8) to (0,8) with a random t;
                        // t = 0.5 throws with (-1,8).
                        forceVector = Vector2.Lerp(new Vector2((spawnScale.x > 0f ? -m_forceVector.x : 0f) * dropItem.mass, m_forceVector.y * 2f * dropItem.mass),
                        new Vector2((spawnScale.x < 0f ? m_forceVector.x : 0f) * dropItem.mass, m_forceVector.y * 2f * dropItem.mass), UnityEngine.Random.value);
                    }
                    dropItem.AddForce(forceVector, ForceMode2D.Impulse);
                    dropItem.AddTorque(c_rForce);
                }
            }
            CarriedObjects.Clear();
        }

        /// <summary>
        /// Releases one item per call; repeated calls empty the location from the end of
        /// objectsToLoot. The event fires whenever loot is left or m_fireEvent is set.
        /// </summary>
        public void DropLoot()
        {
            SetSpawnPositions();
            if ((LootObjects.Count > 0 && NumberOfItemsDropped > 0) || m_fireEvent)
            {
                OnLootDropped?.Invoke();
            }

            if (LootObjects.Count > 0 && NumberOfItemsDropped > 0)
            {
                if (usePrefabs)
                {
                    
                    // Assumes NumberOfItemsDropped equals objectsToLoot.Count, so the most
                    // recently rolled item comes out first.
                    dropItem = Instantiate(objectsToLoot[NumberOfItemsDropped - 1].gameObject, spawnPosition, spawnRotation, GameManager.Instance.CurrentRoom.transform).GetComponent<Rigidbody2D>();
                    dropItem.GetComponent<PickupItem>().DroppedAsLoot = true;
                    // Set on every item spawned from a prefab.
                    dropItem.GetComponent<PickupItem>().DisableEncounterCheck = true;
                    if (VonWanstHeadManager.Instance.InHead)
                    { 
                        VonWanstHeadManager.Instance.AddItemToStandardPool(dropItem.GetComponent<PickupItem>());
                        // A container dropped inside the head is turned into an unlogged location
                        // that holds a single copy of itself, found in the library by its ItemID.
                        // A locked TreasureChest gets a Key as a second item.
                        if(dropItem.TryGetComponent<DropItem>(out DropItem a))
                        {   
                            a.AddToLootLog = false;
                            a.DropAdditionalLoot = false;
                            a.NumberOfItemsDropped = 1;
                            a.LootObjects.Clear();
                            a.LootObjects.Add(new WeightedElement<PickupItem>(GameManager.Instance.ItemLibrary.GetItem(dropItem.GetComponent<PickupItem>().ItemID)));
                            if(dropItem.TryGetComponent<TreasureChest>(out TreasureChest c))
                            {
                                if (c.HasLock)
                                {
                                    a.NumberOfItemsDropped = 2;
                                    a.LootObjects.Add(new WeightedElement<PickupItem>(GameManager.Instance.ItemLibrary.GetItem("Key")));
                                }
                            }
                        }
                    }
                    if (GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony && dropItem.GetComponent<PickupItem>() != null)
                    {
                        dropItem.GetComponent<PickupItem>().Renderer.material = GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().standardBalconyMaterial;
                        GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().SetBalconyMaterials(dropItem.GetComponent<PickupItem>().Renderer);
                    }
                    if(LootAttachedTo != null)
                    {
                        // Removes this item's Weight from the owner, undoing what Start added.
                        LootAttachedTo.Weight -= objectsToLoot[NumberOfItemsDropped - 1].GetComponent<PickupItem>().Weight;
                    }
                    if(dropItem.GetComponentInChildren<GoldSackSpecialItem>())
                    {
                        // Once this location has dropped a gold sack as regular loot,
                        // CheckForExtraGoldSack always refuses for it.
                        m_thisDropsGoldSack = true;
                    }
                    Debug.Log("Von Wanst says something since he just looted a " + dropItem.GetComponent<PickupItem>().name);
                }
                else
                {
                    // Scene-object mode: a weighted pick from existing objects, which are switched
                    // back into live, simulated and pickable state.
                    randomObject = WeightedElement<PickupItem>.GetRandomWeightedElement(LootObjects);
                    dropItem = randomObject.Element.GetComponent<Rigidbody2D>();
                    dropItem.gameObject.SetActive(true);
                    dropItem.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
                    randomObject.Element.Rigidbody.simulated = true;
                    randomObject.Element.Collider.enabled = true;
                    randomObject.Element.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                    // Restores the layer and sorting values the item stored for itself.
                    dropItem.gameObject.layer = randomObject.Element.Layer;
                    randomObject.Element.EnablePickup = true;
                    if (randomObject.Element.SortingGroup != null)
                    {
                        randomObject.Element.SortingGroup.sortingLayerName = randomObject.Element.RenderLayer;
                        randomObject.Element.SortingGroup.sortingOrder = randomObject.Element.RenderOrder;
                    }
                    if (dropItem.GetComponent<Character>() != null)
                        dropItem.GetComponent<Character>().Stats.InputAllowed = true;
                }
                dropItem.transform.localScale = spawnScale;
                // Only the first attached collider is read. Its bounds decide whether the spawn
                // point needs shifting.
                Collider2D[] attachedColliders = new Collider2D[1];
                dropItem.GetAttachedColliders(attachedColliders);
                // If the spawn x falls within half the collider's width of the collider's centre,
                // the point moves back by that distance against the facing. Example: centre 0.3
                // away, width 1 gives 0.3 < 0.5, so with positive scale x the point shifts by
                // -0.3.
                if(Mathf.Abs(attachedColliders[0].bounds.center.x - spawnPosition.x) < attachedColliders[0].bounds.size.x /2f)
                {
                    spawnPosition.x -= Mathf.Abs(attachedColliders[0].bounds.center.x - spawnPosition.x) * Mathf.Sign(spawnScale.x);
                    
                }
                dropItem.transform.position = spawnPosition;

                // ResetSpawnPosition restores only the base position; it applies neither m_offset
                // nor the 0.5 lift from SetSpawnPositions.
                ResetSpawnPosition(); // used so that other random spawns near the same position dont get put directionally off from each other
                var animal = dropItem.GetComponentInChildren<BaseAnimalMovement>();
                if (animal != null) animal.StunAnimal(c_animalStunDuration);

                if (m_flipItems)
                {
                    dropItem.transform.localScale = new Vector3(dropItem.transform.localScale.x * -1, dropItem.transform.localScale.y, dropItem.transform.localScale.z);
                }
                if (AddForce)
                {
                    Vector2 forceVector = new Vector2(spawnScale.x > 0f ? m_forceVector.x : -m_forceVector.x, m_forceVector.y);
                    if (!m_unmodifiedForce)
                    {
                        // Example: force (2,4), mass 1, facing right gives a lerp from (-2,4) to
                        // (0,4); facing left gives a lerp from (0,4) to (2,4).
                        forceVector = Vector2.Lerp(new Vector2((spawnScale.x > 0f ? -m_forceVector.x : 0f) * dropItem.mass, m_forceVector.y * dropItem.mass),
                        new Vector2((spawnScale.x < 0f ? m_forceVector.x : 0f) * dropItem.mass, m_forceVector.y * dropItem.mass), UnityEngine.Random.value);
                    }
                    dropItem.AddForce(forceVector, ForceMode2D.Impulse);
                    dropItem.AddTorque(c_rForce);
                }
                // Decrementing first makes RemoveAt below remove the index that was just
                // instantiated. Example: a count of 3 drops index 2, the count becomes 2, and
                // index 2 is removed.
                NumberOfItemsDropped--;
                if (!usePrefabs)
                {
                    LootObjects.Remove(randomObject);
                }
                else
                {
                    objectsToLoot.RemoveAt(NumberOfItemsDropped);
                }


            }

            // Checked after the decrement, so every drop in prefab mode brings extra loot except
            // the drop that empties the location.
            if (DropAdditionalLoot && usePrefabs && NumberOfItemsDropped > 0)
            {
                // Only the first gold coin in this batch can become the extra gold sack. Whatever
                // the roll, later coins stay coins.
                bool allowGoldSack = true;
                for (int i = 0; i < AdditionalLoot.Amount; i++)
                {
                    GameObject loot = WeightedElement<GameObject>.GetRandomWeightedElement(AdditionalLoot.Object).Element.gameObject;
                    if(loot.GetComponentInChildren<PickupItem>()?.ItemName == c_GoldCoinItemName && m_goldSack && allowGoldSack) //BIG HACK
                    {

                        if (CheckForExtraGoldSack())
                        {
                            loot = m_goldSack;
                            m_droppedExtraGoldSack = true;
                        }
                        allowGoldSack = false;
                    }
                    Instantiate(loot, spawnPosition, spawnRotation, GameManager.Instance.CurrentRoom.transform);
                }
            }

            // Once emptied, the location switches to scene-object mode with empty lists and leaves
            // the loot log.
            if (LootObjects.Count == 0 || NumberOfItemsDropped == 0)
            {
                LootObjects.Clear();
                usePrefabs = false;
                objectsToLoot.Clear();
                if (AddToLootLog)
                    LootLog.Instance.RemoveLootableObjectFromLootLog(this);
            }
        }


        /// <summary>
        /// Empties the location in one call, with the same per-item steps as DropLoot plus a
        /// looting one-liner for each prefab item.
        /// </summary>
        public void DropAllLoot()
        {

            SetSpawnPositions();
            if (LootObjects.Count > 0 || m_fireEvent)
            {
                OnLootDropped?.Invoke();
            }

            // Ends when either the count or LootObjects runs out.
            while (NumberOfItemsDropped > 0 && LootObjects.Count > 0)
            {
                if (usePrefabs)
                {
                    dropItem = Instantiate(objectsToLoot[NumberOfItemsDropped - 1].gameObject, spawnPosition, spawnRotation, GameManager.Instance.CurrentRoom.transform).GetComponent<Rigidbody2D>();
                    dropItem.GetComponent<PickupItem>().DroppedAsLoot = true;
                    dropItem.GetComponent<PickupItem>().DisableEncounterCheck = true;
                    if (GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony && dropItem.GetComponent<PickupItem>() != null)
                    {
                        dropItem.GetComponent<PickupItem>().Renderer.material = GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().standardBalconyMaterial;
                        GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().SetBalconyMaterials(dropItem.GetComponent<PickupItem>().Renderer);
                    }
                    if (VonWanstHeadManager.Instance.InHead)
                    {
                        VonWanstHeadManager.Instance.AddItemToStandardPool(dropItem.GetComponent<PickupItem>());
                        if (dropItem.TryGetComponent<DropItem>(out DropItem a))
                        {
                            a.AddToLootLog = false;
                            a.DropAdditionalLoot = false;
                            a.NumberOfItemsDropped = 1;
                            a.LootObjects.Clear();
                            a.LootObjects.Add(new WeightedElement<PickupItem>(GameManager.Instance.ItemLibrary.GetItem(dropItem.GetComponent<PickupItem>().ItemID)));
                            if (dropItem.TryGetComponent<TreasureChest>(out TreasureChest c))
                            {
                                if (c.HasLock)
                                {
                                    a.NumberOfItemsDropped = 2;
                                    a.LootObjects.Add(new WeightedElement<PickupItem>(GameManager.Instance.ItemLibrary.GetItem("Key")));
                                }
                            }
                        }
                    }
                    
                    if (LootAttachedTo != null)
                    {
                        LootAttachedTo.Weight -= objectsToLoot[NumberOfItemsDropped - 1].GetComponent<PickupItem>().Weight;
                    }
                    if (dropItem.GetComponentInChildren<GoldSackSpecialItem>())
                    {
                        m_thisDropsGoldSack = true;
                    }


                    // A Key from a locked TreasureChest on this object and a non-Key item both get
                    // the one-liner tied to the spawned item; a Key from any other location uses
                    // the plain variant.
                    if (TryGetComponent<TreasureChest>(out TreasureChest b) && b.HasLock && dropItem.GetComponent<PickupItem>().ItemName == "Key")
                    {
                        Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Loot, dropItem.gameObject, 30);
                    }
                    else if (dropItem.GetComponent<PickupItem>().ItemName == "Key")
                    {
                        Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Loot);
                    }
                    else
                    {
                        Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Loot, dropItem.gameObject, 30);
                    }
                    

                }
                else
                {
                    randomObject = WeightedElement<PickupItem>.GetRandomWeightedElement(LootObjects);
                    dropItem = randomObject.Element.GetComponent<Rigidbody2D>();
                    dropItem.gameObject.SetActive(true);
                    dropItem.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
                    randomObject.Element.Rigidbody.simulated = true;
                    randomObject.Element.Collider.enabled = true;
                    randomObject.Element.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                    dropItem.gameObject.layer = randomObject.Element.Layer;
                    randomObject.Element.EnablePickup = true;
                    if (randomObject.Element.SortingGroup != null)
                    {
                        randomObject.Element.SortingGroup.sortingLayerName = randomObject.Element.RenderLayer;
                        randomObject.Element.SortingGroup.sortingOrder = randomObject.Element.RenderOrder;
                    }
                    if (dropItem.GetComponent<Character>() != null)
                        dropItem.GetComponent<Character>().Stats.InputAllowed = true;
                }

                // do stuff that is similar regardless of what we dropped
                dropItem.transform.localScale = spawnScale;
                var animal = dropItem.GetComponentInChildren<BaseAnimalMovement>();
                if (animal != null) animal.StunAnimal(c_animalStunDuration);
                Collider2D[] attachedColliders = new Collider2D[1];
                dropItem.GetAttachedColliders(attachedColliders);
                if (Mathf.Abs(attachedColliders[0].bounds.center.x - spawnPosition.x) < attachedColliders[0].bounds.size.x / 2f)
                {
                    spawnPosition.x -= Mathf.Abs(attachedColliders[0].bounds.center.x - spawnPosition.x) * Mathf.Sign(spawnScale.x);
                }
                dropItem.transform.position = spawnPosition;

                ResetSpawnPosition(); // used so that other random spawns near the same position dont get put directionally off from each other



                if (m_flipItems)
                {
                    dropItem.transform.localScale = new Vector3(dropItem.transform.localScale.x * -1, dropItem.transform.localScale.y, dropItem.transform.localScale.z);
                }
                if (AddForce)
                {
                    Vector2 forceVector = new Vector2(spawnScale.x > 0f ? m_forceVector.x : -m_forceVector.x, m_forceVector.y);
                    if (!m_unmodifiedForce)
                    {
                        // Objects tagged Coin use their own spread; everything else uses the
                        // DropLoot spread.
                        if (dropItem.tag != "Coin")
                        {
                            forceVector = Vector2.Lerp(new Vector2((spawnScale.x > 0f ? -m_forceVector.x : 0f) * dropItem.mass, m_forceVector.y * dropItem.mass),
                            new Vector2((spawnScale.x < 0f ? m_forceVector.x : 0f) * dropItem.mass, m_forceVector.y * dropItem.mass), UnityEngine.Random.value);
                        }
                        else
                        {
                            // Coin example: force (2,4), mass 1, facing right gives a lerp from
                            // (2,4) to (1,4); facing left gives a lerp from (-1,4) to (-2,4).
                            // Coins therefore always fly forward.
                            forceVector = Vector2.Lerp(new Vector2((spawnScale.x > 0f ? m_forceVector.x : -m_forceVector.x + 1f) * dropItem.mass, m_forceVector.y * dropItem.mass),
                            new Vector2((spawnScale.x < 0f ? -m_forceVector.x : m_forceVector.x - 1f) * dropItem.mass, m_forceVector.y * dropItem.mass), UnityEngine.Random.value);
                        }
                    }
                    dropItem.AddForce(forceVector, ForceMode2D.Impulse);
                    dropItem.AddTorque(c_rForce);
                }
                NumberOfItemsDropped--;
                if (!usePrefabs)
                {
                    LootObjects.Remove(randomObject);
                    // In scene-object mode, running out of objects also zeroes the count so the
                    // loop ends.
                    if (LootObjects.Count == 0)
                    {
                        NumberOfItemsDropped = 0;
                    }
                }
                else
                {
                    objectsToLoot.RemoveAt(NumberOfItemsDropped);
                }



            }


            // Unlike DropLoot, additional loot here does not depend on the remaining count; it
            // drops once for each DropAllLoot call in prefab mode.
            if (usePrefabs && DropAdditionalLoot)
            {
                bool allowGoldSack = true;
                for (int i = 0; i < AdditionalLoot.Amount; i++)
                {
                    GameObject loot = WeightedElement<GameObject>.GetRandomWeightedElement(AdditionalLoot.Object).Element.gameObject;
                    if(loot.GetComponentInChildren<PickupItem>()?.ItemName == c_GoldCoinItemName && m_goldSack && allowGoldSack) //BIG HACK
                    {
                        if (CheckForExtraGoldSack())
                        {
                            loot = m_goldSack;
                            m_droppedExtraGoldSack = true;
                        }
                        allowGoldSack = false;
                    }
                    dropItem = Instantiate(loot, spawnPosition, spawnRotation, GameManager.Instance.CurrentRoom.transform).GetComponent<Rigidbody2D>();
                    dropItem.GetComponent<PickupItem>().DroppedAsLoot = true;
                    if (GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony && dropItem.GetComponent<PickupItem>() != null)
                    {
                        dropItem.GetComponent<PickupItem>().Renderer.material = GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().standardBalconyMaterial;
                        GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().SetBalconyMaterials(dropItem.GetComponent<PickupItem>().Renderer);
                    }
                    var animalOfSack = dropItem.GetComponentInChildren<BaseAnimalMovement>();
                    if (animalOfSack != null) animalOfSack.StunAnimal(c_animalStunDuration);

                    if (m_flipItems)
                    {
                        dropItem.transform.localScale = new Vector3(dropItem.transform.localScale.x * -1f, dropItem.transform.localScale.y, dropItem.transform.localScale.z);
                    }

                    // If m_unmodifiedForce is set, the raw force is used without facing or mass.
                    // Otherwise the coin spread applies, and no torque is added.
                    Vector2 forceVector = m_forceVector;
                    if (!m_unmodifiedForce)
                    {
                        forceVector = Vector2.Lerp(new Vector2((spawnScale.x > 0f ? m_forceVector.x : -m_forceVector.x + 1f) * dropItem.mass, m_forceVector.y * dropItem.mass),
                        new Vector2((spawnScale.x < 0f ? -m_forceVector.x : m_forceVector.x - 1f) * dropItem.mass, m_forceVector.y * dropItem.mass), UnityEngine.Random.value);
                    }
                    dropItem.AddForce(forceVector, ForceMode2D.Impulse);
                }
            }
            // Everything is cleared whatever remained, which leaves Looted and WasLootedOnce both
            // true afterwards.
            LootObjects.Clear();
            objectsToLoot.Clear();
            usePrefabs = false;
            if (AddToLootLog)
                LootLog.Instance.RemoveLootableObjectFromLootLog(this);
        }


        /// <summary>
        /// In scene-object mode the item is reparented under this object and waits there to be
        /// released. In prefab mode the location switches to prefabs and re-rolls.
        /// </summary>
        public void AddLoot(GameObject item, bool asPrefab = false)
        {
            WeightedElement<PickupItem> newElement = new WeightedElement<PickupItem>(item.GetComponent<PickupItem>());
            LootObjects.Add(newElement);
            // The count always becomes the number of LootObjects entries, so every added item is
            // meant to drop.
            NumberOfItemsDropped = LootObjects.Count();

            if (!asPrefab)
            {
                item.transform.SetParent(transform);
            }
            else
            {
                usePrefabs = true;
                // Re-rolling draws the new count from the extended LootObjects and rebuilds both
                // lists from the result.
                RollForLoot();
            }
        }

        public void SetLoot(List<PickupItem> items)
        {
        }


        /// <summary>
        /// Sets the spawn position and facing from LootableObject if present, otherwise from this
        /// object; m_offset overrides the position, and the point is lifted 0.5 upward.
        /// </summary>
        private void SetSpawnPositions()
        {
            if (LootableObject != null)
            {
                if (!JustUseDirection)
                {
                    spawnPosition = LootableObject.transform.position;
                }
                else
                {
                    spawnPosition = transform.position;
                }
                spawnScale = Vector3.one;
                // Facing is mirrored when the object's x scale and its parent's x scale have
                // opposite signs. Example: local -1 under parent 1 gives spawnScale.x = -1, while
                // -1 under -1 stays 1.
                if ((LootableObject.transform.localScale.x < 0f && LootableObject.transform.parent.transform.localScale.x > 0f) || (LootableObject.transform.localScale.x > 0f && LootableObject.transform.parent.transform.localScale.x < 0f))
                {
                    spawnScale.x = -1f;
                }
            }
            else
            {
                spawnPosition = transform.position;
                spawnScale = Vector3.one;
                if ((transform.localScale.x < 0f && transform.parent.transform.localScale.x > 0f) || (transform.localScale.x > 0f && transform.parent.transform.localScale.x < 0f))
                {
                    spawnScale.x = -1f;
                }
            }

            if(m_offset != null)
            {
                spawnPosition = m_offset.position;
            }

            // The lift is applied after the offset, so offset positions are raised too.
            spawnPosition.y += 0.5f;

            spawnRotation = Quaternion.Euler(0, 0, 0);
            
        }

        /// <summary>
        /// Puts spawnPosition back to the base position between drops; spawnScale and spawnRotation
        /// keep their values.
        /// </summary>
        private void ResetSpawnPosition()
        {
            if (LootableObject != null)
            {
                if (!JustUseDirection)
                {
                    spawnPosition = LootableObject.transform.position;
                }
                else
                {
                    spawnPosition = transform.position;
                }
            }
            else
            {
                spawnPosition = transform.position;
            }
        }

        /// <summary>
        /// Refuses once the static flag is set or this location has already dropped a sack.
        /// Otherwise a chance of 25 succeeds when Random.Range(0,100) falls below 25, about one
        /// time in four.
        /// </summary>
        private bool CheckForExtraGoldSack()
        {
            if (m_droppedExtraGoldSack || m_thisDropsGoldSack) return false;
            return UnityEngine.Random.Range(0f, 100f) < m_extraGoldSackChance;
        }

        public void DeparentDestroyParticles()
        {
            // Moving the particles under the current room keeps them alive when this object is
            // destroyed.
            foreach (GameObject gameObject in m_destroyParticles)
            {
                gameObject.transform.parent = GameManager.Instance.CurrentRoom.gameObject.transform;
            }
            // The coroutine runs on GameManager so the delay still completes after this object is
            // disabled; inside the lambda, gameObject is this component's object, because the loop
            // variable is out of scope there.
            GameManager.Instance.StartCoroutine(UtilityFunctions.Wait(m_destroyDelay, () => Destroy(gameObject)));
        }
    }
}
