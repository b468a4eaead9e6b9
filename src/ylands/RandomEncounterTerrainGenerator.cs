/*
 * Reshapes terrain voxels for random encounters whose blueprints add, remove or retype terrain, as
 * one step of generating a terrain block. For each encounter located in the block being generated,
 * it finds the ground surface under the encounter, offsets and grid-clamps that point, then merges
 * the blueprint's stored voxel grid into the block at that spot. The resulting point is written
 * back to the occurrence's RealWorldPosition, which RandomEncounterLoader later uses to place the
 * blueprint once the block is loaded.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
    public class RandomEncounterTerrainGenerator
    {
        /// <summary>
        /// Maps a voxel type byte to its category, so the ground search can treat fluid voxels as
        /// empty.
        /// </summary>
        private readonly VoxelTypes[] _vTypeToVoxelType;
        private DataSource _db;

        public RandomEncounterTerrainGenerator(DataSource db, VoxelTypes[] vTypeToVoxelType)
        {
            _db = db;
            _vTypeToVoxelType = vTypeToVoxelType;
        }

        /// <summary>
        /// Entry point for one block: reads the block's world data and hands both to the
        /// per-encounter pass.
        /// </summary>
        public void Generate(WorldBlockGenerationContext context, TaskThread Thread, ref int cancel)
        {
            TerrainDatas terrainBlock = context.Block;
            WorldBlockData blockData = terrainBlock.GetWorldBlockData();
            GenerateTerrainForRandomEncounters(terrainBlock, blockData);
        }

        private void GenerateTerrainForRandomEncounters(TerrainDatas Block, WorldBlockData data)
        {
            List<RandomEncounterOccurance> encounters = data.World.Settings.mRandomEncounters;
            TerrainInformation terrainInfo = Block.Information;

            // Every occurrence in the world settings is tested, and only those whose position maps
            // to this block's coordinates are handled.
            for (int i = 0; i < encounters.Count; i++)
            {
                RandomEncounterOccurance encounter = encounters[i];
                if (terrainInfo.GetBlockFromWorldPosition(encounter.Position) != Block.Coordinates)
                    continue;

                RandomEncounter enc = _db.GetRandomEncounter(encounter.EncounterID);
                if (enc == null)
                    return;

                BlueprintWithRules bpRules = enc.Blueprints[encounter.BlueprintID];
                // Encounters without any terrain rule are passed over here and keep their
                // RealWorldPosition as it was.
                if (bpRules.RemoveTerrain || bpRules.AddTerrain || bpRules.ChangeTerrainType)
                {
                    Vector3 pos = ChangeTerrainForRandomEncounter(Block, encounter);
                    encounter.RealWorldPosition = pos;
                }
            }
        }


        /// <summary>
        /// Returns the grid-clamped anchor point after writing the blueprint's voxel grid into the
        /// block, starting at the blueprint's minimum voxel for that anchor.
        /// </summary>
        private Vector3 ChangeTerrainForRandomEncounter(TerrainDatas Block,
            RandomEncounterOccurance encounter)
        {
            Vector3 center = RandomEncounterTerrainGenerator.GetNearestTerrainPoint(encounter.Position, Block, _vTypeToVoxelType);

            BlueprintWithRules bpRules = _db.GetRandomEncounter(encounter.EncounterID).Blueprints[encounter.BlueprintID];
            // YOffset is added before grid clamping, so the clamped anchor already includes it.
            center.y += bpRules.YOffset;
            BlueprintData bpData = bpRules.Blueprint.Blueprint.LoadData();
            center = bpData.ClampPositionToTerrainGrid(center);

            VoxelData[,,] theVoxels = bpData.Terrain;
            VectorI3 minVoxel = bpData.GetBoundsMinVoxel(Block.Information, center);
            VoxelModificationPayload modPayload;
            modPayload = new VoxelModificationPayload();
            modPayload.Flags = VoxelModificationFlags.NONE;

            float old = 0;
            for (int x = 0; x < theVoxels.GetLength(0); x++)
            {
                for (int y = 0; y < theVoxels.GetLength(1); y++)
                {
                    for (int z = 0; z < theVoxels.GetLength(2); z++)
                    {
                        old = Block.GetFloat(x + minVoxel.x, y + minVoxel.y, z + minVoxel.z);
                        // Each voxel's new volume starts from the current one: AddTerrain keeps
                        // the larger of the two, RemoveTerrain the smaller; e.g. current 0.3 and
                        // blueprint 0.8 give 0.8 with add and 0.3 with remove.
                        if (bpRules.AddTerrain)
                            old = Mathf.Max(theVoxels[x, y, z].volume, old);
                        if (bpRules.RemoveTerrain)
                            old = Mathf.Min(theVoxels[x, y, z].volume, old);
                        // With ChangeTerrainType the blueprint's voxel type is written together
                        // with the volume; otherwise only the volume is written, unchanged when
                        // neither add nor remove is set.
                        if (bpRules.ChangeTerrainType)
                            Block.SetByteAndFloat(x + minVoxel.x, y + minVoxel.y, z + minVoxel.z, theVoxels[x, y, z].type, old);
                        else
                            Block.SetFloat(x + minVoxel.x, y + minVoxel.y, z + minVoxel.z, old);
                    }
                }
            }
            return center;
        }

    
        /// <summary>
        /// Scans the position's voxel column upward from y = 0 and returns the world position of
        /// the first solid voxel (non-zero type, volume at least 0.5, not fluid) whose upper
        /// neighbour is not solid, i.e. the lowest ground surface in the column.
        /// </summary>
        private static Vector3 GetNearestTerrainPoint(Vector3 position, TerrainDatas Block, VoxelTypes[] vTypeToVoxelType)
        {
            VectorI3 voxel = Block.Information.GetVoxelFromWorldPosition(position);
            float volume = 0;
            byte type = 0;

            // The bound stops one short of the top so that reading y + 1 stays inside the block.
            for (int y = 0; y < Block.VoxelCountY - 1; y++)
            {
                Block.GetByteAndFloat(voxel.x, y, voxel.z, ref type, ref volume);
                if (type != 0 &&
                    volume >= 0.5f &&
                    vTypeToVoxelType[type] != VoxelTypes.FLUID)
                {
                    Block.GetByteAndFloat(voxel.x, y + 1, voxel.z, ref type, ref volume);
                    if (type == 0
                        || volume < 0.5f
                        || vTypeToVoxelType[type] == VoxelTypes.FLUID)
                    {
                        return Block.Information.GetVoxelWorldPosition(Block.Coordinates, voxel.x, y, voxel.z);
                    }
                }
            }
            // When the column has no such surface, the input position is returned unchanged after
            // logging.
            Debug.LogError("No ground found in block " + Block.Coordinates);
            return position;
        }


    }
}
