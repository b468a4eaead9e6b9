/*
 * Kills only living Animal units whose Stuck flag is false. Each takes int.MaxValue damage
 * credited to the local player, and the number found is reported.
 */
using System.Linq;
using ylands;

namespace ylands.cc
{
	internal class CCKillUnstuckAnimals : ConsoleCommand
	{
		CCKillUnstuckAnimals()
			: base(
				"killunstuckanimals",
				"kill all unstuck animals")
		{
		}

		public override void Process(ExecutionContext context)
		{
			// The is-check comes first, so the as-cast used to read Stuck never sees a unit that
			// is not an Animal.
			var unstuckAnimals = (from Unit x in g.GameState.World._units.Values where x is Animal && x.IsAlive && !(x as Animal).Stuck select x).ToList();

			int numFound = unstuckAnimals.Count;
			
			DamageCause cause = DamageCause.WRATH_OF_ADMIN;
			Player admin = g.Player;
			int damage = int.MaxValue;

			foreach (Unit animal in unstuckAnimals)
			{
				animal.UReceiveDamage(damage, admin, cause, DamageType._BEGIN);
			}

			context.SystemMessage("killed {0} unstuck animals", numFound);
		}
	}
}
