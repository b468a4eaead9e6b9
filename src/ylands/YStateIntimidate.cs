/*
 * Holds the animal in place while it faces the nearest active player, playing the intimidate
 * animation from entry until it leaves the state.
 */
using UnityEngine;

namespace ylands
{
	public class YStateIntimidate : YFSMState
	{
		public YStateIntimidate(YFSM.States name, Animal animal)
			: base(name, animal)
		{
		}

		public override void OnEnterState(TransitionPayload payload)
		{
			Animal.Script.Animation.PlayIntimidateAnim(true);
		}

		public override void Update(float deltaTime, ref Vector3 moveDirection, ref float moveSpeed)
		{
			// With no active player, moveDirection and moveSpeed keep the values the caller passed
			// in.
			if (!Animal.IsAnyPlayerActive)
				return;

			moveSpeed = 0;
			moveDirection = Animal.NearestPlayerPosition - Animal.Transform.position;
		}

		public override void OnLeaveState()
		{
			Animal.Script.Animation.PlayIntimidateAnim(false);
		}
	}
}
