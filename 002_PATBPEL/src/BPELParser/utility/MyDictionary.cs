using System.Collections.Generic;

namespace PAT.BPEL.BPELParser.utility
{
    /// <summary>
    /// Dictionary with map-style get/put: get gives the default value for a missing key.
    /// </summary>
    public class MyDictionary<K, V> : Dictionary<K, V>
    {
        public MyDictionary()
        {
        }

        public MyDictionary(IDictionary<K, V> dictionary) : base(dictionary)
        {
        }

        public V get(K key)
        {
            V value;
            TryGetValue(key, out value);
            return value;
        }

        public void put(K key, V value)
        {
            this[key] = value;
        }
    }
}
