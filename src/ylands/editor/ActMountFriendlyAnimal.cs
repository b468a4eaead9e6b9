/*
 * Editor action that mounts the targeted friendly animal. CanPerform decides whether the action is
 * offered. ChangeWorldState fires the mount update and locks both player and mount into animation.
 * A static handler waits for the player's "MountEnd" animation event to release both into their
 * mounted states.
 */
using UnityEngine;
using ylands.gui;

namespace ylands.editor {

  // DONT RENAME THIS TYPE.
  [AlternateTypeNames("ylands.editor.YMountAnimalAction")]
  public class ActMountFriendlyAnimal : YAction {
    public override ActionTargetFlags AllowedTargets {
      get { return ActionTargetFlags.ENTITY; }
    }

    public override void ChangeWorldState(ActionExecution ae) {
      var mount = ae.Target.Entity.GetModule<MountModule>();
      var player = ae.Player;

      WuMountAnimal.Fire(mount, player);
      // The handler is subscribed before the animation locks are set; it is the only code here
      // that lifts them.
      ae.Player.OnAnimationEvent += OnMountCompleted;
      ae.Player.Motion.Type = MotionType.ANIMATION_LOCKED;
      mount.Motion.Type = MountMotionType.ANIMATION_LOCKED;
      ae.Player.Script.Animations.RevertHipsMovement(true, 0f);
    }
    public override bool ShouldOfferAsAction(Player player, ActionTarget target) {
      return base.ShouldOfferAsAction(player, target) && CanPerform(player, target) == (int)EditorErrorCode.OK;
    }

    /// <summary>
    /// Expects the target to be an Animal with a MountModule. Checks run in order, and the first
    /// failure returns CANT_DO_THAT_NOW.
    /// </summary>
    public override int CanPerform(Player player, ActionTarget target) {
      var animal = target.Entity as Animal;
      var mount = animal.GetModule<MountModule>();
      if (mount.Animal.IsDead) {
        return (int)EditorErrorCode.CANT_DO_THAT_NOW;
      }
      if (!mount.IsCurrentlyMountable()) {
        return (int)EditorErrorCode.CANT_DO_THAT_NOW;
      }
      if (player.Motion.Type != MotionType.WALK) {
        return (int)EditorErrorCode.CANT_DO_THAT_NOW;
      }
      if (animal.Script.Animation.m_Animator.GetBool(AnimatorNameHash.POOP)) {
        return (int)EditorErrorCode.CANT_DO_THAT_NOW;
      }
      // Another player's animal is refused whenever the animal has an owner.
      if (player.Uid != animal.MasterPlayerID && animal.GetOwner() != null) {
        return (int)EditorErrorCode.CANT_DO_THAT_NOW;
      }
      // The player's domestication level must reach the prototype's WildTill threshold; below it
      // the animal still counts as wild.
      if (animal.DomesticationLevel(player.Uid) < animal.Prototype.Behaviour.Domestication.WildTill) {
        return (int)EditorErrorCode.CANT_DO_THAT_NOW;
      }
      if (animal.Behaviour.CurrentStateID == YFSM.States.Sleep) {
        return (int)EditorErrorCode.CANT_DO_THAT_NOW;
      }
      if (animal.Behaviour.CurrentStateID == YFSM.States.FuriousAttack) {
        return (int)EditorErrorCode.CANT_DO_THAT_NOW;
      }
      return (int)EditorErrorCode.OK;
    }
    /// <summary>
    /// Held in a static field so the same delegate is added and removed. It ignores every event
    /// except "MountEnd", then unsubscribes and sets the player to MOUNTED and the mount to
    /// FREE_FALL.
    /// </summary>
    static readonly System.Action<Unit, string> OnMountCompleted = (playerUnit, eventName) => {
      if(eventName == "MountEnd")
      {
        var player = (Player) playerUnit;
        player.OnAnimationEvent -= OnMountCompleted;
        player.Motion.Type = MotionType.MOUNTED;
        var mount = player.GetMount();
        mount.Motion.Type = MountMotionType.FREE_FALL;
      }
    };
  }
}
