using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Wandering state for predators. If the Player is near only hunts him.
    /// </summary>
    class YStateHunting : YFSMState
    {
        private const float MinTimeToChangeDirection = 5.0f;
        private const float MaxTimeToChangeDirection = 10.0f;
        private Vector3 m_TargetHuntingPlace;
        private Vector3 m_MoveDirection;
        private float m_TimeToChangeDirecton;

        private HuntingTransitionPayload m_Payload;

        private bool m_NotHuntingAndToClose;

        // class holds information about hunting scenario
        public class HuntingTransitionPayload : TransitionPayload
        {
            public bool huntPlayer;

            public HuntingTransitionPayload(bool huntPlayer)
            {
                this.huntPlayer = huntPlayer;
            }
        }

        public YStateHunting(YFSM.States name, Animal animal)
            : base(name, animal)
        {
        }

        public override void OnEnterState(TransitionPayload payload)
        {
            m_Payload = payload as HuntingTransitionPayload;

            if (m_Payload == null)
            {
                // A missing payload defaults to hunting the player, so IsUnsuccessfulHunt then
                // always returns false.
                m_Payload = new HuntingTransitionPayload(true);
            }

            UpdateTargetHuntingPlacePosition();
            m_TimeToChangeDirecton = 0.0f;
            m_findingPathToPlayer = false;
            m_NotHuntingAndToClose = false;
        }

        /// <summary>
        /// Compute new hunt position. The idea is that we choose random places in 40m circle around animal
        /// which is in 60 degree wide cone in front of the player. This should make our chasing more interesting.
        /// </summary>
        private void UpdateTargetHuntingPlacePosition()
        {
            Vector3 forwardVector = Animal.NearestPlayerPosition - Animal.Position;
            forwardVector.Normalize();

            // get random y rotation + or - 30 degrees
            float playerAnimalAngle = Random.Range(-Mathf.PI / 6, Mathf.PI / 6);
            float cos = Mathf.Cos(playerAnimalAngle);
            float sin = Mathf.Sin(playerAnimalAngle);

            float forwardX = forwardVector.x;
            forwardVector.x = forwardX * cos + forwardVector.z * sin;
            forwardVector.z = -forwardX * sin + forwardVector.z * cos;

            // we have the forward vector, put it as distance of the sphere radius and choose as a target position
            m_TargetHuntingPlace = Animal.Position + forwardVector * 40.0f;
        }

        public override void Update(float deltaTime, ref Vector3 moveDirection, ref float moveSpeed)
        {
            // Once an unsuccessful hunt with the player too close has been reported, the animal
            // stops steering in this state.
            if (m_NotHuntingAndToClose)
            {
                return;
            }

            // Starting the timer at 0 in OnEnterState forces a new direction on the first update.
            m_TimeToChangeDirecton -= deltaTime;

            if (m_TimeToChangeDirecton <= 0.0f)
            {
                UpdateTargetHuntingPlacePosition();

                // Random time to change directions
                m_TimeToChangeDirecton = Random.Range(MinTimeToChangeDirection, MaxTimeToChangeDirection);

                // Random direction to move in is towards this target = positioned on x/z plane towards this direction
                m_MoveDirection = m_TargetHuntingPlace - Animal.Position;

                // When stuck, the animal asks for a path and picks any direction. It also retries
                // sooner, after the 5-second minimum.
                float radians = Random.Range(-30.0f * (Mathf.PI / 180.0f), 30.0f * (Mathf.PI / 180.0f));
                if (Animal.Stuck)
                {
                    FindPath(m_TargetHuntingPlace, 19000);
                    radians = Random.Range(-180.0f * (Mathf.PI / 180.0f), 180.0f * (Mathf.PI / 180.0f));
                    m_TimeToChangeDirecton = MinTimeToChangeDirection;
                }

                float moveX = m_MoveDirection.x;
                m_MoveDirection.x = moveX * Mathf.Cos(radians) + m_MoveDirection.z * Mathf.Sin(radians);
                m_MoveDirection.z = -moveX * Mathf.Sin(radians) + m_MoveDirection.z * Mathf.Cos(radians);
            }

            moveSpeed = 0.5f;

            if (m_lastPath != null)
            {
                // use old path
                if (!FollowPath(m_lastPath, ref moveDirection))
                {
                    m_lastPath = null;
                }

                if (Animal.Stuck)
                {
                    // Being stuck while following a path uses up the timer twice as fast, so a
                    // blocked path is dropped sooner.
                    m_TimeToChangeDirecton -= deltaTime;    
                }

                if (m_TimeToChangeDirecton <= 0.0f)
                {
                    m_TimeToChangeDirecton = Random.Range(MinTimeToChangeDirection, MaxTimeToChangeDirection);
                    m_lastPath = null;
                    m_findingPathToPlayer = false;
                }
            }
            else
            {
                moveDirection = m_MoveDirection;
            }
        }

        /// <summary>
        /// Returns true if the animal stopped hunting and should 'sleep'
        /// </summary>
        /// <returns></returns>
        public bool IsUnsuccessfulHunt()
        {
            // Hunts that target the player never count as unsuccessful.
            if (m_Payload.huntPlayer)
            {
                return false;
            }

            if (!Animal.HasMoved())
            {
                return true;
            }

            // This has a side effect: when the player is within 2.5 times the awake distance,
            // Update stops moving the animal.
            m_NotHuntingAndToClose = Animal.PlayerDistance < Animal.Prototype.Behaviour.MeetingHumanFarContact.distanceAwake * 2.5f;
            return m_NotHuntingAndToClose;
        }

        public override void OnLeaveState()
        {
        }

        public override bool CanJumpForUnstucking()
        {
            return true;
        }
    }
}
