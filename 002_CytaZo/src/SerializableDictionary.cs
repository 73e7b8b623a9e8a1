/*
 * Holds key-value pairs as a plain list of entries so they can be serialized. Lookups and writes
 * go through a temporary Dictionary built from that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaZo
{
    [Serializable]
    public class SerializableDictionary<TKey, TValue>
    {
        public List<SerializableDictionaryEntry<TKey, TValue>> entries = new();

        public List<TValue> All => entries.Select(entry => entry.Value).ToList();

        public Dictionary<TKey, TValue> ToDictionary()
        {
            var dictionary = new Dictionary<TKey, TValue>();
            foreach (SerializableDictionaryEntry<TKey, TValue> entry in entries)
            {
                // A repeated key keeps the value of its last entry in the list.
                dictionary[entry.Key] = entry.Value;
            }

            return dictionary;
        }

        public static SerializableDictionary<TKey, TValue> FromDictionary(Dictionary<TKey, TValue> dictionary)
        {
            var serializable = new SerializableDictionary<TKey, TValue>();
            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
            {
                serializable.entries.Add(new SerializableDictionaryEntry<TKey, TValue>
                {
                    Key = pair.Key,
                    Value = pair.Value
                });
            }

            return serializable;
        }

        public void Set(TKey key, TValue value)
        {
            // Round-trips through a Dictionary: duplicates collapse to their last value, the key
            // is replaced or added, and the list order becomes the Dictionary's enumeration order.
            Dictionary<TKey, TValue> dictionary = ToDictionary();
            dictionary[key] = value;
            entries = FromDictionary(dictionary).entries;
        }

        public bool Find(TKey key, out TValue value)
        {
            bool found = ToDictionary().TryGetValue(key, out value);
            // A key that is present but holds null counts as not found, though value is still set
            // to that null.
            return found && value != null;
        }

        public void Update(TKey key, TValue value)
        {
            Set(key, value);
        }
    }
}
