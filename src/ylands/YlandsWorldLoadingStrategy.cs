/*
 * Decides which terrain blocks the engine loads, and in what order, from a list of areas of
 * interest. Every block reported by any area is marked for building. A block's priority is the
 * minimum over all areas, and the highest-priority block is the one with the lowest value.
 * EmptyAreaOfInterest reports an empty block set and gives every block priority 1.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
  public sealed class EmptyAreaOfInterest : IAreaOfInterest
  {
    /// <summary>
    /// One shared instance whose block set object is returned to every caller.
    /// </summary>
    public static EmptyAreaOfInterest Instance = new EmptyAreaOfInterest();

    private LongSet _blocks = new LongSet();

    public EmptyAreaOfInterest()
    { }

    public LongSet GetBlocks()
    {
      return _blocks;
    }

    public void AssignBlockPriorities(List<VectorI3> blocks, List<float> outPriorities)
    {
      for (int i = 0; i < blocks.Count; i++)
      {
        outPriorities.Add(1.0f);
      }
    }
  }

  public class YlandsWorldLoadingStrategy : TerrainEngine.IWorldLoadingStrategy
  {
    private readonly List<IAreaOfInterest> _aois = new List<IAreaOfInterest>();
    private readonly List<float> _assignPrioritiesScratch = new List<float>(100);
    private readonly List<float> _selectPriorityScratch = new List<float>(100);

    /// <summary>
    /// Both arguments are ignored; the strategy's state comes only from added areas.
    /// </summary>
    public YlandsWorldLoadingStrategy(YlandSettings setting, TerrainEngine.TerrainInformation tinfo)
    { }

    public void AddAreaOfInterest(IAreaOfInterest locus)
    {
      _aois.Add(locus);
    }

    public void RemoveAreaOfInterest(IAreaOfInterest locus)
    {
      // Removal moves the last area into the freed slot, so the list order changes; results do not
      // depend on order, since loads are a union and priorities take a minimum.
      int index = _aois.IndexOf(locus);
      _aois.RemoveAtViaEndSwap(index);
    }

    public void ClearAreasOfInterest()
    {
      _aois.Clear();
    }

    public int GetNumberOfBlocksToBuild()
    {
      // Runs a selection into throwaway collections and counts the Build entries;
      // SelectBlocksToLoad writes only Build, so this is the number of distinct columns across all
      // areas, or 0 during cleanup.
      LongMap<TerrainEngine.BlockLoadLevel> tmpLoad = new LongMap<TerrainEngine.BlockLoadLevel>();
      LongSet tmpKeep = new LongSet();

      SelectBlocksToLoad(tmpLoad, tmpKeep);

      int result = 0;
      foreach (KeyValuePair<long, TerrainEngine.BlockLoadLevel> ll in tmpLoad)
      {
        if (ll.Value == TerrainEngine.BlockLoadLevel.Build)
        {
          result++;
        }
      }

      return result;
    }

    public bool SelectBlocksToLoad(LongMap<TerrainEngine.BlockLoadLevel> outLoad, LongSet outPreserved)
    {
      // outPreserved is never filled, and during cleanup outLoad is left untouched.
      if (g.IsCleaningUp)
      {
        /* clearning up, destroy all chunks. */
        return true;
      }

      /* Go over columses from any command post */
      for (int cp = 0, cpc = _aois.Count; cp < cpc; cp++)
      {
        foreach (long column in _aois[cp].GetBlocks())
        {
          // A column claimed by several areas is written once, because the map key removes
          // duplicates.
          outLoad[column] = TerrainEngine.BlockLoadLevel.Build;
        }
      }

      return true;
    }

    public void AssignBlockPriorities(List<VectorI3> blocks, List<float> outPriorities)
    {
      for (int i = 0; i < blocks.Count; i++)
      {
        // Blocks that no area ranks lower keep half of float.MaxValue; otherwise the lowest value
        // wins, e.g. areas giving 5 and 2 leave 2.
        outPriorities.Add(float.MaxValue / 2);
      }

      for (int cp = 0, cpc = _aois.Count; cp < cpc; cp++)
      {
        _assignPrioritiesScratch.Clear();
        // Each area must add exactly one value per block, in the same order, because the results
        // are read back by index.
        _aois[cp].AssignBlockPriorities(blocks, _assignPrioritiesScratch);

        for (int i = 0; i < blocks.Count; i++)
        {
          outPriorities[i] = Mathf.Min(_assignPrioritiesScratch[i], outPriorities[i]);
        }
      }
    }

    public int SelectHighestPriorityBlock(List<VectorI3> blocks)
    {
      _selectPriorityScratch.Clear();
      AssignBlockPriorities(blocks, _selectPriorityScratch);

      float priority = float.MaxValue;
      // Ties keep the earliest block, and an empty list returns 0.
      int idx = 0;
      for (int i = 0; i < blocks.Count; i++)
      {
        if (_selectPriorityScratch[i] < priority)
        {
          idx = i;
          priority = _selectPriorityScratch[i];
        }
      }
      
      return idx;
    }
  }
}
