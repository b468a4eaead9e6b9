/*
 * Provides a spinlock-guarded FIFO queue whose nodes carry their own next link, so queueing needs
 * no extra node objects and a node can be in only one queue at a time. The queue is a struct, so
 * it must be used in place: a copy duplicates its head, tail and lock.
 */
namespace System.Collections.Generic
{
	public class IntrusiveNodeBase<T> where T : IntrusiveNodeBase<T>
	{
		public T _nextNode;
	}

    // NOTE: head and tail are completely sync-ed with the lock.
    //       don't directly access _head and _tail unless you know what you are doing!!!
    public struct SyncedIntrusiveQueueStruct<T> where T : IntrusiveNodeBase<T>
    {
        private T _head;
        private T _tail;
        
        private Spinlock _lock;

        public T Dequeue()
        {
            // The unlocked head check is a quick exit when the queue is empty; head is checked
            // again under the lock because another thread may have taken the node in between.
            T node = null;
            if (_head != null)
            {
                _lock.Acquire();
                if (_head != null)
                {
                    node = _head;
                    if (_head._nextNode == null) _tail = _head = null;
                    else _head = _head._nextNode;
                }
                _lock.Release();
            }
            // The link is cleared outside the lock, once the node belongs to the caller.
            if(node != null)
                node._nextNode = null;
            return node;
        }

        public void Enqueue(T node)
        {
            node._nextNode = null;

            _lock.Acquire();
            if (_tail != null)
            {
                _tail._nextNode = node;
                _tail = node;
            }
            else _head = _tail = node;
            _lock.Release();
        }

        /// <summary>
        /// Appends a run already linked from chainHead to chainTail under a single lock; only the
        /// tail's link is reset.
        /// </summary>
        public void Enqueue(T chainHead, T chainTail)
        {
            chainTail._nextNode = null;

            _lock.Acquire();
            if (_tail != null)
            {
                _tail._nextNode = chainHead;
                _tail = chainTail;
            }
            else
            {
                _head = chainHead;
                _tail = chainTail;
            }

            _lock.Release();
        }

        public void Clear()
        {
            _lock.Acquire();
            _head = _tail = null;
            _lock.Release();
        }

        /// <summary>
        /// Detaches every queued node and returns the head; the caller follows _nextNode to reach
        /// the rest.
        /// </summary>
        public T StealContent()
        {
            _lock.Acquire();
            T h = _head;
            _tail = _head = null;
            _lock.Release();
            
            return h;
        }
    }
}
