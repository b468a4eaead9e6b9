/*
 * Holds the per-world explosion state and steps it at most once every 0.1 s of game time. Each
 * step ticks the ignited explosives and keeps only those not yet exploded. It also submits the
 * terrain removals queued by ExplosiveManager and passes that step's explosions to a mesh-update
 * callback. That callback marks nearby non-building entities, and a later step makes them fall.
 * Serialization stores only a format version and the count of active explosives; ignited
 * TimedExplosives re-register themselves when they load.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;
using ylands.gui;
using ylands.persistence;

namespace ylands
{
	public sealed class ExplosiveSimulation
		{

		private const int BinaryFormatVersion = 1;

			public Dictionary<Yuid, Explosive> SimulatedExplosives = new Dictionary<Yuid, Explosive>();
			/// <summary>
			/// Scratch map swapped with SimulatedExplosives each step, so the live set is rebuilt
			/// without removing entries while iterating.
			/// </summary>
			Dictionary<Yuid, Explosive> SimulatedExplosives2 = new Dictionary<Yuid, Explosive>();
			public HashSet<Entity> EntitiesToFall = new HashSet<Entity>();


			public readonly WorldData World;

			/// <summary>
			/// One REMOVE_VOLUME source per terrain block, filled by AddTerrainModification and
			/// emptied after each submit.
			/// </summary>
			public Dictionary<TerrainBlock, DirectTerrainModificationSource> TerrainModifications;

			private const float _simulationGranularity = 0.1f;

			/// <summary>
			/// Negative means never stepped. The first Simulate backdates it by one granularity, so
			/// the first step has a dt of about 0.1 s.
			/// </summary>
			float _lastSimulationTime = -1.0f;

			public List<ExplosionInfo> Explosions = new List<ExplosionInfo>();

			public ExplosiveSimulation(WorldData world)
			{
				World = world;
				TerrainModifications = new Dictionary<TerrainBlock, DirectTerrainModificationSource>();
			}

			public void AddTerrainModification(TerrainBlock block, int x, int y, int z, float volume)
			{
				if (!TerrainModifications.ContainsKey(block))
				{
					TerrainModifications.Add(block, DirectTerrainModificationSource.New(block, VoxelModificationType.REMOVE_VOLUME, default(VoxelModificationPayload)));
				}

				TerrainModifications[block].Add(x, y, z, volume);
			}

			public void AddExplosion( ExplosionInfo info )
			{
				Explosions.Add( info );
			}
        
			/// <summary>
			/// dtReal is the true elapsed game time, so a 0.25 s gap produces one step of 0.25 s
			/// rather than several smaller ones.
			/// </summary>
			public void Simulate()
			{
				float newTime = Time.time;

				if (_lastSimulationTime < 0)
				{
					_lastSimulationTime = newTime - _simulationGranularity;
				}

				float dtReal = newTime - _lastSimulationTime;

				if (dtReal < _simulationGranularity)
				{
					return;
				}

				_lastSimulationTime = newTime;

				SimulatedExplosives2.Clear();
            
				foreach (var kvp in SimulatedExplosives)
				{
					if (!kvp.Value.Exploded)
					{
						kvp.Value.Simulate( dtReal );
					}

					// Checked again after Simulate, so an explosive that detonated during its own
					// tick, or earlier by chain reaction, is dropped from the next set.
					if (!kvp.Value.Exploded)
					{
						SimulatedExplosives2[kvp.Key] = kvp.Value;
					}
				}

				Swapper.Swap(ref SimulatedExplosives, ref SimulatedExplosives2);

				foreach (var kvp in TerrainModifications)
				{
					kvp.Value.Submit();
				}

				TerrainModifications.Clear();

				if( Explosions.Count > 0 )
				{
					// The full list goes to the callback and a pooled empty list replaces it, so
					// explosions added later fall into the next batch.
					var explosions = Explosions;
					Explosions = SimpleObjectPool<List<ExplosionInfo>>.Global.Acquire();
					var moditf = World.Engine.GetModificationInterface();
					moditf.AddMeshUpdateCallback(new Callback<FlushInfo>( OnFlushMeshesUpdated, explosions ) );
				}
			

				// Filled by the mesh callback, so entities near a blast fall on a step after the
				// terrain meshes have updated. Entities without a GameObject or world are skipped.
				foreach (var entity in EntitiesToFall)
				{
					if (entity.GO != null && entity.World != null)
					{
						CItemDropMovement.SimulateFall(entity, true, false, false);
					}
				}
				EntitiesToFall.Clear();
			


			}

			/// <summary>
			/// Runs after the terrain meshes update and re-queries each blast sphere. Any entity
			/// hit on its own collider whose class lacks BuildingMaterials is queued to fall in the
			/// global world's simulation. The list is then cleared and returned to the pool it came
			/// from.
			/// </summary>
			private static Action<FlushInfo, System.Object> OnFlushMeshesUpdated = ( flush, data ) => {
				var explosions = (List<ExplosionInfo>) data;


				foreach( var explosion in explosions )
				{
					var colliders = Physics.OverlapSphere(explosion.Center, explosion.Radius, g.Constant.MaskAllStaticInteractive);
					foreach (var collider in colliders)
					{
						CEntityScript script;
						if (null != (script = collider.GetComponent<CEntityScript>()))
						{
							Entity entity = script.Entity;

							if (entity is Animal)
								continue;

							if(entity == null)
								continue;

							float dist = Vector3.Distance(collider.ClosestPointOnBounds(explosion.Center), explosion.Center);
							if (dist < explosion.Radius)
							{
								if (!entity.Prototype.Class.Contains( KnownTags.BuildingMaterials ) )
								{
									g.World._explosiveSimulation.EntitiesToFall.Add(entity);
								}
							}					
						}
					}
				}

				explosions.Clear();

				SimpleObjectPool<List<ExplosionInfo>>.Global.Release( explosions );
			};

		public void SerializeToBinary( BinarySerializer bu, ObjectWriteContext context )
		{
			bu.Write( BinaryFormatVersion );

			bu.Write(SimulatedExplosives.Count);
		}

		public void DeserializeFromBinary(BinaryDeserializer bu, ObjectReadContext context)
		{
			// Worlds before data version 19 stored no format int and are treated as version 0.
			// Version 1 and later hold a count, which is read and discarded.
			int serializationVersion = context.WorldContext.WorldDataVersion >= 19 ? bu.ReadInt() : 0;

			if( serializationVersion >= 1 )
			{
				int cnt = bu.ReadInt();
			}
		}



		public void StartSimulation()
		{
			
		}

		public void StopSimulation()
		{
			
		}

	}
}
