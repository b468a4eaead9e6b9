/*
 * Flees on land. On entry it asks for a path to a point eight times the threat-to-animal vector
 * away. Each update follows that path, or steers straight away from the threat when there is no
 * path. When path following fails, it requests a new path 5 units ahead in the flee direction.
 * While stuck, it starts a detour of up to 3 s along the direction toward the threat, turned by 30
 * to 90 degrees to either side. Movement speed is always set to 1.
 */
using UnityEngine;

namespace ylands
{
    internal class YStateLandFlee : YStateFlee
    {
        /// <summary>
        /// While true, the detour direction replaces the straight flee direction.
        /// </summary>
        private bool m_tryingToUnstuck;
        private float m_timeTryingToUnstuck;
        private Vector3 m_directionWhileTryingToUnstuck;
        private Vector3 m_startPositionOfUnstuckingTry;

        private const float TimeLimitToTryToUnstuck = 3.0f;

        public YStateLandFlee(YFSM.States name, Animal animal, float minimumDistanceToFlee)
            : base(name, animal, minimumDistanceToFlee)
        {
        }

        public override void OnEnterState(TransitionPayload payload)
        {
            base.OnEnterState(payload);

            m_tryingToUnstuck = false;

            // The flee target is the away-from-threat vector scaled by 8, offset from the animal's position.
            FindPath(Animal.Transform.position + (Animal.Transform.position - GetThreatPosition()) * 8.0f, 5000);
        }

        public override void Update(float deltaTime,
                                    ref Vector3 moveDirection,
                                    ref float moveSpeed)
        {
            if (Animal.Stuck)
            {
                // A new detour starts when none is running, or when the animal is still stuck
                // after more than 2 s and has moved less than 1 unit (squared 1) from where the
                // detour began.
                if(!m_tryingToUnstuck || ((Animal.Position - m_startPositionOfUnstuckingTry).sqrMagnitude < 1.0f &&
                                          m_timeTryingToUnstuck > 2.0f))
                {
                    m_startPositionOfUnstuckingTry = Animal.Position;
                    m_timeTryingToUnstuck = 0.0f;
                    m_tryingToUnstuck = true;
                    m_directionWhileTryingToUnstuck = GetThreatPosition() - Animal.Transform.position;

                    // The angle is pushed 30 degrees away from zero, so its size ends up between
                    // 30 and 90 degrees; for example, -0.5 rad becomes about -1.02 rad.
                    float rotationAngle = UnityEngine.Random.Range(-Mathf.PI / 3.0f, Mathf.PI / 3.0f);

                    if (rotationAngle < 0)
                    {
                        rotationAngle -= Mathf.PI / 6.0f;
                    }
                    else
                    {
                        rotationAngle += Mathf.PI / 6.0f;
                    }

                    // Rotates the direction about the vertical axis on the XZ plane. The old x is
                    // saved because x is overwritten before z is computed from it.
                    float previousX = m_directionWhileTryingToUnstuck.x;
                    m_directionWhileTryingToUnstuck.x = previousX * Mathf.Cos(rotationAngle) +
                                                        m_directionWhileTryingToUnstuck.z * Mathf.Sin(rotationAngle);
                    m_directionWhileTryingToUnstuck.z = -previousX * Mathf.Sin(rotationAngle) +
                                                         m_directionWhileTryingToUnstuck.z * Mathf.Cos(rotationAngle);
                }
            }

            if (m_tryingToUnstuck)
            {
                m_timeTryingToUnstuck += Time.deltaTime;
                // A detour ends after 3 s whether or not the animal is still stuck.
                if (m_timeTryingToUnstuck > TimeLimitToTryToUnstuck)
                {
                    m_tryingToUnstuck = false;
                }
            }

            if (m_lastPath == null)
            {
                moveDirection = m_tryingToUnstuck ? m_directionWhileTryingToUnstuck : Animal.Transform.position - GetThreatPosition();
            }
            else if(!FollowPath(m_lastPath, ref moveDirection))
            {
                // The direction is normalised so the replanned target lies exactly 5 units away.
                moveDirection = m_tryingToUnstuck ? m_directionWhileTryingToUnstuck : Animal.Transform.position - GetThreatPosition();

                moveDirection.Normalize();

                // The 5-unit vector is offset from the animal's position.
                Vector3 newPoint = Animal.Transform.position + moveDirection * 5.0f;

                FindPath(newPoint, 5000);
            }

            moveSpeed = 1;
        }

        public override void OnLeaveState()
        {
        }

        /// <summary>
        /// True only when the animal is further from the threat than the minimum flee distance and
        /// the base condition also holds.
        /// </summary>
        public override bool MinimumFleeDistanceRan()
        {
            var distance = Animal.Transform.position - GetThreatPosition();
            return distance.sqrMagnitude > m_minimumSqDistanceToFlee
                                && base.MinimumFleeDistanceRan();
        }
    }
}
