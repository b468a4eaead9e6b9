/*
 * Emits EventName on the action's target entity or on the player's active item entity, chosen by
 * EventTarget, passing the other party as instigator.
 */
using ylands;

public class YEmitEvtAction : YAction {
	public enum Target {
		ActionTarget,
		ActiveItem
	}
	
	[Editor (Description = "The event to be emitted when action finishes")]
	public string EventName = string.Empty;
	public Target EventTarget;

	public YEmitEvtAction () {}

	public override ActionTargetFlags AllowedTargets {
		get {
			if (EventTarget == Target.ActionTarget)
				return ActionTargetFlags.ENTITY;
			// ActiveItem mode also accepts precise and unspecified targets.
			return ActionTargetFlags.ENTITY | ActionTargetFlags.PRECISE | ActionTargetFlags.UNSPECIFIED;
		}
	}

	protected void SendEvent (ActionExecution ae) {
		Entity entity = null;
		Entity instigator = null;
		if (EventTarget == Target.ActionTarget) {
			entity = ae.Target.Entity;
			instigator = ae.Player;
		}
		else {
			// In this mode the instigator is whatever ae.Target.Entity holds for the accepted
			// target kind.
			instigator = ae.Target.Entity;
			entity = ae.Player.ActiveItem.Entity;
		}
		
		entity.HandleEvent (EventName, instigator);
	}

	public override void ChangeWorldState (ActionExecution ae) {
		SendEvent(ae);
	}
}
