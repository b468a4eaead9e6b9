using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;

using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Logs block state building progression through pipeline stages.
    /// </summary>
    public class LoadingProgress
    {
        public static LoadingProgress Instance = new LoadingProgress();

        private struct BlockEvent
        {
            public VectorI3 Block;
            public string Event;
            public int ThreadID;
            public double TimestampSeconds;
        }

        // coarse timeline of level generation
        public const float GeneratingPreviewMapPart = 0f;
        public const float GeneratingHeightMapPart = 0.2f;
        public const float GeneratingBiomeMapPart = 0.3f;
        public const float GeneratingTerrainBlocksPart = 0.5f;
        
        /// <summary>
        /// Guards the event list, since events may be added from several threads.
        /// </summary>
        private Spinlock _eventSequenceLock = Spinlock.INITILIZER;
        private List<BlockEvent> _blockEventsInSequence;
        private Stopwatch _timer;


        private LoadingProgress()
        {
            _blockEventsInSequence = new List<BlockEvent>();
            // Pre-sizing avoids repeated list growth during the first thousand events.
            _blockEventsInSequence.Capacity = 1000;
            _timer = new Stopwatch();
            _timer.Start();
        }

        public void SetProgressPart(string name, float partPct)
        {
        }

        public void SetProgressPart(string name, float partPct, float globalPct)
        {
        }

        public void Clean()
        {
            _blockEventsInSequence.Clear();
        }

        /// <summary>
        /// Events from a previous scene would otherwise mix into the next log.
        /// </summary>
        [ExecuteOnYlandSceneStartup]
        static void CleanOnYlandSceneLoad()
        {
            LoadingProgress.Instance.Clean();
        }

        public void AddBlockEvent(VectorI3 block, string eventName)
        {
            // ThreadID records the calling thread, shown in the log's thread column.
            BlockEvent e = new BlockEvent{ Block = block, Event = eventName, ThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId };

            _eventSequenceLock.Acquire();

            // Takes the timestamp inside the lock, so list order and time order agree.
            e.TimestampSeconds = _timer.Elapsed.TotalSeconds;
            _blockEventsInSequence.Add(e);

            _eventSequenceLock.Release();
        }


        public void AddBlockProgress(VectorI3 block, string eventName)
        {
            AddBlockEvent(block, eventName);
        }

        

        private static string V3IFancyString(VectorI3 ivec)
        {
            // Always prints a sign; zero is shown as "+0".
            return string.Format("({0}, {1}, {2})", ivec.x.ToString("+#;-#;+0"), ivec.y.ToString("+#;-#;+0"), ivec.z.ToString("+#;-#;+0"));
        }

        public string MakeLog()
        {
            _eventSequenceLock.Acquire();

            // Copies the list under the lock, so the slow formatting below runs without holding
            // it.
            List<BlockEvent> seq = new List<BlockEvent>(_blockEventsInSequence);

            _eventSequenceLock.Release();

            StringBuilder sb = new StringBuilder();

            // Groups events by block, keeping each block's events in insertion order. The list is
            // created lazily on a block's first event.
            var groups = seq.GroupwiseAggregate(x => x.Block, (val, list) =>
            {
                if (list == null) list = new List<Tuple<string, int, double>>();
                list.Add(Tuple.Create(val.Event, val.ThreadID, val.TimestampSeconds));
                return list;

            }, (List<Tuple<string, int, double>>)null);


            foreach (var pair in groups)
            {
                sb.AppendLine(V3IFancyString(pair.Key));
                foreach(var e in pair.Value)
                {
                    // time thread stage
                    sb
                        .AppendFormat("{0:000000.00} - ", e._3)
                        .Append(e._2.ToString("+#;-#;+0"))
                        .Append(" - ")
                        .Append(e._1)
                        .AppendLine(string.Empty);
                }
                sb.AppendLine(string.Empty);
            }

            sb.AppendLine("All sequentially:");
            for (int i = 0, end = seq.Count; i < end; ++i)
            {
                var e = seq[i];
                // block time thread stage
                sb
                    .Append(V3IFancyString(seq[i].Block))
                    .Append(" - ")
                    .AppendFormat("{0:000000.00} - ", e.TimestampSeconds)
                    .Append(e.ThreadID.ToString("+#;-#;+0"))
                    .Append(" - ")
                    .Append(e.Event)
                    .AppendLine(string.Empty);
            }

            // The file name comes from the current game's settings name. An existing log for the
            // same name is overwritten.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar + "Ylands" + Path.DirectorySeparatorChar + "BlockProgressLog-" + g.GameState.Settings.mName + ".txt";
            File.WriteAllText(path, sb.ToString());

            return path;
        }
    }

    #region class: CvarLoadMinimumBlocks

    public class CvarLoadMinimumBlocks : CvarBase<bool, CvarLoadMinimumBlocks>
    {
        static CvarLoadMinimumBlocks()
        {
            Setup("LoadMinimumBlocks", false, false);
        }
    }

    #endregion // class CvarLoadMinimumBlocks

    /// <summary>
    /// Abstract base class for areas of interest for the terrain.
    /// It computes what blocks to add/remove/keep active for a player based on the closeness of the player position to the border of the party block.
    /// </summary>
    public abstract class LocusAreaOfInterest : IAreaOfInterest
    {
        /// <summary>
        /// Metadata about the terrain.
        /// </summary>
        public readonly TerrainEngine.TerrainInformation TerrainInfo;

        /// <summary>
        /// The yland settings.
        /// </summary>
        public readonly YlandSettings Settings;

        /// <summary>
        /// Size of the blockgroup around the locus to request.
        /// </summary>
        public readonly int  LocusSize;

        /// <summary>
        /// Scrach variable to hold the asset loading data to avoid unnecessary GC.
        /// </summary>
        private LongSet _aoi;

        /// <summary>
        /// Position of the locus at the last ComputeActiveBlocks evaluation.
        /// </summary>
        private Vector3 _lastComputePosition;

        /// <summary>
        /// Block coordinate of the locus computed the last time the active blocks were recomputed.
        /// </summary>
        private Vector3 _lastLocusBlockCoordinate;


        /// <summary>
        /// Internal
        /// </summary>
        /// <param name="terrainInfo">The terrain information object.</param>
        /// <param name="settings">The yland world settings.</param>
        /// <param name="size">Size of the group of blocks around to be requested [-size; size].</param>
        public LocusAreaOfInterest(TerrainEngine.TerrainInformation terrainInfo, YlandSettings settings, int size)
        {
			TerrainInfo = terrainInfo;
			Settings    = settings;
			LocusSize   = size;
        }

        /// <summary>
        /// Gets the position of the locus
        /// </summary>
        protected abstract Vector3 GetLocusPosition();

        public virtual LongSet GetBlocks()
        {
            Vector3 locus = GetLocusPosition();
            // Recomputes only when the locus moved more than 2 units (squared distance 4).
            // Otherwise the cached set is returned as it is.
            if (_aoi == null || Vector3.SqrMagnitude(_lastComputePosition - locus) > 4f)
            {
                if (_aoi == null) _aoi = new LongSet(200);
                _aoi.Clear();

                GetActiveBlocks(TerrainInfo, Settings, locus, LocusSize, _aoi);

                _lastComputePosition = locus;
                // The priority coordinate is refreshed only together with the block set, so
                // priorities use the position from the last recompute.
                _lastLocusBlockCoordinate = GetLocusPriorityCoordinate(_lastComputePosition);
            }
            return _aoi;
        }

        public virtual void AssignBlockPriorities(List<VectorI3> blocks, List<float> outPriorities)
        {
            AssignBlockPriorities(blocks, _lastLocusBlockCoordinate, outPriorities);
        }

        /// <summary>
        /// Geometrical algorithm for constructing a set of blocks around the block the locus is in. 
        /// </summary>
        /// <param name="tInfo">Terrain metadata.</param>
        /// <param name="locus">The location to compute the list for.</param>
        /// <param name="horizontalPerimeter">The horizontal perimeter for the region of blocks.</param>
        /// <param name="extentToWaterLevel">Whether to want to load all the way to the seabed.</param>
        /// <param name="debugOneBlock">Whether only the block the locus is in and blocks around it.</param>
        /// <param name="outBlocks">Outputs the result. Does NOT clear the state beforehand.</param>
        public static void GetActiveBlocks(TerrainEngine.TerrainInformation tInfo, Vector3 locus, int horizontalPerimeter, bool extentToWaterLevel, bool debugOneBlock, LongSet outBlocks)
        {
            // The range starts as the locus's own block. Both bounds are inclusive.
            VectorI3 blockMin = tInfo.GetBlockFromWorldPosition(locus), blockMax = blockMin;
            if (debugOneBlock)
            {
                VectorI3 offset = tInfo.GetVoxelFromWorldPosition(locus);
                // In the minimal mode, a neighbour block is added only when the locus lies near
                // that side of its block.
                if (offset.x < 25) blockMin.x -= 1;
                else if (offset.x > 102.4f) blockMax.x += 1;
                if (offset.z < 25) blockMin.z -= 1;
                else if (offset.z > 102.4f) blockMax.z += 1;
            }
            else
            {
                blockMin.x += -horizontalPerimeter;
                blockMax.x += horizontalPerimeter;
                blockMin.z += -horizontalPerimeter;
                blockMax.z += horizontalPerimeter;
                blockMax.y += 1; // one above is always needed because of guaranteed presence of cliffs transition blocks
                blockMin.y -= 1; // one below is always needed because of guaranteed presence of cliffs transition blocks

                if (extentToWaterLevel)
                    blockMin.y = Mathf.Min(-1, blockMin.y);
            }

            VectorI3 it = new VectorI3();
            // Adds (2p+1)² × (vertical span) blocks. For example, perimeter 2 with y from -1 to +1
            // adds 25 × 3 = 75 keys.
            for (int y = blockMin.y; y <= blockMax.y; ++y)
            {
                it.y = y;
                for (int x = blockMin.x; x <= blockMax.x; ++x)
                {
                    it.x = x;
                    for (int z = blockMin.z; z <= blockMax.z; ++z)
                    {
                        it.z = z;
                        outBlocks.Add(TerrainEngine.BlockCoordinatePacker.Pack(it));
                    }
                }
            }
        }

        /// <summary>
        /// A wrapper method for <see cref="GetActiveBlocks(TerrainEngine.TerrainInformation, Vector3, int, bool, bool, LongSet)"/> that resolves some corner case parameters based on the settings and cvars.
        /// </summary>
        /// <param name="tInfo">Terrain metadata.</param>
        /// <param name="settings">The yland settings.</param>
        /// <param name="locus">The location to compute the list for.</param>
        /// <param name="horizontalPerimeter">The horizontal perimeter for the region of blocks.</param>
        /// <param name="outBlocks">Outputs the result. Does NOT clear the state beforehand.</param>
        public static void GetActiveBlocks(TerrainEngine.TerrainInformation tInfo, YlandSettings settings, Vector3 locus, int horizontalPerimeter, LongSet outBlocks)
        {
            // Extending to water level is skipped when the world has no generated terrain.
            GetActiveBlocks(tInfo, locus, horizontalPerimeter, !settings.NoGeneratedTerrain, CvarLoadMinimumBlocks.Value, outBlocks);
        }

        /// <summary>
        /// Algorithm for computing where the locus is in terms of block coordinates.
        /// </summary>
        /// <param name="locusWorldPosition">The locus.</param>
        /// <returns>The result of block coordinate for priority.</returns>
        public static Vector3 GetLocusPriorityCoordinate(Vector3 locusWorldPosition)
        {
            Vector3 ret = Vector3.one * TerrainEngine.TerrainInformation.GetBlockFromWorldPositionStatic(locusWorldPosition);
            // Adds the position within the block as a fraction, assuming blocks are 128 voxels
            // wide. For example, voxel 64 adds 0.5.
            ret += TerrainEngine.TerrainInformation.Instance.GetVoxelFromWorldPosition(locusWorldPosition) / 128f;
            return ret;
        }

        /// <summary>
        /// Given a bunch of blocks, evaluates the priority for loading it based on proximity to locus.
        /// </summary>
        /// <param name="blocks">The blocks.</param>
        /// <param name="locus">The locus.</param>
        /// <param name="outPriorities">Output list that receives one value per element of <paramref name="blocks"/>. Values are squared distance from the block to the locus.</param>
        public static void AssignBlockPriorities(List<VectorI3> blocks, Vector3 locus, List<float> outPriorities)
        {
            // Shifting by half a block lets integer block coordinates be compared against the
            // fractional locus. A smaller squared distance means higher priority.
            locus.x -= 0.5f;
            locus.y -= 0.5f;
            locus.z -= 0.5f;

            for (int i = 0; i < blocks.Count; ++i)
            {
                VectorI3 blockFrom = blocks[i];
                float dx = blockFrom.x - locus.x;
                float dz = blockFrom.z - locus.z;
                float dy = blockFrom.y - locus.y;
                float dSquared = dx * dx + dy * dy + dz * dz;
                outPriorities.Add(dSquared);
            }
        }

    }
}
