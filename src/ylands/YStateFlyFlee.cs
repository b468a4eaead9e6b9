/*
 * Makes a fleeing animal take to the air and decides when it may land. On entry it switches to
 * flying, records the launch point and requests a flying path toward a point 5 units along
 * GetMoveDirection. Update follows the path handed back through the callback and steers by
 * GetMoveDirection while none is held. It requests a new path whenever following fails.
 * GetMoveDirection heads away from the threat, choosing to climb or descend from distance and
 * terrain height, with a short delay before switching. MinimumFleeDistanceRan lands the animal
 * once it is far from the threat over solid ground; over fluid it sets a return target instead.
 */
using UnityEngine;
using TerrainEngine;


namespace ylands
{
    /// <summary>
    /// State used by animals when they want to flee from the threat. Threat might be the
    /// nearest player or the specific position.
    /// </summary>
    class YStateFlyFlee : YStateFlee
    {
        float landingDistanceSqr;
        float landingNearSqr;

        Vector3 m_fleeStartPosition;

        public YStateFlyFlee(YFSM.States name, Animal animal, float minimumDistanceToFlee)
            : base(name, animal, minimumDistanceToFlee)
        {
            // Example: minimumDistanceToFlee 12 gives landingDistanceSqr 36 (half the distance,
            // squared) and landingNearSqr 64 (two thirds, squared).
            landingDistanceSqr = minimumDistanceToFlee / 2 * (minimumDistanceToFlee / 2);
            landingNearSqr = minimumDistanceToFlee * 2 / 3 * (minimumDistanceToFlee * 2 / 3);
        }

        public override void OnEnterState(TransitionPayload payload)
        {
            // The base call sets the threat and the start position that GetThreatPosition and
            // base.MinimumFleeDistanceRan rely on.
            base.OnEnterState(payload);

            Animal.Script.Animation.PlayAnimFlying(true);
            Animal.CurrentMotionType = Animal.MotionType.Flying;

            m_fleeStartPosition = Animal.Transform.position;

            m_flyingUp = true;

            m_returnFromSea = false;
            
            FindPathToFlee();
        }

        private Vector3 GetMoveDirection()
        {
            var distanceFromPlayer = Vector3.SqrMagnitude(Animal.Transform.position - GetThreatPosition());
            var distanceFromLaunch = Vector3.SqrMagnitude(Animal.Transform.position - m_fleeStartPosition);
            var minSqDistance = Mathf.Min(distanceFromLaunch, distanceFromPlayer);

            // Far from the threat the launch distance is ignored. With landingDistanceSqr 36, once
            // the threat is more than 108 squared (about 10.4) away, only the threat distance
            // counts.
            if (landingDistanceSqr * 3 < distanceFromPlayer)
            {
                minSqDistance = distanceFromPlayer;
            }

            var engine = Animal.World.Engine;
            // Points from the threat to the animal, so moving along it flees. Its y component is
            // replaced below.
            var flatVectorToTarget = (Animal.Transform.position - GetThreatPosition());

            // Find the highest terrain height here and ahead
            float heightohhh = Mathf.Max(
                TerrainUtil.GetCurrentHeight(engine, Animal.Position, 5),
                TerrainUtil.GetCurrentHeight(engine, Animal.Position + flatVectorToTarget.normalized * 2, 5));

            // Caps the terrain value at the animal's height above WaterLevel.
            if (heightohhh > (Animal.Transform.position.y - g.Constant.WaterLevel))
            {
                heightohhh = Animal.Transform.position.y - g.Constant.WaterLevel;
            }

            // so if he is flying up, set bool, otherwise flying down, set the bool. 
            var flyingUp = (minSqDistance < landingDistanceSqr && heightohhh < 20);

            // The wanted climb or descent must differ continuously for longer than
            // TimeToChangeRisingFalling before m_flyingUp flips; any frame that agrees resets the
            // count. The count adds Time.deltaTime, not the Update argument.
            if (m_flyingUp != flyingUp)
            {
                m_flyingUpDownTime += Time.deltaTime;

                if (m_flyingUpDownTime > TimeToChangeRisingFalling)
                {
                    m_flyingUp = flyingUp;
                }
            }
            else
            {
                m_flyingUpDownTime = 0;
            }

            if (m_returnFromSea)
            {
                flatVectorToTarget = m_targetIfReturningFromSea - Animal.Transform.position;
            }

            flatVectorToTarget.Normalize();

            // Above WaterLevel + 1, climbing uses 1.5 over low terrain (below 3) and 0.5
            // otherwise, while descending uses -0.5. At or below that height the animal always
            // climbs at 0.5.
            if (Animal.Transform.position.y > g.Constant.WaterLevel + 1)
            {
                flatVectorToTarget.y = m_flyingUp
                    ? (heightohhh < 3 ? 1.5f : 0.5f)
                    : -0.5f;
            }
            else
            {
                flatVectorToTarget.y = 0.5f;
            }


            // Overrides the choice above. Example: a height of 8 gives a y of -2, pulling the
            // animal down once it is beyond landingNearSqr.
            if (Animal.Transform.position.y > g.Constant.WaterLevel &&
                minSqDistance > landingNearSqr && heightohhh > 0.5f)
            {
                // Force it to land when it's far enough
                flatVectorToTarget.y = -heightohhh / 4;
            }

            return flatVectorToTarget.normalized;
        }

        private void FindPathToFlee()
        {
            var destination = Animal.Transform.position + GetMoveDirection() * 5;
            var callback = new Callback<YPathToFollow>(OnPathFoundDelegate, this);
            Animal.FindPath(destination, callback, PathTypes.FLYING_PATH, 5000);
        }

        /// <summary>
        /// The lambda captures nothing. The instance travels as the callback's state object and is
        /// cast back here.
        /// </summary>
        static readonly System.Action<YPathToFollow, object> OnPathFoundDelegate =
            (path, _self) => ((YStateFlyFlee) _self).m_pathToFollow = path;

        bool m_flyingUp;
        float m_flyingUpDownTime;
        const float TimeToChangeRisingFalling = 0.1f;

        bool m_returnFromSea;
        Vector3 m_targetIfReturningFromSea;

        public override void Update(float deltaTime, ref Vector3 moveDirection, ref float moveSpeed)
        {
            if (m_returnFromSea)
            {
                // Within about 2.24 units horizontally (5 squared), the return is over and fleeing
                // from the threat resumes.
                if (VectorUtil.FlatDistanceSqr(m_targetIfReturningFromSea, Animal.Position) < 5.0f)
                    m_returnFromSea = false;
            }

            if (m_pathToFollow == null)
            {
                moveDirection = GetMoveDirection();
            }
            else
            {
                if (!FollowPath(m_pathToFollow, ref moveDirection))
                {
                    // The old path stays in m_pathToFollow until the callback replaces it.
                    FindPathToFlee();
                }
            }

            moveSpeed = 2.0f;
        }

        public override void OnLeaveState()
        {
            Animal.Script.Animation.PlayAnimFlying(false);
            Animal.CurrentMotionType = Animal.MotionType.Walking;
        }

        public override bool MinimumFleeDistanceRan()
        {
            if (m_returnFromSea)
            {
                // While returning from the sea, the animal never counts as having fled far enough.
                return false;
            }

            var world = Animal.World.Engine;

            var distanceFromPlayer = Vector3.SqrMagnitude(Animal.Transform.position - GetThreatPosition());
            bool accepted = distanceFromPlayer > m_minimumSqDistanceToFlee;

            if (accepted)
            {
                VoxelRaycastHit hit = new VoxelRaycastHit();
                // Probes 40 units down; fluid below means landing here is refused.
                var success = TerrainRaycaster.Raycast(world, Animal.Position, Vector3.down, 40, ref hit);

                if (success && hit.VoxelType == VoxelTypes.FLUID)
                {
                    m_returnFromSea = true;
                    // Mirrors the current position through the launch point. Example: a start at x
                    // 0 and the animal at x 10 give a target at x -10.
                    m_targetIfReturningFromSea = m_fleeStartPosition + m_fleeStartPosition - Animal.Position;

                    success = TerrainRaycaster.Raycast(world, m_targetIfReturningFromSea, Vector3.down, 40, ref hit);

                    if (success && hit.VoxelType == VoxelTypes.FLUID)
                    {
                        // If the mirrored point is over fluid too, the animal aims for its spawn
                        // position and measures from here.
                        m_targetIfReturningFromSea = Animal.SpawnPosition;
                        m_fleeStartPosition = Animal.Position;
                    }

                    return false;
                }
                else
                {
                    Animal.Script.Animation.PlayAnimFlying(false);
                    Animal.CurrentMotionType = Animal.MotionType.Walking;
                }
            }
            else
            {
                // The animal is too close to the threat again, so flight resumes.
                Animal.Script.Animation.PlayAnimFlying(true);
                Animal.CurrentMotionType = Animal.MotionType.Flying;
            }

            // Both the distance from the threat and the base check of distance from the start
            // position must pass.
            return accepted && base.MinimumFleeDistanceRan();
        }
    }
}
