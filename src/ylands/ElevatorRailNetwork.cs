/*
 * Holds a set of elevator rails that touch one another. A rail qualifies when its collider's
 * axis-aligned bounds overlap the bounds of any rail already held.
 */
namespace ylands
{
	public class ElevatorRailNetwork
	{
		public ElevatorRailNetwork(ElevatorAbstractRail newRail)
		{
			_rails = new System.Collections.Generic.List<ElevatorAbstractRail>();
			_rails.Add(newRail);
		}

		public bool ShouldContain(ElevatorAbstractRail newRail)
		{
			foreach (ElevatorAbstractRail rail in _rails)
			{
				if (rail.Entity.GO.GetComponent<UnityEngine.Collider>().bounds.Intersects(newRail.Entity.GO.GetComponent<UnityEngine.Collider>().bounds)) return true;
			}
			return false;
		}

		public void Add(ElevatorAbstractRail newRail)
		{
			_rails.Add(newRail);
		}

		public void AddRange(ElevatorRailNetwork other)
		{
			// Appends the other network's rails as they are, with no duplicate check. The other
			// network keeps its own list; the manager drops it from its list afterwards.
			_rails.AddRange(other._rails);
		}

		public bool IsPowered()
        {
			return true;
        }

		private System.Collections.Generic.List<ElevatorAbstractRail> _rails;
	}
}
