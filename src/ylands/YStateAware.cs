/*
 * Animal state that, while any player is active, turns the animal toward the nearest player at low
 * speed until it faces within 30 degrees, then plays the aware animation. Leaving the state stops
 * that animation.
 */
using UnityEngine;

namespace ylands { 
	class YStateAware : YFSMState {

		public YStateAware(YFSM.States name, Animal animal) : base(name, animal) { }

		public override void OnEnterState(TransitionPayload payload) {}

		public override void Update(float deltaTime, ref Vector3 moveDirection, ref float moveSpeed) {

			if(!Animal.IsAnyPlayerActive) {
				return;
			}

			var toPlayer = Animal.NearestPlayerPosition - Animal.Position;

			if (Vector3.Angle(Animal.Transform.forward, toPlayer) > 30f) {

				Animal.Script.Animation.PlayAwareAnim(false);
				moveDirection = toPlayer;
				moveSpeed = 0.15f;

			} else {

				Animal.Script.Animation.PlayAwareAnim(true);

			}
		}

		public override void OnLeaveState() {
			Animal.Script.Animation.PlayAwareAnim(false);
		}
	}
}
