/*
 * Memory-test commands. bg retrieves persistent biome data for a new block coordinate on each call
 * and discards the result.
 */
using ylands;

namespace ylands.cc
{
	class CMemTestBiomeGen : ConsoleCommand
	{ 
		CMemTestBiomeGen()
			: base(
				"bg",
				"biome gen")
		{
		}

		/// <summary>
		/// The index is static and post-incremented, so successive calls use z = 3, 4, 5 and so on
		/// for the life of the process.
		/// </summary>
		static int index = 3;

		public override void Process(ExecutionContext context)
		{
			var biomeData = PersistentBiomeData.Retrieve(new VectorI3(3, 4, index++), true, GameTaskThread.Instance);
		}
	}

	class CMemTestBiomeGen2 : ConsoleCommand
	{
		CMemTestBiomeGen2()
			: base(
				"bg2",
				"biome gen")
		{
		}

		public override void Process(ExecutionContext context)
		{
		}
	}
}
