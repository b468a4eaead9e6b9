/*
 * Purges world data outside a radius around the block the caller is in.
 */
using ylands;

namespace ylands.cc
{
	internal class CCPurgeDataOutOfRadius : ConsoleCommand
	{
		CCPurgeDataOutOfRadius()
			: base(
				"purge",
				"purge data out of radius")
		{
		}

		public override void Process(ExecutionContext context)
		{
			uint radius;
			// Parsing as uint rejects negative and non-numeric input before the cast to int.
			if (!uint.TryParse(context.Input, out radius))
			{
				context.WarningMessage("{0} is not a radius", context.Input);
				return;
			}

			Player p = context.Instigator;
			WorldData wd = p.World;
			// The player's position is converted to the block coordinate that contains it, which
			// serves as the center.
			VectorI3 center = wd.TerrainInfo.GetBlockFromWorldPosition(p.Position);
			wd._PurgeWorldOutOfPerimeter(center, (int) radius);

			context.SystemMessage("ok");
		}
	}
}
