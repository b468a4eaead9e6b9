/*
 * Consumes the targeted entity by removing its game object and disintegrating it, then applies the
 * payload's list of player state changes.
 */
using ylands;
using UnityEngine;

[ActionPayloadType (typeof (YEatAction.Payload[]))]
public class YEatAction : YAction {
	public YEatAction () {}
	
	public override ActionTargetFlags AllowedTargets
	{
		get {
			return ActionTargetFlags.ENTITY | ActionTargetFlags.PRECISE;
		}
	}

	public override void ChangeWorldState (ActionExecution ae) {
		if (ae.Target.Entity != null) {
			// An already disposed target ends the action before any state change is applied.
			if ((ae.Target.Entity.Flags & EntityFlags.Disposed) != 0)
				return;
				
			ae.Target.Entity.URemoveGO ();
			ae.Target.Entity.UDisintegrate (ae.Player);
		}
		
		// A null payload skips state changes, while a missing target entity still lets them apply.
		Payload[] stateChanges = (Payload[])ae.Action.Payload;
		if (stateChanges != null) {
			for (int i = 0 ; i < stateChanges.Length ; i++)
				ae.Player.UModStateValue ((int)stateChanges [i].State, stateChanges [i].Mod);
		}
	}
	

	[DataVersion (-1)]
	public struct Payload {
		public UnitStateEnum State;
		public float Mod;
	}
}
