/*
 * Kills every living unit in the world that is not a player, dealing int.MaxValue damage credited
 * to the local player, then reports how many units were hit.
 */
using System.Linq;
using ylands;

namespace ylands.cc
{
	internal class CCKillAnimals : ConsoleCommand
	{
		CCKillAnimals()
			: base(
				"killanimals",
				"kill all animals")
		{
		}

		public override void Process(ExecutionContext context)
		{
			// Units are collected into a list first, so the count and the loop both work on a
			// fixed set taken before any damage is dealt.
			var aliveAnimals = (from Unit x in g.GameState.World._units.Values where x.IsAlive && x as Player == null select x).ToList();

			int numFound = aliveAnimals.Count;

			DamageCause cause = DamageCause.WRATH_OF_ADMIN;
			Player admin = g.Player;
			int damage = int.MaxValue;

			foreach (Unit animal in aliveAnimals)
			{
				animal.UReceiveDamage(damage, admin, cause, DamageType._BEGIN);
			}

			context.SystemMessage("killed {0} animals", numFound);
		}
	}
}
