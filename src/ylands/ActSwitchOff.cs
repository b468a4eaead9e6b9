/*
 * A player action that targets a single entity and sends it the "switch_off" event. OnBeginPlay
 * publishes the running action object through the static Instance property.
 */
using UnityEngine;

namespace ylands
{
	public class ActSwitchOff : YAction
	{
		public static ActSwitchOff Instance { get; private set; }

		public override void OnBeginPlay()
		{
			ActSwitchOff.Instance = this;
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
			ae.Target.Entity.HandleEvent("switch_off", null);
		}
	}
}
