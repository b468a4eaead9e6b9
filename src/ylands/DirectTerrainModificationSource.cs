/*
 * Collects voxel edits for one terrain block and sends them as a batch to the world's terrain
 * modification queue, recycling instances through a shared object pool. Callers take an instance
 * from New, add points, and then call Submit or let a using block dispose it. A non-empty batch
 * enqueues the instance itself as the generator, GenerateBatch returns it unchanged, and
 * OnProcessedBatch clears it and returns it to the pool. An empty batch goes back to the pool at
 * once.
 */
using System;
using Pointer = System.IntPtr;
using UnityEngine;
using TerrainEngine;

namespace ylands
{
    public class DirectTerrainModificationSource : TerrainModification, IDisposable, ITerrainModificationSource
    {
        TerrainEngine.TerrainBlock _block;
        TerrainEngine.TerrainBlock _bottomBlock;
        VoxelModificationType _modificationType;
        ushort _modificationData;

        public static DirectTerrainModificationSource New()
        {
            // This overload sets no fields, so a pooled instance keeps whatever the last release
            // left there until the other overload overwrites them.
            var result = SimpleObjectPool<DirectTerrainModificationSource>.Global.Acquire();
            return result;
        }

        public static DirectTerrainModificationSource New(TerrainEngine.TerrainBlock block, VoxelModificationType modType,
            VoxelModificationPayload payload = default(VoxelModificationPayload))
        {
            var result = New();
            result._block = block;
            result._bottomBlock = block.BottomBlock;
            result._modificationType = modType;
            // Only the raw payload value is kept, and every point added later carries this same
            // value.
            result._modificationData = payload._rawView;
            return result;
        }

        public static DirectTerrainModificationSource New_RemoveVolume(TerrainEngine.TerrainBlock block, Player instigator)
        {
            VoxelModificationPayload payload = default(VoxelModificationPayload);
            payload.Initialize(true, true, instigator);
            var result = New(block, VoxelModificationType.REMOVE_VOLUME, payload);
            return result;
        }

        public void Add(int x, int y, int z, float volume)
        {
            // Voxel type defaults to 0, and the modification type is the one chosen at creation.
            Add(x, y, z, 0, volume);
        }

        public void Add(int x, int y, int z, byte type, float volume)
        {
            Add(x, y, z, _modificationType, type, volume);
        }

        public void Add(int x, int y, int z, VoxelModificationType modType, byte type, float volume)
        {
            // Half-height blocks are offset by half-voxel, result in illegal 0 height block at their bottom
            if (y == 0 && modType == VoxelModificationType.REMOVE_VOLUME && _bottomBlock == null)
                return;

            // Each point is bound to the block and payload fixed in New.
            Add(new TerrainEngine.VoxelPoint(_block, x, y, z, type, volume, modType, _modificationData));
        }

        public void Submit()
        {
            // Once enqueued, the instance belongs to the queue until OnProcessedBatch releases it,
            // so callers must not touch it after Submit.
            if (this.Count > 0)
            {
                g.World.Engine.GetModificationInterface().EnqueueModificationGenerator(this);
            }
            else
            {
                // Nothing is queued, so OnProcessedBatch will never run for this instance and it
                // has to release itself here.
                _block = _bottomBlock = null;
                SimpleObjectPool<DirectTerrainModificationSource>.Global.Release(this);
            }
        }

        //used as part of Using Blocks
        public void Dispose()
        {
            // Disposing submits rather than discards, so leaving a using block sends the collected
            // edits.
            Submit();
        }
        TerrainModification ITerrainModificationSource.GenerateBatch(TerrainModification inOptScratch)
        {
            return this; //we only need to clear the list when we're done, no preprocessing
        }

        void ITerrainModificationSource.OnProcessedBatch(TerrainModification mod)
        {
            var direct = (DirectTerrainModificationSource)mod;
            // Cleared before release so a reacquired instance starts empty, and the pool keeps no block of an ended world.
            direct.Clear();
            direct._block = direct._bottomBlock = null;

            SimpleObjectPool<DirectTerrainModificationSource>.Global.Release(direct);
        }
    }
}
