// Stand-in for UdpKit.Map<K, V>: a read-only map handed to SessionListUpdated.
using System.Collections;
using System.Collections.Generic;

namespace UdpKit
{
    public class Map<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        readonly Dictionary<K, V> m_Items;

        public Map() : this(new Dictionary<K, V>()) { }

        public Map(Dictionary<K, V> items) { m_Items = items; }

        public int Count { get { return m_Items.Count; } }
        public V this[K key] { get { return m_Items[key]; } }
        public bool ContainsKey(K key) { return m_Items.ContainsKey(key); }
        public bool TryFind(K key, out V value) { return m_Items.TryGetValue(key, out value); }
        public IEnumerable<K> Keys { get { return m_Items.Keys; } }
        public IEnumerable<V> Values { get { return m_Items.Values; } }
        public IEnumerator<KeyValuePair<K, V>> GetEnumerator() { return m_Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_Items.GetEnumerator(); }
    }
}
