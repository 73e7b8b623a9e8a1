using System;

namespace CytaZo
{
    /// <summary>
    /// One pair of a SerializableDictionary. Plain fields, so Unity serialises them.
    /// </summary>
    [Serializable]
    public class SerializableDictionaryEntry<TKey, TValue>
    {
        public TKey Key;
        public TValue Value;
    }
}
