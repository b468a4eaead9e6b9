/*
 * A player action that applies the status effect configured on the active item's prototype to the
 * player using it. It also plays and replicates the item's particle and audio effect at the
 * player's position, and it stops the looping animations and particles when the action finishes.
 */
using System;
using UnityEngine;

namespace ylands
{
	[ActionPayloadType(typeof(ApplyStatusEffectAction.StatusEffectPayload))]
	internal class ApplyStatusEffectAction : YAction
	{
		public override ActionTargetFlags AllowedTargets
		{
			get
			{
				return ActionTargetFlags.UNSPECIFIED;
			}
		}

		public override void ChangeWorldState(ActionExecution ai)
		{
			// The payload comes from the active item's prototype, which is tagged with this
			// payload type, and is read with an "as" cast. The item's object is passed as the
			// effect's source.
			ApplyStatusEffectAction.StatusEffectPayload statusEffectPayload = ai.Player.ActiveItem.Prototype.ActionPayload as ApplyStatusEffectAction.StatusEffectPayload;
			statusEffectPayload.Effect.TryApplyTo(ai.Player, ai.Player.ActiveItem.Object);
			EntityUtility.PlayAndReplicateEffect(ai.Player.ActiveItem.Entity, ai.Art.ParticlesEffectPoint, ai.Art.AudioEffectPoint, ai.Player.Position, 1f);
		}

		public override void OnFinishedFB(ActionExecution ai)
		{
			// Only a non-proxy player's own character animation loop is switched off here. The
			// item animation and particles are stopped in every case.
			if (!ai.Player.IsProxy)
			{
				ai.Player.ToggleAnimation(this.AnimationLoop, false);
			}
			ai.Player.ToggleActiveItemAnimation(this.ItemAnimationLoop, false);
			ai.Player.ToggleActiveItemParticleSystem(this.ItemParticle, false);
		}

		/// <summary>
		/// Data for the action's payload: the effect is serialized as a reference to a StatusEffect
		/// definition.
		/// </summary>
		[DataVersion(0)]
		private class StatusEffectPayload
		{
			[ReferenceEditor]
			[SerializeAsReference]
			public StatusEffect Effect;
		}
	}
}
