using System.Collections.Generic;
using System.Linq;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Items
{
    /// <summary>
    /// Keeps track of all lootable objects
    /// </summary>
    public class LootLog : MonoBehaviour
    {
        #region Fields

        [SerializeField] private LootSettings m_settings;

        // List of all the lootable objects
        public List<ILootLocation> LootableObjects { get; private set; } = new List<ILootLocation>();
        // List of the items that need to be looted during the run
        public List<Loot> ItemsToFind { get; private set; } = new List<Loot>();
        // List of the items that need to be looted this segment
        public List<Loot> ItemsToFindInThisSegment { get; private set; } = new List<Loot>();
        // List of the items that aren't supposed to be looted this segment
        public List<Loot> ItemsToNotFindThisSegment { get; private set; } = new List<Loot>();
        // List of the items that already have been found this run -> some items can only be looted once like Freya
        public List<PickupItem> ItemsFound { get; private set; } = new List<PickupItem>();
        // Total number of objects that have been looted so far
        public int NumberOfObjectsLooted { get; private set; }
        // Total number of objects that are not looted yet
        public int NumberOfRemainingLoot { get; private set; }
        // Total number of objects that can become loot
        public int NumberOfObjectsToLoot { get; private set; }
        // Settings of the items including probability
        public LootSettings Settings => m_settings;
        // whether or not the level has been loaded
        private bool m_gameStarted = false;

        private List<Loot> m_lootItemSettings = new List<Loot>();
        private List<Loot> m_required = new List<Loot>();
        private List<Loot> m_guaranteedLoot = new List<Loot>();
        private List<int> m_removeIndices = new List<int>();
        private List<LootLocation> m_unlootedLocations = new List<LootLocation>();
        private List<Loot> m_itemsToReduceIndex = new List<Loot>();
        private List<PickupItem> m_correctCategory = new List<PickupItem>();
        private int mustDropCount = 0;
        private int seed;

        #endregion

        public static LootLog Instance
        {
            get
            {
                if (m_instance)
                {
                    return m_instance; 
                }
                m_instance = FindObjectOfType<LootLog>();
 
                if (m_instance == null)
                {
                    m_instance = new GameObject($"LootLog").AddComponent<LootLog>();
                }
 
                return m_instance;
            }
 
            private set => m_instance = value;
        }
        
        private static LootLog m_instance;


        #region Public
        /// <summary>
        /// Resets all variables
        /// </summary>
        public void Initialize()
        {
            if (!SegmentManager.Instance)
                return;

            // Reset probabilities and the latest loot after conditions for the key items that need to come out during this run
            Settings.ResetLoot();
            // Rollout the tower to get to know which items need to come out this run and which don't in what floors
            m_removeIndices.Clear();  // Let's not store old indices
            // Get the settings for the items
            foreach (Loot item in Settings.ItemsToFind)
            {
                // check which segment the item should be found on
                // 0 means there is no restriction
                if (item.Item.SegmentRange.x <= 0 && item.Item.SegmentRange.y <= 0)
                {
                    item.SegmentToLootFrom = UnityEngine.Random.Range(1, 7);
                }
                else
                {
                    if (item.Item.SegmentRange.x == item.Item.SegmentRange.y)
                        item.GuaranteedThisSegment = true;

                    item.SegmentToLootFrom = Mathf.Clamp(UnityEngine.Random.Range((int)item.Item.SegmentRange.x, (int)item.Item.SegmentRange.y + 1), 1, 7);
                }

                // if the item is supposed to come out in a later segment, we can't consider them for this segment
                if (item.SegmentToLootFrom != GameManager.Instance.Player.Stats.SegmentID)
                {
                    ItemsToNotFindThisSegment.Add(item);
                    m_removeIndices.Add(Settings.ItemsToFind.IndexOf(item)); // Remove the item search requirements
                }                    
                else if (item.GuaranteedThisSegment)
                    ItemsToFindInThisSegment.Add(item); // if this is the segment the item should be found on add it to that category
            }

            // and also remove the item from the settings
            for (int i = m_removeIndices.Count - 1; i > -1; i--)
            {
                Settings.ItemsToFind.RemoveAt(m_removeIndices[i]);
            }

            m_removeIndices.Clear();

            foreach (Loot item in ItemsToNotFindThisSegment)
            {
                if (item.SegmentToLootFrom == GameManager.Instance.Player.Stats.SegmentID)
                {
                    ItemsToFind.Add(item);
                    m_removeIndices.Add(ItemsToNotFindThisSegment.IndexOf(item));
                }
            }

            // and also remove the item from the settings
            for (int i = m_removeIndices.Count - 1; i > -1; i--)
            {
                ItemsToNotFindThisSegment.RemoveAt(m_removeIndices[i]);
            }

            // Update the probabilities for items that are supposed to come out this run by adding the key items
            ItemsToFind.AddRange(Settings.ItemsToFind);
            // The level initialisation is done
            m_gameStarted = true;

            foreach (Loot loot in ItemsToFind)
            {
                // if the item can be dropped currently
                if (loot.PotentialDropLocations == 0)
                {
                    loot.PotentialDropLocations = GetPotentialLootLocations(loot);
                    loot.LatestLootAfter = GetRandomRange(loot, 5);
                }
            }
        }

        public void ResetLootLog()
        {
            m_gameStarted = false;
            // Reset loot items to Default state
            ItemsToFind.Clear();
            Settings.ResetLoot();
        }

        /// <summary>
        /// Writes debug log if there is a problem
        /// </summary>
        public void WriteEndOfSegmentDebug()
        {
            string itemCategories = "";
            if (Settings.UseArmorLatestFind)
                itemCategories += $"find armor after {Settings.ArmorLatestFind}, ";
            if (Settings.UseHelmetLatestFind)
                itemCategories += $"find helmet after {Settings.HelmetLatestFind}, ";
            if (Settings.UseWeaponLatestFind)
                itemCategories += $"find weapon after {Settings.WeaponLatestFind}";

            itemCategories += "|||";

            string itemsFromThisCategory = "";
            foreach (var item in ItemsToFindInThisSegment)
            {
                itemsFromThisCategory += $"{item.Item.ItemName}/{item.LatestLootAfter}, ";
            }

            itemsFromThisCategory += "|||";

            string itemsToFind = "";
            foreach (var item in ItemsToFind)
            {
                itemsToFind += $"{item.Item.ItemName}/{item.LatestLootAfter}/{item.PotentialDropLocations}, ";
            }

            itemsToFind += "|||";

            string itemsFromLaterFloor = "";
            foreach (var item in ItemsToNotFindThisSegment)
            {
                itemsFromLaterFloor += item.Item.ItemName + ", ";
            }

            itemsFromLaterFloor += "|||";

            string itemsFound = "";
            foreach (var item in ItemsFound)
            {
                itemsFound += item.ItemName + ", ";
            }

            itemsFound += "|||";

            string RemainingToBeFound = "";
            foreach (var loot in m_unlootedLocations)
            {
                RemainingToBeFound += $"{loot.Location.LocationInTower}/{loot.IndexInGame}, ";
            }
            RemainingToBeFound += "|||";

            Debug.LogError($"Items from categories are supposed to be found after: {itemCategories} \n" +
                           $"Items that are supposed to be found from this segment on/after/potential locations: {itemsToFind} \n" +
                           $"Items that needed to be found this segment/after: {itemsFromThisCategory} \n" +
                           $"Items that were found in the tower: {itemsFound} \n" +
                           $"Items that are supposed to come out in a later one: {itemsFromLaterFloor} \n" +
                           $"Locations, that are not looted yet/index this segment: {RemainingToBeFound}");
        }

        /// <summary>
        /// Start a new segment: called upon loading a new segment 
        /// </summary>
        public void StartNewSegment()
        {
            m_gameStarted = false;

            // remove the items of this segment from the total item search
            foreach (var item in new List<Loot>(ItemsToFindInThisSegment))
            {
                Debug.Log($"Removing {ItemsToFindInThisSegment.Count} items from ItemsToFind, since they should have been found in the last segment");
                if (ItemsToFind.Any(a => a.Name.Equals(item.Name)))
                    ItemsToFind.Remove(ItemsToFind.First(a => a.Name.Equals(item.Name)));
            }

            ItemsToFindInThisSegment.Clear();

            // reset variables
            NumberOfRemainingLoot = 0;
            NumberOfObjectsLooted = 0;
            NumberOfObjectsToLoot = 0;
            m_unlootedLocations.Clear();
            LootableObjects.Clear();
        }

        public void FinishedNewSegment()
        {
            m_removeIndices.Clear();

            // items in the give categories, that are supposed to come out in this segment, are added to "itemsToFind" for this segment
            foreach (Loot item in ItemsToNotFindThisSegment)
            {
                if (item.SegmentToLootFrom == GameManager.Instance.Player.Stats.SegmentID)
                {
                    ItemsToFind.Add(item);
                    if (item.GuaranteedThisSegment)
                        ItemsToFindInThisSegment.Add(item);
                    m_removeIndices.Add(ItemsToNotFindThisSegment.IndexOf(item));
                }
            }

            // and also remove the item from the settings
            for (int i = m_removeIndices.Count - 1; i > -1; i--)
            {
                ItemsToNotFindThisSegment.RemoveAt(m_removeIndices[i]);
            }

            m_gameStarted = true;

            foreach (Loot loot in ItemsToFind)
            {
                loot.PotentialDropLocations = GetPotentialLootLocations(loot);
                loot.LatestLootAfter = GetRandomRange(loot, 5);
            }
        }

        public bool AddRequiredObject(PickupItem item)
        {
            return AddRequiredObject(item, 0, false);
        }

        /// <summary>
        /// Adds a required object to the list of objects to find
        /// </summary>
        /// <param name="item">The item to look for</param>
        /// <param name="latestLootAfter">The latest the loot should come out after, 0 = anytime</param>
        /// <param name="dropBefore">Should the item drop before the parent object being drop</param>
        /// <returns>Returns true if it added a required object to the list</returns>
        public bool AddRequiredObject(PickupItem item, int latestLootAfter, bool dropBefore)
        {
            if (VonWanstHeadManager.Instance.InitializingHead)
                return false;

            ItemsToFind.Add(new Loot(item.ItemName, item, NumberOfObjectsLooted + 5));
            // if the total number of objects that could become loot doesnt matter
            if (latestLootAfter <= 0)
            {
                if (dropBefore)
                {
                    ItemsToFind.Last().PotentialDropLocations = GetPotentialLootLocations(ItemsToFind.Last(), GetHighestPotentialLootLocationIndex(item));
                    ItemsToFind.Last().GuaranteedThisSegment = true;
                    ItemsToFindInThisSegment.Add(ItemsToFind.Last());
                }
                else
                    ItemsToFind.Last().PotentialDropLocations = GetPotentialLootLocations(ItemsToFind.Last());
            }
            else
            {
                if (dropBefore)
                {
                    ItemsToFind.Last().PotentialDropLocations = GetLocationsBetweenNowAndLatestLoot(latestLootAfter, item);
                    ItemsToFind.Last().GuaranteedThisSegment = true;
                    ItemsToFindInThisSegment.Add(ItemsToFind.Last());
                }
                else
                    ItemsToFind.Last().PotentialDropLocations = GetPotentialLootLocations(ItemsToFind.Last(), GetHighestPotentialLootLocationIndex(item), GetIndexOfNextLootLocation());
            }

            ItemsToFind.Last().LatestLootAfter = GetRandomRange(ItemsToFind.Last(), 5);

            // if there is no spot left, return false
            if (ItemsToFind.Last().PotentialDropLocations <= 0)
            {
                ItemsToFind.Last().GuaranteedThisSegment = false;
                ItemsToFindInThisSegment.Remove(ItemsToFind.Last());
                return false;
            }

            return true;

            int GetLocationsBetweenNowAndLatestLoot(int latestLoot, PickupItem itemToFind)
            {
                int potLoc = 0;
                for (int i = GetIndexOfNextLootLocation(); i < latestLoot; i++)
                {
                    if (m_unlootedLocations.First(a => a.IndexInGame == i).Location.PotentialLootObjects.Select(b => b.Element).Contains(itemToFind))
                    {
                        potLoc++;
                    }
                }

                return potLoc;
            }
        }

        public void ItemFound(PickupItem item)
        {
            m_removeIndices.Clear(); // Let's not store old indices
            // if the found item is in the item search requirements, remove it
            if (ItemsToFind.Any(a => a.Item.ItemName.Equals(item.ItemName)))
            {
                ItemsToFind.Remove(ItemsToFind.First(a => a.Item.ItemName.Equals(item.ItemName)));
            }
            else if ((item.SegmentRange.x <= 0 && item.SegmentRange.y <= 0) || (GameManager.Instance.Player.Stats.SegmentID >= item.SegmentRange.x && GameManager.Instance.Player.Stats.SegmentID <= item.SegmentRange.y))
            {
                if (ItemsToNotFindThisSegment.Any(a => a.Item.ItemName.Equals(item.ItemName)))
                    ItemsToNotFindThisSegment.Remove(ItemsToNotFindThisSegment.First(a => a.Item.ItemName.Equals(item.ItemName)));
            }

            if (ItemIsNeededCategory(item))
            {
                switch (item.ItemType)
                {
                    // If this item was found in the chest and it is part of the current item categories, then the settings for that category must change
                    case PickupItem.ItemTypes.Weapon:
                        Settings.UseWeaponLatestFind = false;
                        break;
                    case PickupItem.ItemTypes.Armor:
                        Settings.UseArmorLatestFind = false;
                        break;
                    case PickupItem.ItemTypes.Helmet:
                        Settings.UseHelmetLatestFind = false;
                        break;
                    default:
                        break;
                }
                
            }

            ItemsFound.Add(item);
        }

        /// <summary>
        /// Adds a lootable object to the list of objects in the game that can become loot
        /// </summary>
        /// <param name="lootableObject">The lootable object to add</param>
        public void AddLootableObjectToLootLog(ILootLocation lootableObject, bool addToEnd=false)
        {
            // update the item pool to maximize the likelyhood of the key items popping up, i.e. winnframmstock, vertezshield
            if (!LootableObjects.Contains(lootableObject) && !VonWanstHeadManager.Instance.InitializingHead)
            {
                LootableObjects.Add(lootableObject);
                int indexInGame = m_gameStarted ? GetIndexOfNextLootLocation() : NumberOfObjectsToLoot + NumberOfObjectsLooted;

                if (m_gameStarted)
                {
                    for (int i = 0; i < m_unlootedLocations.Count; i++)
                    {
                        m_unlootedLocations[i] = new LootLocation(m_unlootedLocations[i].Location, m_unlootedLocations[i].IndexInGame + 1);
                    }
                }

                m_unlootedLocations.Add(new LootLocation(lootableObject, indexInGame));

                if (lootableObject.RequiredObjects != null && lootableObject.RequiredObjects.Count > 0)
                {
                    m_required.Clear();
                    // add the required items to the list of the items to look for and to the object pool
                    foreach (PickupItem item in lootableObject.RequiredObjects)
                    {
                        if (!m_gameStarted)
                        {
                            m_required.Add(new Loot(item.ItemName, item, NumberOfRemainingLoot) { IgnoredLootLocation = lootableObject });
                            m_required.Last().PotentialDropLocations = GetPotentialLootLocations(m_required.Last());
                            m_required.Last().GuaranteedThisSegment = true;
                            ItemsToFindInThisSegment.Add(m_required.Last());
                        }
                        else
                        {
                            m_required.Add(new Loot(item.ItemName, item, NumberOfObjectsLooted + 5) { IgnoredLootLocation = lootableObject });
                            m_required.Last().PotentialDropLocations = GetPotentialLootLocations(m_required.Last());
                            m_required.Last().GuaranteedThisSegment = true;
                            ItemsToFindInThisSegment.Add(m_required.Last());
                        }
                    }
                    ItemsToFind.AddRange(m_required);
                }

                NumberOfRemainingLoot++;
                NumberOfObjectsToLoot++;
            }
        }

        /// <summary>
        /// Updates the called values for a looted object
        /// </summary>
        /// <param name="lootableObject">Lootable object that was looted</param>
        public void RemoveLootableObjectFromLootLog(ILootLocation lootableObject)
        {
            NumberOfObjectsLooted++;
            NumberOfObjectsToLoot--;
        }

        /// <summary>
        /// Removes the lootable object from the list
        /// </summary>
        /// <param name="lootableObject">Lootable object that should be removed</param>
        public void RemoveLootLocation(ILootLocation lootableObject)
        {
            NumberOfObjectsToLoot--;
            LootableObjects.Remove(lootableObject);
            m_unlootedLocations.RemoveAll(a => a.Location == lootableObject);

            // Remove all potential loot locations from these loot
            foreach (var loot in ItemsToFind)
            {
                if (lootableObject.PotentialLootObjects.Any(a => a.Element.ItemName.Equals(loot.Name)))
                {
                    loot.PotentialDropLocations--;
                    loot.LatestLootAfter--;
                }
            }
        }

        /// <summary>
        /// Gets a list of all items in the object pool at a certain floor location
        /// </summary>
        /// <param name="floor">the floor that is looked at</param>
        /// <returns></returns>
        public List<PickupItem> GetPotentialItemsOnFloor(int floorCount)
        {
            if (!m_gameStarted)
                return null;

            List<PickupItem> items = new List<PickupItem>();

            // search all potential lootable objects with their potential loot on that floor
            foreach (var unlootedLocation in m_unlootedLocations.Where(a => a.Location.LocationInTower.Contains($"F0{floorCount}")))
            {
                items = items.Union(unlootedLocation.Location.PotentialLootObjects.Select(b => b.Element)).ToList();
            }

            return items;
        }

        /// <summary>
        /// Gets the total number of lootable objects in the game on a certain floor
        /// </summary>
        /// <param name="floor">The floor we should look at</param>
        /// <returns></returns>
        public int GetNumberOfLootLocationsOnFloor(int floor)
        {
            return m_unlootedLocations.Where(a => a.Location.LocationInTower.Contains($"F0{floor}")).Count(); ;
        }

        /// <summary>
        /// Returns a list of items that a loot location will loot
        /// </summary>
        /// <param name="objectPool">The object pool of items to choose from</param>
        /// <param name="numberOfItems">How many items should be returned (generally 1)</param>
        /// <param name="itemToLoot">The location we want to loot</param>
        /// <returns>A list of the objects that should be returned from the loot location</returns>
        public List<PickupItem> GetItemsToLoot(List<WeightedElement<PickupItem>> objectPool, int numberOfItems, ILootLocation itemToLoot)
        {
            List<WeightedElement<PickupItem>> objectPoolCopy = new List<WeightedElement<PickupItem>>(objectPool);
            // reduce the probabilities before choosing items
            objectPool = ApplyGlobalProbabilitesToObjectPool(objectPool, numberOfItems, itemToLoot);

            // check if any of the items in the items to find need to pop up this time or they won't be found in this run anymore
            mustDropCount = 0;

            // highest weight first
            objectPool = objectPool.OrderByDescending(a => a.Weight).ToList();

            foreach (var item in objectPool)
            {
                // if the potential drop locations are less than 2 and this can't drop before the other location, force the drop
                if (ItemsToFindInThisSegment.Any(a => a.Name.Equals(item.Element.ItemName) &&
                     (a.PotentialDropLocations - (m_unlootedLocations.Any(l => l.Location.Equals(a.IgnoredLootLocation)) ? 1 : 0)) <= 1 &&
                     (a.IgnoredLootLocation == null || a.IgnoredLootLocation != itemToLoot)))
                {
                    mustDropCount++;
                    Debug.Log($"Checking {item.Element.ItemName} as this must come out now and has a weight of {item.Weight}");
                    if (item.Weight == 0 && mustDropCount > 1)
                    {
                        item.Weight = 1f;
                    }
                }
            }

            // if there are more items to find than the number of items that we have to pull out, update it
            if (mustDropCount > numberOfItems)
                numberOfItems = mustDropCount;

            // pull of this many items for the loot object
            List<PickupItem> items = new List<PickupItem>();
            var pool = new List<WeightedElement<PickupItem>>(objectPool);
            while (pool.Count > 0 && numberOfItems-- > 0)
            {
                WeightedElement<PickupItem> element = WeightedElement<PickupItem>.GetRandomWeightedElement(pool, false);
                
                items.Add(element.Element);
                pool.Remove(element);
                
                if (!itemToLoot.DroppedRequired || itemToLoot.DropMultipleRequired)
                {
                    if (ItemsToFind.Any(a => a.Item.ItemName.Equals(element.Element.ItemName) && CheckForIgnoredLocation(a, itemToLoot)))
                    {
                        itemToLoot.DroppedRequired = true;

                        // restore the original weights of the remaining items
                        foreach (WeightedElement<PickupItem> item in pool)
                        {
                            item.Weight = objectPoolCopy.First(a => a.Element.ItemName.Equals(item.Element.ItemName)).Weight;
                        }

                        if (itemToLoot.DropMultipleRequired)
                            pool = ApplyGlobalProbabilitesToObjectPool(pool, numberOfItems, itemToLoot);

                        // This item can't drop again, so remove it from the list of items to find
                        ItemsToFind.Remove(ItemsToFind.First(a => a.Item.ItemName.Equals(element.Element.ItemName) && CheckForIgnoredLocation(a, itemToLoot)));
                        if (ItemsToFindInThisSegment.Any(a => a.Name.Equals(element.Element.ItemName)))
                            ItemsToFindInThisSegment.Remove(ItemsToFindInThisSegment.First(a => a.Name.Equals(element.Element.ItemName)));
                    }
                }
            }


            #region category
            if (Settings.UseWeaponLatestFind)
            {
                // if the item is now part of the current loot in this loot location, this category no longer matters
                if (items.Any(a => a.ItemType == PickupItem.ItemTypes.Weapon))
                {
                    Settings.UseWeaponLatestFind = false;
                }
                // otherwise it will be reduced
                else if (objectPool.Any(a => a.Element.ItemType == PickupItem.ItemTypes.Weapon))
                {
                    Settings.WeaponLatestFind--;
                }
            }

            if (Settings.UseArmorLatestFind)
            {
                if(items.Any(a => a.ItemType == PickupItem.ItemTypes.Armor))
                {
                    Settings.UseArmorLatestFind = false;
                }
                else if (objectPool.Any(a => a.Element.ItemType == PickupItem.ItemTypes.Armor))
                {
                    Settings.ArmorLatestFind--;
                }
            }
            if (Settings.UseHelmetLatestFind)
            {
                if (items.Any(a => a.ItemType == PickupItem.ItemTypes.Helmet))
                {
                    Settings.UseHelmetLatestFind = false;
                }
                else if (objectPool.Any(a => a.Element.ItemType == PickupItem.ItemTypes.Helmet))
                {
                    Settings.HelmetLatestFind--;
                }
            }

            #endregion category

            m_unlootedLocations.RemoveAll(a => a.Location == itemToLoot);

            foreach (var loot in ItemsToFind)
            {
                loot.PotentialDropLocations = GetPotentialLootLocations(loot);
            }

            ItemsFound.AddRange(items);
            SetNewProbabilitiesOfObjectPool(objectPool, items);

            // reduce the total items left
            NumberOfRemainingLoot--;
            return items;
        }

        private bool CheckForIgnoredLocation(Loot item, ILootLocation location)
        {
            if (item.IgnoredLootLocation != null && item.IgnoredLootLocation.Equals(location))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Creates a range around the latestLootAfter location of an item and selects a random floor in that range
        /// </summary>
        /// <param name="item">The item to create the range for</param>
        /// <param name="range">The range around the latestlootafter index</param>
        /// <returns>A random floor around latestLootAfter</returns>
        private int GetRandomRange(Loot item, int range)
        {
            int maxFloor = item.PotentialDropLocations;
            m_removeIndices.Clear();
            int floorIndex;

            // make sure the range doesnt go over max value - either in one direction or another, if it goes out of bounds or if it runs past 0
            if (maxFloor < item.LatestLootAfter)
                floorIndex = maxFloor;
            else
                floorIndex = item.LatestLootAfter;

            if (floorIndex - (range / 2) < 0)
                m_removeIndices.Add(0);
            else
                m_removeIndices.Add(floorIndex - (range / 2));

            if (floorIndex + (range / 2) > maxFloor)
                m_removeIndices.Add(maxFloor);
            else
                m_removeIndices.Add(floorIndex + (range / 2));

            seed = GameManager.Instance.Seed;
            Random.State state = Random.state;
            Random.InitState(seed);
            floorIndex = Random.Range(m_removeIndices[0], m_removeIndices[1] + 1);
            Random.state = state;

            return floorIndex;
        }

        private List<WeightedElement<PickupItem>> ApplyGlobalProbabilitesToObjectPool(List<WeightedElement<PickupItem>> objectPool, int numberOfItems, ILootLocation itemToLoot)
        {
            // check if any item has already been collected the maximum amount of times
            m_removeIndices.Clear();  // Let's not store irrelevant indices
            foreach (var item in objectPool)
            {
                // if restricted and already found the maximum number of times
                if (item.Element.MaximumAmountLooted > 0 && ItemsFound.Where(a => a.ItemID == item.Element.ItemID).Count() >= item.Element.MaximumAmountLooted)
                {
                    // can't drop anymore but might need to
                    m_removeIndices.Add(objectPool.IndexOf(item));
                }
            }


            // Remove the maximumly dropped item indices from the object pool
            if (m_removeIndices.Count < objectPool.Count - numberOfItems)
            {
                for (int i = m_removeIndices.Count - 1; i > -1; i--)
                {
                    objectPool.RemoveAt(m_removeIndices[i]);
                }
            }
            else
            {
                foreach (var index in m_removeIndices)
                {
                    objectPool.ElementAt(index).Weight = 0;
                }
            }

            if (!itemToLoot.DroppedRequired || itemToLoot.DropMultipleRequired)
            {
                objectPool = CheckForNeededItem(objectPool, itemToLoot);
            }
            else if (PoolContainsNeededCategories(objectPool))
            {
                objectPool = AdjustCategoryProbabilites(objectPool);
            }



            // apply the current probability of each loot item
            foreach (var item in objectPool)
            {
                if (Settings.LootItems.Where(a => a.Item.Equals(item.Element)).Count() > 0)
                {
                    item.Weight = item.Weight * Settings.LootItems.First(a => a.Item.Equals(item.Element)).Probability;
                }
            }
            return objectPool;
        }

        private List<WeightedElement<PickupItem>> HandleRequiredObjects(List<WeightedElement<PickupItem>> objectPool, ILootLocation itemToLoot)
        {
            if (itemToLoot.ForceRequiredDrop)
            {
                _ = itemToLoot.DroppedRequired;
            }

            return objectPool;
        }


        private void SetNewProbabilitiesOfObjectPool(List<WeightedElement<PickupItem>> objectPool, List<PickupItem> randomElements)
        {
            m_lootItemSettings.Clear();
            // we want to preload the loot item settings
            foreach (var item in objectPool)
            {
                if (Settings.LootItems.Where(a => a.Item.Equals(item.Element)).Count() > 0)
                {
                    m_lootItemSettings.Add(Settings.LootItems.First(a => a.Item.Equals(item.Element)));
                }
            }
            // After all the items of the loot location are picked, we can adjust the probability of the key items.
            foreach (Loot lootItem in m_lootItemSettings)
            {
                if (randomElements.Where(e => e.Equals(lootItem.Item)).Count() > 0)
                {
                    // The item popped up, so we reset its found probability
                    lootItem.Probability = 0f;
                }
                else
                {
                    lootItem.Probability += lootItem.ProbabilityIncrement;
                }
            }
        }

        private List<WeightedElement<PickupItem>> CheckForNeededItem(List<WeightedElement<PickupItem>> objectPool, ILootLocation itemToLoot)
        {
            m_guaranteedLoot.Clear();
            ItemsToFind = ItemsToFind.OrderBy(a => a.LatestLootAfter).ToList();

            // Check if the needed item in question is in the lootpool - if it is, then chances for other items are reduced
            foreach (var item in objectPool)
            {
                if (ItemsToFind.Any(a => a.Name.Equals(item.Element.ItemName)) && m_guaranteedLoot.Any(b => b.Name.Equals(item.Element.ItemName)) == false)
                {
                    m_guaranteedLoot.Add(new Loot(item.Element.ItemName, item.Element, ItemsToFind.First(a => a.Name.Equals(item.Element.ItemName)).LatestLootAfter) { IgnoredLootLocation = ItemsToFind.First(a => a.Name.Equals(item.Element.ItemName)).IgnoredLootLocation, PotentialDropLocations = ItemsToFind.First(a => a.Name.Equals(item.Element.ItemName)).PotentialDropLocations });
                }
            }

            foreach (var item in objectPool)
            {
                if (m_guaranteedLoot.Any(a => a.Name.Equals(item.Element.ItemName) && a.IgnoredLootLocation != null && a.IgnoredLootLocation.Equals(itemToLoot)))
                {
                    item.Weight = 0f;
                }
            }

            m_itemsToReduceIndex.Clear();
            foreach (var item in m_guaranteedLoot)
            {
                if (item.IgnoredLootLocation != null && item.IgnoredLootLocation.Equals(itemToLoot) && ItemsToFind.Where(a => a.Name.Equals(item.Name)).Count() < 2)
                {
                    m_itemsToReduceIndex.Add(item);
                }
            }
            // if this is the location that is being checked now
            if (m_guaranteedLoot.Any(a => a.IgnoredLootLocation != null && a.IgnoredLootLocation.Equals(itemToLoot)))
            {

                for (int i = m_guaranteedLoot.Count - 1; i > -1; i--)
                {
                    if (m_guaranteedLoot[i].IgnoredLootLocation != null && m_guaranteedLoot[i].IgnoredLootLocation.Equals(itemToLoot) && ItemsToFind.Where(a => a.Name.Equals(m_guaranteedLoot[i].Name)).Count() > 1)
                    {
                        Loot ii = ItemsToFind.Where(a => a.Name.Equals(m_guaranteedLoot[i].Name)).ElementAt(1);
                        m_guaranteedLoot.Add(new Loot(ii.Name, ii.Item, ii.LatestLootAfter) { PotentialDropLocations = ii.PotentialDropLocations });
                    }
                }
                m_guaranteedLoot.RemoveAll(a => a.IgnoredLootLocation != null && a.IgnoredLootLocation.Equals(itemToLoot));
            }

            m_removeIndices.Clear();
            // if the object pool contains items that were turned off, they need to be adjusted
            for (int i = 0; i < m_guaranteedLoot.Count; i++)
            {
                if (Settings.LootItems.Any(b => b.Name.Equals(m_guaranteedLoot[i].Name) && b.Probability == 0f))
                {
                    if (m_guaranteedLoot[i].PotentialDropLocations + 1 - ItemsToFind.Where(a => a.Name.Equals(m_guaranteedLoot[i].Name)).Count() > 2)
                    {
                        m_removeIndices.Add(i);
                    }
                    else
                    {
                        // if we couldnt get the item anymore this run, we can reactivate the item
                        Settings.LootItems.First(c => c.Name.Equals(m_guaranteedLoot[i].Name)).Probability = Settings.LootItems.First(c => c.Name.Equals(m_guaranteedLoot[i].Name)).StartProbability;
                    }
                }
            }

            for (int i = m_removeIndices.Count - 1; i > -1; i--)
            {
                m_itemsToReduceIndex.Add(m_guaranteedLoot.ElementAt(m_removeIndices[i]));
                m_guaranteedLoot.RemoveAt(m_removeIndices[i]);
            }

            m_removeIndices.Clear();

            // reduce all items that cant drop in the future anyway
            foreach (var item in m_guaranteedLoot)
            {
                if(item.LatestLootAfter > item.PotentialDropLocations + 1 - ItemsToFind.Where(a => a.Name.Equals(item.Name)).Count() - (m_unlootedLocations.Any(l => l.Location.Equals(item.IgnoredLootLocation)) ? 1:0))
                {
                    if (item.PotentialDropLocations + 1 - ItemsToFind.Where(a => a.Name.Equals(item.Name)).Count() <= 0)
                    {
                        Debug.LogError($"{item.Name} is not possible to drop anymore, since there are {item.PotentialDropLocations} drop locations left while it had to be looted after {item.LatestLootAfter} and {ItemsToFind.Where(a => a.Name.Equals(item.Name)).Count()} {item.Name}s still need to come out!");
                        m_removeIndices.Add(m_guaranteedLoot.IndexOf(item));
                    }
                    else
                    {
                        item.LatestLootAfter = item.PotentialDropLocations + 1 - ItemsToFind.Where(a => a.Name.Equals(item.Name)).Count() - (m_unlootedLocations.Any(l => l.Location.Equals(item.IgnoredLootLocation)) ? 1 : 0);
                    }
                }
            }
            for (int i = m_removeIndices.Count - 1; i > -1; i--)
            {
                m_guaranteedLoot.RemoveAt(m_removeIndices[i]);
            }

            if (m_guaranteedLoot.Count > 0)
            {
                m_guaranteedLoot = m_guaranteedLoot.OrderBy(a => a.LatestLootAfter).ThenBy(b => b.PotentialDropLocations).ThenByDescending(c => ItemsToFindInThisSegment.Any(d=>d.Name.Equals(c.Name))).ToList();

                foreach (Loot i in m_guaranteedLoot)
                {
                    if (m_guaranteedLoot.Any(a => a.LatestLootAfter == i.LatestLootAfter && a.PotentialDropLocations == i.PotentialDropLocations && a.Name != i.Name))
                    {
                        Debug.LogWarning($"Ordered list: {i.Name}/{i.LatestLootAfter}");
                    }
                }

                // if the first item has to come out right now
                if (m_guaranteedLoot.ElementAt(0).LatestLootAfter <= 1)
                {
                    if (CompareLowestCategoryLoot(m_guaranteedLoot.ElementAt(0).Item) <= 0 || (m_guaranteedLoot.ElementAt(0).PotentialDropLocations + 1 - ItemsToFind.Where(a => a.Name.Equals(m_guaranteedLoot.ElementAt(0).Name)).Count()
                            - (m_unlootedLocations.Any(l => l.Location.Equals(m_guaranteedLoot.ElementAt(0).IgnoredLootLocation)) ? 1 : 0)) == 1)
                    {
                        m_removeIndices.Clear();
                        for (int i = 0; i < ItemsToFind.Count; i++)
                        {
                            if (m_guaranteedLoot.Any(o => o.Name.Equals(ItemsToFind[i].Name)))
                            {
                                m_removeIndices.Add(i);
                            }
                        }

                        // then reduce these outdated important items too
                        for (int i = 0; i < ItemsToFind.Count; i++)
                        {
                            if (m_itemsToReduceIndex.Any(o => o.Name.Equals(ItemsToFind[i].Name)))
                            {
                                m_removeIndices.Add(i);
                            }
                        }

                        foreach (var index in m_removeIndices)
                        {
                            ItemsToFind.ElementAt(index).LatestLootAfter--;
                        }

                        int oo = objectPool.IndexOf(objectPool.First(o => o.Element.ItemName.Equals(m_guaranteedLoot[0].Name)));
                        objectPool[oo].Weight = 1f;

                        for (int i = 0; i < objectPool.Count; i++)
                        {
                            if (i == oo)
                            {
                                if (++i >= objectPool.Count)
                                    break;
                            }
                            objectPool[i].Weight = 0f;
                        }

                        return objectPool;
                    }
                }

                if (!PoolContainsNeededCategory(objectPool) || CompareLowestCategoryLoot(m_guaranteedLoot.ElementAt(0).Item) <= 0)
                {
                    m_removeIndices.Clear();
                    for (int i = 0; i < ItemsToFind.Count; i++)
                    {
                        if (m_guaranteedLoot.Any(o => o.Name.Equals(ItemsToFind[i].Name)))
                        {
                            m_removeIndices.Add(i);
                        }
                    }

                    for (int i = 0; i < ItemsToFind.Count; i++)
                    {
                        if (m_itemsToReduceIndex.Any(o => o.Name.Equals(ItemsToFind[i].Name)))
                        {
                            m_removeIndices.Add(i);
                        }
                    }

                    foreach (var index in m_removeIndices)
                    {
                        ItemsToFind.ElementAt(index).LatestLootAfter--;
                    }

                    // Figure out the total weight of the other items that are not part of the list
                    float allOthers = 0;
                    foreach (var item in objectPool)
                    {
                        if (!m_guaranteedLoot.Any(a => a.Name.Equals(item.Element.ItemName)))
                        {
                            allOthers += item.Weight;
                        }
                    }

                    foreach (Loot item in new List<Loot>(m_guaranteedLoot))
                    {
                        float weight = (float)ItemsToFind.First(a => a.Name.Equals(item.Name)).LatestLootAfter - 1.0f;
                        float newWeight = 1.0f / (weight > 1.0f ? weight : 1.0f);

                        // do this item
                        foreach (var item2 in objectPool)
                        {
                            if (item.Name.Equals(item2.Element.ItemName))
                            {
                                item2.Weight = (allOthers * newWeight) > item2.Weight ? allOthers * newWeight : item2.Weight;
                            }
                        }
                    }

                    foreach (var item in objectPool)
                    {
                        if (ItemIsNeededCategory(item.Element))
                        {
                            item.Weight += (1.0f / (GetCategoryIndexOfItem(item.Element) > 0 ? GetCategoryIndexOfItem(item.Element) : 1));
                        }
                    }
                }
                else
                {
                    m_correctCategory.Clear();
                    foreach (WeightedElement<PickupItem> item in objectPool)
                    {
                        if (CompareLowestCategoryLoot(item.Element) == 0)
                        {
                            m_correctCategory.Add(item.Element);
                        }
                            
                    }

                    m_removeIndices.Clear();
                    for (int i = 0; i < ItemsToFind.Count; i++)
                    {
                        if (m_guaranteedLoot.Any(o => o.Name.Equals(ItemsToFind[i].Name)))
                        {
                            m_removeIndices.Add(i);
                        }
                    }

                    // and also the ones that are needed in a category, but will be ignored for this specific loot
                    // since these would otherwise appear too early
                    for (int i = 0; i < ItemsToFind.Count; i++)
                    {
                        if (m_itemsToReduceIndex.Any(o => o.Name.Equals(ItemsToFind[i].Name)))
                        {
                            m_removeIndices.Add(i);
                        }
                    }

                    foreach (var index in m_removeIndices)
                    {
                        ItemsToFind.ElementAt(index).LatestLootAfter--;
                    }

                    if (GetLowestCategoryIndex() <= 1)
                    {
                        // We need to select one item from the list of possible categories
                        if(m_correctCategory.Count <= 0)
                        {
                            Debug.LogError($"No items in the object pool match with the lowest category. Objectpool.Count: {objectPool.Count}, correctCategory.Count: {m_correctCategory.Count}");
                            return objectPool;
                        }

                        int correctCatGenerated = UnityEngine.Random.Range(0, m_correctCategory.Count);

                        string randomItem = m_correctCategory.ElementAt(correctCatGenerated).ItemName;
                        if (!objectPool.Any(a => a.Element.ItemName.Equals(randomItem)))
                        {
                            Debug.LogError(randomItem + " is not part of the objectPool, but was chosen to come out as lowest category item");
                            return objectPool;
                        }

                        int desw = objectPool.IndexOf(objectPool.First(a => a.Element.ItemName.Equals(randomItem)));

                        // We now want the probability to trigger that item at 100%, therefore we need to reduce all other items
                        objectPool[desw].Weight = 1;
                        Debug.Log($"the lowest category index is {GetLowestCategoryIndex()} and therefore {objectPool[desw].Element.ItemName} should come out");

                        for (int i = 0; i < objectPool.Count; i++)
                        {
                            if (i == desw)
                            {
                                if (++i >= objectPool.Count)
                                    break;
                            }
                            objectPool[i].Weight = 0;
                        }
                    }
                    else
                    {
                        foreach (var item in objectPool)
                        {
                            if (ItemIsNeededCategory(item.Element))
                            {
                                item.Weight += (1.0f / (GetCategoryIndexOfItem(item.Element) > 0 ? GetCategoryIndexOfItem(item.Element) : 1));
                            }
                        }
                    }
                }                
            }
            else
            {
                // check if there are any items of the needed categories that need to come out
                if (PoolContainsNeededCategories(objectPool))
                {
                    objectPool = AdjustCategoryProbabilites(objectPool);
                }   
                else
                {
                    m_removeIndices.Clear();
                    for (int i = 0; i < ItemsToFind.Count; i++)
                    {
                        if (m_itemsToReduceIndex.Any(o => o.Name.Equals(ItemsToFind[i].Name)))
                        {
                            m_removeIndices.Add(i);
                        }
                    }

                    foreach (var index in m_removeIndices)
                    {
                        ItemsToFind.ElementAt(index).LatestLootAfter--;
                        Debug.Log($"reducing the latest loot after index for {ItemsToFind.ElementAt(index).Name} to {ItemsToFind.ElementAt(index).LatestLootAfter}");
                    }
                }
            }

            return objectPool;
        }

        private List<WeightedElement<PickupItem>> AdjustCategoryProbabilites(List<WeightedElement<PickupItem>> objectPool)
        {
            // we need to force loot that are in categories, even if they should be in tower bosses
            // get all elements that could spawn
            m_correctCategory.Clear();

            // if there is only one item in the object pool that is in our desired category, make sure it comes out
            foreach (WeightedElement<PickupItem> item in objectPool)
            {
                if(CompareLowestCategoryLoot(item.Element) == 0)
                {
                    m_correctCategory.Add(item.Element);
                }
            }


            m_removeIndices.Clear();
            // and also the ones that are needed in a category, but will be ignored for this specific loot
            // since these would otherwise appear too early
            for (int i = 0; i < ItemsToFind.Count; i++)
            {
                if (m_itemsToReduceIndex.Any(o => o.Name.Equals(ItemsToFind[i].Name)))
                {
                    m_removeIndices.Add(i);
                }
            }

            foreach (var index in m_removeIndices)
            {
                ItemsToFind.ElementAt(index).LatestLootAfter--;
            }

            if (m_correctCategory.Count > 0 && GetLowestCategoryIndex() <= 1)
            {
                int ran = UnityEngine.Random.Range(0, m_correctCategory.Count);

                if (!objectPool.Any(a => a.Element.ItemName.Equals(m_correctCategory.ElementAt(ran).ItemName)))
                {
                    Debug.LogError($"Couldn't find an item from needed category although one appears to be in the object pool in that chest \n" +
                        $"loot was supposed to be at element {ran} which is {m_correctCategory.ElementAt(ran).ItemName}");
                    return objectPool;
                }

                int lowestCatClaculated = objectPool.IndexOf(objectPool.First(a => a.Element.ItemName.Equals(m_correctCategory.ElementAt(ran).ItemName)));
                // We now want the probability to trigger that item at 100%, therefore we need to reduce all other items
                objectPool[lowestCatClaculated].Weight = 1;
                for (int i = 0; i < objectPool.Count; i++)
                {
                    if (i == lowestCatClaculated)
                    {
                        if (++i >= objectPool.Count)
                            break;
                    }
                    objectPool[i].Weight = 0;
                }
            }
            else
            {
                foreach (var item in objectPool)
                {
                    if (ItemIsNeededCategory(item.Element))
                    {
                        item.Weight += 1.0f / (GetCategoryIndexOfItem(item.Element) > 0 ? GetCategoryIndexOfItem(item.Element) : 1);
                    }
                }
            }

            return objectPool;
        }

        private int CompareLowestCategoryLoot(PickupItem compareTo)
        {
            if(IsInLowestCategory(compareTo))
            {
                return 0;
            }
            return compareTo.LatestLootAfter - GetLowestCategoryIndex();
        }


        private int GetLowestCategoryIndex()
        {
            int lowestIndex = int.MaxValue;
            if (Settings.UseWeaponLatestFind)
                lowestIndex = Settings.WeaponLatestFind;
            if (Settings.UseArmorLatestFind && Settings.ArmorLatestFind < lowestIndex)
                lowestIndex = Settings.ArmorLatestFind;
            if (Settings.UseHelmetLatestFind && Settings.HelmetLatestFind < lowestIndex)
                lowestIndex = Settings.HelmetLatestFind;

            return lowestIndex;
        }

        private bool IsInLowestCategory(PickupItem compareTo)
        {
            if ((compareTo.ItemType != PickupItem.ItemTypes.Weapon) && (compareTo.ItemType != PickupItem.ItemTypes.Armor) && (compareTo.ItemType != PickupItem.ItemTypes.Helmet))
                return false;

            int lowestIndex = GetLowestCategoryIndex();
            if((compareTo.ItemType == PickupItem.ItemTypes.Weapon && lowestIndex == Settings.WeaponLatestFind) ||
                (compareTo.ItemType == PickupItem.ItemTypes.Armor && lowestIndex == Settings.ArmorLatestFind) ||
                (compareTo.ItemType == PickupItem.ItemTypes.Helmet && lowestIndex == Settings.HelmetLatestFind))
            {
                return true;
            }

            return false;
        }

        private bool PoolContainsNeededCategory(List<WeightedElement<PickupItem>> pool)
        {
            bool found = false;
            int lowestIndex = GetLowestCategoryIndex();
            // Check if there are any items in the object pool right now that need to come out
            if (Settings.UseWeaponLatestFind && lowestIndex == Settings.WeaponLatestFind)
            {
                if (pool.Any(a => a.Element.ItemType == PickupItem.ItemTypes.Weapon))
                {
                    found = true;
                }
            }

            if (Settings.UseArmorLatestFind && lowestIndex == Settings.ArmorLatestFind)
            {
                if (pool.Any(a => a.Element.ItemType == PickupItem.ItemTypes.Armor))
                {
                    found = true;
                }
            }
            if (Settings.UseHelmetLatestFind && lowestIndex == Settings.HelmetLatestFind)
            {
                if (pool.Any(a => a.Element.ItemType == PickupItem.ItemTypes.Helmet))
                {
                    found = true;
                }
            }

            return found;
        }

        private bool PoolContainsNeededCategories(List<WeightedElement<PickupItem>> pool)
        {
            bool found = false;
            // Check if there are any items in the object pool right now that need to come out
            if (Settings.UseWeaponLatestFind)
            {
                if (pool.Any(a => a.Element.ItemType == PickupItem.ItemTypes.Weapon))
                {
                    found = true;
                }
            }

            if (Settings.UseArmorLatestFind)
            {
                if (pool.Any(a => a.Element.ItemType == PickupItem.ItemTypes.Armor))
                {
                    found = true;
                }
            }
            if (Settings.UseHelmetLatestFind)
            {
                if (pool.Any(a => a.Element.ItemType == PickupItem.ItemTypes.Helmet))
                {
                    found = true;
                }
            }

            return found;
        }

        private bool ItemIsNeededCategory(PickupItem compareTo)
        {
            bool found = false;
            if (Settings.UseWeaponLatestFind)
            {
                if (compareTo.ItemType == PickupItem.ItemTypes.Weapon)
                {
                    found = true;
                }
            }

            if (Settings.UseArmorLatestFind)
            {
                if (compareTo.ItemType == PickupItem.ItemTypes.Armor)
                {
                    found = true;
                }
            }
            if (Settings.UseHelmetLatestFind)
            {
                if (compareTo.ItemType == PickupItem.ItemTypes.Helmet)
                {
                    found = true;
                }
            }

            return found;
        }

        private int GetCategoryIndexOfItem(PickupItem compareTo)
        {
            int index = int.MaxValue;            
            if ((compareTo.ItemType == PickupItem.ItemTypes.Weapon) && Settings.UseWeaponLatestFind)
            {
                index = Settings.WeaponLatestFind;
            }

            if (compareTo.ItemType == PickupItem.ItemTypes.Armor && Settings.UseArmorLatestFind)
            {
                index = Settings.ArmorLatestFind;
            }

            if (compareTo.ItemType == PickupItem.ItemTypes.Helmet && Settings.UseHelmetLatestFind)
            {
                index = Settings.HelmetLatestFind;
            }

            return index;
        }

        #endregion

        #region Adjusting Loot to improve algorythm
        private int GetPotentialLootLocations(Loot item, int maxId = int.MaxValue, int minId = 0)
        {
            int potLoc = 0;

            foreach (var loot in m_unlootedLocations)
            {
                if(loot.IndexInGame < maxId && loot.IndexInGame >= minId)
                {
                    if (loot.Location.PotentialLootObjects.Any(a => a.Element.ItemName.Equals(item.Name)))
                    {                    
                        potLoc++;
                    }
                }
            }

            return potLoc;
        }

        private int GetHighestPotentialLootLocationIndex(PickupItem item)
        {
            int ind = 0;

            foreach (var loot in m_unlootedLocations)
            {
                if(loot.Location.PotentialLootObjects.Where(a=>((Component)a.Element).GetComponent<PickupItem>().ItemName == item.ItemName).Count() > 0)
                {
                    if (loot.IndexInGame > ind)
                        ind = loot.IndexInGame;
                }
            }

            return ind;
        }

        private int GetIndexOfNextLootLocation()
        {
            int GetHighestLootIndex()
            {
                int ind = 0;

                foreach (var loot in m_unlootedLocations)
                {
                    if (loot.IndexInGame > ind)
                        ind = loot.IndexInGame;
                }

                return ind;
            }

            int ii = GetHighestLootIndex();
            for (int i = GetHighestLootIndex() - 1; i >= 0; i--)
            {
                if (m_unlootedLocations.Any(a => a.IndexInGame == i))
                {
                    ii = i;
                }
                else
                {
                    return ii;
                }
            }

            return ii;
        }
        #endregion
    }
}
