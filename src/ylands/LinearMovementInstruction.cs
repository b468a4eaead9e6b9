/*
 * Moves a pose in a straight line from start to end under constant acceleration. Start derives the
 * travel time from the average of the two speeds and the acceleration from their difference.
 * Update advances time and lerps position and rotation by the share of distance covered.
 */
using UnityEngine;
using ylands.persistence;
using Debug = UnityEngine.Debug;

namespace ylands
{
    public class LinearMovementInstruction : MovementInstruction
    {
        public Vector3 StartPosition;
        public Quaternion StartRotation;
        
        public Vector3 EndPosition;
        public Quaternion EndRotation;

        public float StartSpeed;
        public float EndSpeed;
        
        private float TotalDistance;
        private float TotalTime;

        private float Speed;
        private float Acceleration;

        private bool zeroDistance;
        
        public override void Start()
        {
            TotalDistance = Vector3.Distance(StartPosition, EndPosition);

            var averageSpeed = (StartSpeed + EndSpeed) / 2;
            // Example: 10 units with speeds 0 to 10 give an average of 5, a time of 2 and an
            // acceleration of 5. At t=2, F gives (0 + 0.5*5*4)/10 = 1.
            if (TotalDistance > Mathf.Epsilon)
            {
                TotalTime = TotalDistance / averageSpeed;
                Acceleration = (EndSpeed - StartSpeed) / TotalTime;
                zeroDistance = false;
            }
            else
            {
                // With no distance the pose is held while the fraction rises at 0.3 per second, so
                // the hold lasts about 3.33 seconds.
                Speed = 0.3f;
                TotalTime = 1f / Speed;
                zeroDistance = true;
            }
        }

        public override float Update(float deltaTime, out Vector3 position, out Quaternion rotation)
        {
            Time += deltaTime;


            float fraction;
            if (zeroDistance)
            {
                fraction = Time * Speed;
            }
            else
            {
                //distance = speed * t + 0.5f * a * t * t
                fraction = F();
            }
            
            position = Vector3.Lerp(StartPosition, EndPosition, fraction);
            rotation = Quaternion.Lerp(StartRotation, EndRotation, fraction);

            // Returns the time spent past the end of the movement, and zero while still moving.
            if (fraction > 1)
            {
                return Time - TotalTime;
            }
            
            return 0.0f;
        }

        private float F()
        {
            return (StartSpeed * Time + 0.5f * Acceleration * Time * Time) / TotalDistance;
        }
    }
}
