/*
 * Base class for per-voxel terraforming brushes, with pooled instances and helpers for moving
 * along a face normal. Create<T> takes an instance from a pool shared by that concrete type and
 * records the pool on the instance. Close returns the instance to its pool and clears the
 * reference, so a second Close does nothing. Init is an overridable hook that receives a region's
 * bounds, and TerramorphVoxel works on one voxel at a time.
 */
using TerrainEngine;

namespace ylands
{
	public abstract class IUltraTerramorphVoxel
	{
		private static class InstanceFactory<T> where T : IUltraTerramorphVoxel, new()
		{
			/// <summary>
			/// Each closed generic type T gets its own static pool, so brushes of different types
			/// never share instances.
			/// </summary>
			public static ThreadSafeObjectPool<IUltraTerramorphVoxel> _pool = new ThreadSafeObjectPool<IUltraTerramorphVoxel>(() => new T(), 5);
		}

		private ThreadSafeObjectPool<IUltraTerramorphVoxel> _pool;

		public abstract void TerramorphVoxel(TerrainModification queue, TerrainBlock Block, int x, int y, int z, byte originType, byte type, float volumeModificator, TransientPlayerId instigator, UltraTerraformingInfo info, bool onBorder);

		public abstract bool CanModifyTerrainNearPlayer();

		public virtual void Init(TerrainBlock Block, VectorI3 min, VectorI3 max, UltraTerraformingInfo info)
		{
		}

		/// <summary>
		/// Positive axis directions give 1, negative ones give -1, and anything else gives 0.
		/// </summary>
		protected int GetSign(NormalDirection normal)
		{
			switch (normal)
			{
			case NormalDirection.Up:
			case NormalDirection.Right:
			case NormalDirection.Forward:
				return 1;
			case NormalDirection.Down:
			case NormalDirection.Left:
			case NormalDirection.Back:
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Overwrites only the coordinate on the normal's axis; an unknown normal leaves all three
		/// coordinates unchanged.
		/// </summary>
		protected void SetPosInNormal(ref int x, ref int y, ref int z, NormalDirection normal, int value)
		{
			switch (normal)
			{
			case NormalDirection.Up:
			case NormalDirection.Down:
				y = value;
				break;
			case NormalDirection.Left:
			case NormalDirection.Right:
				x = value;
				break;
			case NormalDirection.Back:
			case NormalDirection.Forward:
				z = value;
				break;
			}
		}

		/// <summary>
		/// Both directions of an axis return the same raw coordinate; an unknown normal falls back
		/// to x.
		/// </summary>
		protected int GetNormalPos(int x, int y, int z, NormalDirection normal)
		{
			switch (normal)
			{
			case NormalDirection.Up:
				return y;
			case NormalDirection.Down:
				return y;
			case NormalDirection.Right:
				return x;
			case NormalDirection.Left:
				return x;
			case NormalDirection.Forward:
				return z;
			case NormalDirection.Back:
				return z;
			default:
				return x;
			}
		}

		/// <summary>
		/// Moves along the normal itself, so Down with delta 1 decreases y by 1, and a negative
		/// delta moves against the normal.
		/// </summary>
		public static void AddPosInNormal(ref int x, ref int y, ref int z, NormalDirection normal, int delta)
		{
			switch (normal)
			{
			case NormalDirection.Up:
				y += delta;
				break;
			case NormalDirection.Down:
				y -= delta;
				break;
			case NormalDirection.Right:
				x += delta;
				break;
			case NormalDirection.Left:
				x -= delta;
				break;
			case NormalDirection.Forward:
				z += delta;
				break;
			case NormalDirection.Back:
				z -= delta;
				break;
			}
		}

		public static T Create<T>() where T : IUltraTerramorphVoxel, new()
		{
			// The pool is typed as the base class, so its result is cast to T.
			T t = (T)((object)IUltraTerramorphVoxel.InstanceFactory<T>._pool.Acquire());
			t._pool = IUltraTerramorphVoxel.InstanceFactory<T>._pool;
			return t;
		}

		public void Close()
		{
			if (this._pool != null)
			{
				this._pool.Release(this);
				this._pool = null;
			}
		}
	}
}
