/*
 * A player action that releases whatever unit is caught in the targeted entity's leg-hold trap.
 */
using UnityEngine;

namespace ylands
{
	public class ActFreeUnitFromTrap : YAction
	{
		public static ActFreeUnitFromTrap Instance { get; private set; }

		public override void OnBeginPlay()
		{
			ActFreeUnitFromTrap.Instance = this;
		}

		public override ActionTargetFlags AllowedTargets
		{
			get
			{
				return ActionTargetFlags.ENTITY;
			}
		}

		/// <summary>
		/// Resolves the unit held by the trap: the trap module's TrappedUnit value is wrapped in a
		/// Yuid and looked up in the world. A null interacted entity gives null.
		/// </summary>
		public override Entity GetSpecialEntity(Entity interactedEntity)
		{
			if (interactedEntity != null)
			{
				return g.World.GetEntity(new Yuid(interactedEntity.GetModule<LegHoldTrapModule>().TrappedUnit));
			}
			return null;
		}

		public override void ChangeWorldState(ActionExecution ae)
		{
			ae.Target.Entity.GetModule<LegHoldTrapModule>().FreeTrappedUnit();
		}
	}
}
