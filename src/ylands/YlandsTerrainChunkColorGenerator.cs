/*
 * Colors terrain chunk meshes after they are built. The constructor turns the asset database into
 * flat lookup tables: 64-bit masks of biome-colored and vein-colored voxel types, a
 * biotope-plus-voxel color map, a default color per voxel, and a sparse set of neighbor offsets
 * per voxel. For each chunk, PostProcessMesh fills vertex colors with biome colors blended across
 * neighboring biotopes. It then colors vein voxels with colors generated at each triangle, and
 * copies each voxel's first vertex color into the block's map data. The three vertices of each
 * triangle always receive one flat color.
 */
using Base.Assets;
using System;
using System.Collections.Generic;
using System.Linq;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
  public class YlandsTerrainChunkColorGenerator : TerrainEngine.TerrainChunkMeshPostProcessor
  {
    public struct NeighborVoxelInfo
    {
      public int MainBiotopeId;
      public BiomeColors Colors;
    }

    /// <summary>
    /// This depth below sea level goes into _doNotBlendHeightOffset, the cutoff below which
    /// top-layer triangles are not blended with neighbors.
    /// </summary>
    private const float NoBlendingDepth = 2f;

    private PackedBiotopeInfo[] _biotopeIdToInfo;
    private static readonly object TlsKeyBiomeColors = new object();
    /// <summary>
    /// Keyed by biotope id in the high 16 bits and voxel id in the low bits.
    /// </summary>
    private IntMap<BiomeColors> _biotopeHighVoxelLowToColors;
    private BiomeColors[] _voxelIdToDefaultBiomeColor;
    private VectorI2[][] _voxelIdToBlendOffsets;
    private VeinColorData[] _voxelIdToVeinColor;
    /// <summary>
    /// Bit i is set when voxel id i has BiomeColors; the vein mask below does the same for
    /// VeinColorData.
    /// </summary>
    private UInt64 _useBiomeColors;
    private UInt64 _useVeinColors;
    private float _doNotBlendHeightOffset;

    public YlandsTerrainChunkColorGenerator(YlandSettings settings)
    {
      DataSource source = settings.DB;
      BiomeArea biomeArea = source.GetBiomeArea(settings.mBiomeAreaID);
      _doNotBlendHeightOffset = settings.mSeaWaterLevel - NoBlendingDepth;
      // One past the highest voxel id, so the tables can be indexed directly by id.
      int maxVoxelId = source.Voxels.Select(x => x.ID.m_Id).Max() + 1;

      /* Build the voxel id to vein info mapping */
      _voxelIdToVeinColor = new VeinColorData[maxVoxelId];
      for (int i = 0; i < maxVoxelId; i++)
      {
        Voxel v = source.GetVoxel(new AssetID(i));
        if (v != null && v.ColorData is VeinColorData)
        {
          _voxelIdToVeinColor[i] = v.ColorData as VeinColorData;
          // The shift is on a 64-bit ulong, so ids of 64 and above wrap onto lower bits.
          _useVeinColors |= (1UL << i);
        }
      }

      _biotopeHighVoxelLowToColors = new IntMap<BiomeColors>(64);
      /* Create Biotope + Voxel -> Color map */
      _biotopeIdToInfo = new PackedBiotopeInfo[source.Biotopes.Select(x => x.ID.m_Id).Max() + 1];

      foreach (Biotope biotope in source.Biotopes)
      {
        // Layer voxel ids are stored as bytes and later compared directly with palette ids.
        _biotopeIdToInfo[biotope.ID.m_Id].TopLayerVoxelId = (byte)biotope.TopLayer.ID.m_Id;
        _biotopeIdToInfo[biotope.ID.m_Id].BottomLayerVoxelId = (byte)biotope.BottomLayer.ID.m_Id;

        foreach (KeyValuePair<Voxel, BiomeColors> kv in biotope.VoxelColors)
        {
          Voxel biomeVoxel = kv.Key;
          BiomeColors colors = kv.Value;

          // Biotope 3 with voxel 12 gives a key of 3<<16|12 = 196620.
          _biotopeHighVoxelLowToColors[(biotope.ID.m_Id << 16 | (int) biomeVoxel.ID)] = colors;
        }
      }

      _voxelIdToDefaultBiomeColor = new BiomeColors[source.Voxels.Select(x => x.ID.m_Id).Max() + 1];
      _voxelIdToBlendOffsets = new VectorI2[maxVoxelId][];
      for (int i = 0; i < maxVoxelId; i++)
      {
        Voxel voxel = source.GetVoxel(new AssetID(i));
        if (voxel != null)
        {
          if (voxel.ColorData is BiomeColors)
          {
            _useBiomeColors |= (1UL << i);

            BiomeColors biotopeVoxelColor;
            Biotope defaultBiome;
            // The preferred source is the color that the biome area's default biotope gives this
            // voxel; if either lookup fails, the voxel's own BiomeColors are used.
            if (!biomeArea.DefaultVoxelColors.TryGetValue(voxel, out defaultBiome) ||
              !defaultBiome.VoxelColors.TryGetValue(voxel, out biotopeVoxelColor))
            {
              biotopeVoxelColor = voxel.ColorData as BiomeColors;
            }

            _voxelIdToDefaultBiomeColor[i] = biotopeVoxelColor;

            /* Random offsets to sample color from, avoids blur */
            global::FastRandom random = new FastRandom(55 + i*17);
            // The seed 55 + 17*i is fixed, so each voxel id always gets the same offsets. For
            // ColorBlendingDistance 2: samples is 3, the grid is 5x5 with 24 non-center cells, and
            // the array has 8 slots; a cell is kept when sampleCounter + nextSample is a multiple
            // of 3, and it goes to slot sampleCounter/3. A distance of 0 gives an empty array and
            // so no blending.
            int samples = voxel.ColorBlendingDistance + 1;
            int sampleCounter = 0;
            int nextSample = random.randomIntAbs(samples);
            int arraySize = (voxel.ColorBlendingDistance*2 + 1);
            VectorI2[] offsetArray = _voxelIdToBlendOffsets[i] = new VectorI2[(arraySize*arraySize - 1)/samples];

            for (int x = -voxel.ColorBlendingDistance; x <= voxel.ColorBlendingDistance; x++)
            {
              for (int z = -voxel.ColorBlendingDistance; z <= voxel.ColorBlendingDistance; z++)
              {
                if (x == 0 && z == 0)
                {
                  continue;
                }

                if ((sampleCounter + nextSample)%samples == 0)
                {
                  offsetArray[sampleCounter/samples] = new VectorI2(x, z);
                  nextSample = random.randomIntAbs(samples);
                }

                sampleCounter++;
              }
            }
          }
        }
      }

      // Each distinct BiomeColors in the tables gets a dense _runtimeInstanceId from 0, which
      // ComputeBiomeColors uses as the key into its per-thread color cache.
      HashSet<BiomeColors> backingLookupMemory = new HashSet<BiomeColors>();
      foreach (BiomeColors bc in _voxelIdToDefaultBiomeColor)
      {
        if (bc != null)
        {
          backingLookupMemory.Add(bc);
        }
      }
      foreach (KeyValuePair<int, BiomeColors> p in _biotopeHighVoxelLowToColors)
      {
        backingLookupMemory.Add(p.Value);
      }

      BiomeColors[] _biomeColorArray = backingLookupMemory.ToArray();
      for (int i = 0; i < _biomeColorArray.Length; i++)
      {
        _biomeColorArray[i]._runtimeInstanceId = i;
      }
    }

    public void PostProcessMesh(TaskThread thread, TerrainEngine.TerrainChunk chunk, TerrainEngine.TempMeshData data)
    {
      // The color list is sized to the vertex count before the early return, so every mesh leaves
      // with one color slot per vertex.
      data.Colors.ReserveUpTo(data.Vertices.Count);
      data.Colors.Count = data.Vertices.Count;

      int baseVertex = data.TempIndices[0].Count;
      if (baseVertex == 0)
      {
        return;
      }

      // Biome colors go first and vein colors second, and the map update reads colors last, so it
      // sees the final values.
      ComputeBiomeColors(thread, chunk, data, _useBiomeColors);
      ComputeVeinColors(chunk, data, _useVeinColors, _voxelIdToVeinColor);
      UpdateMapBlock(thread, chunk, data);
    }

    private void UpdateMapBlock(TaskThread thread, TerrainEngine.TerrainChunk chunk, TerrainEngine.TempMeshData data)
    {
      MapBlockData mapBlock = chunk.Block.GetUserData<MapBlockData>(typeof(MapBlockData));
      // Only y adds the block's world voxel offset; x and z get only the chunk start.
      int chunkGlobalYOffset = chunk.Start.y + chunk.Block.WorldVoxel.y;
      int chunkXOffset = chunk.Start.x;
      int chunkZOffset = chunk.Start.z;

      bool changed = false;
      for (int i = 0; i < data.VoxelTriangles.Count; i++)
      {
        /* Compute the voxel's center and add it to a map-wide voxel lookup. */
        VectorI3 v = (VectorI3)data.VoxelTriangles[i].VoxelCoordinates;
        v.x += chunkXOffset;
        v.z += chunkZOffset;
        v.y += chunkGlobalYOffset;

        /* Vertex 0 is always the top vertex. */
        Color col = data.Colors[data.VoxelTriangles[i].FirstTriangleIndexOffset];
        // The call sits before || so it runs for every voxel, and changed stays true once any
        // write reports a change.
        changed = mapBlock.SetTerrainOrSeaColor(v.x, v.y, v.z, col) || changed;
      }

      if (changed)
      {
        // The map version rises at most once per chunk, and only when some color changed.
        mapBlock.RaiseMapVersion();
      }
    }

    private static void ComputeVeinColors(TerrainEngine.TerrainChunk chunk, TempMeshData data, UInt64 veinColorsMask,
        VeinColorData[] veinColorPerVoxelType)
    {
      Vector3 offset = chunk.WorldPosition;
      VeinColorData currentVein = null;

      int paletteId = 0;
      for (int vc = 0, veinseCount = data.VoxelTriangles.Count; vc < veinseCount; vc++)
      {
        paletteId = data.VoxelTriangles.Data[vc].PaletteVoxelType;
        // Shift binds tighter than &, so this tests bit paletteId of the 64-bit mask and skips
        // voxel types without vein color.
        if ((1UL << paletteId & veinColorsMask) == 0UL)
        {
          continue;
        }

        currentVein = veinColorPerVoxelType[paletteId];

        // Vertices are laid out three per triangle, so the triangle offset indexes vertices and
        // colors directly.
        int i = data.VoxelTriangles.Data[vc].FirstTriangleIndexOffset;
        int end = i + data.VoxelTriangles.Data[vc].TriangleCount;
        for (; i < end; i += 3)
        {
          // The vein color is generated at the triangle's world-space centroid and copied to all
          // three vertices.
          Vector3 sample = offset + (data.Vertices.Data[i] + data.Vertices[i + 1] + data.Vertices[i + 2]) / 3.0f;
          Color veinColor = currentVein.Generate(sample.x, sample.y, sample.z);

          data.Colors.Data[i] = veinColor;
          data.Colors.Data[i + 1] = veinColor;
          data.Colors.Data[i + 2] = veinColor;
        }
      }
    }

    private void ComputeBiomeColors(TaskThread thread, TerrainEngine.TerrainChunk chunk, TerrainEngine.TempMeshData data, UInt64 biomeColorVoxelMask)
    {
      TerrainBlock block = chunk.Block;
      // Biome data for the whole block, fetched once per chunk.
      PersistentBiomeData biome = block.Voxels.GetCachedBiomeData(true, thread);

      // Each worker thread keeps its own IntMap under TlsKeyBiomeColors, so concurrent chunks do
      // not share the cache and each thread allocates it only once.
      IntMap<Color> tempColorStorage = thread.GetThreadLocal(TlsKeyBiomeColors) as IntMap<Color>;
      if (tempColorStorage == null)
      {
        thread.SetThreadLocal(TlsKeyBiomeColors, (tempColorStorage = new IntMap<Color>(32)));
      }

      Vector3 offset = chunk.WorldPosition;

      NeighborVoxelInfo info = new NeighborVoxelInfo();

      int paletteId = 0;
      for (int vc = 0, veinseCount = data.VoxelTriangles.Count; vc < veinseCount; vc++)
      {
        paletteId = data.VoxelTriangles.Data[vc].PaletteVoxelType;
        if ((1UL << paletteId & biomeColorVoxelMask) == 0UL)
        {
          continue;
        }

        int worldX = data.VoxelTriangles[vc].VoxelCoordinates.x + chunk.Start.x;
        int worldZ = data.VoxelTriangles[vc].VoxelCoordinates.z + chunk.Start.z;

        /* derives from the center of the voxel for the middle triangle vert of all 3. */
        int mainBiotopeId = biome.GetMainBiotopeFast(worldX, worldZ);

        // Whether this voxel type is the main biotope's top or bottom layer decides the blending
        // path below.
        bool isTopLayer = _biotopeIdToInfo[mainBiotopeId].TopLayerVoxelId == paletteId;
        bool isBottomLayer = _biotopeIdToInfo[mainBiotopeId].BottomLayerVoxelId == paletteId;

        BiomeColors mainBiome;
        // Colors for this biotope and voxel if the pair has any, else the voxel's default.
        if (!_biotopeHighVoxelLowToColors.TryGetValue((mainBiotopeId << 16 | paletteId), out mainBiome))
        {
          mainBiome = _voxelIdToDefaultBiomeColor[paletteId];
        }

        int i = data.VoxelTriangles.Data[vc].FirstTriangleIndexOffset;  
        int end = i + data.VoxelTriangles.Data[vc].TriangleCount;
        for (; i < end; i += 3)
        {
          Vector3 triangleCenter = offset + (data.Vertices.Data[i] + data.Vertices[i + 1] + data.Vertices[i + 2]) / 3.0f;
          Vector3 normal = data.Normals[i];
          normal.x = Mathf.Abs(normal.x);
          normal.y = Mathf.Abs(normal.y);
          normal.z = Mathf.Abs(normal.z);

          Color triangleColor = BiomeColors.BaseColor(triangleCenter.x, triangleCenter.y, triangleCenter.z, normal, mainBiome);

          /* Top layer in a biome is different than top layer in other biomes, do not taint the coastline. */
          bool useMainBiome = true;
          // Triangles of biotope 0 always blend. Otherwise a non-top-layer voxel, or a top-layer
          // triangle below 0.75 times the column height plus sea level minus 2, skips the normal
          // blend: bottom-layer voxels blend against neighbors' bottom layers, and anything else
          // keeps its flat color. E.g. sea level 10 and height 8 give a cutoff of 6 + 8 = 14.
          if (mainBiotopeId != 0 &&
              (!isTopLayer || triangleCenter.y < biome.GetHeightFast(worldX, worldZ)* 0.75f + _doNotBlendHeightOffset))
          {
            if (isBottomLayer)
            {
              useMainBiome = false;
            }
            else
            {
              data.Colors.Data[i] = triangleColor;
              data.Colors.Data[i + 1] = triangleColor;
              data.Colors.Data[i + 2] = triangleColor;
              continue;
            }
          }
  
          /* Insert the mainBiome into the biome color storage. No more allocations after it. */
          tempColorStorage.Clear();
          // The cache maps a BiomeColors runtime id to its color at this triangle, so each
          // distinct neighbor biome's BaseColor is computed at most once per triangle.
          tempColorStorage[mainBiome._runtimeInstanceId] = triangleColor;

          /* Go over offsets and sample triangleColors, avoid edges. */
          VectorI2[] sampleOffsets = _voxelIdToBlendOffsets[paletteId];
          int divisor = 0;
          Color triangleColorSum = new Color();
          for (int so = 0; so < sampleOffsets.Length; so++)
          {
            info.MainBiotopeId = biome.GetMainBiotopeClamp(worldX + sampleOffsets[so].x, worldZ + sampleOffsets[so].y);
            // Offsets in the same biotope add nothing to the sum or the divisor, so only differing
            // neighbors weigh in.
            if (info.MainBiotopeId != mainBiotopeId)
            {
              /* Biome is different */
              int layer = useMainBiome ? _biotopeIdToInfo[info.MainBiotopeId].TopLayerVoxelId : _biotopeIdToInfo[info.MainBiotopeId].BottomLayerVoxelId;
              // The neighbor's top-layer voxel is used on the normal path, its bottom layer when
              // this triangle is blending as a bottom layer.
              if (!_biotopeHighVoxelLowToColors.TryGetValue(info.MainBiotopeId << 16 | layer, out info.Colors))
              {
                info.Colors = _voxelIdToDefaultBiomeColor[layer];
              }

              if (info.Colors != null)
              {
                Color colorSample;
                // A negative result marks a newly created entry whose slot is ~index, e.g. -4
                // gives slot 3.
                int index = tempColorStorage.FindOrCreateDefaultBitFlipNew(info.Colors._runtimeInstanceId);
                if (index < 0)
                {
                  /* Index stored in bitmask of index, lower 31(32) bits are the index, up to 2B containers seems realistic. */
                  colorSample = BiomeColors.BaseColor(triangleCenter.x, triangleCenter.y, triangleCenter.z, normal, info.Colors);
                  tempColorStorage.Entries[~index].Value = colorSample;
                }
                else
                {
                  colorSample = tempColorStorage.Entries[index].Value;
                }

                triangleColorSum += colorSample;
                divisor++;
              }
            }
          }

          if (divisor > 0)
          {
            triangleColorSum /= divisor;
            // The blend weight is the share of offsets that hit another biotope with colors: 3 of
            // 8 offsets moves the color 0.375 toward their average, and all 8 replaces it with
            // that average.
            triangleColor = Color.Lerp(triangleColor, triangleColorSum, divisor / (float)sampleOffsets.Length);
          }

          data.Colors.Data[i] = triangleColor;
          data.Colors.Data[i + 1] = triangleColor;
          data.Colors.Data[i + 2] = triangleColor;
        }
      }
    }

    /// <summary>
    /// Per-biotope layer voxel ids, indexed by biotope id.
    /// </summary>
    private struct PackedBiotopeInfo
    {
      public byte TopLayerVoxelId;
      public byte BottomLayerVoxelId;
    }
  }
}
