using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace CrossCOM.Utilities
{
    /// <seealso cref="System.Collections.Generic.List{System.Collections.Generic.KeyValuePair{TKey, TValue}}" />
    public class KeyedList<TKey, TValue> : List<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Gets the value or default.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">Key not found</exception>
        public TValue GetValueOrDefault(TKey Key)
        {
            // Linear scan in insertion order; with duplicate keys the first match wins, and a null
            // stored key throws NullReferenceException.
            foreach (KeyValuePair<TKey, TValue> kvp in this)
            {
                if (kvp.Key.Equals(Key))
                {
                    return kvp.Value;
                }
            }
            // if we couldn't find a match return the first item
            if (this.Count > 0)
            {
                return this.First().Value;
            }
            throw new KeyNotFoundException("Key not found");
        }


        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">Key not found</exception>
        public TValue GetValue(TKey Key)
        {
            foreach (KeyValuePair<TKey, TValue> kvp in this)
            {
                if (kvp.Key.Equals(Key))
                {
                    return kvp.Value;
                }
            }

            throw new KeyNotFoundException("Key not found");
        }

        /// <summary>
        /// Removes the value.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">Key not found</exception>
        public void RemoveValue(TKey Key)
        {
            // Returning right after Remove avoids continuing the enumeration of a changed list,
            // which would throw InvalidOperationException.
            foreach (KeyValuePair<TKey, TValue> kvp in this)
            {
                if (kvp.Key.Equals(Key))
                {
                    // Remove finds the pair by equality, so with two equal pairs the earliest one
                    // goes.
                    this.Remove(kvp);
                    return;
                }
            }
            throw new KeyNotFoundException("Key not found");
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <param name="Value">The value.</param>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">Key not found</exception>
        public void SetValue(TKey Key, TValue Value)
        {
            // The first entry with the key takes the value in its place; a missing key throws.
            foreach (KeyValuePair<TKey, TValue> kvp in this)
            {
                if (kvp.Key.Equals(Key))
                {
                    this[this.IndexOf(kvp)] = new KeyValuePair<TKey, TValue>(Key, Value);
                    return;
                }
            }
            throw new KeyNotFoundException("Key not found");
        }

        /// <summary>
        /// Gets the keys.
        /// </summary>
        public List<TKey> GetKeys()
        {
            // Distinct collapses duplicate keys, so the count can be smaller than Count.
            return this.Select(kvp => kvp.Key).Distinct().ToList();
        }

        /// <summary>
        /// Returns true/false for the key
        /// </summary>
        /// <param name="Key">The key.</param>
        public bool ContainsKey(TKey Key)
        {
            // Uses the stored key's Equals, so a null stored key throws.
            return this.Any(o => o.Key.Equals(Key));
        }
    }

    /// <summary>
    /// Defines a key value pair to be used for serialization.
    /// </summary>
    [Serializable]
    [XmlType("KeyValuePairSerializable")]
    public struct KeyValueSerial<K, V>
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public K Key { get; set; }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public V Value { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyValueSerial{K, V}" /> struct.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public KeyValueSerial(K key, V value)
        {
            Key = key;
            Value = value;
        }
    }
}
