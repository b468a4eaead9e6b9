using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Raycasts the engine does not offer.
/// </summary>
public static class RaycastUtility
{
	/// <summary>
	/// The nearest hit along the ray that is not on <paramref name="parent"/> or one of its children, so an
	/// object can cast from inside itself. The hit's distance is measured from <paramref name="origin"/>.
	/// </summary>
	public static bool RaycastFirstNotChildOf(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, bool ignoreTriggers, Transform parent, ref RaycastHit hit)
	{
		QueryTriggerInteraction triggers = ignoreTriggers ? QueryTriggerInteraction.Ignore : QueryTriggerInteraction.Collide;
		direction.Normalize();
		float travelled = 0f;
		RaycastHit next;
		while (travelled < maxDistance && Physics.Raycast(origin + direction * travelled, direction, out next, maxDistance - travelled, layerMask, triggers))
		{
			if (parent == null || !next.transform.IsChildOf(parent))
			{
				next.distance += travelled;
				hit = next;
				return true;
			}
			// Steps just past the skipped surface and casts on.
			travelled += next.distance + 0.01f;
		}
		return false;
	}

	/// <summary>
	/// Every hit of a sphere swept along the ray, nearest first. Without throughPlayer the sweep stops
	/// at the local player.
	/// </summary>
	public static IEnumerable<RaycastHit> Spherecast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, bool throughPlayer)
	{
		RaycastHit[] hits = Physics.SphereCastAll(origin, radius, direction, maxDistance, layerMask);
		System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
		foreach (RaycastHit hit in hits)
		{
			if (!throughPlayer && ylands.g.Player != null && hit.transform.IsChildOf(ylands.g.Player.Transform))
				yield break;
			yield return hit;
		}
	}
}
