/*
 * Keeps the serialized item and character prefab lists and answers look-ups through three tables
 * built from them. The tables start null and are built on the first Get call through
 * EnsureInitialized, or directly by InitializeItemDictionary, which also rebuilds them after the
 * lists change. When keys collide, the entry met first wins, and only duplicate item IDs are
 * reported. GetRandomItem reads the list itself, so it sees edits that the tables miss until they
 * are rebuilt.
 */
using System;
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// Every item prefab of the game (and the character prefabs that are spawned by name, e.g. the blob sizes).
    /// Items are found by their ItemID or by their name; the name is the ItemName or, failing that, the name of the
    /// prefab, compared without regard to case ("Antipotion" and "antipotion" are the same item).
    /// </summary>
    [CreateAssetMenu(fileName = "New Item Library", menuName = "Lucky Tower/Items/Item Library")]
    public class ItemLibrary : ScriptableObject
    {
        #region Serialized Fields
        /// <summary>
        /// May hold null slots; every loop below skips them, while ItemList hands them out
        /// unfiltered.
        /// </summary>
        [SerializeField]
        private List<PickupItem> m_items = new List<PickupItem>();

        /// <summary>
        /// Feeds only the character table; null entries are skipped there.
        /// </summary>
        [SerializeField]
        private List<Character> m_characters = new List<Character>();
        #endregion

        #region Private Fields
        /// <summary>
        /// One prefab per ID: with two prefabs of ID 3, the earlier one in m_items is kept and the
        /// later one is only logged.
        /// </summary>
        private Dictionary<int, PickupItem> m_itemsByID;
        /// <summary>
        /// Holds each item under its ItemName and under its prefab name, so one item can have two
        /// keys.
        /// </summary>
        private Dictionary<string, PickupItem> m_itemsByName;
        /// <summary>
        /// Holds each character under its prefab name and under its stats' CharacterName.
        /// </summary>
        private Dictionary<string, Character> m_charactersByName;
        #endregion

        #region Properties
        /// <summary>
        /// Exposes the serialized list itself, null slots included, not the look-up tables.
        /// </summary>
        public IEnumerable<PickupItem> ItemList => m_items;
        #endregion

        #region Initialization
        /// <summary>
        /// Builds the look-up tables.
        /// </summary>
        public void InitializeItemDictionary()
        {
            // Fresh tables on every call, so nothing of an earlier build survives and removed
            // prefabs vanish.
            m_itemsByID = new Dictionary<int, PickupItem>();
            // The ordinal comparer ignores case without applying any culture rules.
            m_itemsByName = new Dictionary<string, PickupItem>(StringComparer.OrdinalIgnoreCase);
            m_charactersByName = new Dictionary<string, Character>(StringComparer.OrdinalIgnoreCase);

            foreach (PickupItem item in m_items)
            {
                if (item == null)
                {
                    continue;
                }

                // The later prefab stays out of the ID table but is still registered by name
                // below.
                if (m_itemsByID.ContainsKey(item.ItemID))
                {
                    DebugX.LogWarning($"ItemLibrary: {item.name} has the same ID ({item.ItemID}) as {m_itemsByID[item.ItemID].name}", DebugX.Team.All);
                }
                else
                {
                    m_itemsByID.Add(item.ItemID, item);
                }

                // A repeated ItemName keeps the first item silently; an item without an ItemName
                // is reachable only through its prefab name.
                if (!string.IsNullOrEmpty(item.ItemName) && !m_itemsByName.ContainsKey(item.ItemName))
                {
                    m_itemsByName.Add(item.ItemName, item);
                }
            }

            // Prefab names come second, so an ItemName always wins over a prefab that happens to be named alike.
            foreach (PickupItem item in m_items)
            {
                if (item != null && !string.IsNullOrEmpty(item.name) && !m_itemsByName.ContainsKey(item.name))
                {
                    m_itemsByName.Add(item.name, item);
                }
            }

            // Prefab names go in before any CharacterName, so a prefab called "Blob2" wins over
            // another character whose CharacterName is "Blob2".
            foreach (Character character in m_characters)
            {
                if (character == null)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(character.name) && !m_charactersByName.ContainsKey(character.name))
                {
                    m_charactersByName.Add(character.name, character);
                }
            }

            foreach (Character character in m_characters)
            {
                // A character without Stats keeps just its prefab-name entry.
                if (character == null || character.Stats == null)
                {
                    continue;
                }

                string characterName = character.Stats.CharacterName;
                if (!string.IsNullOrEmpty(characterName) && !m_charactersByName.ContainsKey(characterName))
                {
                    m_charactersByName.Add(characterName, character);
                }
            }
        }

        private void EnsureInitialized()
        {
            // A missing table triggers a full rebuild; once built, the tables are not refreshed
            // when the lists change.
            if (m_itemsByID == null || m_itemsByName == null || m_charactersByName == null)
            {
                InitializeItemDictionary();
            }
        }
        #endregion

        #region Items
        /// <summary> The item prefab with this ID, or null. </summary>
        public PickupItem GetItem(int id)
        {
            EnsureInitialized();
            // A prefab destroyed after the build compares equal to null in Unity, so it yields
            // null rather than a dead object; an unknown ID gives null without a warning.
            return m_itemsByID.TryGetValue(id, out PickupItem item) && item != null ? item : null;
        }

        /// <summary> The item prefab with this ItemName (or prefab name), case-insensitive, or null. </summary>
        public PickupItem GetItem(string name)
        {
            // A null or empty name returns null before the tables are touched and without a
            // warning.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            EnsureInitialized();
            // Trim lets " antipotion " match; a name made only of spaces becomes empty and simply
            // misses.
            if (m_itemsByName.TryGetValue(name.Trim(), out PickupItem item) && item != null)
            {
                return item;
            }

            DebugX.LogWarning($"ItemLibrary: no item named {name}", DebugX.Team.All);
            return null;
        }

        /// <summary> Any item prefab of the library, each equally likely (UnityEngine.Random), or null if there is none. </summary>
        public PickupItem GetRandomItem()
        {
            // Null slots are filtered out on each call, so every real prefab has the same chance:
            // with slots [A, null, B] the pick is A or B at one half each.
            List<PickupItem> items = m_items.FindAll(a => a != null);
            if (items.Count == 0)
            {
                return null;
            }
            // The int overload of Random.Range excludes its maximum, so the index runs from 0 to
            // Count - 1.
            return items[UnityEngine.Random.Range(0, items.Count)];
        }
        #endregion

        #region Characters
        /// <summary> The character prefab with this prefab name or CharacterName (e.g. "Blob2"), case-insensitive, or null. </summary>
        public Character GetCharacter(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            EnsureInitialized();
            // Same rules as the item name look-up: trimmed, case-insensitive, and null plus a
            // warning on a miss.
            if (m_charactersByName.TryGetValue(name.Trim(), out Character character) && character != null)
            {
                return character;
            }

            DebugX.LogWarning($"ItemLibrary: no character named {name}", DebugX.Team.All);
            return null;
        }
        #endregion
    }
}
