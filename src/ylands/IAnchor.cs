/*
 * Implementers expose an entity, report an anchor transform through out parameters, and handle
 * player assignment and leaving.
 */
using UnityEngine;

namespace ylands
{
	public interface IAnchor
	{
		Entity Entity { get; }

		bool GetAnchTransform(Player player, out int code, out Vector3 position, out Vector3 euler);

		void OnPlayerGoAssigned(Player player);

		void Leave(Player player);
	}
}
