using TerrainEngine;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// A block's part of the explored map: per voxel column the colour of its highest surface,
	/// terrain or sea, as the mesh builders find it. The version rises with each change so the map
	/// panel can tell which blocks to copy again. The mesh threads write it, so it is locked.
	/// </summary>
	public class MapBlockData : ICustomTerrainData
	{
		private readonly Color32[] _colors;
		private readonly int[] _surfaceHeights;
		private int _mapBlockVersion;

		/// <summary> Set when the colours change, cleared once the map texture has taken them. </summary>
		public bool MapDirty;

		public MapBlockData(TerrainDatas terrain) : base(terrain)
		{
			int columns = GetBlockVoxelSizeX() * GetBlockVoxelSizeZ();
			_colors = new Color32[columns];
			_surfaceHeights = new int[columns];
			Clear();
		}

		public int MapBlockVersion
		{
			get { return _mapBlockVersion; }
		}

		public int GetBlockVoxelSizeX()
		{
			return Information.VoxelCountX;
		}

		public int GetBlockVoxelSizeZ()
		{
			return Information.VoxelCountZ;
		}

		/// <summary>
		/// Rows of GetBlockVoxelSizeX colours, from the lowest z.
		/// </summary>
		public Color32[] GetColors()
		{
			return _colors;
		}

		/// <summary>
		/// Takes the colour of the surface at the block's voxel column (x, z), world height y, when
		/// it is not below the column's known surface. Returns whether the colour changed.
		/// </summary>
		public bool SetTerrainOrSeaColor(int x, int y, int z, Color color)
		{
			int index = z * GetBlockVoxelSizeX() + x;
			Color32 newColor = color;
			lock (_colors)
			{
				if (y < _surfaceHeights[index])
					return false;

				_surfaceHeights[index] = y;
				Color32 old = _colors[index];
				_colors[index] = newColor;
				return old.r != newColor.r || old.g != newColor.g || old.b != newColor.b;
			}
		}

		public void RaiseMapVersion()
		{
			System.Threading.Interlocked.Increment(ref _mapBlockVersion);
			MapDirty = true;
		}

		/// <summary>
		/// The block's data is reused for another block: nothing is known of it yet.
		/// </summary>
		public override void Clear()
		{
			lock (_colors)
			{
				for (int i = 0; i < _colors.Length; i++)
				{
					_colors[i] = new Color32(0, 0, 0, 0);
					_surfaceHeights[i] = int.MinValue;
				}
				_mapBlockVersion++;
			}
		}
	}
}
