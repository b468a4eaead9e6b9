using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
	/// <summary>
	/// A very primitive pooling system for classes and unity objects mostly to be used for terrain
	/// </summary>
	public class PoolManager
	{
		/// <summary>
		/// Lookup table for all the pools
		/// </summary>
		public Dictionary<string, PoolInfo> ObjectPool = new Dictionary<string, PoolInfo>();

		/// <summary>
		/// Created lazily on first access to Pool with pooling enabled; the null check is not
		/// locked, so two threads racing here can each build an instance.
		/// </summary>
		static PoolManager _Pool;

		/// <summary>
		/// Shared instance of a PoolManager class
		/// </summary>
		public static PoolManager Pool
		{
			get
			{
				if (_Pool == null)
					_Pool = new PoolManager(true);
				return _Pool;
			}
		}

		public static UnityPoolManager UPool
		{
			get
			{
				return Pool.UnityPool;
			}
		}

		public UnityPoolManager UnityPool;

		/// <summary>
		/// Should pooling be enabled?
		/// </summary>
		public bool EnablePooling = true;

		/// <summary>
		/// Pool manager constructor.
		/// </summary>
		/// <param name="EnablePooling">Should the pooling be enabled?</param>
		public PoolManager(bool EnablePooling)
		{
			this.EnablePooling = EnablePooling;
			UnityPool = new UnityPoolManager(this);
		}

		/// <summary>
		/// Clears/Destroys all the pools.
		/// </summary>
		public void Clear()
		{
			UnityPool.Materials.Clear();

			lock (ObjectPool)
			{
				foreach (var Data in ObjectPool)
					Data.Value.Clear();
			}
		}

		/// <summary>
		/// Only the lookup and creation run under the ObjectPool lock; concurrent callers with the
		/// same Name always get the same PoolInfo.
		/// </summary>
		public PoolInfo GetPool(string Name)
		{
			PoolInfo Pool = null;

			lock (ObjectPool)
			{
				// find the pool or create a new one if it doesnt exist already
				if (!ObjectPool.TryGetValue(Name, out Pool))
				{
					Pool = new PoolInfo(Name, EnablePooling);
					ObjectPool.Add(Name, Pool);
				}
			}

			return Pool;
		}

		/// <summary>
		/// Force lets a caller use the pool even when pooling is disabled; without it a fresh
		/// instance is made through Activator, so T needs a public parameterless constructor.
		/// </summary>
		public T GetData<T>(string Name, bool Force = false) where T : IPoolable
		{
			// meaningless allocs
			if (!EnablePooling && !Force)
				return (T)System.Activator.CreateInstance(typeof(T));

			// just to be safe
			PoolInfo Pool = null;

			lock (ObjectPool)
			{
				// find the pool or create a new one if it doesnt exist already
				if (!ObjectPool.TryGetValue(Name, out Pool))
				{
					Pool = new PoolInfo(Name, EnablePooling);
					ObjectPool.Add(Name, Pool);
				}
			}
			
			T Data = Pool.GetData<T>();
			
			return Data;
		}

		/// <summary>
		/// Gets a cached type of the interface IPoolable
		/// </summary>
		public IPoolable GetData(string Name)
		{
			// With pooling off this returns null rather than a new object, so callers must handle
			// null.
			if (!EnablePooling)
				return null;

			// just to be safe
			PoolInfo Pool = null;

			lock (ObjectPool)
			{
				// find the pool or create a new one if it doesnt exist already
				if (!ObjectPool.TryGetValue(Name, out Pool))
				{
					Pool = new PoolInfo(Name, EnablePooling);
					ObjectPool.Add(Name, Pool);
				}
			}

			IPoolable Data = Pool.GetData();

			return Data;
		}

		/// <summary>
		/// Hands an object to the named pool.
		/// </summary>
		public void SetData(string Name, IPoolable Obj)
		{
			// Objects handed in while pooling is off are simply discarded.
			if (!EnablePooling)
				return;

			PoolInfo Pool = null;
			lock (ObjectPool)
			{
				// find the pool or create a new one if it doesnt exist already
				if (!ObjectPool.TryGetValue(Name, out Pool))
				{
					Pool = new PoolInfo(Name, EnablePooling);
					ObjectPool.Add(Name, Pool);
				}
			}
			Pool.SetData(Obj);
		}

		/// <summary>
		/// Force mirrors GetData&lt;T&gt;: objects fetched with Force should be closed with Force,
		/// or they are dropped while pooling is off.
		/// </summary>
		public void CloseData(string Name, IPoolable Data, bool Force = false)
		{
			if (!EnablePooling && !Force)
				return;

			PoolInfo Pool = null;
			lock (ObjectPool)
			{
				// find the pool or create a new one if it doesnt exist already
				if (!ObjectPool.TryGetValue(Name, out Pool))
				{
					Pool = new PoolInfo(Name, EnablePooling);
					ObjectPool.Add(Name, Pool);
				}
			}
			Pool.CloseData(Data);
		}
	}
}
