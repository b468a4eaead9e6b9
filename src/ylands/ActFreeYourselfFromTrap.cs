/*
 * A player action that targets the trap entity and clears its leg-hold trap module through
 * FreeTrappedUnit. OnBeginPlay publishes it as the static Instance.
 */
using UnityEngine;

namespace ylands
{
	public class ActFreeYourselfFromTrap : YAction
	{
		public static ActFreeYourselfFromTrap Instance { get; private set; }

		public override void OnBeginPlay()
		{
			ActFreeYourselfFromTrap.Instance = this;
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
			ae.Target.Entity.GetModule<LegHoldTrapModule>().FreeTrappedUnit();
		}
	}
}
