using System;
using System.Collections.Generic;

namespace TerrainEngine
{
    /// <summary>
    /// Pool of arrays of one fixed length (one chunk's worth of per-voxel data), shared by all threads. The same
    /// scheme as TerrainDatas.Allocator for any element type.
    /// </summary>
    public class FixedSizeArrayPool<T>
    {
        public readonly int Size;
        private Spinlock _lock = Spinlock.INITILIZER;

        private readonly Stack<T[]> _pool = new Stack<T[]>();

        private static readonly Dictionary<int, FixedSizeArrayPool<T>> _shared = new Dictionary<int, FixedSizeArrayPool<T>>();

        public FixedSizeArrayPool(int size)
        {
            Size = size;
        }

        public T[] Allocate()
        {
            T[] res = null;
            _lock.Acquire();
            if (_pool.Count > 0)
            {
                res = _pool.Pop();
            }
            _lock.Release();

            return res ?? (new T[Size]);
        }

        /// <summary>
        /// Clears the array before pooling it, so the next Allocate returns it empty.
        /// </summary>
        public void ClearAndFree(T[] array)
        {
            Array.Clear(array, 0, array.Length);
            Free(array);
        }

        /// <summary>
        /// Pools the array with its contents.
        /// </summary>
        public void Free(T[] array)
        {
            _lock.Acquire();
            _pool.Push(array);
            _lock.Release();
        }

        /// <summary>
        /// One pool per size for the whole process.
        /// </summary>
        public static FixedSizeArrayPool<T> GetShared(int size)
        {
            lock (_shared)
            {
                FixedSizeArrayPool<T> pool;
                if (!_shared.TryGetValue(size, out pool))
                {
                    _shared[size] = pool = new FixedSizeArrayPool<T>(size);
                }
                return pool;
            }
        }
    }
}
