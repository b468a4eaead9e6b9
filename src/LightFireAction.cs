/*
 * Lights a fire on an entity by emitting the configured event, but CanPerform refuses with error
 * code 1 when the entity's position, or the point 0.75 units above it, is fluid.
 */
using ylands;
using ylands.gui;
using UnityEngine;

public class LightFireAction : YEmitEvtAction {
	public LightFireAction () {}

	public override ActionTargetFlags AllowedTargets {
		get {
			return ActionTargetFlags.ENTITY;
		}
	}

	public override void ChangeWorldState (ActionExecution ae) {
		SendEvent(ae);
	}
	
	public override int CanPerform (Player player, ActionTarget target) {
		var engine = player.World.Engine;
		if (TerrainUtil.GetVoxelType (engine, target.Entity.Position + Vector3.up * .75f) == VoxelTypes.FLUID
				|| TerrainUtil.GetVoxelType (engine, target.Entity.Position) == VoxelTypes.FLUID)
			return 1;
		return 0;
	}
	
	public override void OnResult_Local (int errorCode, Player player, ActionTarget target) {
		// Code 1 is the fluid case from CanPerform, so the local player sees the underwater
		// warning.
		if (errorCode == 1)
			ylands.gui.g.ShowWarning(LanguageManager.Instance.GetTextValue("general.message.youCannotLitFireUnderWater"));
	}
}
