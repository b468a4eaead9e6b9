/*
 * Base for ground postures that lock motion while active. Enter locks motion, applies the
 * subclass's game-object setup when a game object exists, and subscribes to alive-state changes.
 * Leave sets FREE_FALL and undoes that setup; when g.IsMaster is true it also replaces the state
 * with a LockedPlayerState lasting OutTransitionTime. A change in alive state instead clears
 * TemporaryState directly and skips the locked phase.
 */
using UnityEngine;

namespace ylands 
{
	public abstract class SimpleInOutPlayerState : ATemporaryPlayerState
	{
		protected SimpleInOutPlayerState()
		{
		}

		public abstract void SetupPlayerObject(CPlayerScript script, bool moveIn);
		
		/// <summary>
		/// Stored by Enter and used by Leave and the alive handler, so Enter must run before either
		/// of them.
		/// </summary>
		Player _player;
		System.Action<bool> OnPlayerAliveStateChangedDelegate;
		public override void Enter(Player player)
		{
			player.Motion.Type = MotionType.ANIMATION_LOCKED;
			if (player.GO)
				OnGoAssigned(player);
			_player = player;
			OnPlayerAliveStateChangedDelegate = OnPlayerAliveStateChanged;
			_player.Callbacks.OnAliveStateChange += OnPlayerAliveStateChangedDelegate;
		}

		public override void Leave(Player player)
		{
			player.Motion.Type = MotionType.FREE_FALL;
			if (player.Script)
			{
				SetupPlayerObject(player.Script, false);
				// The locked state is fired only when the player has a script; without one, no
				// locked phase follows.
				if (g.IsMaster)
					WuSetPlayerState.Fire(player, new LockedPlayerState { OutType = MotionType.FREE_FALL, RemainingTime = OutTransitionTime});
			}
			_player.Callbacks.OnAliveStateChange -= OnPlayerAliveStateChangedDelegate;
		}

		void OnPlayerAliveStateChanged(bool alive)
		{
			_player.Motion.Type = MotionType.FREE_FALL;
			_player.TemporaryState = null;
			if (_player.Script)
			{
				SetupPlayerObject(_player.Script, false);
			}
			_player.Callbacks.OnAliveStateChange -= OnPlayerAliveStateChangedDelegate;
		}

		public abstract float OutTransitionTime { get; }

		public override void OnGoAssigned(Player player)
		{
			SetupPlayerObject(player.Script, true);
		}
	}
}
