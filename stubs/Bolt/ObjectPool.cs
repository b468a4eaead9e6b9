// Stand-in for Bolt.ObjectPool<T>: reuses the objects returned to it.
using System.Collections.Generic;

namespace Bolt
{
    public class ObjectPool<T> where T : class, new()
    {
        readonly Stack<T> m_Free = new Stack<T>();

        public T Get() { return m_Free.Count > 0 ? m_Free.Pop() : new T(); }

        public void Return(T obj)
        {
            if (obj != null)
                m_Free.Push(obj);
        }
    }
}
