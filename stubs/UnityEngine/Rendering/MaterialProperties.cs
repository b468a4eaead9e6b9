// Stand-in for the engine: the property values a Material or MaterialPropertyBlock keeps, by property id.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class MaterialProperties
    {
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public void Set(int id, object value) { m_Values[id] = value; }
        public bool Has(int id) { return m_Values.ContainsKey(id); }
        public void CopyFrom(MaterialProperties other) { foreach (var kv in other.m_Values) m_Values[kv.Key] = kv.Value; }
        public void Clear() { m_Values.Clear(); }

        public T Get<T>(int id)
        {
            object value;
            return m_Values.TryGetValue(id, out value) && value is T ? (T)value : default(T);
        }
    }
}
