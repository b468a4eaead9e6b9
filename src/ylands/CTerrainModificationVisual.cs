/*
 * Spawns particle and sound effects where terrain modification changes voxels. Initialize creates
 * two effect pools and subscribes OnFlush to the modifier's flush event. For each voxel with a
 * large enough volume change that has no effect showing yet, OnFlush records a key in
 * _activeVoxelVisuals and its expiry time in a priority queue, then spawns a pooled effect and
 * possibly a sound. Update removes expired keys, so the same voxel can show an effect again once
 * its key has expired. Sounds are rate-limited through _tNextSound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using ylands;

using ylands.gui;

namespace ylands
{
    public sealed class CTerrainModificationVisual : MonoBehaviour
    {
        const float kVoxelVisualExpirationTimeRange = 0.2f;
        const float kVoxelVisualExpirationTime = 0.75f;
        const float kMinTimeBetweenSoundsBase = 0.2f;
        const float kMinTimeBetweenSoundsDispersion = 0.1f;

        float _tNextSound;
        
        // Store in a hash-set for uniqueness + PQ for removal by expiration time
		LongSet _activeVoxelVisuals;
		/// <summary>
		/// Min-priority queue keyed by expiry time, holding the same keys as _activeVoxelVisuals.
		/// </summary>
		FloatPriorityQueue<long> _expirationTimeVisuals;

        // Config
        int _effectPoolId;
		ArtKit _terrainModificationArt;
		ArtKit _fluidModificationArt;
		global::SFastRandom _rng;

		// Particles
		int _terrainParticlePoolId;
		int _fluidParticlePoolId;

		public void Initialize(ITerrainModificationInterface modifier)
        {
            // Initialize structure
            _activeVoxelVisuals = new LongSet(100);
            _expirationTimeVisuals = new FloatPriorityQueue<long>();

            _tNextSound = 0;
            
            // Initialize effect system
            _terrainModificationArt = g.DB.GetArtKit(new AssetID(34));
            _fluidModificationArt = g.DB.GetArtKit(new AssetID(37));
            _terrainParticlePoolId = CSingleton<ParticleEffectManager>.Instance.CreatePool(
                _terrainModificationArt.ParticlesEffectPoint, 150, 0.35f);
            _fluidParticlePoolId = CSingleton<ParticleEffectManager>.Instance.CreatePool(
                _fluidModificationArt.ParticlesEffectPoint, 150, 0.35f);
            // Seeded from the clock ticks, so the random offsets and sound spacing differ between
            // runs.
            _rng.InitSeed(DateTime.Now.Ticks);
            
            // Subscribe to modification events
            modifier.OnFlushVoxels += OnFlush;
        }

        void Update()
        {
            long id;
            float time = Time.unscaledTime;
            // Stops at the first entry not yet due, since the queue yields the earliest expiry
            // first; unscaled time keeps expiry running when the time scale is zero.
            while (_expirationTimeVisuals.Count != 0 &&
                   _expirationTimeVisuals.PeekMinUnchecked(out id) < time)
            {
                _expirationTimeVisuals.DequeueUnchecked();
                _activeVoxelVisuals.Remove(id);
            }
        }

        void OnFlush(FlushInfo flush)
        {
            if (flush.Origin != FlushInfoOrigin.TerrainModification)
                return;

            if (!CGameModeManager.Instance.HasPlayerCharacterForm())
                return;

            float realtime = Time.unscaledTime;
            for (int cI = 0; cI < flush.Count; ++cI)
            {
                ref FlushInfo.ChunkInfo chunkInfo = ref flush.PerChunk[cI];
                // The mask applied to voxel ids depends on whether the chunk reports more than 50
                // changed voxels; ids that agree in the masked bits share one effect key.
                int maxIndex = chunkInfo.Count > 50 ? 0xCCC : 0xEEE;

                // Block UID shifted left 16 bits, ORed with the chunk id, gives the key's low 32
                // bits. For example, UID 3 and chunk 5 give 0x00030005.
                int chunkHashPart = chunkInfo.Block.UID << 16 | chunkInfo.Chunk.ChunkId;
                Vector3 chunkWorldPosition = chunkInfo.Chunk.WorldPosition;
                for (int i = 0; i < chunkInfo.Count; i++)
                {	// trim the small changes
                    int deltaVol = Math.Abs(chunkInfo.PerVoxel[i].VolumeDeltaInt);		
                    // Changes with a magnitude below 5 produce no effect.
                    if (deltaVol < 5)
					{	
						continue;
					}
                    
                    // extract actual index
                    int vId = chunkInfo.PerVoxel[i].VoxelId;
                    int actIndex = vId & maxIndex;

                    // Hash (both block and chunk are required for a truly unique hash)
                    long id = (long) actIndex << 32 | (uint) chunkHashPart;
                    if (!_activeVoxelVisuals.Contains(id))
                    {
                        _activeVoxelVisuals.Add(id);
                        float expirationOffset = kVoxelVisualExpirationTimeRange * _rng.randomPosFloat();
                        // Expires 0.75 s from now, minus kVoxelVisualExpirationTimeRange scaled by
                        // a random value, so expiries are spread out.
                        float expiration = realtime + kVoxelVisualExpirationTime - expirationOffset;
                        _expirationTimeVisuals.Enqueue(expiration, id);

                        // Calculate position
                        Vector3 localPosition = TerrainEngine.TerrainInformation.ChunkLocalVoxelFromVoxelId(vId);
                        Vector3 position = chunkWorldPosition + localPosition * kVoxelVisualExpirationTime;
                        // A random offset of up to 0.375 in a random direction keeps neighbouring
                        // effects from lining up.
                        position += _rng.randomDirection() * _rng.Range(0f, 0.375f);

                        // Calculate scale
                        float scale = deltaVol / (float) byte.MaxValue + 0.5f;

						var effectPoolId = _terrainParticlePoolId;
						var artKit = _terrainModificationArt;
						{
							// Fluid art and the fluid pool are used when either the old or the new
							// voxel type is fluid.
							if (TerrainUtil.GetVoxelType(g.World.Engine, chunkInfo.PerVoxel[i].OldType) == VoxelTypes.FLUID 
								|| TerrainUtil.GetVoxelType(g.World.Engine, chunkInfo.PerVoxel[i].NewType) == VoxelTypes.FLUID)
							{
								artKit = _fluidModificationArt;
								effectPoolId = _fluidParticlePoolId;
							}
						}

						// Spawn visual
						var effect = CSingleton<ParticleEffectManager>.Instance.SpawnPooled(effectPoolId);
						effect.Transform.position = position;
                        effect.SetParticleScale(scale);
                        
                        if (realtime > _tNextSound)
                        {
	                        ArtKit.SoundLocal(artKit.AudioEffectPoint, position, null);
							// With a random factor r in [0,1], the next sound is allowed 0.15 to
							// 0.25 s later, because 0.2 + 0.1·r − 0.05.
							_tNextSound = realtime + kMinTimeBetweenSoundsBase + 
							              _rng.randomPosFloat() * kMinTimeBetweenSoundsDispersion - 0.5f * kMinTimeBetweenSoundsDispersion;
                        }
                    }
                }
            }
        }
    }
}
