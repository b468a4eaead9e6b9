/*
 * A player action that targets a single entity and sends it the "activate_trap" event. OnBeginPlay
 * publishes the running action object through the static Instance property.
 */
using UnityEngine;

namespace ylands
{
	public class ActActivateTrap : YAction
	{
		public static ActActivateTrap Instance { get; private set; }

		public override void OnBeginPlay()
		{
			ActActivateTrap.Instance = this;
		}

		public override ActionTargetFlags AllowedTargets
		{
			get
			{
				return ActionTargetFlags.ENTITY;
			}
		}

		public override void ChangeWorldState(ActionExecution ae)
		{
			ae.Target.Entity.HandleEvent("activate_trap", null);
		}
	}
}
