/*
 * Places a player relative to an anchor, either by setting a world pose built from a root pose
 * plus a local offset, or by parenting the player to a transform code and writing its local pose.
 */
using UnityEngine;
using ylands;

namespace ylands
{
	public class AnchorUtility
	{

		public static void SetAnchorLocal(Player player, IAnchor anchor, Vector3 rootPosition, Vector3 rootEuler, Vector3 localPosition, Vector3 localEuler)
		{
			TransformHelper.ApplyLocalTransform(rootPosition, rootEuler, localPosition, localEuler, out var globalPosition, out var globalRotation);
			player._SetGlobalPosition(globalPosition, false);
			player._SetGlobalRotation(globalRotation, false);
			player.Anchor = anchor;
		}

		/// <summary>
		/// The parent is switched first, so the local euler angles and position written next are
		/// relative to the new parent.
		/// </summary>
		public static void SetAnchorLocalGo(Player player, int anchorTransformCode, Vector3 localPosition, Vector3 localEuler)
		{
			player._SetParentTransformId(anchorTransformCode);
			player.Transform.localEulerAngles = localEuler;
			player.Transform.localPosition = localPosition;
		}

		public static void ClearAnchorLocalGo(Player player, Vector3 rootPosition, Vector3 rootEuler, Vector3 localPosition, Vector3 localEuler)
		{
			// The combined pose is computed first; the parent id is then reset to 0, and the
			// results go into the local euler angles and position.
			TransformHelper.ApplyLocalTransform(rootPosition, rootEuler, localPosition, localEuler, out var globalPosition, out var globalRotation);
			player._SetParentTransformId(0);
			player.Transform.localEulerAngles = globalRotation;
			player.Transform.localPosition = globalPosition;
		}

	}
}
