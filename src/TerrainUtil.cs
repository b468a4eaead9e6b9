using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using TerrainEngine;
using ylands;
using ylands.scripts;

/// <summary>
/// Different additional operations that has something to do with terrain (world).
/// </summary>
public static partial class TerrainUtil {
	public static ArtCategory GetArtCategoryAt(TerrainEngine.WorldEngine engine, Vector3 pos)
	{
		TerrainEngine.TerrainBlock block = engine.GetBlockFromWorldPosition(pos);
		if (block == null)
		{
			return ArtCategory.DEFAULT;
		}

		VectorI3 voxel = block.GetVoxelFromWorldPosition(pos);
		// An empty voxel at pos falls back to the voxel below, so a point just above ground
		// reports the ground category.
		byte voxelID = block.GetByte(voxel.x, voxel.y, voxel.z, safe: false);
		if (voxelID == 0)
		{
			voxelID = block.GetByte(voxel.x, voxel.y - 1, voxel.z, safe: false);
		}

        Voxel vs = g.DB.GetVoxel(voxelID);
        if (vs == null)
        {
            return ArtCategory.DEFAULT;
        }
        return vs.ArtCategory;
	}

	/// <summary>
	/// Voxel size.
	/// </summary>
	public static UnityEngine.Vector3 VoxelSize(this TerrainEngine.TerrainInformation info){
		return new UnityEngine.Vector3 (info.VoxelSizeX, info.VoxelSizeY, info.VoxelSizeZ);
	}
	/// <summary>
	/// Chunk size.
	/// </summary>
	public static UnityEngine.Vector3 ChunkSize(this TerrainEngine.TerrainInformation info){
		return new UnityEngine.Vector3 (info.ChunkSizeX, info.ChunkSizeY, info.ChunkSizeZ);
	}
	/// <summary>
	/// Block size.
	/// </summary>
	public static UnityEngine.Vector3 BlockSize(this TerrainEngine.TerrainInformation info){
		return new UnityEngine.Vector3 (info.BlockSizeX, info.BlockSizeY, info.BlockSizeZ);
	}

	/// <summary>
	/// Gets the voxel from terrain raycast hit struct.
	/// </summary>
	public static VectorI3 GetVoxel(this TerrainEngine.VoxelRaycastHit rh){
		return new VectorI3 (rh.x, rh.y, rh.z);
	}

	#region Chunk + Block + Voxel calculations
	/// <summary>
	/// Calculates the world position minimums of the related chunk and block.
	/// </summary>
	/// <param name="pos">World position.</param>
	/// <param name="chunkmin">The minimum chunk point (lower xyz).</param>
	/// <param name="blockmin">The minimum block point (lower xyz).</param>
	public static void ChunkBlockMin(Vector3 pos, out Vector3 chunkmin, out Vector3 blockmin){
		chunkmin = TerrainEngine.TerrainInformation.ChunkPositionFromWorldPosition (pos);
		blockmin = TerrainEngine.TerrainInformation.BlockPositionFromWorldPosition (pos);
	}
	public static void DrawVoxel(Vector3 position, Color color, float time) {
		Vector3 vmin, vmax;
		TerrainUtil.VoxelExtent(position, out vmin, out vmax);
		DebugUtil.DrawWireCube(vmin, vmax, color, time);
	}
	public static void DrawChunk(Vector3 position, Color color, float time) {
		Vector3 vmin, vmax;
		TerrainUtil.ChunkExtent(position, out vmin, out vmax);
		DebugUtil.DrawWireCube(vmin, vmax, color, time);
	}
	public static void DrawBlock(Vector3 position, Color color, float time) {
		Vector3 vmin, vmax;
		TerrainUtil.BlockExtent(position, out vmin, out vmax);
		DebugUtil.DrawWireCube(vmin, vmax, color, time);
	}
	/// <summary>
	/// Visualize the voxel, block and chunk in <see cref="DebugUtil"/>.
	/// </summary>
	public static void DrawVoxelBlockChunk(Vector3 position, float time) {
		Vector3 chunk, block;
		ChunkBlockMin(position, out chunk, out block);
		// Sizes are fixed here: 96 units per block and 12 per chunk, not read from
		// TerrainInformation.
		Vector3 cs = new Vector3(96, 96, 96);
		DebugUtil.DrawWireCube(block + cs/2, cs, Color.blue, time);
		cs = new Vector3(12, 12, 12);
		DebugUtil.DrawWireCube(chunk + cs/2, cs, Color.green, time);
		Vector3 vmin, vmax;
		TerrainUtil.VoxelExtent(position, out vmin, out vmax);
		DebugUtil.DrawWireCube(vmin, vmax, Color.red, time);
	}
	#endregion


	#region Distance
	public static bool IsSolidGround(Vector3 position) {
		// Starts 2 units above so ground at or slightly above the position still counts, and
		// reaches 100 units down.
		var ray = new Ray(position + Vector3.up * 2, Vector3.down);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 100f, g.Constant.LayerTerrainMask | g.Constant.LayerBuildingsMask)) {
			return true;
		}
		return false;
	}
	public static bool IsSolidGround(Vector3 position, out Vector3 groundNormal) {
		var ray = new Ray(position + Vector3.up * 2, Vector3.down);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 100f, g.Constant.LayerTerrainMask | g.Constant.LayerBuildingsMask)) {
			groundNormal = hit.normal;
			return true;
		}
		groundNormal = Vector3.zero;
		return false;
	}
	public static float GetHeightAboveTerrainOrGround(TerrainEngine.WorldEngine engine, Vector3 pos, bool autoAlignToGround = true) {
		var block = engine.GetBlockFromWorldPosition(pos);
		if (block == null) {
			// No loaded block gives float.MaxValue, which reads as very high above ground.
			return float.MaxValue;
		}
		var voxel = block.GetVoxelFromWorldPosition(pos);
		var surface = TerrainEngine.TerrainSurfaceUtility.GetTopWorldPosition(block, voxel.x, voxel.y, voxel.z, autoAlignToGround);
		return pos.y - surface.y;
	}
	#endregion

	public static bool AreBlocksAroundGenerated(TerrainEngine.WorldEngine engine, Vector3 landPosition)
	{
		// Only x and z matter; height is ignored for the neighbour check.
		landPosition.y = 0;

		TerrainEngine.TerrainBlock block = engine.GetBlockFromWorldPosition(landPosition);
		if (block == null)
		{
			return false;
		}

		TerrainEngine.TerrainInformation info = block.Information;
		VectorI3 asCenterVoxel = block.GetVoxelFromWorldPosition(landPosition);
		// Checks the neighbours on the side of the block nearest to the point, including the
		// diagonal one, so a point in the left-back quarter needs left, back and left-back blocks.
		if (asCenterVoxel.x < info.VoxelCountX / 2)
		{
			if (block.LeftBlock == null)    // no block on the left side
			{
				return false;
			}
			if (asCenterVoxel.z < info.VoxelCountZ / 2)
			{
				if (block.BackwardBlock == null || block.LeftBlock.BackwardBlock == null)   // no block on the back side 
				{
					return false;
				}
			}
			else
			{
				if (block.ForwardBlock == null || block.LeftBlock.ForwardBlock == null) // no block on the front side
				{
					return false;
				}
			}
		}
		else
		{
			if (block.RightBlock == null)    // no block on the right side
			{
				return false;
			}
			if (asCenterVoxel.z < info.VoxelCountZ / 2)
			{
				if (block.BackwardBlock == null || block.RightBlock.BackwardBlock == null)   // no block on the back side 
				{
					return false;
				}
			}
			else
			{
				if (block.ForwardBlock == null || block.RightBlock.ForwardBlock == null) // no block on the front side
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Find player respawning position
	/// </summary>
	public static bool GetRespawnPosition(PlayPlayerRole playerRole, Player player, out Vector3 position, out Vector3 rotation, out float respawnTime)
	{
		if (playerRole == null)
		{   // when some error occurred and we are without scripts
			// Without a role the default spawn is used with no delay; the call is still reported
			// as success.
			GetNewPlayerPosition(player.World.Engine.GetHeightMapGenerator(), player.World.Settings, null, out position, out rotation);
			respawnTime = 0;
			return true;
		}
		else
		{
			return playerRole.GetRespawnPosition(player, out position, out rotation, out respawnTime);
		}
	}

	public static bool IsColliderSomewhereBelow(Vector3 position)
	{
		return Physics.Raycast(position, Vector3.down, 100000f, g.Constant.LayerTerrainOrBuildingMask);
	}
	public static bool IsColliderSomewhereAbove(Vector3 position)
	{
		return Physics.Raycast(position, Vector3.up, 100000f, g.Constant.LayerTerrainOrBuildingMask);
	}
	
	/// <summary>
	/// Calculates player's default spawn position
	/// </summary>
	/// <param name="heightMap">Heightmap generator</param>
	/// <param name="settings">Settings for heightmap</param>
	/// <param name="playerRole">Player's playing class</param>
	/// <param name="playerPosition">Returning value - player's position</param>
	/// <param name="playerRotation">Returning value - player's rotation</param>
	public static void GetNewPlayerPosition(HeightMapGenerator heightMap, YlandSettings settings, PlayPlayerRole playerRole, out Vector3 playerPosition, out Vector3 playerRotation)
	{
		if (playerRole == null)
		{   // In case of error
			// Asset id 1 selects the spawn point objects; with none the beach search is used.
			var points = g.PlayScripts.GetPlayGameLogicObjects(new AssetID(1));

			if (points.Count == 0)
			{   // GetBeachPosition
				playerPosition = GetBeachPositionAndRotation(heightMap, settings, out playerRotation) + (float)settings.mSeaWaterLevel * Vector3.up;
			}
			else
			{
				int index = UnityEngine.Random.Range(0, points.Count);
				// The cast yields null if the object is not an EditSpawnPoint, which then throws
				// on Position.
				EditSpawnPoint point = points[index].Eglo as EditSpawnPoint;
				playerPosition = point.Position;
				// Height is clamped to the range -1000 to 2000.
				playerPosition.y = Mathf.Max(-1000, playerPosition.y);
				playerPosition.y = Mathf.Min(2000, playerPosition.y);
				playerRotation = point.EulerAngles;
			}
		}
		else
		{
			playerRole.GetNewSpawnPosition(heightMap, settings, out playerPosition, out playerRotation);
		}
	}

	/// <summary>
	/// Calculates beach spawn position
	/// </summary>
	/// <param name="heightMap">Heightmap generator</param>
	/// <param name="settings">Settings for heightmap</param>
	/// <param name="playerRotation">Returning value - player's rotation</param>
	public static Vector3 GetBeachPositionAndRotation(HeightMapGenerator heightMap, YlandSettings settings, out Vector3 playerRotation)
	{
		// Seeding from the world seed makes the beach search repeat for the same world, but it
		// also resets the global Random state.
		UnityEngine.Random.InitState(settings.GetIntSeed());
		Vector3 playerPosition;
		Vector2 circleBack = new Vector2();
		Vector2 ylandCenter = new Vector2();
		if (settings.mYlandCenters != null)
		{
            int usedYlands = 0;
            if (!settings.mMultipleBiomes)
            {
                // With multiple biomes the first center is always used, otherwise a seeded random
                // one.
                usedYlands = UnityEngine.Random.Range(0, settings.mYlandCenters.Length);
            }
			ylandCenter = settings.mYlandCenters[usedYlands].Position;
		}
		double surfaceLevelWithMargin = settings.Ground0Y + 1.5f;
		double height = 0;
		double startHeight = double.MaxValue;
		Vector2 startHeightSample = new Vector3();
		// Up to 15 random directions with 30 steps each; each step walks outward while the ground
		// is above the margin and back with a shrinking stride once below it.
		for (int radius = 0; radius < 15; radius++)
		{
			Vector2 circleDirection = UnityEngine.Random.insideUnitCircle.normalized;
			float circleDistance = 0f;
			float circleSpeed = 100;
			bool canDivide = true;
			for (int circleIterations = 0; circleIterations < 30; circleIterations++)
			{
				circleBack = circleDirection * circleDistance + ylandCenter;
				// Samples are taken at the world point divided by 0.75, so heightmap coordinates
				// are scaled from world ones.
				height = heightMap.GetRealHeight(circleBack.x / 0.75f, circleBack.y / 0.75f);
				float z = (float)circleIterations / 30f;
				// Accepted height band widens with each step: at step 15 it is margin minus 0.5 up
				// to margin plus 1.5.
				if (height < surfaceLevelWithMargin + 1 + z && height > surfaceLevelWithMargin - z)
				{
					playerPosition = new Vector3(circleBack.x, (float)height, circleBack.y);
					// The player faces the island center at equal height.
					playerRotation = Quaternion.LookRotation(new Vector3(ylandCenter.x, (float)height, ylandCenter.y) - playerPosition).eulerAngles;
					return playerPosition;
				}
				else if (height > surfaceLevelWithMargin)
				{
					circleDistance += circleSpeed;
					canDivide = true;
				}
				else
				{
					if (circleSpeed > 0.3f && canDivide)
					{
						circleSpeed *= 0.66f;
						canDivide = false;
					}
					circleDistance -= circleSpeed;
				}
				if (height > surfaceLevelWithMargin && height < startHeight)
				{
					startHeight = height;
					startHeightSample = circleBack;
				}
			}
		}
		// On failure the height is forced to 0 at the lowest land sample found; with no land
		// sample this is the island-independent origin point (0, 0, 0).
		startHeight = 0;
		playerPosition = new Vector3(startHeightSample.x, (float)startHeight, startHeightSample.y);
		playerRotation = Vector3.zero;
		return playerPosition;
	}

	/// <summary>
	/// Returns block position from world position. (Avoids problem with float cutting with negative numbers).
	/// </summary>
	public static VectorI3 GetBlockFromWorldPosition(Vector3 worldPosition, Vector3 blockSizes)
	{
		VectorI3 iv;
		// FloorToInt rounds negatives down, so -0.5 with size 1 gives block -1, where a cast would
		// give 0.
		iv.x = Mathf.FloorToInt(worldPosition.x / blockSizes.x);
		iv.y = Mathf.FloorToInt(worldPosition.y / blockSizes.y);
		iv.z = Mathf.FloorToInt(worldPosition.z / blockSizes.z);
		return iv;
	}

    public static void GetByteAndFloat(TerrainEngine.WorldEngine engine, Vector3 position, out byte voxelID, out float volume)
    {
        voxelID = 0;
        volume = 0;

        TerrainEngine.TerrainBlock block = engine.GetBlockFromWorldPosition(position);
        if (block == null) { return; }

        VectorI3 voxel = block.GetVoxelFromWorldPosition(position);
        block.GetByteAndFloat(voxel.x, voxel.y, voxel.z, ref voxelID, ref volume);
    }

    public static VoxelTypes GetVoxelType(TerrainEngine.WorldEngine engine, Vector3 position)
    {
        TerrainEngine.TerrainBlock block = engine.GetBlockFromWorldPosition(position);
        // Unloaded blocks count as translucent, that is empty.
        if (block == null) return VoxelTypes.TRANSLUCENT;

        VectorI3 voxel = block.GetVoxelFromWorldPosition(position);
        return GetVoxelType(block, voxel, true);
    }

    public static VoxelTypes GetVoxelType(TerrainEngine.WorldEngine engine, byte type) {
		return engine.Palette.GetType (type);
    }

	public static VoxelTypes GetVoxelType(TerrainEngine.TerrainBlock block, VectorI3 voxel, bool safe = false) {
		byte voxelID = 0;
		float volume = 0f;
		block.GetByteAndFloat(voxel.x, voxel.y, voxel.z, ref voxelID, ref volume, safe);
		
		//translucent - ignore it (no voxel)
		if (volume < 0.5f) return VoxelTypes.TRANSLUCENT;
		
		return block.Parent.Palette.GetType(voxelID);
	}

	/// <summary>
	/// Function calculates if player is above ground or below based on closest distance the player has to terrain or buildings (collider).<para/>
	/// Each voxel has collider the size of himself so it is is really precise with the calculation.
	/// </summary>
	/// <returns>Value of the difference between player's position and terrain height (negative number means player is below terrain).</returns>
	internal static float GetNearestOffsetFromTerrainOrBuildings(UnityEngine.Vector3 position)
	{
		UnityEngine.Vector3 tp, tn;
		return TerrainUtil.GetNearestOffsetFromTerrainOrBuildings(position, out tp, out tn);
	}
	
	internal static float GetNearestOffsetFromMask(TerrainEngine.WorldEngine engine, UnityEngine.Vector3 position, int hitMask)
	{
		UnityEngine.Vector3 tp, tn;
		bool wasHit;
		return TerrainUtil.GetNearestOffsetFromMask(position, hitMask, out tp, out tn, out wasHit);
	}

	internal static UnityEngine.Vector3 GetNearestHitPointNP(TerrainEngine.WorldEngine engine, UnityEngine.Vector3 position, out UnityEngine.Vector3 normal, out bool wasHit)
	{
		UnityEngine.Vector3 tp;
		var offset = TerrainUtil.GetNearestOffsetFromTerrainNP(engine, position, out tp, out normal);
		// Hit is inferred from the result, so a real hit at the origin with zero offset reads as
		// no hit.
		wasHit = tp != Vector3.zero || offset != 0;

		return tp;
	}

	/// <summary>
	/// Function gets the closest position of terrain or buildings with disabled voxel neighbours optimization 
	/// (neighbours not checked, <see cref="TerrainBlock.DisableNeighbourSpawnChecks"/>).
	/// </summary>
	/// <param name="position">Original position</param>
	/// <returns>Position of the closest position of terrain or buildings.</returns>
	internal static UnityEngine.Vector3 GetNearestTerraintOrBuildingPointNP(TerrainEngine.WorldEngine engine, UnityEngine.Vector3 position)
	{
		UnityEngine.Vector3 tp, tn;
		TerrainUtil.GetNearestOffsetFromTerrainNP(engine, position, out tp, out tn);
		return tp;
	}
	
	internal static float GetNearestOffsetFromTerrainNP(TerrainEngine.WorldEngine engine, UnityEngine.Vector3 position)
	{
		UnityEngine.Vector3 tp, tn;
		return TerrainUtil.GetNearestOffsetFromTerrainNP(engine, position, out tp, out tn);
	}
	
	internal static float GetNearestOffsetFromTerrainNP(TerrainEngine.WorldEngine engine, UnityEngine.Vector3 position, out UnityEngine.Vector3 terrainPoint, out UnityEngine.Vector3 normal)
	{
		TerrainEngine.TerrainBlock block = engine.GetBlockFromWorldPosition(position);
		if (block == null)
		{
			// No block: logs, returns the input point with an upward normal and zero offset.
			UnityEngine.Debug.LogError("There was no generated block on " + position);
			terrainPoint = position;
			normal = Vector3.up;
			return 0;
		}

		terrainPoint = TerrainEngine.TerrainSurfaceUtility.GetHeight(block, position, out normal);

		return position.y - terrainPoint.y;
	}

	/// <summary>
	/// Function uses direct raycast down to get height between SOLID TERRAIN and position
	/// </summary>
	internal static float GetCurrentHeight(TerrainEngine.WorldEngine engine, UnityEngine.Vector3 position, float upOffset = 5)
	{
		UnityEngine.Vector3 ht, hn;
		// Cast starts upOffset above, so terrain slightly above the position is still found.
		TerrainEngine.TerrainRaycaster.RaycastVectorDown(engine, position + UnityEngine.Vector3.up * upOffset, out ht, out hn);

		return position.y - ht.y;
	}

	internal static float GetNearestOffsetFromTerrainOrBuildings(UnityEngine.Vector3 position, out UnityEngine.Vector3 terrainPoint, out UnityEngine.Vector3 normal) {
		bool wasHit;

		return GetNearestOffsetFromMask(position, g.Constant.LayerTerrainOrBuildingMask, out terrainPoint, out normal, out wasHit);
	}
	
	/// <summary>
	/// Function gets the closest position of terrain or buildings.
	/// </summary>
	/// <param name="position">Original position</param>
	/// <returns>Position of the closest position of terrain or buildings.</returns>
	internal static UnityEngine.Vector3 GetNearestTerraintOrBuildingPoint(UnityEngine.Vector3 position) {
		UnityEngine.Vector3 tp, tn;
		TerrainUtil.GetNearestOffsetFromTerrainOrBuildings(position, out tp, out tn);
		return tp;
	}
	/// <summary>
	/// Function gets the closest position of terrain or buildings.
	/// </summary>
	/// <param name="position">Original position</param>
	/// <param name="normal">Normal of the new nearest position.</param>
	/// <returns>Position of the closest position of terrain or buildings.</returns>
	internal static UnityEngine.Vector3 GetNearestTerraintOrBuildingPoint(UnityEngine.Vector3 position, out UnityEngine.Vector3 normal) {
		UnityEngine.Vector3 tp;
		TerrainUtil.GetNearestOffsetFromTerrainOrBuildings(position, out tp, out normal);
		return tp;
	}
	internal static UnityEngine.Vector3 GetNearestHitMaskPoint(UnityEngine.Vector3 position, int hitMask, out UnityEngine.Vector3 normal, out bool wasHit) {
		UnityEngine.Vector3 tp;
		TerrainUtil.GetNearestOffsetFromMask(position, hitMask, out tp, out normal, out wasHit);
		return tp;
	}

    internal static float GetNearestOffsetFromMask(UnityEngine.Vector3 position, int hitMask, out UnityEngine.Vector3 terrainPoint, out UnityEngine.Vector3 normal, out bool wasHit)
	{
		var ray = new UnityEngine.Ray();
		// Starts 8000 above and casts 10000 down, so only hits from 8000 above to 2000 below the
		// position are seen.
		ray.origin = new UnityEngine.Vector3(position.x, position.y + 8000, position.z);
		ray.direction = UnityEngine.Vector3.down;

		float closestHitDistance = float.MaxValue;
		float closestHitOffset,
			  closestHitOffsetReal = 0;
		normal = Vector3.up;
		terrainPoint = position;

		UnityEngine.RaycastHit hit;
		wasHit = false;
		// Repeats the cast just past each hit to collect every surface in the column and keep the
		// one vertically nearest the position.
		while (UnityEngine.Physics.Raycast(ray, out hit, 10000f, hitMask))
		{
			wasHit = true;

			closestHitOffset = UnityEngine.Mathf.Abs(hit.point.y - position.y);
			if (closestHitOffset < closestHitDistance)
			{
				closestHitDistance = closestHitOffset;
				normal = hit.normal;
				// Signed offset: positive when above the nearest surface, negative below; zero if
				// nothing is hit.
				closestHitOffsetReal = position.y - hit.point.y;
				terrainPoint = hit.point;
			}

			// Steps 0.01 past the hit so the next cast does not return the same surface.
			ray.origin = hit.point + ray.direction * 0.01f;
		}

		return closestHitOffsetReal;
	}

	/// <summary>
	/// ylandDistances maps each entry to a center index; squared distances are filled in and the
	/// array is then bubble sorted nearest first.
	/// </summary>
	public static void UpdateYlandDistances(UnityEngine.Vector3 targetPosition, UnityEngine.Vector2[] ylandCenters, Tuple<float, int>[] ylandDistances) {
		var pos2 = new UnityEngine.Vector2(targetPosition.x, targetPosition.z);

		for (int i = 0; i < ylandDistances.Length; i++) {
			// Squared distance keeps the same order as real distance without a square root.
			ylandDistances[i].first = UnityEngine.Vector2.SqrMagnitude(ylandCenters[ylandDistances[i].second] - pos2);
		}

		bool permutation = true;
		int count = 0;
		while (permutation) {
			permutation = false;
			count++;
			Tuple<float, int> temp;
			// Each pass fixes the largest remaining entry at the end, so one fewer element is
			// compared per pass.
			for (int i = 0; i < ylandDistances.Length - count; i++) {
				if (ylandDistances[i].first > ylandDistances[i + 1].first) {
					temp = ylandDistances[i];
					ylandDistances[i] = ylandDistances[i + 1];
					ylandDistances[i + 1] = temp;
					permutation = true;
				}
			}
		}
	}
}
