/*
 * Starts vehicle control, treating the target as a vehicle when either its Storage or the entity
 * itself is a Vehicle.
 */
using UnityEngine;

namespace ylands {
	public class ControlVehicleAction : SingletonEntityActionBase<ControlVehicleAction>
	{
		public override ActionTargetFlags AllowedTargets
		{
			get
			{
				return ActionTargetFlags.ENTITY;
			}
		}

		public override void ChangeWorldState(ActionExecution ae)
		{
			Vehicle vehicle = ae.Target.Entity.Storage as Vehicle;
			if (vehicle == null)
			{
				vehicle = ae.Target.Entity as Vehicle;
			}
			// Checks again, at execution time, that nobody controls the vehicle and that the
			// player is using no machine.
			if (vehicle != null && vehicle.ControllingPlayer == null && ae.Player.UsedMachine == null)
			{
				WuStartControlVehicle.Fire(vehicle, ae.Player);
			}
		}

		public override int CanPerform(Player player, ActionTarget target)
		{
			Vehicle vehice = target.Entity.Storage as Vehicle;
			if (vehice == null)
			{
				vehice = target.Entity as Vehicle;
			}
			if (vehice == null)
			{
				return ec.GENERIC_ERROR;
			}
			if (player.IsControllingVehicle)
			{
				return ec.GENERIC_ERROR;
			}
			if (vehice.IsDead)
			{
				return ec.GENERIC_ERROR;
			}
			if (vehice.ControllingPlayer != null) {
				return ec.GENERIC_ERROR;
			}
			string text = string.Empty;
			// The vehicle fills text with its refusal reason, which is shown here as a warning.
			if (!vehice.CanBeControlledNow(ref text))
			{
				gui.g.ShowWarning(text);
				return ec.GENERIC_ERROR;
			}
			return ec.SUCCESS;
		}
	}
}
