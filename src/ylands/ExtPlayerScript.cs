/*
 * Extension that sets a player's transparency and adds the transparency component only when
 * needed.
 */
using UnityEngine;

namespace ylands
{
	public static class ExtPlayerScript
	{
		public static void SetTransparency(this CPlayerScript player, float transparency)
		{
			CActorTransparency actorTransparency = player.GetComponent<CActorTransparency>();
			if (!actorTransparency)
			{
				// Full opacity needs no component, so none is created just to apply alpha 1.
				if (transparency == 1f)
				{
					return;
				}
				actorTransparency = player.gameObject.AddComponent<CActorTransparency>();
			}
			actorTransparency.Set(transparency);
		}
	}
}
