/*
 * Stores string-keyed values in a linear-probing hash table whose length is a power of two and
 * which doubles once more than half its slots are filled; it also provides a plain set of strings.
 * Every lookup and insert goes through FindSlot, which returns either the key's slot or the empty
 * slot where the key would go.
 */
using System.Collections.Generic;

namespace PAT.Common.Classes.DataStructure
{
    public class StringDictionaryEntryWithKey<T>
    {
        public string Key;
        public T Value;

        public StringDictionaryEntryWithKey(string key, T value)
        {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// A string-keyed open-addressing table. Callers may walk <see cref="_entries"/> directly:
    /// unused slots are null. Entries are never removed.
    /// </summary>
    public class StringDictionary<T>
    {
        /// <summary>
        /// The length is a power of two and at least one slot is null; growing replaces the array,
        /// so a caller walking it must read the field again after an insert.
        /// </summary>
        public StringDictionaryEntryWithKey<T>[] _entries;
        private int count;

        public StringDictionary() : this(4)
        {
        }

        public StringDictionary(int initialSize)
        {
            // Takes the smallest power of two, at least 8, that is at least twice initialSize: 4
            // gives 8, and 10 gives 32.
            int size = 8;
            while (size < initialSize * 2)
            {
                size <<= 1;
            }
            _entries = new StringDictionaryEntryWithKey<T>[size];
        }

        /// <summary>A copy with the same slot layout and new entry objects.</summary>
        internal StringDictionary(StringDictionary<T> source)
        {
            // The same length keeps every slot valid; the entry objects are new, so SetValue on
            // one copy leaves the other unchanged, but reference-type values are shared.
            _entries = new StringDictionaryEntryWithKey<T>[source._entries.Length];
            for (int i = 0; i < _entries.Length; i++)
            {
                StringDictionaryEntryWithKey<T> entry = source._entries[i];
                if (entry != null)
                {
                    _entries[i] = new StringDictionaryEntryWithKey<T>(entry.Key, entry.Value);
                }
            }
            count = source.count;
        }

        public int Count
        {
            get { return count; }
        }

        public T this[string key]
        {
            get { return GetContainsKey(key); }
            set { SetValue(key, value); }
        }

        public bool ContainsKey(string key)
        {
            // True exactly when probing stops on an occupied slot, which then holds this key.
            return _entries[FindSlot(_entries, key)] != null;
        }

        /// <summary>The value stored under the key, or default(T) when there is none.</summary>
        public T GetContainsKey(string key)
        {
            StringDictionaryEntryWithKey<T> entry = _entries[FindSlot(_entries, key)];
            return entry == null ? default(T) : entry.Value;
        }

        public void Add(string key, T value)
        {
            // Same as SetValue, so a duplicate key overwrites the old value without error.
            SetValue(key, value);
        }

        /// <summary>Replaces the value under the key, or adds the key.</summary>
        public void SetValue(string key, T value)
        {
            int slot = FindSlot(_entries, key);
            if (_entries[slot] != null)
            {
                // An existing entry is updated in place, so the count and the slot layout stay the
                // same.
                _entries[slot].Value = value;
                return;
            }

            _entries[slot] = new StringDictionaryEntryWithKey<T>(key, value);
            count++;
            // In an 8-slot table the fifth key makes the table grow to 16, so probing always finds
            // an empty slot.
            if (count * 2 > _entries.Length)
            {
                StringDictionaryEntryWithKey<T>[] bigger = new StringDictionaryEntryWithKey<T>[_entries.Length * 2];
                foreach (StringDictionaryEntryWithKey<T> entry in _entries)
                {
                    if (entry != null)
                    {
                        // Each entry is placed again by its hash in the larger table, and the
                        // entry objects are reused.
                        bigger[FindSlot(bigger, entry.Key)] = entry;
                    }
                }
                _entries = bigger;
            }
        }

        private static int FindSlot(StringDictionaryEntryWithKey<T>[] table, string key)
        {
            int mask = table.Length - 1;
            // The mask keeps a negative hash in range; it works only because the length is a power
            // of two.
            int slot = key.GetHashCode() & mask;
            // Stops at the key's entry or at the first empty slot; entries are never removed, so
            // no gap can hide a key further along.
            while (table[slot] != null && table[slot].Key != key)
            {
                slot = (slot + 1) & mask;
            }
            return slot;
        }
    }

    /// <summary>
    /// Adds no members and behaves exactly as StringDictionary&lt;T&gt;.
    /// </summary>
    public class StringDictionaryWithKey<T> : StringDictionary<T>
    {
    }

    /// <summary>A set of strings.</summary>
    public class StringHashTable
    {
        private readonly HashSet<string> set;

        public StringHashTable(int initialSize)
        {
            set = new HashSet<string>();
        }

        public int Count
        {
            get { return set.Count; }
        }

        public void Add(string key)
        {
            set.Add(key);
        }

        public bool ContainsKey(string key)
        {
            return set.Contains(key);
        }

        /// <summary>
        /// Unlike StringDictionary, this set supports removal.
        /// </summary>
        public void Remove(string key)
        {
            set.Remove(key);
        }
    }
}
