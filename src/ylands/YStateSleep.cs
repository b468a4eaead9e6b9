/*
 * Keeps a sleeping animal still, facing its current forward direction, with the sleep animation
 * and ZZZ particles on. OnSoonLeaveState runs the leave steps early and sets awaking, so Update
 * stops re-asserting the sleep animation once it has been switched off.
 */
using UnityEngine;

namespace ylands
{
    public class YStateSleep : YFSMState
    {
        bool awaking;
        public YStateSleep(YFSM.States name, Animal animal)
            : base(name, animal)
        {
        }

        public override void OnEnterState(TransitionPayload payload)
        {
            awaking = false;
            Animal.Script.Animation.PlaySleepAnim(true);
            Animal.Script.EnableParticle(CAnimalScript.ParticleType.ZZZ, true);
        }

        public override void Update(float deltaTime, ref Vector3 moveDirection, ref float moveSpeed)
        {
            moveSpeed = 0;
            moveDirection = Animal.Transform.forward;

            // The sleep animation is requested again on every update until awaking is set.
            if (!awaking)
            {
                Animal.Script.Animation.PlaySleepAnim(true);
            }
        }

        public override void OnSoonLeaveState(float timeToLeaveCurrentState)
        {
            OnLeaveState();
        }

        public override void OnLeaveState()
        {
            awaking = true;
            Animal.Script.EnableParticle(CAnimalScript.ParticleType.ZZZ, false);
            Animal.Script.Animation.PlaySleepAnim(false);
        }
    }
}
