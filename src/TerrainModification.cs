/*
 * Holds a batch of voxel edits as parallel arrays, one index per edit across every array. Add
 * appends and doubles the capacity when full, enumeration rebuilds a VoxelPoint from each index,
 * and Clear resets the count and any assigned bounds. Bounds returns a value that was set, or else
 * computes one from every entry that has a block.
 */
using System.Collections;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

public class TerrainModification : IEnumerable<VoxelPoint>
{
    // SOA
    public TerrainBlock[]                   _block;
    public Coordinate[]                     _coords;
    public ushort[]                         _userData;
    public VoxelModificationType[]          _modType;
    public byte[]                           _voxelType;
    public float[]                          _voxelVolume;

    /// <summary>
    /// Only the first _count slots are valid; the arrays can be longer.
    /// </summary>
    private int                             _count;
    private int                             _capacity;

    public TerrainModification()
    {
        _count      = 0;
        _capacity   = 32;
        _block      = Allocator.MallocArray<TerrainBlock>(_capacity);
        _coords     = Allocator.MallocArray<Coordinate>(_capacity);
        _modType    = Allocator.MallocArray<VoxelModificationType>(_capacity);
        _userData   = Allocator.MallocArray<ushort>(_capacity);
        _voxelType  = Allocator.MallocArray<byte>(_capacity);
        _voxelVolume = Allocator.MallocArray<float>(_capacity);
    }

    public struct Coordinate
    {
        public short                        x;
        public short                        y;
        public short                        z;
    }

    public void Add(VoxelPoint point)
    {
        int position = _count;
        // The arrays fill before growing: starting at 32, the 33rd Add doubles them to 64.
        if(position == _capacity)
        {
            Grow();
        }
        _block[position] = point.Block;
        _coords[position] = new Coordinate { x = point.x, y = point.y, z = point.z };
        _modType[position] = point.ModType;
        _voxelType[position] = point.Type;
        _voxelVolume[position] = point.Volume;
        _userData[position] = point.UserData;
        ++_count;
    }

    public void Clear()
    {
        System.Array.Clear(_block, 0, _count); // a pooled or scratch batch keeps no block of an ended world
        _count      = 0;
        // Resets an assigned value so that later reads compute bounds from the new entries.
        _bounds     = null;
    }

    private TerrainModificationBounds? _bounds;
    public TerrainModificationBounds Bounds
    {
        // A computed value is not stored, so each read without an assigned value scans the whole
        // batch again.
        get { return _bounds ?? ComputeBounds(this); }
        set { _bounds = value; }
    }
    /// <summary>
    /// Converts each edit to an absolute voxel index (block coordinates times the per-axis voxel
    /// counts, plus the local coordinates) and keeps the per-axis minimum and maximum. For example,
    /// counts (32,64,32), block (1,0,2) and local (3,5,7) give (35,5,71). Entries with a null block
    /// are skipped, and a batch with none left returns Empty.
    /// </summary>
    public static TerrainModificationBounds ComputeBounds(TerrainModification mod)
    {
        // precise bounds for this modification
        var modCoordinates = mod._coords;

        var bounds = TerrainModificationBounds.Empty;
        // ensure block is not null
        int i = 0;
        while (i < mod._count && mod._block[i] == null) ++i;

        if (i < mod._count)
        {
            // The voxel counts come from the first entry with a block and are then used for every
            // entry.
            var info = mod._block[i].Information;

            var blockExtents = new VectorI3 { x = info.VoxelCountX, y = info.VoxelCountY, z = info.VoxelCountZ };
            for (; i < mod._count; ++i)
            {
                var block = mod._block[i];
                if (block == null) continue;

                // largest and smallest 'absolute' indexes we've seen so far (per-axis)
                var blockBasePosition = block.Coordinates * blockExtents;
                var point = blockBasePosition + new VectorI3(modCoordinates[i].x, modCoordinates[i].y, modCoordinates[i].z);

                bounds.MaxInclusive.x = UnityEngine.Mathf.Max(bounds.MaxInclusive.x, point.x);
                bounds.MaxInclusive.y = UnityEngine.Mathf.Max(bounds.MaxInclusive.y, point.y);
                bounds.MaxInclusive.z = UnityEngine.Mathf.Max(bounds.MaxInclusive.z, point.z);
                bounds.MinInclusive.x = UnityEngine.Mathf.Min(bounds.MinInclusive.x, point.x);
                bounds.MinInclusive.y = UnityEngine.Mathf.Min(bounds.MinInclusive.y, point.y);
                bounds.MinInclusive.z = UnityEngine.Mathf.Min(bounds.MinInclusive.z, point.z);
            }
        }
        return bounds;
    }


    private void Grow()
    {
        _capacity   = _capacity * 2;
        // Only the block array is requested with a clean allocation; the other arrays are always
        // written by Add before being read.
        _block      = Allocator.ReallocArray(_block,    _capacity, cleanAlloc:true);
        _coords     = Allocator.ReallocArray(_coords,   _capacity, cleanAlloc:false);
        _modType    = Allocator.ReallocArray(_modType,  _capacity, cleanAlloc:false);
        _userData   = Allocator.ReallocArray(_userData, _capacity, cleanAlloc:false);
        _voxelType  = Allocator.ReallocArray(_voxelType,_capacity, cleanAlloc:false);
        _voxelVolume= Allocator.ReallocArray(_voxelVolume,_capacity, cleanAlloc: false);
    }

    public IEnumerator<VoxelPoint> GetEnumerator()
    {
        // Only the first Count entries are yielded, never unused capacity.
        for(int i=0;i<Count;++i)
        {
            yield return new VoxelPoint(_block[i], _coords[i].x, _coords[i].y, _coords[i].z, _voxelType[i], _voxelVolume[i], _modType[i], _userData[i]);
        }
    }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    public int Count { get { return _count; } }
}
