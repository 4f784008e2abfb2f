/*
 * Public fields make key and value serializable by Unity, and the empty constructor leaves both at
 * their defaults. A list of these pairs does nothing to keep keys unique.
 */
using System;

namespace LuckyTower.Utilities
{
    /// <summary>
    /// A key and a value that the inspector can show and save (a list of these stands in for a dictionary).
    /// </summary>
    [Serializable]
    public class SerializableKeyValuePair<TKey, TValue>
    {
        public TKey key;
        public TValue value;

        public SerializableKeyValuePair()
        {
        }

        public SerializableKeyValuePair(TKey key, TValue value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
