/*
 * Recycles IPoolable objects through one queue per PoolInfo and keeps counters that GetStats
 * reports. GetData takes an object and attaches it to its PoolInfo. Close routes it back to
 * CloseData, which clears it, detaches it and enqueues it. When CanFreeMemory is set, RemovePool
 * records the lowest queue length seen, and AddPool later deletes that many idle objects. The
 * static UnityTime serves as the clock for this, and queue operations lock on the PoolInfo
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class IPoolable
{
    internal PoolInfo Pool;
    public abstract void Clear();
    public void SetPool(PoolInfo Pool)
    {
        this.Pool = Pool;
    }

    /// <summary>
    /// An object with no pool attached is only cleared, not queued.
    /// </summary>
    public virtual void Close()
    {
        if (Pool != null)
            Pool.CloseData(this);
        else
            Clear();
    }

    /// <summary>
    /// Only detaches the object; AddPool calls this when trimming, so the object is dropped instead
    /// of reused.
    /// </summary>
    public virtual void Delete()
    {
        Pool = null;
    }
}

public class PoolInfo
{
    public readonly Queue<IPoolable> Pool;
    public int CreatedData, DequeueData, EnqueueData, QueueCount;
    public int DeletedData;
    public int MaxPool;
    public static float UnityTime;
    public bool EnablePooling;

    /// <summary>
    /// Low-water mark of QueueCount since the last trim, meaning the number of objects that sat
    /// unused.
    /// </summary>
    public int LowerNumberInPool;
    public float LastMemoryFree;
    public bool CanFreeMemory;

    public PoolInfo(string Name, bool EnablePooling)
    {
        this.Name = Name != null ? Name : string.Empty;
        this.Pool = new Queue<IPoolable>();
        Clear();
        this.EnablePooling = EnablePooling;
    }

    public string Name { get; private set; }

    public void Clear()
    {
        // EnablePooling is forced back to true here; the constructor applies its own setting
        // afterwards.
        EnablePooling = true;
        Pool.Clear();
        CreatedData = DequeueData = EnqueueData = QueueCount = MaxPool = LowerNumberInPool = 0;
        LastMemoryFree = 0;
        CanFreeMemory = false;
    }

    /// <summary>
    /// Reuses a queued object when pooling is on and one is available, or else builds a new T
    /// through its parameterless constructor. Either way the object is attached here, so its Close
    /// comes back to this pool.
    /// </summary>
    public T GetData<T>() where T : IPoolable
    {
        IPoolable data = null;

        if (EnablePooling)
        {
            lock (this)
            {
                if (Pool.Count != 0)
                {
                    DequeueData++;
                    data = Pool.Dequeue();
                }
            }
        }

        if (data == null)
        {
            CreatedData++;
            data = (T)Activator.CreateInstance(typeof(T));
        }

        data.SetPool(this);
        return data as T;
    }

    /// <summary>
    /// Returns null when pooling is off or the queue is empty, leaving creation to the caller, who
    /// can register the new object with SetData.
    /// </summary>
    public IPoolable GetData()
    {
        if (!EnablePooling)
            return null;

        lock (this)
        {
            IPoolable data = null;

            if (Pool.Count != 0)
            {
                data = Pool.Dequeue();
                data.SetPool(this);
                QueueCount = Pool.Count();
                RemovePool();
            }

            return data;
        }
    }

    public void SetData(IPoolable Obj)
    {
        if (!EnablePooling)
            return;

        lock (this)
        {
            Obj.SetPool(this);
            AddCreated();
        }
    }

    public void CloseData(IPoolable Obj)
    {
        Obj.Clear();
        Obj.SetPool(null);

        if (!EnablePooling)
            return;

        lock (this)
        {
            // A MaxPool of 0 means no limit; above the limit the object stays cleared and detached
            // but is dropped.
            if (MaxPool == 0 || Pool.Count < MaxPool)
            {
                Pool.Enqueue(Obj);
                QueueCount = Pool.Count;
                AddPool();
            }
        }
    }

    public string GetStats(string Name)
    {
        return Name + " :\n-Created:" + CreatedData + "\nDeleted:" + DeletedData + "\n-Dequeue=" + DequeueData + "\n-Enqueue:" + EnqueueData + "\n-InPool:" + QueueCount;
    }

    public void AddCreated()
    {
        {
            CreatedData++;
        }
    }

    public void RemovePool()
    {
        {
            DequeueData++;

            // Lowers the mark whenever the queue falls below it and pushes the next trim 30 time
            // units ahead, so a pool that is still draining is not trimmed.
            if (CanFreeMemory && QueueCount < LowerNumberInPool)
            {
                LastMemoryFree = UnityTime + 30;
                LowerNumberInPool = QueueCount;
            }
        }
    }

    public int AddPool()
    {
        {
            EnqueueData++;

            if (CanFreeMemory)
            {
                if (LastMemoryFree < UnityTime)
                {
                    int freeMemory = 0;
                    // Example: the mark was 10 at the last trim, the queue dipped to 4 and now
                    // holds 5. The 4 objects that were never dequeued are deleted, leaving 1; the
                    // mark resets to 1 and the next trim waits 120. A mark of 0 skips trimming.
                    if (LowerNumberInPool != 0 && LowerNumberInPool != QueueCount)
                    {
                        freeMemory = LowerNumberInPool;
                        DeletedData += freeMemory;
                        Debug.Log("Freeing Memory :" + Name + ",Count:" + freeMemory);
                        // LowerNumberInPool is decremented in this loop, so it dequeues only the
                        // unused count.
                        while (LowerNumberInPool > 0 && Pool.Count != 0)
                        {
                            Pool.Dequeue().Delete();
                            LowerNumberInPool--;
                        }
                        QueueCount = Pool.Count;
                    }

                    LowerNumberInPool = QueueCount;
                    LastMemoryFree = UnityTime + 120;
                    return freeMemory;
                }
            }
        }
        return 0;
    }
}
