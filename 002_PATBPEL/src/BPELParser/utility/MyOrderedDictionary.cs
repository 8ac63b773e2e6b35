/*
 * Keeps key-value pairs both in a list, for insertion-order enumeration, and in a dictionary, for
 * key lookup; only adding and membership tests are offered.
 */
using System.Collections;
using System.Collections.Generic;

namespace PAT.BPEL.BPELParser.utility
{
    /// <summary>
    /// Dictionary that enumerates its entries in insertion order.
    /// </summary>
    public class MyOrderedDictionary<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        private readonly List<KeyValuePair<K, V>> entries = new List<KeyValuePair<K, V>>();
        private readonly Dictionary<K, V> index = new Dictionary<K, V>();

        public void Add(K key, V value)
        {
            // A duplicate key makes the dictionary throw before the list is touched, so the two
            // stay in step.
            index.Add(key, value);
            entries.Add(new KeyValuePair<K, V>(key, value));
        }

        public bool ContainsKey(K key)
        {
            return index.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
