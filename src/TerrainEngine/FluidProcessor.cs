/*
 * Runs fluid simulation and fluid mesh building for terrain blocks as worker tasks and applies
 * their results on the game thread. Engine events (block built, visible, invisible, unload
 * requested or withdrawn, torn down, voxels flushed) fill each block's FluidBlockDataImpl with
 * chunk ids to simulate and chunk ids to mesh, and the budgeted per-frame Update integrates
 * finished jobs and queues new ones. A simulation job's voxel changes are flushed back to the
 * engine and turned into further simulate and rebuild requests, possibly for neighbouring blocks.
 * A mesh job's output becomes pooled Unity objects, one per chunk and fluid, plus optional
 * per-fluid combined meshes. Each block owns one reusable job of each kind, which retains
 * neighbouring blocks while it runs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using ylands;
using System.Collections.Generic;
using TerrainEngine.Fluid;
using UnityEngine;

namespace TerrainEngine
{
	public sealed class FluidProcessor : IBudgetedFrameUpdater
	{
		#region Type Definitions

		/// <summary>
		/// Shared lifecycle of a block's reusable job: Pending is set on the game thread when it is
		/// queued, Done is set by the worker after Execute, and Integrate (game thread) applies or
		/// undoes the result, clears both flags and releases the retained blocks.
		/// </summary>
		private abstract class JobBase : ITask
		{
			public FluidProcessor Processor;
			public FluidBlockDataImpl Data;
			public bool Pending;
			public bool Done;
			/// <summary>
			/// Int rather than bool so the worker can read it with Thread.VolatileRead while the
			/// game thread sets it through Cancel.
			/// </summary>
			public int _interrupted;

			protected abstract void DoExecute(TaskThread thread);

			public abstract void Integrate();

			/// <summary>
			/// Blocks this job has called Retain on; each one gets exactly one Release call when
			/// the job is integrated.
			/// </summary>
			protected List<TerrainBlock> _retained = new List<TerrainBlock>();

			protected JobBase()
			{ }

			public void Cancel()
			{ _interrupted = 1; }

			public bool WasCanceled()
			{
				return Thread.VolatileRead(ref _interrupted) != 0;
			}

			/// <summary>
			/// Done is set even when the job was canceled before running, so the game thread still
			/// integrates it and the canceled branch of Integrate can requeue the work and free
			/// buffers.
			/// </summary>
			void ITask.Execute(TaskThread thread)
			{
				if (_interrupted == 0)
				{
					DoExecute(thread);
				}
				Done = true;
			}

			public void Release()
			{
				// Releases every retained block and empties the list, so a second call does
				// nothing.
				for (int i = 0; i < _retained.Count; i++)
					_retained[i].Release(null);
				_retained.Clear();
			}

			public void Clear()
			{
				// Resets the interrupt flag too, so a job canceled on a previous run can run again
				// once requeued.
				Pending = Done = false;
				_interrupted = 0;
				_retained.Clear();
			}
		}

		/// <summary>
		/// Per-chunk fluid render object; when Combined is true the chunk's own renderer is hidden
		/// because a block-wide combined mesh draws it instead.
		/// </summary>
		private struct ChunkFluidData
		{
			public FluidProcessor.FluidData Data;
			public bool Combined;

			public void ToggleCombined(bool combined)
			{
				Data.Renderer.enabled = !combined;
				Combined = combined;
			}

			public override string ToString()
			{ return string.Format("{0}", Data.Renderer ? Data.Renderer.transform.position.ToString() : "null"); }
		}

		/// <summary>
		/// Per-block fluid state held as the block's user data: which chunks need simulation, which
		/// need meshing, and which Unity objects currently show the fluid.
		/// </summary>
		private sealed class FluidBlockDataImpl : FluidBlockData
		{
			public readonly FluidProcessor Processor;
			public bool PendingUnload;
			public TerrainBlock Block;
			public Transform FluidRoot;

			/// <summary>
			/// Set and cleared by the visibility events; mesh jobs are queued only while it is
			/// true.
			/// </summary>
			public bool _visible;
			/// <summary>
			/// Read by AreWaterMeshesReady; set once a mesh job has been integrated, or immediately
			/// on becoming visible when nothing needs meshing.
			/// </summary>
			public bool _fluidMeshesReady;

			/// <summary>
			/// One combined render object per fluid index; an entry whose Filter is null has no
			/// combined mesh yet.
			/// </summary>
			public FluidProcessor.FluidData[] Combined;

			/// <summary>
			/// Both jobs are created once and reused for every run; the constructor points them
			/// back at this data and the processor.
			/// </summary>
			public readonly BuildMeshJob MeshJob = new BuildMeshJob();
			public readonly SimulateJob SimJob = new SimulateJob();

			/// <summary>
			/// Chunk ids of this block whose fluid must be simulated on the next SimulateJob.
			/// </summary>
			public IntSet ChunksToSimulate = new IntSet(32);
			/// <summary>
			/// Chunk id to the bit set of fluid indices whose meshes must be rebuilt; bits from
			/// repeated requests are ORed together.
			/// </summary>
			public IntMap<ChunkFluidBuildInfo> ChunksToBuild = new IntMap<ChunkFluidBuildInfo>(32);

			/// <summary>
			/// Keyed by (fluidIndex &lt;&lt; 16) | chunkId, so fluid 1 in chunk 37 uses key 65573
			/// and fluid 0 in the same chunk uses 37.
			/// </summary>
			public readonly IntMap<FluidProcessor.ChunkFluidData> ActiveChunkMeshes = new IntMap<FluidProcessor.ChunkFluidData>();

			public FluidBlockDataImpl(TerrainDatas terrain, FluidProcessor processor)
				: base(terrain)
			{
				Processor = processor;
				// Sized to the processor's fluid count so it can be indexed directly by fluid
				// index.
				Combined = new FluidProcessor.FluidData[processor._fluids.Length];
				SimJob.Data = MeshJob.Data = this;
				SimJob.Processor = MeshJob.Processor = processor;
			}

			public bool NeedsSimulation
			{
				get { return ChunksToSimulate.Count > 0; }
			}

			public bool RequiresRebuild
			{
				get { return ChunksToBuild.Count > 0; }
			}

			public override void Clear()
			{
				base.Clear();
				Block = null;
				ActiveChunkMeshes.Clear();
				MeshJob.Clear();
				SimJob.Clear();
				ChunksToSimulate.Clear();
				ChunksToBuild.Clear();
				PendingUnload = false;
				_visible = false;
				_fluidMeshesReady = false;
			}

			public override string ToString()
			{ return string.Format("[{0}, {1}, {2}, simulate={3}, rebuild={4}]", Terrain.Coordinates.x.ToString(), Terrain.Coordinates.y.ToString(), Terrain.Coordinates.z.ToString(), ChunksToSimulate.Count.ToString(), ChunksToBuild.Count.ToString()); }
		}

		/// <summary>
		/// Worker task that generates fluid meshes for the chunk set swapped in by
		/// TryPrepareMeshJob and, on a block's first build, merges them into one mesh per fluid.
		/// </summary>
		private class BuildMeshJob : JobBase
		{
			/// <summary>
			/// Set only when the block had no per-chunk fluid meshes at queue time.
			/// </summary>
			public bool CombineMeshes;
			public IntMap<ChunkFluidBuildInfo> ChunksToBuild = new IntMap<ChunkFluidBuildInfo>();
			public BuildMeshJobResult Result = new BuildMeshJobResult();

			public BuildMeshJob()
			{ }

			protected override void DoExecute(TaskThread thread)
			{
				Processor.BuildFluidMeshes(thread, this);
			}

			/// <summary>
			/// Retains the block, its right, forward and right-forward neighbours, and the same
			/// four around the block above it, eight blocks in all, so they stay loaded while the
			/// mesh is generated.
			/// </summary>
			public void Retain(TerrainBlock block)
			{
				_retained.Add(block);
				_retained.Add(block.RightBlock);
				_retained.Add(block.ForwardBlock);
				_retained.Add(block.RightForwardBlock);

				block = block.TopBlock;
				_retained.Add(block);
				_retained.Add(block.RightBlock);
				_retained.Add(block.ForwardBlock);
				_retained.Add(block.RightForwardBlock);

				for (int i = 0; i < _retained.Count; i++)
					_retained[i].Retain(null);
			}

			public override void Integrate()
			{ Processor.IntegrateMeshJob(this); }

			/// <summary>
			/// Also resets the base job state (interrupt flag, flags and retained list) before
			/// clearing the job's own chunk set and result.
			/// </summary>
			public void Clear()
			{
				base.Clear();
				ChunksToBuild.Clear();
				CombineMeshes = false;
				Result.Clear();
			}
		}

		private class BuildMeshJobResult
		{
			/// <summary>
			/// Keyed by chunk id and fluid index; a null value means the chunk produced no mesh for
			/// that fluid and its existing mesh must be removed.
			/// </summary>
			public readonly GeneratedFluidMeshMap GeneratedMeshes = new GeneratedFluidMeshMap();
			/// Key: fluidId
			public readonly IntMap<CombinedMeshData> CombinedMeshes = new IntMap<CombinedMeshData>();

			public BuildMeshJobResult()
			{ }

			public void Clear()
			{
				GeneratedMeshes.Clear();
				CombinedMeshes.Clear();
			}
		}

		/// <summary>
		/// A merged mesh for one fluid plus the chunk ids it includes, whose own renderers get
		/// hidden when it is shown.
		/// </summary>
		private struct CombinedMeshData
		{
			public MeshData Mesh;
			public List<int> CombinedChunkIds;
		}

		/// <summary>
		/// Per-thread scratch for CombineBlockFluidMeshes, obtained through the task thread's
		/// thread-local store so concurrent jobs never share it.
		/// </summary>
		private class MeshCombineData
		{
			public struct CombinedFluidMeshInfo
			{
				public int nChunks;
				public int nVertices;
				public int nIndices;
			}

			public CombinedFluidMeshInfo[] CombineInfo { get; private set; }
			public readonly MultiValueDictionary<int, Tuple<TerrainChunk, MeshData>> MeshesToCombine = new MultiValueDictionary<int, Tuple<TerrainChunk, MeshData>>(64);

			public MeshCombineData()
			{ }

			/// <summary>
			/// The array is only reallocated when too small; otherwise its counts are zeroed, so it
			/// can be longer than fluidCount and only the first fluidCount entries are used.
			/// </summary>
			public void Setup(int fluidCount)
			{
				if (CombineInfo == null || CombineInfo.Length < fluidCount)
				{
					CombineInfo = new CombinedFluidMeshInfo[fluidCount];
				}
				else
				{
					Array.Clear(CombineInfo, 0, CombineInfo.Length);
				}
				MeshesToCombine.Clear();
			}
		}

		private struct FluidData
		{
			public MeshFilter Filter;
			public MeshRenderer Renderer;
		}

		/// <summary>
		/// Worker task that simulates the block's queued chunks and records which chunks must be
		/// resimulated or rebuilt as a result.
		/// </summary>
		private class SimulateJob : JobBase
		{
			public List<int> ChunksToSimulate = new List<int>(32);
			public SimulateJobResult Result = new SimulateJobResult();

			public SimulateJob()
			{ }

			protected override void DoExecute(TaskThread thread)
			{
				Processor.SimulateFluid(thread, this);
			}

			/// <summary>
			/// Retains the block with its right, forward and right-forward neighbours, which it
			/// expects to exist, plus the backward and left neighbours and three more blocks looked
			/// up through the indexer, each of these added only when present.
			/// </summary>
			public void Retain(TerrainBlock block)
			{
				_retained.Add(block);
				_retained.Add(block.RightBlock);
				_retained.Add(block.ForwardBlock);
				TerrainBlock bwBlock = block.BackwardBlock;
				if (bwBlock != null) _retained.Add(bwBlock);
				bwBlock = block.LeftBlock;
				if (bwBlock != null) _retained.Add(bwBlock);
				bwBlock = block[2, 1, 0];
				if (bwBlock != null) _retained.Add(bwBlock);
				bwBlock = block[0, 1, 0];
				if (bwBlock != null) _retained.Add(bwBlock);
				bwBlock = block[0, 1, 2];
				if (bwBlock != null) _retained.Add(bwBlock);

				_retained.Add(block.RightForwardBlock);

				for (int i = 0; i < _retained.Count; i++)
					_retained[i].Retain(null);
			}

			public override void Integrate()
			{ Processor.IntegrateSimJob(this); }

			/// <summary>
			/// Resets the base job state and then the job's chunk list and result, so nothing from
			/// a previous run leaks into the next.
			/// </summary>
			public void Clear()
			{
				base.Clear();
				ChunksToSimulate.Clear();
				Result.Clear();
			}

		}

		private class SimulateJobResult
		{
			/// fluid chunks that need to be rechecked for cascading effects
			public readonly IntSet ChunkRefsToResimulate = new IntSet();
			/// fluid chunks that have changed and need to be rebuilt
			public readonly List<ChunkFluidChangeInfo> ChangedChunks = new List<ChunkFluidChangeInfo>();
			/// chunks that only partially intersect with the simulated block, including 
			/// chunks outside of the simulated block
			public readonly ChunkRefMap<ChunkFluidBuildInfo> ChunksOutsideBlockToRebuild = new ChunkRefMap<ChunkFluidBuildInfo>();
			/// chunks that wholly intersect with the simulated block and are within the 
			/// dense storage range
			public readonly IntMap<ChunkFluidBuildInfo> ChunksInsideBlockToRebuild = new IntMap<ChunkFluidBuildInfo>();

			public SimulateJobResult()
			{ }

			public void Clear()
			{
				ChunkRefsToResimulate.Clear();
				ChangedChunks.Clear();
				ChunksOutsideBlockToRebuild.Clear();
				ChunksInsideBlockToRebuild.Clear();
			}
		}

		#endregion

		#region Main Interface

		/// <summary>
		/// Used as the VoxelID of the only fluid configured in the constructor.
		/// </summary>
		public const byte kWaterByte = 0x2;

		private GameObjectPoolInfo _fluidChunkPool;
		private FluidInformation[] _fluids;
		private VTypeBitSet _fluidVTypes;
		/// <summary>
		/// One bit per configured fluid index; used as ChangedFluids when an external change may
		/// touch any fluid.
		/// </summary>
		private FluidBitSet _allFluids;
		private WorldEngine _engine;
		private ThreadSafeObjectPool<MeshData> _meshPool;
		private bool _added;
		/// <summary>
		/// Scratch list reused by OnFlushVoxels and SetFluidBlockDirty; it is cleared at the start
		/// of each use.
		/// </summary>
		private readonly List<ChunkFluidChangeInfo> _scractChangeList = new List<ChunkFluidChangeInfo>();
		private readonly IntSet _scratchChunkSet = new IntSet();
		private readonly ChunkRefMap<ChunkFluidBuildInfo> _scratchRebuildMap = new ChunkRefMap<ChunkFluidBuildInfo>();
		/// <summary>
		/// Blocks that have been built and not torn down; Update visits each of them every frame.
		/// </summary>
		private List<FluidBlockDataImpl> _activeBlocks = new List<FluidBlockDataImpl>();
		/// <summary>
		/// Jobs of torn-down blocks that were still queued or running; Update integrates each once
		/// its Done flag is set.
		/// </summary>
		private List<JobBase> _toredownJobsToRelease = new List<JobBase>();

		public FluidProcessor(WorldEngine engine, VoxelTypes[] vTypeToVoxelType, GameObject defaultWaterObject)
		{
			// HACK: One for now until I can verify that 2 still generates proper meshes;
			// 4 worked, but I don't know of 4 might be too much for low-performance systems
			_fluids = new FluidInformation[1];
			_fluids[0] = new FluidInformation();
			_fluids[0].Viscosity = 4;
			_fluids[0].VoxelID = kWaterByte;
			_fluids[0].GenerateNormals = _fluids[0].GenerateTangents = _fluids[0].GenerateUV = false;
			_fluids[0].FluidName = "Fluid-1";
			_fluids[0].FluidIndex = 0;
			// Builds a mask with one bit per fluid: with n fluids it is (1 << n) - 1, so the
			// single fluid here gives 1.
			_allFluids.Bits = 0;
			for (int i = 0; i < _fluids.Length; i += 1)
			{
				_allFluids.Bits |= 1 << i;
			}

			_fluidVTypes = new VTypeBitSet();
			// Bit i is set when voxel type i maps to VoxelTypes.FLUID; a type at index 3 sets bit
			// value 8, and flushes later test a voxel's type index against these bits.
			for (int i = 0; i < vTypeToVoxelType.Length; i += 1)
			{
				if (vTypeToVoxelType[i] == VoxelTypes.FLUID)
				{ _fluidVTypes.Bits |= 1ul << i; }
			}

			_engine = engine;

			_engine.UserLogic.OnBlockUnloadRequestIssued += OnBlockUnloadRequestIssued;
			_engine.UserLogic.OnBlockUnloadRequestCanceled += OnBlockUnloadRequestCanceled;
			_engine.UserLogic.OnBlockBuilt += OnBlockBuilt;
			_engine.UserLogic.OnBlockTornDown += OnBlockToredown;

			_engine.GetModificationInterface().OnFlushVoxels += OnFlushVoxels;
			_engine.GetWorldVisibility().OnBlockBecameInvisible += OnBlockBecameInvisible;
            _engine.GetWorldVisibility().OnBlockBecameVisible += OnBlockBecameVisible;
			
			// create template for fluid meshes
			GameObject fluidGo = defaultWaterObject == null ? new GameObject("Fluid Chunk", typeof(MeshFilter), typeof(MeshRenderer)) : UnityEngine.Object.Instantiate(defaultWaterObject);
			fluidGo.name = "Fluid Chunk";
			fluidGo.SetActive(true);
			MeshFilter filter = fluidGo.GetComponent<MeshFilter>();
			// The template starts with no mesh and a disabled renderer; AssignFluidMesh gives each
			// pooled copy its own Mesh and SetCombinedUnityMeshes or ToggleCombined enables it.
			filter.mesh = filter.sharedMesh = null;
			fluidGo.GetComponent<MeshRenderer>().enabled = false;
			fluidGo.transform.localPosition = Vector3.zero;
			fluidGo.transform.localRotation = Quaternion.identity;
			fluidGo.hideFlags = HideFlags.HideInHierarchy;
			_fluidChunkPool = GameObjectPool.GetInfo("FluidChunks", fluidGo);
			_fluidChunkPool.Clear();

			// Mesh buffers come from the pool shared with the terrain processor, so they must be
			// handed back through FreeMeshData.
			_meshPool = TerrainProcessor.GetSharedMeshDataPool(_engine);
		}

		public VTypeBitSet FluidVTypes
		{
			get { return _fluidVTypes; }
		}

		public FluidGenerator CreateGenerator()
		{
			return new FluidGenerator(this);
		}

		/// <summary>
		/// Runs during block building: it attaches the block to its fluid data and seeds the
		/// simulation set from the fluid already stored in the block.
		/// </summary>
		public void Build(WorldBlockBuildContext context, TaskThread thread, ref int canceled)
		{
			FluidBlockDataImpl data = (FluidBlockDataImpl)GetOrCreateFluidData(context.Block.Voxels);
			data.Block = context.Block;
			FluidSimulation.GetChunksToSimulate(data, data.ChunksToSimulate);
		}

		#endregion

		#region Event Handlers

		private void OnFlushVoxels(FlushInfo flush)
		{
			// Flushes tagged with this processor come from SimulateFluid itself; skipping them
			// keeps the simulation from reacting to its own output as if it were an external edit.
			if (flush.Token as FluidProcessor == this) { return; }

			VTypeBitSet fluidVTypes = _fluidVTypes;

			_scractChangeList.Clear();
			for (int i = 0; i < flush.Count; i += 1)
			{
				var chunkInfo = flush.PerChunk[i];
				int chunkId = chunkInfo.Chunk.ChunkId;
				// May be null when the block never held fluid; the fluid data and the chunk's
				// voxel array are only created once a voxel actually becomes fluid.
				FluidBlockDataImpl data = (FluidBlockDataImpl)chunkInfo.Block.Voxels.GetCustomData<FluidBlockData>();
				FluidVoxelData[] fluidChunkData = data != null ? data.GetChunkData(chunkId) : null;
				bool dirty = false;
				for (int v = 0; v < chunkInfo.Count; v += 1)
				{
					int voxelId = chunkInfo.PerVoxel[v].VoxelId;
					byte oldType = chunkInfo.PerVoxel[v].OldType;
					byte newType = chunkInfo.PerVoxel[v].NewType;
					// Tests the voxel's new type index against the fluid type bits; a voxel
					// becoming fluid takes its volume from the flushed volume byte.
					if (((1L << newType) & (long)fluidVTypes.Bits) != 0)
					{
						if (fluidChunkData == null)
						{
							if (data == null)
							{
								data = (FluidBlockDataImpl)GetOrCreateFluidData(chunkInfo.Block.Voxels);
							}

							fluidChunkData = data.GetOrAllocateChunkData(chunkId);
						}
						fluidChunkData[voxelId].Volume = FluidVoxelData.VoxelToFluidVolume(chunkInfo.PerVoxel[v].NewVolumeByte);
						dirty = true;
					}
					else if (((1L << oldType) & (long)fluidVTypes.Bits) != 0 && fluidChunkData != null)
					{
						fluidChunkData[voxelId] = new FluidVoxelData();
						dirty = true;
					}
				}

				if (dirty)
				{
					// Each dirty chunk is reported with its flushed bounds and all fluid bits, so
					// the affected region can be resimulated and remeshed, including neighbours
					// near its borders.
					_scractChangeList.Add(new ChunkFluidChangeInfo { Chunk = chunkInfo.Chunk, ChangedFluids = _allFluids, RegionMin = chunkInfo.BoundsMin, RegionMax = chunkInfo.BoundsMax });
				}
			}

			ProcessExternalFluidChanges(_engine.GetUidToBlockMap(), _scractChangeList);
		}

		/// <summary>
		/// Creates the fluid data lazily and stores it as the block's user data keyed by
		/// FluidBlockData; the other handlers use GetCustomData and cast, relying on it having been
		/// created here first.
		/// </summary>
		public FluidBlockData GetOrCreateFluidData(TerrainDatas voxels)
		{
			FluidBlockData data = voxels.GetUserData<FluidBlockData>(typeof(FluidBlockData));
			if (data == null)
			{
				FluidBlockDataImpl created = new FluidBlockDataImpl(voxels, this);
				data = created;
				voxels.SetUserData(typeof(FluidBlockData), created);
			}
			return data;
		}

		public void SetFluidBlockDirty(VectorI3 blockID, VectorI3 voxelID)
		{
			TerrainBlock terrain = _engine.GetBlockFromCoordinates(blockID);
			if (terrain == null) { return; }

			int chunkId = terrain.GetChunkIdFromVoxel(voxelID.x, voxelID.y, voxelID.z);
			// The remainder of the voxel coordinate by the chunk size gives its position inside
			// the chunk, used as a one-voxel change region.
			var voxelInBlock = voxelID % terrain.Information.VoxelsPerChunk;
			_scractChangeList.Clear();
			_scractChangeList.Add(new ChunkFluidChangeInfo { Chunk = new TerrainChunk(terrain, chunkId), ChangedFluids = _allFluids, RegionMax = voxelInBlock, RegionMin = voxelInBlock });

			ProcessExternalFluidChanges(_engine.GetUidToBlockMap(), _scractChangeList);
		}

		public static bool AreWaterMeshesReady(TerrainBlock terrain)
		{
			// Only blocks with HasScript are looked up; any other block reports false.
			if (terrain != null && terrain.HasScript)
			{
				FluidBlockDataImpl data = (FluidBlockDataImpl)terrain.Voxels.GetCustomData<FluidBlockData>();
				return data._fluidMeshesReady;
			}

			return false;
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Spreads rebuild requests that may belong to other blocks: each packed chunk ref is
		/// resolved through the uid map and its mesh bits are ORed into that block's ChunksToBuild,
		/// so existing bits 01 and incoming 10 become 11. Refs whose block is not loaded are
		/// skipped.
		/// </summary>
		private static void MarkChunkRefsForRebuild(TerrainBlock[] uidToBlock, ChunkRefMap<ChunkFluidBuildInfo> chunksToRebuild)
		{
			var entries = chunksToRebuild.Entries;
			TerrainBlock block = null;
			// Entry index 0 marks the end of iteration for these maps, hence the i > 0 condition.
			for (int i = chunksToRebuild.First(); i > 0; i = chunksToRebuild.Next(i))
			{
				TerrainChunkRef chunkRef = new TerrainChunkRef(entries[i].Key);
				if (chunkRef.Resolve(uidToBlock, ref block))
				{
					FluidBlockDataImpl data = (FluidBlockDataImpl)block.Voxels.GetCustomData<FluidBlockData>();
					int findIndex = data.ChunksToBuild.FindOrCreateDefault((int)chunkRef.ChunkId);
					data.ChunksToBuild.Entries[findIndex].Value.MeshesToBuild.Bits |= entries[i].Value.MeshesToBuild.Bits;
				}
			}
		}

		private static void MarkInternalChunksForRebuild(FluidBlockDataImpl data, IntMap<ChunkFluidBuildInfo> chunksToRebuild)
		{
			var entries = chunksToRebuild.Entries;
			for (int i = chunksToRebuild.First(); i > 0; i = chunksToRebuild.Next(i))
			{
				// no border information, just add it back to the list
				int chunkId = entries[i].Key;

				int findIndex = data.ChunksToBuild.FindOrCreateDefault(chunkId);
				data.ChunksToBuild.Entries[findIndex].Value.MeshesToBuild.Bits |= entries[i].Value.MeshesToBuild.Bits;
			}
		}

		/// <summary>
		/// Refs of the primary block use its data directly; refs of other blocks are resolved
		/// through the uid map and dropped when that block is not loaded.
		/// </summary>
		private static void MarkChunksForResimulate(TerrainBlock primaryBlock, FluidBlockDataImpl primaryData, IntSet packedChangedChunkRefs)
		{
			int primaryUid = primaryBlock.UID;

			TerrainBlock[] uidToBlock = primaryBlock.Parent.GetUidToBlockMap();
			// HACK: The iterator has a bug, that makes it skip the last sleektons
			// We need to fallback to the enumerator now
			foreach (int packedChunkRef in packedChangedChunkRefs)
			{
				TerrainChunkRef chunkRef = new TerrainChunkRef(packedChunkRef);

				FluidBlockDataImpl data = null;
				if (chunkRef.BlockId == primaryUid)
				{ data = primaryData; }
				else
				{
					TerrainBlock block = null;
					if (!chunkRef.Resolve(uidToBlock, ref block))
					{ continue; }

					var terrain = block.Voxels;
					data = (FluidBlockDataImpl)terrain.GetCustomData<FluidBlockData>();
				}

				data.ChunksToSimulate.Add((int)chunkRef.ChunkId);
			}
		}

		#endregion

		#region Runtime logic

		private void TryPrepareSimJob(FluidBlockDataImpl data)
		{
			TerrainBlock terrain = data.Block;
			// While game time is paused the pending chunks stay queued and are simulated once time
			// resumes.
			bool isGameTimePaused = ylands.TerrainBlockExt.GetWorldBlockData(terrain).World.Time.PauseGameTime;
			bool shouldLaunchJob = data.NeedsSimulation && !isGameTimePaused;

			if (!shouldLaunchJob)
				return;

			SimulateJob job = data.SimJob;
			job.Clear();

			// The pending set is copied into the job and then cleared, so requests arriving while
			// the job runs collect separately for the next run.
			IntSet chunksToSimulate = data.ChunksToSimulate;
			var chunkEntries = chunksToSimulate.Entries;
			int idx = data.ChunksToSimulate.First();
			while (idx > 0)
			{
				job.ChunksToSimulate.Add(chunkEntries[idx].Value);
				idx = data.ChunksToSimulate.Next(idx);
			}

			chunksToSimulate.Clear();

			job.Pending = true;
			// Retaining must happen before the task is queued so the neighbouring blocks cannot be
			// unloaded while the worker reads them.
			job.Retain(data.Block);
			TaskExecutor.AddTask(job, TaskExecutionPriority.Default);
		}

		/// <summary>
		/// Mesh jobs run only for visible blocks whose neighbours the job reads are loaded, as a
		/// block is built only then: a built block whose unload was withdrawn may have lost its
		/// upper neighbours meanwhile and waits until they are loaded again. The swap hands the
		/// pending chunk set to the job and leaves the block an empty set to collect further requests.
		/// </summary>
		private void TryPrepareMeshJob(FluidBlockDataImpl data)
		{
			if (!data.RequiresRebuild || !data._visible || !TerrainMarchingCubes.IsReadyToBuildTerrain(data.Block))
				return;

			BuildMeshJob job = data.MeshJob;
			job.Clear();

			// Combining is requested only when the block shows no per-chunk fluid meshes yet, such
			// as its first build after becoming visible; later rebuilds update the per-chunk
			// objects instead.
			job.CombineMeshes = data.ActiveChunkMeshes.Count == 0;

			Swapper.Swap(ref job.ChunksToBuild, ref data.ChunksToBuild);

			job.Pending = true;
			job.Retain(data.Block);
			TaskExecutor.AddTask(job, TaskExecutionPriority.Default);
		}

		/// <summary>
		/// Finished jobs are integrated first so that the chunks they requeue or mark are picked up
		/// by the new jobs queued in the same frame.
		/// </summary>
		private void UpdateBlockOnGameThread(FluidBlockDataImpl data)
		{

			if (data.SimJob.Done)
				IntegrateSimJob(data.SimJob);

			if (data.MeshJob.Done)
				IntegrateMeshJob(data.MeshJob);

			// No new jobs start while an unload is pending; a withdrawn unload clears the flag and
			// work resumes.
			if (!data.PendingUnload)
			{
				if (!data.MeshJob.Pending)
					TryPrepareMeshJob(data);
				if (!data.SimJob.Pending)
					TryPrepareSimJob(data);
			}
		}

		/// <summary>
		/// Turns externally reported changes into work: chunks near each change are queued for
		/// simulation in whichever block owns them, and chunks whose fluid surface may change are
		/// marked for rebuild with their fluid bits.
		/// </summary>
		private void ProcessExternalFluidChanges(TerrainBlock[] uidToBlock, List<ChunkFluidChangeInfo> changes)
		{
			_scratchChunkSet.Clear();
			_scratchRebuildMap.Clear();

			FluidSimulation.GetDirtyChunks(changes, _engine.Informations.VoxelsPerChunk, _scratchChunkSet);
			int idx;
			foreach (var chunkRef in _scratchChunkSet)
			{
				idx = chunkRef;

				var chunkr = new TerrainChunkRef(idx);
				TerrainChunk chunk = new TerrainChunk();
				if (!chunkr.Resolve(uidToBlock, ref chunk))
				{ continue; }
				var data = (FluidBlockDataImpl)chunk.Block.Voxels.GetCustomData<FluidBlockData>();
				data.ChunksToSimulate.Add((int)chunk.ChunkId);
			}

			FluidMarchingCubes.GetDirtyChunks(_scractChangeList, _engine.Informations.VoxelsPerChunk, _scratchRebuildMap);
			MarkChunkRefsForRebuild(uidToBlock, _scratchRebuildMap);
		}

		#endregion

		#region Event Handlers

		BudgetedUpdateStatus IBudgetedFrameUpdater.Update(FrameUpdateBudget budget)
		{
			// The index only advances when nothing is removed, because RemoveAtViaEndSwap moves
			// the last element into slot i.
			for (int i = 0; i < _toredownJobsToRelease.Count; )
			{
				if ( _toredownJobsToRelease[i].Done)
				{
					// Cancel to make sure the job doesn't integrate it;
					// this is an odd quirk, but seems to work
					_toredownJobsToRelease[i]._interrupted = 1;
					_toredownJobsToRelease[i].Integrate();
					_toredownJobsToRelease.RemoveAtViaEndSwap(i);
				}
				else
				{ i += 1; }
			}

			if (_activeBlocks.Count > 0)
			{
				for (int i = 0; i < _activeBlocks.Count; i += 1)
				{
					UpdateBlockOnGameThread(_activeBlocks[i]);
				}
			}

			// The updater stays registered for the processor's lifetime, even when no blocks are
			// active.
			return BudgetedUpdateStatus.KeepRunning;
		}

		private void OnBlockBuilt(TerrainBlock Terrain)
		{
			FluidBlockDataImpl fluidData = (FluidBlockDataImpl)Terrain.Voxels.GetCustomData<FluidBlockData>();
			_activeBlocks.Add(fluidData);

			// The processor registers itself for per-frame updates once, on the first built block.
			if (!_added)
			{
				_added = true;
				BudgetedFrameUpdate.AddUpdater(this);
			}
		}

		private void OnBlockBecameVisible(TerrainBlock block)
		{
			FluidProcessor.FluidBlockDataImpl fluidData = (FluidProcessor.FluidBlockDataImpl)GetOrCreateFluidData(block.Voxels);
			fluidData._visible = true;

			// find/create container
			var root = block.Object.transform.FindChild("Fluids");
			if (root == null)
			{
				root = new GameObject("Fluids").transform;
				root.SetParent(block.Object.transform, false);
				root.localPosition = Vector3.zero;
			}

			fluidData.FluidRoot = root;
			FluidMarchingCubes.GetChunksToBuild(fluidData, fluidData.ChunksToBuild);
			// With nothing to build no mesh job will run, so readiness is reported immediately.
			if (!fluidData.RequiresRebuild)
			{
				fluidData._fluidMeshesReady = true;
			}
		}

		private void OnBlockBecameInvisible(TerrainBlock block)
		{
			FluidBlockDataImpl fluidData = (FluidBlockDataImpl)block.Voxels.GetCustomData<FluidBlockData>();
			fluidData._visible = false;
			fluidData._fluidMeshesReady = false;

			// HACK: GameObjectPool needs to do logging to catch these broken return sites
			// quickfix for now, will abort async updates whenever a block becomes invisible
			fluidData.MeshJob.Cancel();

			RemoveUnityObjects(fluidData);
		}

		private void OnBlockToredown(TerrainBlock block)
		{
			FluidBlockDataImpl fluidData = (FluidBlockDataImpl)block.Voxels.GetCustomData<FluidBlockData>();

			int idx = _activeBlocks.IndexOf(fluidData);
			_activeBlocks.RemoveAt(idx);

			// Data will be released during integration
			// NOTE: In theory jobs both can run and be not finished, but a job is not pending
			// if it was already executed; so Pending is true until the block was properly returned by Integrate
			if (fluidData.SimJob.Pending)
				_toredownJobsToRelease.Add(fluidData.SimJob);
			if (fluidData.MeshJob.Pending)
				_toredownJobsToRelease.Add(fluidData.MeshJob);

			RemoveUnityObjects(fluidData);
		}

		/// <summary>
		/// Returns every per-chunk and combined render object to the pool and destroys the Fluids
		/// container; combined entries are reset so a later SetCombinedUnityMeshes allocates new
		/// objects.
		/// </summary>
		private void RemoveUnityObjects(FluidBlockDataImpl data)
		{
			// Destroy meshes
			foreach (var kv in data.ActiveChunkMeshes)
				RemoveFluidMesh(kv.Value.Data);
			for (int i = 0; i < data.Combined.Length; i += 1)
			{
				if (data.Combined[i].Filter != null)
				{
					RemoveFluidMesh(data.Combined[i]);
					data.Combined[i] = new FluidData();
				}
			}

			// Remove root object
			if (data.FluidRoot != null)
			{
				UnityEngine.Object.Destroy(data.FluidRoot.gameObject);
				data.FluidRoot = null;
			}

			data.ActiveChunkMeshes.Clear();
		}

		private void OnBlockUnloadRequestIssued(TerrainBlock block)
		{
			FluidBlockDataImpl data = (FluidBlockDataImpl)block.Voxels.GetCustomData<FluidBlockData>();
			int idx = _activeBlocks.IndexOf(data);
			// Only active blocks are affected; both jobs are canceled and PendingUnload stops new
			// ones being queued.
			if (idx >= 0)
			{
				data.SimJob.Cancel();
				data.MeshJob.Cancel();
				data.PendingUnload = true;
			}
		}

		private void OnBlockUnloadRequestCanceled(TerrainBlock block)
		{
			// Canceled jobs still integrate and put their chunks back into the block's sets, so
			// clearing the flag is enough for the work to restart.
			FluidBlockDataImpl data = (FluidBlockDataImpl)block.Voxels.GetCustomData<FluidBlockData>();
			int idx = _activeBlocks.IndexOf(data);
			if (idx >= 0)
			{
				// NOTE: Jobs were likely interrupted, but if that took too long,
				// the block was already merged. If that is the case we need to make
				// sure the merge picks the block up again and tries again, as it might
				// have ignored the block mid there because PendingUnload was true
				data.PendingUnload = false;
			}
		}

		#endregion

		#region Mesh Data Allocations

		private MeshData AllocateMeshData()
		{
			return _meshPool.Acquire();
		}

		/// <summary>
		/// Buffers are cleared before going back to the shared pool so the next Acquire gets an
		/// empty buffer.
		/// </summary>
		private void FreeMeshData(MeshData data)
		{
			data.Clear();
			_meshPool.Release(data);
		}

		#endregion

		#region On-Demand Mesh Generation

		/// <summary>
		/// Keeps one spare buffer: when a chunk yields a mesh, the spare is stored in the result
		/// and a new one acquired; when it yields none, null is stored and the spare is reused. The
		/// leftover spare is freed at the end.
		/// </summary>
		private void GenerateBlockFluidMeshes(TaskThread thread, FluidBlockDataImpl fluidBlockData, IntMap<ChunkFluidBuildInfo> chunksToGenerate, GeneratedFluidMeshMap outGeneratedMeshes)
		{
			TerrainBlock block = fluidBlockData.Block;

			MeshData data = AllocateMeshData();
			for (int entryIdx = chunksToGenerate.First(); entryIdx > 0; entryIdx = chunksToGenerate.Next(entryIdx))
			{
				int chunkId = chunksToGenerate.Entries[entryIdx].Key;
				// Bit i set means fluid index i needs a mesh; with one fluid a value of 1 builds
				// fluid 0.
				int fluidToBuildBitSet = chunksToGenerate.Entries[entryIdx].Value.MeshesToBuild.Bits;

				TerrainChunk chunk = new TerrainChunk(block, chunkId);
				for (int fluidIdx = 0; fluidIdx < _fluids.Length; fluidIdx += 1)
				{
					if (0 == (fluidToBuildBitSet & (1 << fluidIdx)))
					{ continue; }

					FluidInformation fluid = _fluids[fluidIdx];
					MeshData ret = null;
					if (FluidMarchingCubes.GenerateFluidMesh(thread, chunk, (byte)fluid.VoxelID, data))
					{
						ret = data;
						data = AllocateMeshData();
					}

					outGeneratedMeshes.InsertMeshEntry(chunkId, fluidIdx, ret);
				}
			}
			FreeMeshData(data);
		}

		private void BuildFluidMeshes(TaskThread thread, BuildMeshJob job)
		{
			job.Result.Clear();

			GeneratedFluidMeshMap generatedMeshes = job.Result.GeneratedMeshes;
			GenerateBlockFluidMeshes(thread, job.Data, job.ChunksToBuild, generatedMeshes);

			// A canceled job skips combining; its generated buffers are freed in the canceled
			// branch of IntegrateMeshJob.
			if (job.WasCanceled())
			{ return; }

			// The count includes null entries; fluids that end up with fewer than two real meshes
			// are skipped inside CombineBlockFluidMeshes.
			if (job.CombineMeshes && generatedMeshes.Count > 1)
			{
				CombineBlockFluidMeshes(thread, job.Data.Block, generatedMeshes, job.Result.CombinedMeshes);
			}
		}

		#endregion

		#region Mesh Combining

		/// <summary>
		/// First counts per fluid how many chunk meshes, vertices and indices exist, then for each
		/// fluid with at least two chunks copies all its chunk meshes into one buffer relative to
		/// the block origin.
		/// </summary>
		private void CombineBlockFluidMeshes(TaskThread thread, TerrainBlock terrain, GeneratedFluidMeshMap generatedMeshes, /*out*/ IntMap<CombinedMeshData> outCombinedMeshes)
		{
			MeshCombineData combineData = thread.GetOrCreateThreadLocal<MeshCombineData>();
			combineData.Setup(_fluids.Length);
			MeshCombineData.CombinedFluidMeshInfo[] combineInfo = combineData.CombineInfo;
			MultiValueDictionary<int, Tuple<TerrainChunk, MeshData>> meshesToCombine = combineData.MeshesToCombine;

			IntMap<MeshData>.Entry[] generatedMeshEntries = generatedMeshes.Entries;
			for (int idx = generatedMeshes.First(); idx > 0; idx = generatedMeshes.Next(idx))
			{
				int chunkId, fluidIdx;
				GeneratedFluidMeshMap.UnpackKey(generatedMeshEntries[idx].Key, out chunkId, out fluidIdx);
				MeshData data = generatedMeshEntries[idx].Value;
				// Null entries stand for removed meshes and take no part in combining.
				if (data == null)
					continue;

				combineInfo[fluidIdx].nChunks += 1;
				// NOTE: There is only one index array
				combineInfo[fluidIdx].nIndices += data.Indices[0].Count;
				combineInfo[fluidIdx].nVertices += data.Vertices.Count;

				meshesToCombine.Add(fluidIdx, Tuple.Create(new TerrainChunk(terrain, chunkId), data));
			}

			for (int fluidId = 0; fluidId < _fluids.Length; fluidId += 1)
			{
				// ignore any fluids with 0 or 1 chunks
				if (combineInfo[fluidId].nChunks <= 1)
				{ continue; }

				const int kMaxVertexIndex = UInt16.MaxValue; // indices are stored as shorts...
				// Fluids whose total exceeds 65535 vertices keep their per-chunk meshes and get no
				// combined mesh.
				if (combineInfo[fluidId].nVertices > kMaxVertexIndex)
				{
					continue;
				}

				MeshData combined = AllocateMeshData();

				List<int> combinedChunkList = new List<int>();

				Vector3[] vertices = Allocator.MallocArray<Vector3>(combineInfo[fluidId].nVertices);
				if (combined.Vertices == null)
				{ combined.Vertices = new List<Vector3>(); }
				ListUtility.SetData(combined.Vertices, vertices, combineInfo[fluidId].nVertices);

				int[] indices = Allocator.MallocArray<int>(combineInfo[fluidId].nIndices);
				combined.Indices = PoolManager.UPool.GetIndicesArray(1);
				combined.Indices[0] = new List<int>(0);
				ListUtility.SetData(combined.Indices[0], indices, combineInfo[fluidId].nIndices);

				int vCursor = 0;
				int iCursor = 0;
				var entries = meshesToCombine.FindAll(fluidId);
				while (entries.MoveNext())
				{
					TerrainChunk chunk = entries.CurrentValue._1;
					MeshData data = entries.CurrentValue._2;

					combinedChunkList.Add((int)chunk.ChunkId);

					// Chunk meshes are local to their chunk position, while the combined object is
					// placed at the block position, so each vertex is shifted by the chunk's
					// offset within the block.
					Vector3 offset = chunk.WorldPosition - terrain.WorldPosition;
					Vector3[] chunkVertices = ListUtility.GetData(data.Vertices);
					for (int i = 0, count = data.Vertices.Count; i < count; i += 1)
						vertices[vCursor + i] = chunkVertices[i] + offset;

					int[] chunkIndices = ListUtility.GetData(data.Indices[0]);
					for (int i = 0, count = data.Indices[0].Count; i < count; i += 1)
						indices[iCursor + i] = chunkIndices[i] + vCursor;

					vCursor += data.Vertices.Count;
					iCursor += data.Indices[0].Count;
				}

				outCombinedMeshes[fluidId] = new CombinedMeshData() { Mesh = combined, CombinedChunkIds = combinedChunkList };
			}
		}

		#endregion

		#region Build Integration

		/// <summary>
		/// Canceled jobs hand their chunk set back to the block and free every buffer; completed
		/// jobs update the Unity objects first and then return the buffers to the pool. Either way
		/// the job ends not pending and releases its blocks.
		/// </summary>
		private void IntegrateMeshJob(BuildMeshJob job)
		{
			FluidBlockDataImpl data = job.Data;
			if (job.WasCanceled())
			{
				// Phase 1 - Merge job build data back into block data else it isn't rebuilt
				foreach (var data_toBuild in job.ChunksToBuild)
				{
					// Without this the chunks taken by the swap in TryPrepareMeshJob would never
					// be rebuilt.
					data.ChunksToBuild.Set(data_toBuild.Key, data_toBuild.Value);
				}
				// free data
				foreach (var combined in job.Result.CombinedMeshes)
				{
					if (combined.Value.Mesh != null)
					{ FreeMeshData(combined.Value.Mesh); }
				}
				job.Result.CombinedMeshes.Clear();

				foreach (var generated in job.Result.GeneratedMeshes)
				{
					if (generated.Value != null)
					{
						FreeMeshData(generated.Value);
					}
				}
				job.Result.GeneratedMeshes.Clear();
			}
			else
			{
				BuildMeshJobResult result = job.Result;
				int fluidsUpdated = 0;

				if (result.GeneratedMeshes.Count > 0)
					fluidsUpdated = UpdateUnityMeshes(job.Data, result.GeneratedMeshes);

				if (fluidsUpdated != 0)
					ClearCombinedUnityMeshes(job.Data, fluidsUpdated);

				if (result.CombinedMeshes.Count > 0)
				{
					SetCombinedUnityMeshes(job.Data, result.CombinedMeshes);
				}

				// Unity meshes hold their own copies, so the pooled buffers go back to the pool.
				foreach (var combined in result.CombinedMeshes)
				{
					if (combined.Value.Mesh != null)
					{ FreeMeshData(combined.Value.Mesh); }
				}
				result.CombinedMeshes.Clear();

				foreach (var generated in result.GeneratedMeshes)
				{
					if (generated.Value != null)
					{
						FreeMeshData(generated.Value);
					}
				}
				result.GeneratedMeshes.Clear();
				// Only reached on completion, so a canceled job never reports the block's meshes
				// as ready.
				data._fluidMeshesReady = true;
			}

			job.Pending = job.Done = false;
			job.Release();
		}

		/// <summary>
		/// Places each fluid's combined mesh on one object at the block position and hides the
		/// renderers of the chunks it covers.
		/// </summary>
		private void SetCombinedUnityMeshes(FluidBlockDataImpl data, IntMap<CombinedMeshData> combinedMeshes)
		{
			IntMap<ChunkFluidData> activeMeshes = data.ActiveChunkMeshes;
			for (int idx = combinedMeshes.First(); idx > 0; idx = combinedMeshes.Next(idx))
			{
				int fluidId = combinedMeshes.Entries[idx].Key;
				MeshData combined = combinedMeshes.Entries[idx].Value.Mesh;
				List<int> combinedChunksList = combinedMeshes.Entries[idx].Value.CombinedChunkIds;
				if (data.Combined[fluidId].Filter == null)
				{
					AllocateFluidGo(ref data.Combined[fluidId], data.Block.WorldPosition, data.FluidRoot);
				}
				AssignFluidMesh(ref data.Combined[fluidId], combined);
				data.Combined[fluidId].Renderer.enabled = true;
				for (int i = 0, count = combinedChunksList.Count; i < count; i += 1)
				{
					int chunkId = combinedChunksList[i];

					// Each listed chunk had a non-null generated mesh, so UpdateUnityMeshes, which
					// runs first, has already created its entry under this key.
					int activeChunkIdx = activeMeshes.Find((fluidId << 16) | chunkId);
					activeMeshes.Entries[activeChunkIdx].Value.ToggleCombined(true);
				}
			}
		}

		/// <summary>
		/// Applies generated meshes to the per-chunk objects: null entries remove the existing
		/// object, others reuse or allocate one. Returns a bit set of fluids whose combined mesh
		/// contained a chunk that changed, e.g. a change to a combined chunk of fluid 0 sets bit 1.
		/// </summary>
		private int UpdateUnityMeshes(FluidBlockDataImpl data, GeneratedFluidMeshMap updatedMeshes)
		{
			IntMap<ChunkFluidData> activeMeshes = data.ActiveChunkMeshes;
			int toggledCombined = 0;
			IntMap<MeshData>.Entry[] updatedMeshesEntries = updatedMeshes.Entries;
			for (int idx = updatedMeshes.First(); idx > 0; idx = updatedMeshes.Next(idx))
			{
				int chunk, fluidId;
				GeneratedFluidMeshMap.UnpackKey(updatedMeshesEntries[idx].Key, out chunk, out fluidId);
				MeshData meshData = updatedMeshesEntries[idx].Value;
				if (meshData == null)
				{
					// Clean up now...
					int activeMeshIdx = activeMeshes.Find(fluidId << 16 | chunk);
					if (activeMeshIdx > 0)
					{
						// if it was combined, all meshes need to recreated or the combined meshes are incorrect
						if (activeMeshes.Entries[activeMeshIdx].Value.Combined)
						{ toggledCombined |= 1 << fluidId; }

						RemoveFluidMesh(activeMeshes.Entries[activeMeshIdx].Value.Data);
						activeMeshes.RemoveEntryAndNext(activeMeshIdx);
					}
					continue;
				}

				// Reuse or allocate new combined/single mesh
				int findIdx = activeMeshes.FindOrCreateDefaultBitFlipNew((fluidId << 16) | chunk);
				if (findIdx < 0)
				{
					findIdx = ~findIdx;

					Vector3 containerPosition = new TerrainChunk(data.Block, chunk).WorldPosition;
					AllocateFluidGo(ref activeMeshes.Entries[findIdx].Value.Data, containerPosition, data.FluidRoot);
				}
				else if (activeMeshes.Entries[findIdx].Value.Combined)
				{
					// if it was combined, all meshes need to recreated or the combined meshes are incorrect
					toggledCombined |= 1 << fluidId;
				}

				ref var renderData = ref activeMeshes.Entries[findIdx].Value;
				AssignFluidMesh(ref renderData.Data, meshData);
				// Each fresh chunk mesh is shown on its own until a combined mesh hides it again.
				renderData.ToggleCombined(false);
			}

			return toggledCombined;
		}

		private void ClearCombinedUnityMeshes(FluidBlockDataImpl data, int fluidBitSet)
		{
			IntMap<ChunkFluidData> activeMeshes = data.ActiveChunkMeshes;
			int fluidId = 0;
			// Walks the bits from lowest to highest: a set 0b101 clears the combined meshes of
			// fluids 0 and 2.
			for (int bitSet = fluidBitSet; bitSet > 0; bitSet >>= 1)
			{
				if ((bitSet & 1) != 0)
				{
					RemoveFluidMesh(data.Combined[fluidId]);
					data.Combined[fluidId] = new FluidData();
				}
				fluidId += 1;
			}

			IntMap<ChunkFluidData>.Entry[] activeMeshEntries = activeMeshes.Entries;
			int idx = activeMeshes.First();
			while (idx > 0)
			{
				// Recovers the fluid index from the upper 16 bits of the (fluidIndex << 16) |
				// chunkId key.
				int activeFluidId = ((activeMeshEntries[idx].Key >> 16) & 0xFFFF);
				if ((1 << activeFluidId & fluidBitSet) != 0)
				{
					activeMeshEntries[idx].Value.ToggleCombined(false);
				}
				idx = activeMeshes.Next(idx);
			}
		}

		private void AllocateFluidGo(ref FluidData data, Vector3 position, Transform root)
		{
			data.Filter = _fluidChunkPool.GetObject().GetComponent<MeshFilter>();
			data.Renderer = data.Filter.GetComponent<MeshRenderer>();
			Transform fluidTransform = data.Filter.transform;
			// The object is parented without keeping its world position, and the world position is
			// set afterwards.
			fluidTransform.SetParent(root, false);
			fluidTransform.gameObject.layer = ylands.g.Constant.LayerWater;
			fluidTransform.position = position;
		}

		private void AssignFluidMesh(ref FluidData data, MeshData meshData)
		{
			// The Mesh already on a pooled object is cleared and reused instead of creating a new
			// one; it is detached while its data is replaced.
			Mesh mesh = data.Filter.sharedMesh;
			if (mesh == null)
			{
				mesh = new Mesh();
			}
			else
			{
				data.Filter.sharedMesh = null;
				mesh.Clear();
			}

			mesh.SetVertices(meshData.Vertices);
			mesh.subMeshCount = 1;
			for (int i = 0; i < meshData.Indices.Length; i += 1)
			{
				mesh.SetTriangles(meshData.Indices[i], i);
			}
			data.Filter.sharedMesh = mesh;
		}

		/// <summary>
		/// The Mesh object is cleared but left on the filter, so AssignFluidMesh can reuse it when
		/// the pooled object comes back.
		/// </summary>
		private void RemoveFluidMesh(FluidData data)
		{
			data.Renderer.enabled = false;
			data.Filter.sharedMesh.Clear();
			_fluidChunkPool.CloseObject(data.Renderer.gameObject);
		}

		#endregion

		#region Simulation Integration

		/// <summary>
		/// Runs on a worker: simulates the listed chunks, pushes the resulting voxel changes to the
		/// engine as a flush, and records the chunks to resimulate and to rebuild inside and
		/// outside this block.
		/// </summary>
		private void SimulateFluid(TaskThread thread, SimulateJob job)
		{
			FluidBlockDataImpl data = job.Data;
			TerrainBlock block = data.Block;

			SimulateJobResult result = job.Result;
			result.Clear();

			List<ChunkFluidChangeInfo> changedChunks = result.ChangedChunks;

			var chunksToSimulate = job.ChunksToSimulate;
			if (chunksToSimulate.Count > 0)
			{
				FlushInfo flush = FlushInfo.AllocateFlush(FlushInfoOrigin.FluidFlow);

				FluidSimulation.SimulateBlockFluids(thread,
					_fluids,
					block,
					data,
					_fluidVTypes,
					chunksToSimulate,
					flush,
					changedChunks);

				// Flush it
				if (flush.Count > 0)
				{
					// Tagging the flush with this processor makes OnFlushVoxels ignore it, since
					// the fluid data is already updated by the simulation.
					flush.Token = this;
					_engine.GetModificationInterface().OnFlushVoxels(flush);
				}
				FlushInfo.FreeFlush(flush);

				FluidSimulation.GetDirtyChunks(changedChunks, _engine.Informations.VoxelsPerChunk, result.ChunkRefsToResimulate);

				IntMap<ChunkFluidBuildInfo> chunksInsideBlockToRebuild = job.Result.ChunksInsideBlockToRebuild;
				ChunkRefMap<ChunkFluidBuildInfo> outChunkRefsOutsideBlock = job.Result.ChunksOutsideBlockToRebuild;
				PartitionDirtyChunksForRebuild(_engine.Informations, changedChunks, job.Data.Block.UID, chunksInsideBlockToRebuild, outChunkRefsOutsideBlock);
			}
		}

		/// <summary>
		/// All rebuild refs are collected in the outside map first; refs whose block id equals this
		/// block move into the inside map keyed by chunk id, their bits ORed in. Refs of other
		/// blocks stay for MarkChunkRefsForRebuild on the game thread.
		/// </summary>
		private static void PartitionDirtyChunksForRebuild(TerrainInformation info, List<ChunkFluidChangeInfo> changedChunks, int inBlockUid,
			/*out*/ IntMap<ChunkFluidBuildInfo> outChunksInsideBlock, /*out*/ ChunkRefMap<ChunkFluidBuildInfo> outChunkRefsOutsideBlock)
		{
			FluidMarchingCubes.GetDirtyChunks(changedChunks, info.VoxelsPerChunk, outChunkRefsOutsideBlock);

			ChunkRefMap<ChunkFluidBuildInfo>.Iterator iter = outChunkRefsOutsideBlock.GetIterator();
			while (iter.IsValid)
			{
				TerrainChunkRef chunk = new TerrainChunkRef(iter.Key);
				if (chunk.BlockId == inBlockUid)
				{
					int idx = outChunksInsideBlock.FindOrCreateDefault((int)chunk.ChunkId);
					outChunksInsideBlock.Entries[idx].Value.MeshesToBuild.Bits |= iter.Value.MeshesToBuild.Bits;
					iter.RemoveAndNext();
				}
				else
				{
					iter.Next();
				}
			}
		}

		private void IntegrateSimJob(SimulateJob job)
		{
			// The chunks return to the block's simulation set and the flag is reset so the next
			// run is not skipped.
			if (job.WasCanceled())
			{
				// Block was canceled, set all to dirty again
				List<int> chunksToSimulate = job.ChunksToSimulate;
				for (int idx = 0; idx < chunksToSimulate.Count; idx += 1)
				{
					job.Data.ChunksToSimulate.Add(chunksToSimulate[idx]);
				}

				job._interrupted = 0;
			}
			else
			{
				SimulateJobResult result = job.Result;

				// Changed fluid can reach into neighbouring blocks, so their chunks are marked for
				// rebuild and resimulation too, resolved through the uid map on the game thread.
				if (result.ChunksOutsideBlockToRebuild.Count > 0)
				{
					MarkChunkRefsForRebuild(_engine.GetUidToBlockMap(), result.ChunksOutsideBlockToRebuild);
				}

				if (result.ChunksInsideBlockToRebuild.Count > 0)
				{
					MarkInternalChunksForRebuild(job.Data, result.ChunksInsideBlockToRebuild);
				}

				if (result.ChunkRefsToResimulate.Count > 0)
				{
					MarkChunksForResimulate(job.Data.Block, job.Data, result.ChunkRefsToResimulate);
				}
			}

			job.Pending = job.Done = false;
			job.Release();
		}

		#endregion
	}
}
