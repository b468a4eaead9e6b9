/*
 * Places the world's random encounter blueprints once during world load, by steering the terrain
 * engine to load only the blocks that contain encounters. The constructor groups encounter
 * occurrences by terrain block and builds the list of distinct packed block coordinates for a
 * private loading strategy. It also immediately spawns floating surface marks for sea encounters.
 * The coroutine swaps that strategy into the engine, subscribes to block-loaded events and yields
 * each frame until the world's generated-encounter counter reaches the occurrence count. Each
 * loaded block places its encounters through one BlueprintManager per source world; afterwards the
 * managers are finished and the engine's previous strategy and subscription are restored.
 */
using System.Collections;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Instances are created only through EnsureRandomEncountersGeneratedCoro, since the
	/// constructor is private.
	/// </summary>
	public sealed class RandomEncounterLoader
	{
		/// <summary>
		/// Returns null instead of an enumerator when nothing needs generating, so a caller that
		/// runs the result as a coroutine has to handle null; otherwise the returned coroutine
		/// performs all placement.
		/// </summary>
		public static IEnumerator EnsureRandomEncountersGeneratedCoro(WorldData world, WorldEngine engine, System.Action<float> progress)
		{
			if (!MustGenerateRandomEncounters(world))
				return null;
			return new RandomEncounterLoader(world, engine, progress).WaitUntilRandomEncountersAreGeneratedCoro();
		}

		/// <summary>
		/// Generation is needed only when the settings list at least one occurrence and the world's
		/// counter is still zero; any non-zero counter, even a partial one, counts as already
		/// generated.
		/// </summary>
		public static bool MustGenerateRandomEncounters(WorldData world)
		{
			if (world.Settings.mRandomEncounters.Count == 0)
				return false;

			if (world.RandomEncounterGeneratedCount > 0)
				return false;

			return true;
		}

		private RandomEncounterLoader(WorldData data, WorldEngine engine, System.Action<float> progress)
		{
			_world = data;
			_engine = engine;
			_progress = progress;
			_blueprintManagers = new Dictionary<System.Guid, BlueprintManager>(8);

			List<RandomEncounterOccurance> occurances = data.Settings.mRandomEncounters;
			TerrainInformation informations = engine.Informations;

			_nRandomEncountersToGenerate = occurances.Count;
			_blockToEncounters = new MultiValueDictionary<VectorI3, RandomEncounterOccurance>(occurances.Count);

			// collect locations to load
			List<long> coordinates = new List<long>(occurances.Count);
			// oldKeys tracks the distinct block count, so a block's packed coordinate is appended
			// only the first time an occurrence lands in it; e.g. occurrences in blocks A, A, B
			// give coordinates [A, B].
			int oldKeys = 0;
			for (int i = 0; i < occurances.Count; i++)
			{
				VectorI3 block = informations.GetBlockFromWorldPosition(occurances[i].Position);
				_blockToEncounters.Add(block, occurances[i]);

				if (_blockToEncounters.UniqueKeyCount > oldKeys)
				{
					coordinates.Add(TerrainEngine.BlockCoordinatePacker.Pack(block));
					oldKeys = _blockToEncounters.UniqueKeyCount;
				}
			}

			_strategy = new LoadEncounterBlocksStrategy(coordinates);
			// The marks are spawned at construction time, before any block is loaded and before
			// the coroutine runs.
			GenerateRandomEncountersUnderWaterMarks(data, occurances);
		}

		/// <summary>
		/// For each occurrence whose blueprint sits on the sea and defines surface mark items,
		/// spawns those items just below sea level, scattered within the configured radius around
		/// the encounter's horizontal position.
		/// </summary>
		void GenerateRandomEncountersUnderWaterMarks(WorldData data, List<RandomEncounterOccurance> encounters)
		{
			float markRadius = g.DB.RandomEncounterSettings.UnderWaterEncounterMarksRadius;
			// Seeding from the world seed times the occurrence count makes the scatter repeat for
			// the same world settings.
			FastRandom rand = new FastRandom(data.Settings.GetIntSeed() * encounters.Count);

			for (int iEncounter = 0; iEncounter < encounters.Count; iEncounter++)
			{
				RandomEncounter encounter = g.DB.GetRandomEncounter(encounters[iEncounter].EncounterID);
				BlueprintWithRules bpRules = encounter.Blueprints[encounters[iEncounter].BlueprintID];
				if (bpRules.LocationBase == BlueprintWithRules.BaseLocation.Sea && bpRules.SurfaceMarkItems != null)
				{
					float seaLevel = data.Settings.mSeaWaterLevel;

					Vector3 center = encounters[iEncounter].Position;
					center.y = seaLevel - 0.3f;

					// One item index is rolled and skipped; e.g. with three mark items and a roll
					// of 1, only items 0 and 2 are spawned.
					int rollCenter = rand.Range(0, bpRules.SurfaceMarkItems.Length);
					for (int iItem = 0; iItem < bpRules.SurfaceMarkItems.Length; iItem++)
					{
						if (iItem == rollCenter)
							continue;

						// The unit-circle sample scaled by markRadius gives the x/z offset; y
						// stays at the shared height just under sea level.
						Vector2 offset = rand.randomFullCircle() * markRadius;
						Vector3 pos = new Vector3(center.x + offset.x, center.y, center.z + offset.y);

						Entity e = EntityUtility.CreateItemWorldRep(
							bpRules.SurfaceMarkItems[iItem],
							EntityVariantDescriptor.Random,
							1, pos, Quaternion.Euler(new Vector3(0, rand.Range(0.0f, 360.0f), 0)));

						// FloatingModule is attached before AddToWorld, so the item enters the
						// world already carrying it.
						e.AddModule(new FloatingModule());
						e.AddToWorld(data, null);
					}
				}
			}
		}

		/// <summary>
		/// Loading strategy that requests every encounter block at Load level, gives all candidate
		/// blocks equal priority and always picks the first candidate.
		/// </summary>
		private sealed class LoadEncounterBlocksStrategy : IWorldLoadingStrategy
		{
			List<long> _packedBlockCoordinates;

			public LoadEncounterBlocksStrategy(List<long> packedBlockCoordinates)
			{
				_packedBlockCoordinates = packedBlockCoordinates;
			}

			bool IWorldLoadingStrategy.SelectBlocksToLoad(LongMap<TerrainEngine.BlockLoadLevel> outLoad, LongSet outPreserved)
			{
				for (int i = 0; i < _packedBlockCoordinates.Count; i++)
					outLoad.Set(_packedBlockCoordinates[i], TerrainEngine.BlockLoadLevel.Load);

				return true;
			}

			void IWorldLoadingStrategy.AssignBlockPriorities(List<VectorI3> blocks, List<float> outPriorities)
			{
				for (int i = 0; i < blocks.Count; i++)
				{
					outPriorities.Add(1f);
				}
			}

			int IWorldLoadingStrategy.SelectHighestPriorityBlock(List<VectorI3> blocks)
			{
				return 0;
			}
		}

		private IEnumerator WaitUntilRandomEncountersAreGeneratedCoro()
		{
			// The engine's current strategy is captured first so it can be put back once every
			// encounter is placed; the delegate is held in a local so the same instance is removed
			// later.
			IWorldLoadingStrategy originalStrategy = _engine.LoadingStrategy;
			System.Action<TerrainBlock> blockLoadDelegate = OnBlockLoaded;

			_engine.LoadingStrategy = _strategy;
			_engine.UserLogic.OnBlockLoaded += blockLoadDelegate;

			// Starting at -1 makes the first pass report progress even before anything is placed;
			// after that progress is reported only when the counter changes, e.g. 3 of 4 placed
			// reports 0.75.
			int lastProgress = -1;
			while (_world.RandomEncounterGeneratedCount < _nRandomEncountersToGenerate)
			{
				if (lastProgress != _world.RandomEncounterGeneratedCount && _progress != null)
				{
					lastProgress = _world.RandomEncounterGeneratedCount;
					_progress(lastProgress / (float)_nRandomEncountersToGenerate);
				}

				// Yields one frame at a time; the placing itself happens in OnBlockLoaded as the
				// engine loads the requested blocks.
				yield return null;
            }

            // do some postprocessing
            foreach (BlueprintManager manager in _blueprintManagers.Values)
		    {
		        // Each manager started in OnBlockLoaded is ended here, only after all encounters
		        // are placed.
		        manager.EndPlacingBlueprintsFromOneWorld();
		    }

			Debug.LogFormat("random encounters placed");

			_engine.LoadingStrategy = originalStrategy;
			_engine.UserLogic.OnBlockLoaded -= blockLoadDelegate;
		}

		/// <summary>
		/// Places every occurrence mapped to the loaded block's coordinates and increments the
		/// world counter per placement, which is what ends the coroutine's wait loop.
		/// </summary>
		void OnBlockLoaded(TerrainEngine.TerrainBlock block)
		{
			MultiValueDictionary<VectorI3, RandomEncounterOccurance>.Enumerator find = _blockToEncounters.FindAll(block.Coordinates);
			while (find.MoveNext())
			{
				RandomEncounterOccurance encounter = find.CurrentValue;
				BlueprintWithRules bpRules = _world.DB.GetRandomEncounter(encounter.EncounterID).Blueprints[encounter.BlueprintID];

				bool bAlignWithTerrain;
				Vector3 position;
				// Terrain-modifying blueprints use RealWorldPosition, which
				// RandomEncounterTerrainGenerator sets when it reshapes the block, and are placed
				// without terrain alignment; the others snap to the nearest terrain hit point, are
				// raised by YOffset and aligned.
				if (bpRules.RemoveTerrain || bpRules.AddTerrain || bpRules.ChangeTerrainType)
				{
					position = encounter.RealWorldPosition;
					bAlignWithTerrain = false;
				}
				else
				{
					Vector3 lowestPoint;
					bool isTerrainLowest;
					position = TerrainUtil.GetNearestHitPointNP(block.Parent, encounter.Position, out lowestPoint, out isTerrainLowest);
					position.y += bpRules.YOffset;
					bAlignWithTerrain = true;
				}

				Blueprint BP = (Blueprint) bpRules.Blueprint;

				System.Guid worldId = BP.LoadHeader().WorldId;
				BlueprintManager manager;
				// Blueprints are grouped by the world id in their header, with one manager per
				// source world, started on first use.
				if (!_blueprintManagers.TryGetValue(worldId, out manager))
				{
					manager = new BlueprintManager();
					manager.StartPlacingBlueprintsFromOneWorld(g.PlayScripts);
					_blueprintManagers[worldId] = manager;
				}
					
				// _dummy is a single list reused as PlaceBlueprint's animal output, so it is
				// cleared before each call.
				_dummy.Clear();
				manager.PlaceBlueprint(BP, position, bAlignWithTerrain, _dummy);
				_world.RandomEncounterGeneratedCount++;
			}
		}

		readonly WorldData _world;
		readonly WorldEngine _engine;
		readonly List<Animal> _dummy = new List<Animal>();
		readonly MultiValueDictionary<VectorI3, RandomEncounterOccurance> _blockToEncounters;
		readonly LoadEncounterBlocksStrategy _strategy;
		readonly Dictionary<System.Guid, BlueprintManager> _blueprintManagers;
		readonly int _nRandomEncountersToGenerate;
		readonly System.Action<float> _progress;
	}
}
