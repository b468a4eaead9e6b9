using UnityEngine;


namespace ylands
{
    /// <summary>
    /// State used by animals when they want to flee from the threat. Threat might be the
    /// nearest player or the specific position.
    /// </summary>
    abstract class YStateFlee : YFSMState
    {
        protected float m_minimumSqDistanceToFlee;

        protected YPathToFollow m_pathToFollow;
        private Vector3 m_animalStartPosition;

        public YStateFlee(YFSM.States name, Animal animal, float minimumDistanceToFlee)
            : base(name, animal)
        {
            // Stored squared so comparisons with SqrMagnitude need no square root. For example, a
            // flee distance of 10 stores 100.
            m_minimumSqDistanceToFlee = minimumDistanceToFlee * minimumDistanceToFlee;
        }

        public class FleeTransitionPayload : TransitionPayload
        {
            public Vector3 threatPosition;

            public FleeTransitionPayload(Vector3 threatPosition)
            {
                this.threatPosition = threatPosition;
            }
        }

        private enum ThreatKind
        {
            NearestPlayer,
            SpecificPosition
        }

        private ThreatKind m_threatKind;
        private Vector3 m_threatPosition;

        protected Vector3 GetThreatPosition()
        {
            if (m_threatKind == ThreatKind.NearestPlayer)
            {
                // With no explicit threat, the threat follows the nearest player every frame.
                return Animal.NearestPlayerPosition;
            }
            else
            {
                // When threat position is specified, we check whether there's not player nearer...
                if ((Animal.NearestPlayerPosition - Animal.Position).sqrMagnitude < (Animal.Position - m_threatPosition).sqrMagnitude)
                {
                    // ... in that case we should react to the nearest player instead
                    m_threatKind = ThreatKind.NearestPlayer;
                    // The switch to NearestPlayer is permanent for this visit to the state. The
                    // fixed position is not checked again.
                    return Animal.NearestPlayerPosition;
                }
                // Otherwise, return the threat position.
                return m_threatPosition;
            }
        }

        public override void OnEnterState(TransitionPayload payload)
        {
            m_animalStartPosition = Animal.Position;

            // Any non-null payload is cast to FleeTransitionPayload. A payload of another type
            // makes the cast null and throws here.
            if (payload != null)
            {
                m_threatKind = ThreatKind.SpecificPosition;
                m_threatPosition = (payload as FleeTransitionPayload).threatPosition;
            }
            else
            {
                m_threatKind = ThreatKind.NearestPlayer;
            }
        }

        public virtual bool MinimumFleeDistanceRan()
        {
            // Measured from where the animal entered the state, not from the threat.
            return Vector3.SqrMagnitude(Animal.Position - m_animalStartPosition) > m_minimumSqDistanceToFlee;
        }

        public override bool CanJumpForUnstucking()
        {
            return true;
        }
    }
}
