/*
 * Keeps one static list of rail networks and places each newly attached rail into it, so rails
 * whose colliders touch end up in a single network. A rail that touches no network starts a new
 * one. A rail that touches several networks merges them into the first match, and the other
 * matches are removed from the list.
 */
namespace ylands
{
	public class ElevatorRailsManager
	{
		public ElevatorRailsManager()
		{
		}

		public static void AddRailModule(ElevatorAbstractRail newRail)
		{
			System.Collections.Generic.IList<ElevatorRailNetwork> possibleNetworks = GetPossibleNetworks(newRail);

			if(possibleNetworks.Count == 0)
            {
				_railsList.Add(new ElevatorRailNetwork(newRail));
            }

			else if (possibleNetworks.Count == 1)
            {
				possibleNetworks[0].Add(newRail);
            }

            else
            {
				// Merges every further match into the first. For example, a rail touching networks
				// A and C moves C's rails into A and removes C from the list, and then the rail
				// itself joins A.
				for(int i = 1; i < possibleNetworks.Count; i++)
                {
					MergeNetworks(possibleNetworks[0], possibleNetworks[i]);
                }
				possibleNetworks[0].Add(newRail);
            }
		}

		private static System.Collections.Generic.IList<ElevatorRailNetwork> GetPossibleNetworks(ElevatorAbstractRail newRail)
        {
			System.Collections.Generic.List<ElevatorRailNetwork> possibleNetworks = new System.Collections.Generic.List<ElevatorRailNetwork>();

			foreach(ElevatorRailNetwork elevatorRailNetwork in _railsList)
            {
				if (elevatorRailNetwork.ShouldContain(newRail))
                {
					possibleNetworks.Add(elevatorRailNetwork);
                }
            }

			return possibleNetworks;
        }

		private static void MergeNetworks(ElevatorRailNetwork target, ElevatorRailNetwork absorbed)
        {
			target.AddRange(absorbed);
			_railsList.Remove(absorbed);
        }

		private static System.Collections.Generic.IList<ElevatorRailNetwork> _railsList = new System.Collections.Generic.List<ElevatorRailNetwork>();
	}
}
