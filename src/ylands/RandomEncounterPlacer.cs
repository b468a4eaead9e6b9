/*
 * Places encounter blueprints by routing each one to a BlueprintManager keyed by the world ID in
 * the blueprint's header. A manager is created and started the first time a world is seen.
 * FinalizePlacing ends every manager's session and discards the map, so it must be the last call
 * on a placer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	public class RandomEncounterPlacer
	{
		Dictionary<Guid, BlueprintManager> _blueprintManagers;

		public RandomEncounterPlacer()
		{
			_blueprintManagers = new Dictionary<Guid, BlueprintManager>();
		}

		internal void PlaceBlueprint(Blueprint blueprint, Vector3 position, bool alignWithTerrain, List<Animal> animalsFromBlueprint)
		{
			BlueprintManager manager = GetManager(blueprint);
			manager.PlaceBlueprint(blueprint, position, alignWithTerrain, animalsFromBlueprint);
		}

		private BlueprintManager GetManager(Blueprint blueprint)
		{
			// The lock covers both lookup and creation, so concurrent calls for the same world
			// share one manager instead of starting two.
			lock (_blueprintManagers)
			{
				BlueprintManager manager;
				Guid sourceWorldId = blueprint.LoadHeader().WorldId;
				if (!_blueprintManagers.TryGetValue(sourceWorldId, out manager))
				{
					manager = new BlueprintManager();
					manager.StartPlacingBlueprintsFromOneWorld(g.PlayScripts);
					_blueprintManagers[sourceWorldId] = manager;
				}
				return manager;
			}
		}

		public void FinalizePlacing()
		{
			foreach (BlueprintManager _bpManager in _blueprintManagers.Values)
			{
				_bpManager.EndPlacingBlueprintsFromOneWorld();
			}
			_blueprintManagers.Clear();
			// With the map now null, GetManager can no longer be used.
			_blueprintManagers = null;
		}
	}
}
