using System.Collections.Generic;

namespace TerrainEngine
{
	/// <summary>
	/// World updating; Prioritizing blocks to load/update around the camera.
	/// </summary>
	public interface IWorldLoadingStrategy {
		
		/// <summary>
		/// Selects the blocks to load, by modifying the specified outLoad and outPreserve lists
		/// </summary>
		/// <returns>
		/// Whether anything has changed (if the return is false then this method won't be called anymore)
		/// </returns>
		/// <param name='outLoad'>
		/// The list containing blocks to load.
		/// </param>
		bool SelectBlocksToLoad(LongMap<BlockLoadLevel> outLoad,
		                        LongSet outPreserve);
		
		/// <summary>
		/// Results go into outPriorities rather than a return value, so the caller supplies that
		/// list.
		/// </summary>
		void AssignBlockPriorities (
			List<VectorI3> blocks,
			List<float> outPriorities
		);
		
		/// <summary>
		/// Returns an int for a block in the given list, not the block itself.
		/// </summary>
		int SelectHighestPriorityBlock (List<VectorI3> blocks);
	}
}
