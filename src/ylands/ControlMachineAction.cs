/*
 * Starts control of the targeted entity's Machine module, using three error codes that
 * OnResult_Local turns into local warnings.
 */
using System;

namespace ylands {
	public class ControlMachineAction : SingletonEntityActionBase<ControlMachineAction> {
		public const int EcPlayerCantControlNow = 1;
		public const int EcInUse = 2;
		public const int EcMachineCantBeControlledNow = 3;

		public override ActionTargetFlags AllowedTargets {
			get {
				return ActionTargetFlags.ENTITY;
			}
		}

		public override void ChangeWorldState(ActionExecution ae) {
			Entity e = ae.Target.Entity;
			Machine m = e.GetModule<Machine>();
			if (m != null) {
				WuStartControlMachine.Fire(m, ae.Player);
			}
		}

		/// <summary>
		/// Not offered while the placer is active.
		/// </summary>
		public override bool ShouldOfferAsAction(Player player, ActionTarget target) {
			return base.ShouldOfferAsAction(player, target) && !g.Placer.IsActive;
		}

		public override int CanPerform(Player player, ActionTarget target) {
			Entity e = target.Entity;
			Machine m = e.GetModule<Machine>();
			// The order decides which message is shown. A machine that is already controlled
			// reports EcInUse before any player-side check. An entity with no Machine module
			// reports EcPlayerCantControlNow.
			if (m != null) {
				if (m.IsControlled) return EcInUse;
				if (player.CanOperateMachine == false) return EcPlayerCantControlNow;
				// Falling and flying both block control.
				if (player.Motion.Type == MotionType.FREE_FALL || player.Motion.Type == MotionType.FLY) return EcPlayerCantControlNow;
				if (m.CanControlMachineNow(player) == false) return EcMachineCantBeControlledNow;
				return ec.SUCCESS;
			}
			return EcPlayerCantControlNow;
		}

		public override void OnResult_Local(int errorCode, Player player, ActionTarget target) {
			switch (errorCode) {
				case EcPlayerCantControlNow: {
					gui.g.ShowWarning(LocalizeExt.LocalizeBase("general.messages.actionCurrUnavailable"));
				} break;

				case EcInUse: {
					gui.g.ShowWarning(LocalizeExt.LocalizeBase("general.somebodyElseIsUsingThat"));
				} break;

				case EcMachineCantBeControlledNow: {
					Machine m = target.Entity.GetModule<Machine>();
					if (m != null) {
						// The machine supplies the text key for its own refusal, which the
						// language manager resolves.
						gui.g.ShowWarning(g.LangManager.GetTextValue(m.GetCantControlWarning()));
					}
				} break;
			}
		}
	}
}
