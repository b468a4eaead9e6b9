/*
 * Wraps an index around a range of count slots.
 */
namespace ylands
{
	/// Methods for circulary advancing indices forwards or backwards.
	public static class Cycle
	{
		public static int Next(int current, int count)
		{
			return (current + 1) % count;
		}

		public static int Prev(int current, int count)
		{
			// Adding count keeps the operand non-negative, so Prev(0, 5) gives 4, not -1.
			return (current - 1 + count) % count;
		}

		public static int Advance(int current, int count, bool bForward)
		{
			return bForward ? Next(current, count) : Prev(current, count);
		}
	}
}
