/*
 * Looks up usables by type and id and puts their component on a character. The table is built
 * once, on first use of the class. Every UsableType gets a default entry with id 0 and no
 * component, and real entries are added by id. A lookup that misses falls back to that default,
 * whose CreateUsable returns null, so a caller always gets an object back.
 */
using System;
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.Items
{
    /// <summary>
    /// The usables (abilities) that a character can start with, by type and by id (CharacterStats.StartUsable).
    /// A usable is a component that CreateUsable puts on the character. An id that is not known gives the default
    /// usable of its type, which gives the character nothing.
    /// </summary>
    public static class UsableDatabase
    {
        #region Nested Types
        /// <summary> One entry of the database: the component that makes up the usable (none for the default). </summary>
        public class Usable
        {
            private readonly int m_id;
            private readonly Enums.UsableType m_type;
            /// <summary>
            /// Null marks the default usable. Otherwise the constructor has checked that it derives
            /// from MonoBehaviour, which the AddComponent call and the cast in CreateUsable rely
            /// on.
            /// </summary>
            private readonly System.Type m_componentType;

            public int ID => m_id;
            public Enums.UsableType UsableType => m_type;

            public Usable(int id, Enums.UsableType type, System.Type componentType)
            {
                if (componentType != null && !typeof(MonoBehaviour).IsAssignableFrom(componentType))
                {
                    throw new ArgumentException($"{componentType.Name} is not a MonoBehaviour", nameof(componentType));
                }

                m_id = id;
                m_type = type;
                m_componentType = componentType;
            }

            /// <summary>
            /// Puts the usable on the character and returns its component (null for the default usable).
            /// replaceExisting: a usable of this kind that the character already has is removed first, so that the
            /// character starts with a fresh one; otherwise the one it has is kept. startDisabled: the component
            /// starts disabled.
            /// </summary>
            public MonoBehaviour CreateUsable(Character character, bool replaceExisting, bool startDisabled)
            {
                // Nothing is added for a missing character or for the default usable.
                if (character == null || m_componentType == null)
                {
                    return null;
                }

                Component existing = character.GetComponent(m_componentType);
                if (existing != null && replaceExisting)
                {
                    // DestroyImmediate removes the old component now. Destroy would leave it in
                    // place until the end of the frame, next to the new one added below.
                    UnityEngine.Object.DestroyImmediate(existing);
                    existing = null;
                }

                // With replaceExisting false, an existing component is returned as it is, and only
                // its enabled flag is changed below.
                MonoBehaviour usable = existing != null
                    ? (MonoBehaviour)existing
                    : (MonoBehaviour)character.gameObject.AddComponent(m_componentType);
                usable.enabled = !startDisabled;
                return usable;
            }
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Id 0 is reserved for the default of each type. Adding a real usable with id 0 would
        /// throw, because Dictionary.Add rejects a duplicate key.
        /// </summary>
        private const int c_defaultID = 0;

        private static readonly Dictionary<Enums.UsableType, Dictionary<int, Usable>> m_usables = CreateDatabase();
        #endregion

        #region Methods
        /// <summary> The usable with this id and type, or the default usable of the type. </summary>
        public static Usable GetUsableOrReturnDefault(int id, Enums.UsableType type)
        {
            if (m_usables.TryGetValue(type, out Dictionary<int, Usable> usables))
            {
                if (usables.TryGetValue(id, out Usable usable))
                {
                    return usable;
                }

                // A known type with an unknown id, such as Special with id 7, gets the default
                // entry.
                if (usables.TryGetValue(c_defaultID, out Usable defaultUsable))
                {
                    return defaultUsable;
                }
            }

            // Reached only for a type with no table, such as a cast number outside the enum. A
            // fresh default is made on each call.
            return new Usable(c_defaultID, type, null);
        }

        private static Dictionary<Enums.UsableType, Dictionary<int, Usable>> CreateDatabase()
        {
            Dictionary<Enums.UsableType, Dictionary<int, Usable>> database = new Dictionary<Enums.UsableType, Dictionary<int, Usable>>();
            // Every enum value gets its own table seeded with the default, so a new UsableType has
            // a working default without further code.
            foreach (Enums.UsableType type in Enum.GetValues(typeof(Enums.UsableType)))
            {
                database.Add(type, new Dictionary<int, Usable> { { c_defaultID, new Usable(c_defaultID, type, null) } });
            }

            // Special usables: 1 is Rasmus's.
            database[Enums.UsableType.Special].Add(1, new Usable(1, Enums.UsableType.Special, typeof(RasmusSpecialUsable)));
            return database;
        }
        #endregion
    }
}
