/*
 * A player action that targets a single entity and sends it the "switch_on" event. OnBeginPlay
 * publishes the running action object through the static Instance property.
 */
using UnityEngine;

namespace ylands
{
	public class ActSwitchOn : YAction
	{
		public static ActSwitchOn Instance { get; private set; }

		public override void OnBeginPlay()
		{
			ActSwitchOn.Instance = this;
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
			ae.Target.Entity.HandleEvent("switch_on", null);
		}
	}
}
