using System;
using System.Collections.Generic;

namespace ylands.mp
{
	/// <summary>
	/// On a client, Bolt can attach an entity's controller before the entity itself has arrived
	/// in the world. The controller leaves a callback here, and it runs once the unit with that
	/// id is spawned in the client's world.
	/// </summary>
	public static class ClientAwaitEntityArrival
	{
		private static WorldData _world;
		private static readonly Dictionary<Yuid, Action<Unit>> _callbacks = new Dictionary<Yuid, Action<Unit>>();

		/// <summary>
		/// Starts watching the given world; callbacks whose unit is already in it run now.
		/// </summary>
		public static void Initialize(WorldData world)
		{
			if (_world != null)
			{
				_world.OnEntitySpawned -= OnEntitySpawned;
			}
			_world = world;
			_world.OnEntitySpawned += OnEntitySpawned;

			foreach (Yuid id in new List<Yuid>(_callbacks.Keys))
			{
				Entity entity = _world.GetEntity(id);
				if (entity != null)
				{
					OnEntitySpawned(entity);
				}
			}
		}

		public static void AddUnitCallback(Yuid id, Action<Unit> callback)
		{
			Action<Unit> existing;
			_callbacks.TryGetValue(id, out existing);
			_callbacks[id] = existing + callback;
		}

		public static void RemoveUnitCallback(Yuid id, Action<Unit> callback)
		{
			Action<Unit> existing;
			if (!_callbacks.TryGetValue(id, out existing))
			{
				return;
			}
			existing -= callback;
			if (existing == null)
			{
				_callbacks.Remove(id);
			}
			else
			{
				_callbacks[id] = existing;
			}
		}

		private static void OnEntitySpawned(Entity entity)
		{
			Unit unit = entity as Unit;
			Action<Unit> callback;
			if (unit == null || !_callbacks.TryGetValue(unit.Uid, out callback))
			{
				return;
			}
			_callbacks.Remove(unit.Uid);
			callback(unit);
		}
	}
}
