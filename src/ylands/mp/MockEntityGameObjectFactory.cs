using UnityEngine;

namespace ylands.mp
{
	/// <summary>
	/// Hands an entity the game object Bolt has already spawned for it instead of making one.
	/// </summary>
	public class MockEntityGameObjectFactory : Entity.GameObjectFactory
	{
		private readonly GameObject _go;

		public MockEntityGameObjectFactory(GameObject go)
		{
			_go = go;
		}

		public GameObject Create(Entity context)
		{
			return _go;
		}

		public void Destroy(GameObject go, Entity context)
		{
			// The object stays Bolt's: Bolt destroys it when the entity detaches.
		}
	}
}
