using System; using System.Collections; using System.Collections.Generic;

namespace ylands
{
	/// <summary>
	/// Provides info on "important" areas for which distance computations and area inclusions will be evaluated.
	/// </summary>
	public interface IAreaOfInterest
	{
		/// <summary>
		/// Provides list of blocks covered by the area of interest.
		/// Content of the list is only a computation optimization and therefore can be approximated or be empty.
		/// </summary>
		LongSet GetBlocks();

		/// <summary>
		/// Fills out list of priorities for the given blocks.
		/// </summary>
		/// <param name="blocks">A list of blocks to be prioritized</param>
		/// <param name="outPriorities">A list for the resulting priorities.</param>
		void AssignBlockPriorities(List<VectorI3> blocks, List<float> outPriorities);

	}

}
