using System.Collections.Generic;

namespace TerrainEngine
{
    /// <summary>
    /// The strategy of an engine that loads nothing: it never selects a block.
    /// </summary>
    public sealed class NullWorldLoadingStrategy : IWorldLoadingStrategy
    {
        public static readonly NullWorldLoadingStrategy Instance = new NullWorldLoadingStrategy();

        public bool SelectBlocksToLoad(LongMap<BlockLoadLevel> outLoad, LongSet outPreserve)
        {
            return false;
        }

        public void AssignBlockPriorities(List<VectorI3> blocks, List<float> outPriorities)
        {
            for (int i = 0; i < blocks.Count; i++)
            {
                outPriorities.Add(0f);
            }
        }

        public int SelectHighestPriorityBlock(List<VectorI3> blocks)
        {
            return 0;
        }
    }
}
