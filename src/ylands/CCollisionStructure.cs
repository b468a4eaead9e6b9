/*
 * Tracks which fine collision cells inside each terrain block are occupied by placed
 * building-material entities, keeping one sparse octree per block in a dictionary keyed by block
 * coordinates. The world's entity events drive SetBuildingMaterial, which turns an entity's
 * position, rotation and collision grid into cell coordinates and adds or removes each occupied
 * cell through Set. Cells are 0.375 world units on a side and a block holds 256 per axis; cell
 * coordinates that run past a block are wrapped into the neighbouring block. Queries test one cell
 * or an aligned 2x2x2 group of cells, and each tree counts entities per cell so overlapping
 * entities add and remove independently.
 */
using TerrainEngine;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    public sealed class CCollisionStructure
    {
        /// <summary>
        /// Subscribes OnSpawn and OnDespawn to the world's entity events, so each later assignment
        /// or removal of an entity game object is routed here; the rotation table is filled before
        /// any such event can reach SetBuildingMaterial.
        /// </summary>
        public CCollisionStructure(WorldData world, FluidProcessor fluidProcessor)
        {
            m_data = new Dictionary<VectorI3, BlockCollisionTree>();

            TerrainEngine.TerrainInformation terrainInformation = world.TerrainInfo;
            m_TerrainInformation = terrainInformation;
            m_FluidProcessor = fluidProcessor;

            world.OnEntityGoAssigned += OnSpawn;
            world.OnEntityGoRemoved += OnDespawn;

            InitBaseRotation();
        }

        /// <summary>
        /// Looked up from the engine's user data on every access rather than held in a static
        /// field.
        /// </summary>
        public static CCollisionStructure Instance { get { return g.World.Engine.GetUserData<CCollisionStructure>(); } }

        /// <summary>
        /// Splits a world position into the block containing it, returned through blockPos, and the
        /// cell inside that block, measured from the block's world origin.
        /// </summary>
        public VectorI3 GetSubvoxelFromWorldPos(Vector3 worldPos, out VectorI3 blockPos)
        {
            blockPos = m_TerrainInformation.GetBlockFromWorldPosition(worldPos);
            return GetSubvoxel(worldPos - m_TerrainInformation.GetBlockWorldPosition(blockPos));
        }

        VectorI3 GetSubvoxel(Vector3 blockPos)
        {
            // PRECISION_DELTA is added before dividing so a position a hair below a cell boundary
            // through float error still lands in the intended cell: a local x of 0.7499 gives
            // 0.7599 / 0.375 = 2.03, cell 2, where plain division gives 1.9997 and truncates to
            // cell 1. The int cast truncates toward zero.
            return new VectorI3((int)((blockPos.x + PRECISION_DELTA) / m_gridSize), (int)((blockPos.y + PRECISION_DELTA) / m_gridSize), (int)((blockPos.z + PRECISION_DELTA) / m_gridSize));
        }


        /// <summary>
        /// Marks (full true) or unmarks (full false) every cell covered by the entity's collision
        /// grid. The origin cell comes from the entity position relative to its block, the grid
        /// shape from the prototype, and each grid cell is offset from that origin according to
        /// which of the 24 base rotations the given rotation matches.
        /// </summary>
        public void SetBuildingMaterial(Entity entity, Quaternion rotation, bool full)
        {
            Vector3 blockWorldPos = Vector3.zero;
            bool inBlock;
            // A resident terrain block object supplies the block position directly; otherwise it
            // is derived from the block index, and inBlock records which case applied for the
            // fluid step at the end.
            if (entity.ResidentTerrainBlock != null)
            {
                blockWorldPos = entity.ResidentTerrainBlock.WorldPosition;
                inBlock = true;
            }
            else
            {
                blockWorldPos = entity.World.TerrainInfo.GetBlockWorldPosition(entity.ResidentBlockIndex);
                inBlock = false;
            }

            

            VectorI3 subVoxel = GetSubvoxel(entity.Position - blockWorldPos);

            EntityPrototype entityPros = entity.Prototype;

            VectorI3 size = entityPros.GridDimensions;
            var rotationIdx = GetRotationMode(rotation);
            // A rotation that matches none of the 24 base orientations leaves the structure
            // untouched, both when adding and when removing, so such an entity contributes no
            // cells.
            if (rotationIdx < 0)
            {
                return;
            }
            for (int sx = 0; sx < size.x; ++sx)
            {
                for (int sy = 0; sy < size.y; ++sy)
                {
                    for (int sz = 0; sz < size.z; ++sz)
                    {
                        // GridCollisions is a flat array read with x and z reversed: for a 2x1x3
                        // grid, cell (0,0,0) reads index (2-0-1) + 0 + (3-0-1)*2*1 = 5.
                        int compId = (size.x - sx - 1) + sy * size.x + (size.z - sz - 1) * size.x * size.y;
                        if (entityPros.GridCollisions[compId])
                        {
                            // Set is called without safe, so offsets that leave the entity's block
                            // (below 0 or at 256 and above) are wrapped into the neighbouring
                            // block by GetAroundBlock.
                            Set(entity.ResidentBlockIndex, subVoxel + GetSubvoxel(rotationIdx, sx, sy, sz), full);
                        }
                    }
                }
            }

            // Only removals inside a resident block flag the fluid processor's block at the
            // entity's voxel as dirty; additions never do.
            if (!full && inBlock)
            {
                m_FluidProcessor.SetFluidBlockDirty(entity.ResidentBlockIndex, entity.ResidentBlockVoxel);
            }
        }
        /// <summary>
        /// Only building-material entities with no storage and no door module add cells when their
        /// game object is assigned; the entity's stored orientation picks the rotation mode.
        /// </summary>
        public void OnSpawn(Entity entity)
        {
            if (entity.Storage == null && entity.Prototype.Class.Contains(KnownTags.BuildingMaterials) && entity.GetModule<DoorModule>() == null)
            {
                SetBuildingMaterial(entity, entity.Orientation, true);
            }
        }

        public void OnDespawn(Entity entity)
        {
            // While g.IsCleaningUp is set nothing is removed, so tree contents stay as they are.
            if (g.IsCleaningUp)
                return;

            if (entity.Storage == null && entity.Prototype.Class.Contains(KnownTags.BuildingMaterials))
            {
                SetBuildingMaterial(entity, entity.Orientation, false);
            }
        }

        public bool IsColliding(Bounds bounds)
        {
            Debug.LogError("ERR1546 is not tested yet");

            VectorI3 size = new VectorI3(Mathf.RoundToInt(bounds.size.x / m_gridSize), Mathf.RoundToInt(bounds.size.y / m_gridSize), Mathf.RoundToInt(bounds.size.z / m_gridSize));


            Vector3 blockPos = bounds.min + Vector3.one * m_gridSize / 2f;
            VectorI3 blockCoords;
            VectorI3 subvoxel = GetSubvoxelFromWorldPos(blockPos, out blockCoords);

            for (int sx = 0; sx < size.x; ++sx)
            {
                for (int sy = 0; sy < size.y; ++sy)
                {
                    for (int sz = 0; sz < size.z; ++sz)
                    {
                        if (IsFullSubvoxel(blockCoords, subvoxel.x + sx, subvoxel.y + sy, subvoxel.z + sz))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Block and cell both come from the same world-position lookup, and safe is passed so no
        /// neighbour wrapping is applied to them.
        /// </summary>
        public bool IsFullSubvoxel(Vector3 worldPosition)
        {
            VectorI3 blockCoords;
            VectorI3 subvoxel = GetSubvoxelFromWorldPos(worldPosition, out blockCoords);
            return IsFullSubvoxel(blockCoords, subvoxel.x, subvoxel.y, subvoxel.z, true);
        }

        /// <summary>
        /// Without safe, out-of-range cell coordinates are first moved into the proper neighbouring
        /// block by the terrain information's GetAroundBlockFromSubvoxels. A block with no tree has
        /// no occupied cells and gives false; otherwise level 1 asks the tree about exactly one
        /// cell.
        /// </summary>
        public bool IsFullSubvoxel(VectorI3 block, int subVoxelX, int subVoxelY, int subVoxelZ, bool safe = false)
        {
            if (!safe)
            {
                block = m_TerrainInformation.GetAroundBlockFromSubvoxels(block, ref subVoxelX, ref subVoxelY, ref subVoxelZ);
            }

            BlockCollisionTree blockTree;
            if (!m_data.TryGetValue(block, out blockTree))
            {
                return false;
            }
            return blockTree.IsMixedOrFull(new VectorI3(subVoxelX, subVoxelY, subVoxelZ), 1);
        }



        /// <summary>
        /// Uses the terrain's own voxel lookup for the position and passes safe, so the voxel is
        /// taken as already inside its block.
        /// </summary>
        public bool IsFullVoxel(Vector3 worldPosition)
        {
            VectorI3 blockCoords = m_TerrainInformation.GetBlockFromWorldPosition(worldPosition);
            VectorI3 voxel = m_TerrainInformation.GetVoxelFromWorldPosition(worldPosition);
            return IsFullVoxel(blockCoords, voxel, true);
        }

        public bool IsFullVoxel(VectorI3 block, int voxelX, int voxelY, int voxelZ, bool safe = false)
        {
            return IsFullVoxel(block, new VectorI3(voxelX, voxelY, voxelZ), safe);
        }
        /// <summary>
        /// Same pattern as the cell query: wrap into the proper block unless safe, treat a block
        /// without a tree as empty, then test the voxel in that block's tree.
        /// </summary>
        public bool IsFullVoxel(VectorI3 block, VectorI3 voxel, bool safe = false)
        {
            if (!safe)
            {
                block = m_TerrainInformation.GetAroundBlock(block, ref voxel);
            }
            BlockCollisionTree blockTree;
            if (!m_data.TryGetValue(block, out blockTree))
            {
                return false;
            }
            return IsFullVoxel(blockTree, voxel);
        }

        /// <summary>
        /// Returns null when the block has no tree; the coordinates are used as given, with no
        /// wrapping.
        /// </summary>
        public BlockCollisionTree GetBlockCollisionInfo(VectorI3 safeBlockCoordinates)
        {
            BlockCollisionTree blockTree;
            m_data.TryGetValue(safeBlockCoordinates, out blockTree);
            return blockTree;
        }

        /// <summary>
        /// A voxel covers 2x2x2 cells, so voxel (3,0,5) starts at cell (6,0,10); the tree is asked
        /// at level 2 whether that cube holds any occupied cell, not whether all eight are filled.
        /// </summary>
        public static bool IsFullVoxel(BlockCollisionTree node, VectorI3 voxel)
        {
            return node.IsMixedOrFull(voxel * 2, 2);
        }

        /// <summary>
        /// Trees are created lazily on the first add for a block, and a removal from a block with
        /// no tree does nothing. Set itself does not drop an emptied tree from m_data.
        /// </summary>
        public void Set(VectorI3 block, VectorI3 subVoxel, bool full, bool safe = false)
        {
            if (!safe)
            {
                // Wraps coordinates outside 0..255 into the neighbouring block so the tree
                // receives an in-range cell.
                GetAroundBlock(ref block, ref subVoxel);
            }

            BlockCollisionTree blockTree;
            bool exists = m_data.TryGetValue(block, out blockTree);


            if (!exists)
            {
                if (!full)
                {
                    return;
                }
                blockTree = new BlockCollisionTree();
                m_data[block] = blockTree;
            }
            if (full)
            {
                blockTree.Add(subVoxel);
            }
            else
            {
                blockTree.Remove(subVoxel);
            }
        }

        /// <summary>
        /// Draws each block's tree, offset by that block's world position.
        /// </summary>
        public void OnDrawGizmos()
        {
            foreach (var kv in m_data)
            {
                Vector3 blockPos = g.World.TerrainInfo.GetBlockWorldPosition(kv.Key);
                kv.Value.OnDrawGizmos(blockPos);
            }
        }  
        private void OnBlockTornDown(TerrainEngine.TerrainBlock block)
        {
            m_data.Remove(block.Coordinates);
        }



        /// <summary>
        /// Returns row * 4 + column of the first table entry equal to the rotation under Unity's
        /// quaternion equality, which tolerates small floating error; Euler (90, 180, 0) sits at
        /// [1, 2] and gives 6. Any other rotation gives -1. The result selects the case in the
        /// static GetSubvoxel.
        /// </summary>
        public int GetRotationMode(Quaternion rotation)
        {
            for (int x = 0; x < m_BaseRotations.GetLength(0); x++)
            {
                for (int y = 0; y < m_BaseRotations.GetLength(1); y++)
                {
                    if (rotation == m_BaseRotations[x, y])
                    {
                        return y + x * m_BaseRotations.GetLength(1);
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Fills 6 rows of base tilts, each with yaws of 0, 90, 180 and 270 degrees, giving 24
        /// axis-aligned orientations; their order must stay in step with the cases of the rotation
        /// switch.
        /// </summary>
        void InitBaseRotation()
        {
            if (m_BaseRotations == null)
            {
                m_BaseRotations = new Quaternion[6, 4];
                m_BaseRotations[0, 0] = Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f));
                m_BaseRotations[0, 1] = Quaternion.Euler(new Vector3(0.0f, 90.0f, 0.0f));
                m_BaseRotations[0, 2] = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
                m_BaseRotations[0, 3] = Quaternion.Euler(new Vector3(0.0f, 270.0f, 0.0f));
                m_BaseRotations[1, 0] = Quaternion.Euler(new Vector3(90.0f, 0.0f, 0.0f));
                m_BaseRotations[1, 1] = Quaternion.Euler(new Vector3(90.0f, 90.0f, 0.0f));
                m_BaseRotations[1, 2] = Quaternion.Euler(new Vector3(90.0f, 180.0f, 0.0f));
                m_BaseRotations[1, 3] = Quaternion.Euler(new Vector3(90.0f, 270.0f, 0.0f));
                m_BaseRotations[2, 0] = Quaternion.Euler(new Vector3(0.0f, 0.0f, 270.0f));
                m_BaseRotations[2, 1] = Quaternion.Euler(new Vector3(0.0f, 90.0f, 270.0f));
                m_BaseRotations[2, 2] = Quaternion.Euler(new Vector3(0.0f, 180.0f, 270.0f));
                m_BaseRotations[2, 3] = Quaternion.Euler(new Vector3(0.0f, 270.0f, 270.0f));
                m_BaseRotations[3, 0] = Quaternion.Euler(new Vector3(0.0f, 0.0f, 90.0f));
                m_BaseRotations[3, 1] = Quaternion.Euler(new Vector3(0.0f, 90.0f, 90.0f));
                m_BaseRotations[3, 2] = Quaternion.Euler(new Vector3(0.0f, 180.0f, 90.0f));
                m_BaseRotations[3, 3] = Quaternion.Euler(new Vector3(0.0f, 270.0f, 90.0f));
                m_BaseRotations[4, 0] = Quaternion.Euler(new Vector3(270.0f, 0.0f, 0.0f));
                m_BaseRotations[4, 1] = Quaternion.Euler(new Vector3(270.0f, 90.0f, 0.0f));
                m_BaseRotations[4, 2] = Quaternion.Euler(new Vector3(270.0f, 180.0f, 0.0f));
                m_BaseRotations[4, 3] = Quaternion.Euler(new Vector3(270.0f, 270.0f, 0.0f));
                m_BaseRotations[5, 0] = Quaternion.Euler(new Vector3(0.0f, 0.0f, 180.0f));
                m_BaseRotations[5, 1] = Quaternion.Euler(new Vector3(0.0f, 90.0f, 180.0f));
                m_BaseRotations[5, 2] = Quaternion.Euler(new Vector3(0.0f, 180.0f, 180.0f));
                m_BaseRotations[5, 3] = Quaternion.Euler(new Vector3(0.0f, 270.0f, 180.0f));
            }
        }

        /// <summary>
        /// Moves out-of-range cell coordinates into the neighbouring block one 256-cell step at a
        /// time per axis: a cell x of -3 becomes block.x - 1 with x 253, and x 300 becomes block.x
        /// + 1 with x 44. The literal 256 matches the per-block cell count.
        /// </summary>
        static void GetAroundBlock(ref VectorI3 block, ref VectorI3 subVoxel)
        {
            while (subVoxel.x < 0)
            {
                --block.x;
                subVoxel.x += 256;
            }

            while (subVoxel.y < 0)
            {
                --block.y;
                subVoxel.y += 256;
            }

            while (subVoxel.z < 0)
            {
                --block.z;
                subVoxel.z += 256;
            }

            while (subVoxel.x >= 256)
            {
                ++block.x;
                subVoxel.x -= 256;
            }

            while (subVoxel.y >= 256)
            {
                ++block.y;
                subVoxel.y -= 256;
            }

            while (subVoxel.z >= 256)
            {
                ++block.z;
                subVoxel.z -= 256;
            }

        }

        /// <summary>
        /// Maps an entity's grid cell to its offset from the entity's origin cell for one of the 24
        /// rotation modes. Terms written -n - 1 make the grid extend toward negative coordinates,
        /// so on that axis it fills cells -1, -2 and so on next to the origin rather than starting
        /// on it; for mode 0, Euler (0,0,0), grid cell (0,0,0) maps to offset (-1, 0, -1). A mode
        /// outside 0..23 leaves the cell unchanged.
        /// </summary>
        static VectorI3 GetSubvoxel(int rotMode, int x, int y, int z)
        {
            int returnX = x;
            int returnY = y;
            int returnZ = z;
            switch (rotMode)
            {
                case 0: returnX = -x - 1; returnY = y; returnZ = -z - 1; break;
                case 1: returnX = -z - 1; returnY = y; returnZ = x; break;
                case 2: returnX = x; returnY = y; returnZ = z; break;
                case 3: returnX = z; returnY = y; returnZ = -x - 1; break;
                case 4: returnX = -x - 1; returnY = z; returnZ = y; break;
                case 5: returnX = y; returnY = z; returnZ = x; break;
                case 6: returnX = x; returnY = z; returnZ = -y - 1; break;
                case 7: returnX = -y - 1; returnY = z; returnZ = -x - 1; break;
                case 8: returnX = y; returnY = x; returnZ = -z - 1; break;
                case 9: returnX = -z - 1; returnY = x; returnZ = -y - 1; break;
                case 10: returnX = -y - 1; returnY = x; returnZ = z; break;
                case 11: returnX = z; returnY = x; returnZ = y; break;
                case 12: returnX = -y - 1; returnY = -x - 1; returnZ = -z - 1; break;
                case 13: returnX = -z - 1; returnY = -x - 1; returnZ = y; break;
                case 14: returnX = y; returnY = -x - 1; returnZ = z; break;
                case 15: returnX = z; returnY = -x - 1; returnZ = -y - 1; break;
                case 16: returnX = -x - 1; returnY = -z - 1; returnZ = -y - 1; break;
                case 17: returnX = -y - 1; returnY = -z - 1; returnZ = x; break;
                case 18: returnX = x; returnY = -z - 1; returnZ = y; break;
                case 19: returnX = y; returnY = -z - 1; returnZ = -x - 1; break;
                case 20: returnX = x; returnY = -y - 1; returnZ = -z - 1; break;
                case 21: returnX = -z - 1; returnY = -y - 1; returnZ = -x - 1; break;
                case 22: returnX = -x - 1; returnY = -y - 1; returnZ = z; break;
                case 23: returnX = z; returnY = -y - 1; returnZ = x; break;
            }

            return new VectorI3(returnX, returnY, returnZ);
        }

        /// <summary>
        /// One tree per block that has had a cell added through Set, keyed by block coordinates.
        /// </summary>
        Dictionary<VectorI3, BlockCollisionTree> m_data;
        /// <summary>
        /// Edge length of one cell in world units; 256 cells per axis cover 96 units from the block
        /// origin.
        /// </summary>
        const float m_gridSize = 0.375f;
        const int m_parentOctreeSize = 256;//we double sub voxels resolution from voxel resolution

        // per block octrees
        const int m_subVoxelCountX = 256;
        const int m_subVoxelCountY = 256;
        const int m_subVoxelCountZ = 256;

        const float PRECISION_DELTA = 0.01f;

        /// <summary>
        /// Filled by InitBaseRotation and indexed [tilt, yaw].
        /// </summary>
        Quaternion[,] m_BaseRotations;
        TerrainEngine.TerrainInformation m_TerrainInformation;

        FluidProcessor m_FluidProcessor;

        /// <summary>
        /// Sparse octree over a 256x256x256 grid of cells for one block. Nodes live in one growable
        /// array, and a node with children points to an 8-entry segment in a second growable int
        /// array; index 0 is the root, so 0 in a segment means no child. Leaves (size 1) count the
        /// entities in their cell, and each inner node keeps one bit per octant for presence and
        /// one for being completely full, which lets queries stop early.
        /// </summary>
        public class BlockCollisionTree
        {
            /// <summary>
            /// All eight octant bits set, 255.
            /// </summary>
            const byte kAllChildrenMask = (byte)((1u << 8) - 1);
            public BlockCollisionTree()
            {
                // The root takes node index 0 and child segment 0 up front and is the only node
                // that starts with a segment; every other inner node gets one when Add first
                // descends through it.
                _nodes[_nextFreeNode++].ChildTableOffsetPlusOne = AllocateChildTable() + 1;
            }

            void TestNodeIntegrity(int nodeIndex)
            {
                Node node = _nodes[nodeIndex];
                bool cti = node.ChildTableOffsetPlusOne == 0;
                bool nil = node.PresentChildrenMask == 0;
                if (cti != nil)
                {
                    Debug.LogError("mm");
                    return;
                }


                if (cti)
                {
                    if (node.FullChildrenMask != 0)
                    {
                        Debug.LogError("mm2");
                    }
                    return;
                }

                for (int childID = 0; childID < 8; ++childID)
                {
                    int otherNodeIndex = _childTables[node.ChildTableOffsetPlusOne - 1 + childID];

                    bool J = (node.PresentChildrenMask & (1 << childID)) != 0;
                    bool K = otherNodeIndex != 0;
                    if (J != K)
                    {
                        Debug.LogError("mm3");
                        return;
                    }

                    if (!J)
                    {
                        if ((node.FullChildrenMask & (1 << childID)) != 0)
                        {
                            Debug.LogError("mm4");
                            return;
                        }
                    }
                }
            }




            /// <summary>
            /// Descends from the root, creating missing nodes and segments, until it reaches the
            /// size-1 leaf for the cell, then increments that leaf's count. Only the first entity
            /// in a cell changes the tree; later ones just raise the count and return. Each parent
            /// and octant passed is recorded in _path for the walk back up.
            /// </summary>
            public void Add(VectorI3 cell)
            {
                int currentNodeIndex=0;
                
                //init center with the size we need
                int remainingSize = m_parentOctreeSize;
                VectorI3 center = new VectorI3(m_parentOctreeSize / 2);

                //for every child id level we need to keep track of what we did 
                int pathIndex = -1;

                while (true)
                {
                    // 1x1x1 bloc
                    if (remainingSize == 1)
                    {
                        int entityCount = ++_nodes[currentNodeIndex].EntityCount;
                        if (entityCount != 1)
                        {
                            //we already had the entities here so we ignore the operation
                            return;
                        }
                        break;
                    }

                    //decide on the child index
                    int childId = GetChildId(center, cell);

                    pathIndex++;
                    _path[pathIndex].ParentNodeIndex = currentNodeIndex;
                    _path[pathIndex].IndexInParent = childId;

                    //get next level bloc size and center
                    remainingSize >>= 1;
                    // Halves the size and moves the center a quarter of the old size toward the
                    // chosen octant: from the root center (128,128,128), cell (200,10,130) picks
                    // child 5 and the center becomes (192,64,192). When the size drops to 1 the
                    // offset is zero, since 1 / 2 is 0 in integer math.
                    center += _childCenterOffsetTable[childId] * (remainingSize / 2);

                    var childSegmentStart = _nodes[currentNodeIndex].ChildTableOffsetPlusOne - 1;// we store +1 so we can know when the child table isnt loaded

                    if (childSegmentStart < 0)//we do not have any children table so we must alocate one
                    {
                        childSegmentStart = AllocateChildTable();
                        _nodes[currentNodeIndex].ChildTableOffsetPlusOne = childSegmentStart+1;
                    }


                    // The segment is read through the field after any allocation, because
                    // AllocateChildTable can replace _childTables with a larger array.
                    int newChildNodeIndex = _childTables[childSegmentStart+childId];

                    if (newChildNodeIndex == 0)//child does not exist so we need to create node
                    {
                        newChildNodeIndex = AllocateNode();

                        _childTables[childSegmentStart + childId] = newChildNodeIndex;
                        // Node is a struct, so flags are written through the array element;
                        // changing a local copy would not update the tree.
                        _nodes[currentNodeIndex].PresentChildrenMask |= (byte)(1 << childId);
                    }

                    currentNodeIndex = newChildNodeIndex;
                }


                // Walks back up from the leaf, setting the child's bit in each parent's full mask,
                // and stops as soon as a parent's all-eight-full state does not change, since
                // nothing above it changes either. Filling the eighth cell of a 2x2x2 group makes
                // that node full, so its bit is set one level higher too.
                for (; pathIndex >= 0; --pathIndex)
                {
                    var path = _path[pathIndex];
                    bool wasFull = _nodes[path.ParentNodeIndex].FullChildrenMask == kAllChildrenMask;
                    _nodes[path.ParentNodeIndex].FullChildrenMask |= (byte)(1 << path.IndexInParent);
                    bool isFull = _nodes[path.ParentNodeIndex].FullChildrenMask == kAllChildrenMask;
                    if (wasFull == isFull)
                    {
                        break;
                    }
                    currentNodeIndex = path.ParentNodeIndex;
                }
            }
            /// <summary>
            /// Reverses Add for one cell: descends along present children, logging and returning if
            /// a missing child or a zero leaf count shows the cell was not added. The leaf count
            /// drops by one, and the tree is changed only when it reaches zero.
            /// </summary>
            public void Remove(VectorI3 cell)
            {
                int nodeIndex = 0;

                int size = m_parentOctreeSize;
                VectorI3 center = new VectorI3(m_parentOctreeSize / 2);

                //for every child id level we need to keep track of what we did 
                int level = -1;

                while (true)
                {
                    // 1x1x1 bloc
                    if (size == 1)
                    {

                        if (_nodes[nodeIndex].EntityCount == 0)
                        {
                            Debug.LogError("mismatched remove");
                            return;
                        }

                        int entityCount = --_nodes[nodeIndex].EntityCount;
                        if (entityCount != 0)
                        {
                            //we still have an entity here so we ignore the the operation
                            return;
                        }
                        break;
                    }

                    //decide on the child index
                    int childId = GetChildId(center, cell);
                    if ((_nodes[nodeIndex].PresentChildrenMask & (1 << childId)) == 0)
                    {
                        Debug.LogError("mismatched remove");
                        return;
                    }


                    level++;
                    _path[level].ParentNodeIndex = nodeIndex;
                    _path[level].IndexInParent = childId;
                    //get next level bloc size and center
                    size >>= 1;
                    center += _childCenterOffsetTable[childId] * (size / 2);

                    nodeIndex = _childTables[_nodes[nodeIndex].ChildTableOffsetPlusOne-1 + childId];
                }

                // Frees the emptied node, unlinks it from its parent, and keeps freeing parents
                // that lose their last child. When a parent still has other children its full bit
                // for the child is cleared; if that ends the parent's all-full state, --level
                // before break moves to the grandparent's entry, because break skips the loop's
                // own decrement. Both loops stop above path entry 0, so the root's segment and
                // masks are not changed here.
                for (; level > 0; --level)
                {
                    FreeNode(nodeIndex);

                    {
                        Path path = _path[level];
                        // Every bit set except the child's, used to clear both its presence bit
                        // and its full bit.
                        byte invertBit = (byte)~(1ul << path.IndexInParent);

                        _nodes[path.ParentNodeIndex].PresentChildrenMask &= invertBit;

                        _childTables[_nodes[path.ParentNodeIndex].ChildTableOffsetPlusOne-1 + path.IndexInParent] = 0;

                        //we still have siblings so we ignore the the operation
                        if (_nodes[path.ParentNodeIndex].PresentChildrenMask != 0)
                        {
                            bool wasFull = _nodes[path.ParentNodeIndex].FullChildrenMask == kAllChildrenMask;
                            _nodes[path.ParentNodeIndex].FullChildrenMask &= invertBit;
                            bool isFull = _nodes[path.ParentNodeIndex].FullChildrenMask == kAllChildrenMask;
                            if (wasFull == isFull)
                            {
                                return;
                            }
                            --level;
                            break;
                        }

                        nodeIndex = path.ParentNodeIndex;
                    }
                }

                // Clears the child's full bit in each further ancestor for as long as that
                // ancestor's all-full state keeps changing.
                for (; level > 0; --level)
                {
                    Path path = _path[level];
                    bool wasFull = _nodes[path.ParentNodeIndex].FullChildrenMask == kAllChildrenMask;
                    _nodes[path.ParentNodeIndex].FullChildrenMask &= ((byte)~(1ul << path.IndexInParent));
                    bool isFull = _nodes[path.ParentNodeIndex].FullChildrenMask == kAllChildrenMask;
                    if (wasFull == isFull)
                    {
                        break;
                    }
                }
            }


            /// <summary>
            /// Answers whether the node of size level containing the cell exists or lies in a fully
            /// filled part: level 1 asks about one cell, level 2 about an aligned 2x2x2 group. For
            /// these levels, reaching a node of that size means something below it is occupied; a
            /// node with no segment or a missing child gives false, and an all-full node gives true
            /// at once without descending.
            /// </summary>
            public bool IsMixedOrFull(VectorI3 cell, int level)
            {
                int nodeIndex = 0;

                int size = m_parentOctreeSize;
                VectorI3 center = new VectorI3(m_parentOctreeSize / 2);


                while (true)
                {
                    Node node = _nodes[nodeIndex];

                    if (level == size)
                    {
                        return true;
                    }

                    if (node.ChildTableOffsetPlusOne == 0)
                    {
                        return false;
                    }

                    if (node.FullChildrenMask == kAllChildrenMask)
                    {
                        return true;
                    }

                    int childId = GetChildId(center, cell);

                    nodeIndex = _childTables[_nodes[nodeIndex].ChildTableOffsetPlusOne-1 + childId];
                    if (nodeIndex == 0)
                    {
                        return false;
                    }

                    size >>= 1;
                    center += _childCenterOffsetTable[childId] * (size / 2);
                }
            }



            /// <summary>
            /// Draws the whole tree from the root, based at cell (0,0,0) with size 256.
            /// </summary>
            public void OnDrawGizmos(Vector3 positionOffset)
            {
                OnDrawGizmosNode(positionOffset, 0, new VectorI3(0), m_parentOctreeSize);
            }

            /// <summary>
            /// Draws one red wire cube for each leaf or fully filled node and stops there; other
            /// nodes recurse into their present children. A child's base is the parent's base plus
            /// (1 + offset) * half / 2 per axis, which is 0 or half: in a size-256 node, child 7
            /// starts at (128,128,128). Cube center and size are scaled by the cell size and
            /// shifted by the block offset.
            /// </summary>
            void OnDrawGizmosNode(Vector3 offset, int nodeIndex, VectorI3 nodebase, int levelSize)
            {

                Node node = _nodes[nodeIndex];

                if ((node.FullChildrenMask == kAllChildrenMask) | (levelSize == 1))
                {
                    Vector3 center = offset + (nodebase + Vector3.one * (levelSize * 0.5f)) * m_gridSize;
                    Vector3 size = (Vector3.one * levelSize) * m_gridSize;
                    Gizmos.color = Color.red;
                    Gizmos.DrawWireCube(center, size);
                    return;
                }

                int levelHalfSize = levelSize >> 1;
                for (int childId = 0; childId < 8; ++childId)
                {
                    if ((node.PresentChildrenMask & 1ul << childId) != 0)
                    {
                        VectorI3 childBasePos = VectorI3.one + _childCenterOffsetTable[childId];
                        childBasePos = childBasePos * levelHalfSize;
                        childBasePos.x /= 2;
                        childBasePos.y /= 2;
                        childBasePos.z /= 2;
                        childBasePos = childBasePos + nodebase;
                        int newChildIndex = _childTables[node.ChildTableOffsetPlusOne-1 + childId];
                        OnDrawGizmosNode(offset, newChildIndex, childBasePos, levelHalfSize);
                    }
                }
            }

            /// <summary>
            /// Octant index from three bits: bit 0 set when x is at or past the center, bit 1 for
            /// y, bit 2 for z; the order matches _childCenterOffsetTable.
            /// </summary>
            private static int GetChildId(VectorI3 nodeCenter, VectorI3 cell)
            {
                return (cell.x < nodeCenter.x ? 0 : 1) |
                       (cell.y < nodeCenter.y ? 0 : 2) |
                       (cell.z < nodeCenter.z ? 0 : 4);
            }

            static int GetIndexInParentsChildren(int nodeIndex)
            {
                return (nodeIndex - 1) % 8;
            }

            /// <summary>
            /// Returns the start of a zeroed 8-entry segment. A freed segment is reused first: its
            /// first entry holds the next free segment, which becomes the new head before the
            /// entries are cleared. Otherwise the next unused slot is taken, doubling the array
            /// (512 ints, then 1024, and so on) and copying the used part when fewer than 9 entries
            /// remain past it.
            /// </summary>
            int AllocateChildTable()
            {
                int nodeIndex = 0;
                if (_freeChildSegmentListHead >= 0)//try to get one from the free list
                {
                    nodeIndex = _freeChildSegmentListHead;
                    _freeChildSegmentListHead = _childTables[nodeIndex];

                    //clear the memory
                    for (int i = 0; i < 8; ++i)
                    {
                        _childTables[nodeIndex+i] = 0;
                    }
                }
                else
                {
                    if (_nextFreeChildSegment+8 >= _childTables.Length)
                    {
                        //reserve more memory for inthe children array because we used everything  
                        int[] newChildrenTables = new int[_childTables.Length*2];

                        //copy existing data
                        Array.Copy(_childTables, newChildrenTables , _nextFreeChildSegment);

                        _childTables = newChildrenTables;                        
                    }

                    nodeIndex = _nextFreeChildSegment;
                    _nextFreeChildSegment += 8;
                }

                return nodeIndex;
            }

            /// <summary>
            /// Returns the index of a zeroed node. A freed node is reused first; its
            /// ChildTableOffsetPlusOne holds the next free index and is read before the node is
            /// reset. Otherwise the next slot is used, doubling the array when every slot is taken;
            /// new slots start zeroed.
            /// </summary>
            int AllocateNode()
            {
                int nodeIndex = 0;
                if (_freeNodeListHead >= 0)//try to get one from the free list
                {
                    nodeIndex = _freeNodeListHead;
                    _freeNodeListHead = _nodes[nodeIndex].ChildTableOffsetPlusOne;
                    _nodes[nodeIndex] = new Node();
                }
                else
                {
                    if (_nextFreeNode == _nodes.Length)
                    {
                        //reserve more memory for in the node array because we used everything  
                        Node[] newNodes = new Node[_nodes.Length * 2];

                        //copy existing data
                        Array.Copy(_nodes, newNodes, _nextFreeNode);

                        _nodes = newNodes;
                    }

                    nodeIndex = _nextFreeNode++;
                }

                return nodeIndex;
            }

            /// <summary>
            /// Puts the node on the free list, and its segment too if it has one; the links reuse
            /// the node's ChildTableOffsetPlusOne and the segment's first entry, with -1 ending
            /// each list. Masks and count are left until AllocateNode resets the node, and the
            /// segment's other entries are cleared only on reuse.
            /// </summary>
            void FreeNode(int index)
            {
                int segstart = _nodes[index].ChildTableOffsetPlusOne - 1;
                if (segstart >= 0)
                {
                    _childTables[segstart] = _freeChildSegmentListHead;
                    _freeChildSegmentListHead = _nodes[index].ChildTableOffsetPlusOne - 1;
                }

                _nodes[index].ChildTableOffsetPlusOne = _freeNodeListHead;
                _freeNodeListHead = index;
            }

            /// <summary>
            /// ChildTableOffsetPlusOne is 0 while the node has no segment; EntityCount is used only
            /// on leaves; bit i of each mask refers to octant i.
            /// </summary>
            private struct Node
            {
                public int ChildTableOffsetPlusOne;
                public short EntityCount;
                public byte FullChildrenMask;
                public byte PresentChildrenMask;
            };


            /// <summary>
            /// _nextFreeNode and _nextFreeChildSegment mark the end of the used part of each array.
            /// </summary>
            private int _nextFreeNode;
            private int _nextFreeChildSegment;
            Node[] _nodes = new Node[512];

            private int _freeNodeListHead = -1;
            int[] _childTables = new int[512];
            int _freeChildSegmentListHead = -1;

            struct Path
            {
                public int ParentNodeIndex;
                public int IndexInParent;
            }

            /// <summary>
            /// Scratch stack of parent and octant for each level passed in Add or Remove, one entry
            /// per halving from 256 to 1; both share it, so calls on one tree must not overlap.
            /// </summary>
            Path[] _path = new Path[(int)Math.Log(m_parentOctreeSize, 2)];

            /// <summary>
            /// Direction of each octant's center from its parent's center, in GetChildId bit order.
            /// </summary>
            private static readonly VectorI3[] _childCenterOffsetTable = new VectorI3[] { new VectorI3(-1, -1, -1), new VectorI3(1, -1, -1), new VectorI3(-1, 1, -1), new VectorI3(1, 1, -1), new VectorI3(-1, -1, 1), new VectorI3(1, -1, 1), new VectorI3(-1, 1, 1), new VectorI3(1, 1, 1) };
        }
    }

}
