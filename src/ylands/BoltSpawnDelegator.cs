/*
 * Network-backed game object factory: its one shared instance spawns an entity's prefab through
 * Bolt, passing the entity's Uid in the spawn token, and destroys objects through Bolt.
 */
using UnityEngine;
using ylands.mp;

namespace ylands
{
	public class BoltSpawnDelegator : Entity.GameObjectFactory
	{
		public static readonly BoltSpawnDelegator Instance = new BoltSpawnDelegator();

		BoltSpawnDelegator()
		{
			//nothing		
		}

		public GameObject Create(Entity context)
		{
			BoltEntity ent = BoltNetwork.Instantiate(context.Prefab.Prefab, new SpawnPayloadToken { EntityId = context.Uid });
			return ent.gameObject;
		}

		public void Destroy(GameObject go, Entity context)
		{
			BoltNetwork.Destroy (go);
		}
	}
}
