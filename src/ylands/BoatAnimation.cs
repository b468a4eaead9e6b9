/*
 * Drives a boat's sail, flag and rudder animators and reports sail readiness back to its Boat.
 */
using UnityEngine;

namespace ylands {
    public class BoatAnimation : MonoBehaviour {
        public Animator SailsAnimator;
        public Animator FlagAnimator;
        public Animator RudderAnimator;
        
        public Boat Boat;
        
        public void SailsReady(int ready)
        {
            if (Boat != null) {
                // Any positive value lets the boat move; zero or less stops it, and
                // OnForwardMovementStart is called either way.
                Boat.CanMove = ready > 0;
                Boat.OnForwardMovementStart();
            }
        }

        internal void SetWindParams(float movingCoef)
        {
            // Wind force 0..2 maps to 0.1..1.0 and is then scaled by movingCoef. For example,
            // force 1 gives 0.55, and a coefficient of 0.5 makes that 0.275. Forces above 2 clamp
            // to 1.0.
            float wind = Mathf.Lerp(0.1f, 1.0f, Mathf.InverseLerp(0f, 2f, CSingleton<WindManager>.Instance.WindForce)) * movingCoef;
            SailsAnimator.SetFloat("Wind", wind);
            FlagAnimator.SetFloat("Wind", wind);
        }

        internal void SetSailsAnim(bool down){
            SailsAnimator.SetBool("Sail", down);
        }

        internal void SetRudderAnim(bool controlled, Vector2 motionDirection) {
            RudderAnimator.SetBool(AnimatorNameHash.Driving, controlled);
            RudderAnimator.SetFloat(AnimatorNameHash.DrivingFwd, motionDirection.y);
            RudderAnimator.SetFloat(AnimatorNameHash.DrivingLat, motionDirection.x);
        }
    }
}
