using System.Collections.Generic;

namespace ylands
{
    /// <summary>
    /// Items handed over from any thread to be processed on one: AddUnsafe queues an item, Process
    /// moves everything queued so far into List and tells whether there is anything to do.
    /// </summary>
    public class TransitionList<T>
    {
        private List<T> _incoming = new List<T>();

        public List<T> List { get; private set; } = new List<T>();

        public void AddUnsafe(T item)
        {
            lock (this)
                _incoming.Add(item);
        }

        public bool Process()
        {
            lock (this)
            {
                List.AddRange(_incoming);
                _incoming.Clear();
            }
            return List.Count > 0;
        }
    }
}
