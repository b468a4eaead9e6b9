/*
 * Runs an incremental A* search over terrain-local voxels, with a PathTemplate deciding which
 * neighbor offsets exist, which voxels can be entered and at what extra difficulty. Acquire takes
 * a finder from a static pool and calls TryInit, which converts Start and End to terrain-local
 * coordinates, lets the template shift them, checks End and seeds the open queue. Find can then be
 * called repeatedly, possibly across frames, until it stops returning Searching. GetPath or
 * GetWorldSpacePath then read the result by walking prev links back from the goal. Release returns
 * every touched node and the finder to static pools that all finders share.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace TerrainEngine
{
    using System.Diagnostics;

    public class PathFinder
    {
        /// <summary>
        /// One voxel in the search, reused through the pool. State is 0 when never queued, -1 once
        /// closed, and otherwise holds the value Enqueue returned, which Find later passes to
        /// ChangeElementPriorityUnchecked.
        /// </summary>
        internal class Node
        {
            public VectorI3 position;
            /// <summary>
            /// The step taken to reach this node. Find adds 1 to a step's cost when it differs from
            /// this.
            /// </summary>
            public VectorI3 directionFromParent;

            // G = Cost of reaching this node from the starting node
            // H = Cost of reaching the goal from this node
            public float g, h;
            public int State;
            public Node prev;
        }

        public TerrainBlock Terrain { get; private set; }
        public VectorI3 Start;
        public VectorI3 End;
        public PathFinderState State { get; private set; }

        /// <summary>
        /// Taken from pathVoxelLimit. Find fails once _closedCount exceeds it.
        /// </summary>
        int _closedCountLimit;
        int _closedCount;

        PathTemplate _template;

        /// <summary>
        /// Step length indexed by how many axes an offset moves on: 1 for straight, sqrt(2) for
        /// face-diagonal, sqrt(3) for corner-diagonal.
        /// </summary>
        static float[] _voxelDistances = new float[] { 0, 1.0f, 1.414213f /* sqrt(2) */, 1.73205f /* sqrt(3) */};

        readonly FloatPriorityQueue<Node> _openVoxels = new FloatPriorityQueue<Node>(256);
        /// <summary>
        /// Every node created for this search, keyed by terrain-local position. It is both the
        /// seen/closed lookup and the set that Release returns to the pool.
        /// </summary>
        readonly Dictionary<VectorI3, Node> _touchedVoxels = new Dictionary<VectorI3, Node>(256);
        /// <summary>
        /// Both pools are static, so every PathFinder pops from and pushes to the same stacks.
        /// </summary>
        static Stack<Node> _nodePool = new Stack<Node>(1024);
        static Stack<PathFinder> _finderPool = new Stack<PathFinder>(128);
        int _voxelHeight = 1;

        /// <summary>
        /// The goal node, whose prev chain leads back to Start. It stays null until the search
        /// succeeds.
        /// </summary>
        Node _pathEnd;

        readonly Stopwatch _timer = new Stopwatch();

        PathFinder() { }

        /// <summary>
        /// Reuses a pooled finder when one is available. If TryInit rejects the request, the finder
        /// goes back to the pool and the caller gets null. A non-null result should later be passed
        /// to Release so its nodes are recycled.
        /// </summary>
        public static PathFinder Acquire(TerrainBlock Terrain,
                                         VectorI3 WorldVoxelStart,
                                         VectorI3 WorldVoxelEnd,
                                         PathTemplate Template,
                                         int VoxelHeight,
                                         int pathVoxelLimit)
        {
            var ret = _finderPool.Count > 0 ? _finderPool.Pop() : new PathFinder();

            if (ret.TryInit(Terrain, WorldVoxelStart, WorldVoxelEnd, Template, VoxelHeight, pathVoxelLimit)) {
                return ret;
            }
            _finderPool.Push(ret);
            return null;
        }

        public static void Release(PathFinder finder)
        {
            // Every touched node, open or closed, returns to the shared pool, so no Node from this
            // finder may be used after Release.
            using (var e = finder._touchedVoxels.GetEnumerator()) {
                while (e.MoveNext()) {
                    var node = e.Current.Value;
                    _nodePool.Push(node);
                }
            }
            finder._pathEnd = null;
            finder._touchedVoxels.Clear();
            finder._openVoxels.Clear();
            _finderPool.Push(finder);
        }

        /// <summary>
        ///    Search the terrain voxel structure to compute a path from start to dest,
        ///    or until we exceed a certain ms cap this frame.
        /// </summary>
        public PathFinderState Find(int msCap)
        {
            // A finished finder keeps returning Succeeded or Failed without searching. If msCap is
            // 0 or less, the timer stays off and the search runs to completion in one call.
            if (State != PathFinderState.Searching) {
                return State;
            }

            if (msCap > 0) {
                _timer.Reset();
                _timer.Start();
            }

            VectorI3[] directions = _template.Surrounding;

            Node node = null;
            while (_openVoxels.Count > 0) {
                // Takes the node with the lowest g + 3h and closes it before expanding, so any
                // neighbor step that leads back to it is skipped.
                _openVoxels.PeekMinUnchecked(out node);
                _openVoxels.Dequeue();
                node.State = -1; //CLOSED

                ++_closedCount;
                for (int i = 0; i < directions.Length; ++i) {
                    VectorI3 dp = directions[i];
                    VectorI3 opp = node.position + dp;
                    float difficulty = 0.0f;
                    if (_template.IsValid(this, opp.x, opp.y, opp.z, dp.x, dp.y, dp.z, _voxelHeight, ref difficulty)) {
                        // If we haven't seen this voxel, add it dynamically
                        Node neighbor;
                        // Success is returned as soon as End is first created as a neighbor. Its
                        // cost is never compared, so the result is the first route that reaches
                        // End.
                        if (!_touchedVoxels.TryGetValue(opp, out neighbor)) {
                            neighbor = CreateNode(opp, dp);
                            _touchedVoxels.Add(opp, neighbor);

                            // if it is the target, done
                            if (opp == End) {
                                neighbor.prev = node;
                                _pathEnd = neighbor;
                                return State = PathFinderState.Succeeded;
                            }
                        }

                        if (neighbor.State < 0) {
                            continue; // skip closed
                        }

                        // The step cost is the base length for the number of axes moved, plus the
                        // template's difficulty, plus 1 for a change of direction. Example: with g
                        // = 3, step (1,0,1) after (1,0,0) gives 3 + 1.414 + 0 + 1 = 5.414.
                        var dims = 0;
                        if (dp.x != 0) ++dims;
                        if (dp.y != 0) ++dims;
                        if (dp.z != 0) ++dims;
                        // Mark degrees of freedom, with reported difficulty penalty
                        var difference = node.directionFromParent != dp ? 1 : 0;
                        var g = node.g + _voxelDistances[dims] + difficulty + difference;

                        // Found better path to neighbor
                        if (g < neighbor.g) {
                            neighbor.g = g;
                            // Not computed yet
                            if (neighbor.h == float.MaxValue) {
                                // Guessed cost to target
                                neighbor.h = neighbor.position.GetPathDistance(End);
                            }
                            neighbor.prev = node;
                            neighbor.directionFromParent = dp;

                            //Re-add to adjust priority
                            if (neighbor.State == 0) {
                                // State 0 means the node is not queued yet, so it is enqueued and
                                // keeps the returned value. Otherwise its existing entry is
                                // re-prioritized in place.
                                neighbor.State = _openVoxels.Enqueue(ComputeCost(neighbor), neighbor);
                            }
                            else {
                                _openVoxels.ChangeElementPriorityUnchecked(neighbor.State, ComputeCost(neighbor));
                            }
                        }
                    }
                }

                // Time is checked only after a whole expansion, so one call can overrun msCap by
                // that much. Returning Searching lets the next Find continue from the same open
                // set.
                if (msCap > 0 && _timer.ElapsedMilliseconds >= msCap) {
                    return State = PathFinderState.Searching;
                }

                // The search gives up when the open set holds more than 999 nodes or more than
                // pathVoxelLimit nodes have been closed.
                if (_openVoxels.Count > 999 || _closedCount > _closedCountLimit) {
                    return State = PathFinderState.Failed;
                }
            }
            // The open set emptied without reaching End, so End is unreachable from Start.
            return State = PathFinderState.Failed;
        }

        /// <summary>
        ///    Determine if the terrain pathfinder completed this frame.
        /// </summary>
        public bool IsDone()
        {
            return State != PathFinderState.Searching;
        }

        public bool IsSearching()
        {
            return State == PathFinderState.Searching;
        }

        internal Dictionary<VectorI3, Node>.Enumerator EnumerateTouchedVoxels()
        {
            return _touchedVoxels.GetEnumerator();
        }

        /// <summary>
        ///    If found, return the terrain pathfinder as a list of voxels
        /// </summary>
        public void GetPath(List<VectorI3> outPath)
        {
            // Appends to whatever outPath already holds, then reverses only the appended range so
            // the path runs from Start to End. Positions are terrain-local. Nothing is added
            // unless State is Succeeded.
            if (State == PathFinderState.Succeeded) {
                int oldCount = outPath.Count;
                for (Node n = _pathEnd; n != null; n = n.prev) {
                    outPath.Add(n.position);
                }
                outPath.Reverse(oldCount, outPath.Count - oldCount);
            }
        }

        public void GetWorldSpacePath(List<Vector3> outPath)
        {
            if (State == PathFinderState.Succeeded) {
                VectorI3 o = Terrain.WorldVoxel;
                float scale = Terrain.Information.Scale;
                int oldCount = outPath.Count;
                for (Node n = _pathEnd; n != null; n = n.prev) {
                    // Converts to world space as (local + Terrain.WorldVoxel) * scale. Example:
                    // local (2,5,3), WorldVoxel (16,0,32) and scale 0.5 give (9, 2.5, 17.5).
                    Vector3 p = (n.position + o) * scale;
                    // Also draws a black marker at each point and a white link to the previous
                    // node, each lasting 200 seconds.
                    UnityEngine.Debug.DrawLine(p, p + Vector3.up * 3, Color.black, 200);
                    outPath.Add(p);
                    if (n.prev != null) {
                        Vector3 np = (n.prev.position + Terrain.WorldVoxel) * Terrain.Information.Scale;
                        UnityEngine.Debug.DrawLine(p, np, Color.white, 200);
                    }
                }
                outPath.Reverse(oldCount, outPath.Count - oldCount);
            }
        }

        bool TryInit(TerrainBlock Terrain,
                     VectorI3 WorldVoxelStart,
                     VectorI3 WorldVoxelEnd,
                     PathTemplate Template,
                     int VoxelHeight,
                     int pathVoxelLimit)
        {
            // Set first so that every early return below leaves the finder Failed.
            State = PathFinderState.Failed;

            if (Terrain == null) {
                return false;
            }

            this.Terrain  = Terrain;
            // The column height passed to every IsValid call, clamped to at least 1.
            _voxelHeight = VoxelHeight < 1 ? 1 : VoxelHeight;

            //convert world voxel to terrain local voxels
            Start = WorldVoxelStart - Terrain.WorldVoxel;
            End   = WorldVoxelEnd   - Terrain.WorldVoxel;

            _closedCountLimit = pathVoxelLimit;

            // Start and End must already be terrain-local here, because Template.Init reads them
            // and may move them.
            _template = Template;
            if (!Template.Init(this)) {
                return false;
            }
            float difficulty = 0.0f;
            // End is tested with a zero step direction. A rejected End fails the request before
            // any node is created.
            if (!Template.IsValid(this, End.x, End.y, End.z, 0, 0, 0, _voxelHeight, ref difficulty)) {
                return false;
            }

            //Start Voxel
            var start = CreateNode(Start, new VectorI3());
            _touchedVoxels[start.position] = start;

            //Edge Case: Start = End
            if (End == Start) {
                // When Start equals End, the request succeeds at once with a one-node path and an
                // empty open set.
                _pathEnd = start;
                State = PathFinderState.Succeeded;
                return true;
            }
            _pathEnd = null;

            //First Computed Node
            start.g = 0;
            // The start node's heuristic uses GetDistance, while neighbors use GetPathDistance.
            start.h = start.position.GetDistance(End);

            start.State = _openVoxels.Enqueue(ComputeCost(start), start);

            _closedCount = 0;

            State = PathFinderState.Searching;
            return true;
        }

        static Node CreateNode(VectorI3 Position, VectorI3 DirectionFromParent)
        {
            // Pooled nodes keep old values, so every field is reset. A g or h of float.MaxValue
            // means the node is unreached and its heuristic has not been computed.
            var node = _nodePool.Count > 0 ? _nodePool.Pop() : new Node();


            node.position = Position;
            node.directionFromParent = DirectionFromParent;
            node.g = float.MaxValue;
            node.h = float.MaxValue;
            node.State = 0;
            node.prev  = null;
            return node;
        }

        static float ComputeCost(Node node)
        {
            // h is weighted three times, which favors nodes near End over cheaper ones, so the
            // path found need not have the lowest total cost.
            return node.g + (node.h * 3);
        }
    }
}
