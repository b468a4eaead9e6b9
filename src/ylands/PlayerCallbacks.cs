/*
 * Holds player event hooks as public delegate fields, each starting as an empty lambda, so any of
 * them can be invoked without a null check and subscribers can chain handlers with +=. The fields
 * are grouped by concern: action execution, item picking, and general player state such as life,
 * motion modes, status effects and hotbar changes.
 */
using System;
using UnityEngine;

namespace ylands
{
	public class PlayerCallbacks
	{
		/// <summary>
		/// Shared by the start, end and interrupt action hooks below. The float is whatever
		/// completion value the invoker passes.
		/// </summary>
		public delegate void PlayerActDelegate( ActionExecution ae, float percentdone );

		public delegate void PlayerActFailedDelegate( YAction action, Player player, ActionTarget target );

		public delegate void PlayerPickDelegate( Entity item );


		// ACTION

		public PlayerActDelegate OnActStart = (a, b) => { };

		public PlayerActDelegate OnActEnd = (a, b) => { };

		public PlayerActDelegate OnActInterrupted = (a, b) => { };

		/// <summary>
		/// Takes the action, player and target separately instead of an ActionExecution.
		/// </summary>
		public PlayerActFailedDelegate OnActFailed = (a, b, c) => { };

		// PICK

		public PlayerPickDelegate OnPickStart = a => { };

		public PlayerPickDelegate OnPickEnd = a => { };

		public PlayerPickDelegate OnPickInterrupted = a => { };

		// PLAYER

		public Action<bool> OnAliveStateChange = a => { };

		public Action<float> OnRangedPrepare= a => { };

		public Action<RangedWeaponModule> OnRangedRelease = a => { };

		public Action<float> OnThrowPrepare = a => { };

		public Action OnThrowRelease = () => { };

		public Action<float> OnCooldownInvoked = a => { };

		public Action<StatusEffectInstance> OnStatusEffectGained = a => { };

		public Action<StatusEffectInstance> OnStatusEffectLost = a => { };

		public Action<Player> OnHpChanged = a => { };

		public Action<UnitStateStage, bool> OnGUIStateStageChange = (a, b) => { };

		public Action<PlayerAttribute, float> OnAttributeValueChange = (a, b) => { };

		public Action<Player> OnRagdollStateChanged = a => { };

		public Action OnMoveStart = () => { };

		public Action OnMoveEnd = () => { };

		/// <summary>
		/// Receives the old motion type first, then the new one, matching how the player controller
		/// invokes it after a proxy motion update.
		/// </summary>
		public Action<MotionType, MotionType> OnMotionTypeChange = (a, b) => { };

		public Action<bool, bool, bool> OnSittingOrLyingChange = (a, b, c) => { };

		public Action<bool> OnWalkModeActive = a => { };

		public Action<bool> OnSwimModeActive = a => { };

		public Action<bool> OnFlyModeActive = a => { };

		public Action<bool> OnFallModeActive = a => { };

		public Action<bool> OnDiveModeActive = a => { };

		public Action<Vector3, bool> OnFallEnd = (a, b) => { };

		public Action<Item> OnActiveItemChanged = a => { };

		// whenever player starts dying, or starts reviving
		public Action<Player> OnAliveStateChanged = a => { };

		public Action OnActiveHotbarSlotChange = () => { };

		// whenever player releases a magnetize object
		public Action<Player> OnMagnetizeObjectEnd = a => { };
	}
}
