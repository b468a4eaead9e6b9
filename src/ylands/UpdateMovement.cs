/*
 * Holds the movement leaves. FollowPathAction steers along the animal's PathToFollow, and
 * MoveToTargetAction heads straight for the target. Both set a move direction and a speed capped
 * by MaxMoveSpeed each tick, and both give up with FAILURE when the animal is not moving after
 * more than five updates. PlayIdleAnimationAction starts an idle animation on initialization and
 * switches back when it terminates.
 */
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// An action node that updates the movement direction and desired speed of an entity.
    /// </summary>
    public class FollowPathAction: Leaf
    {
        private float _speed;

        public FollowPathAction(Animal animal, float speed) : base(animal)
        {
            _speed = speed;
        }

        /// <summary>
        /// Returns false when there is no path, the path is finished, or every remaining waypoint
        /// is within 0.5 units; otherwise it writes the unnormalized offset to the chosen waypoint.
        /// </summary>
        private bool FollowPath(PathToFollow pathToFollow, ref Vector3 moveDirection)
        {
            if (pathToFollow != null && !pathToFollow.IsInTheEnd())
            {
                var currentBreadPosition = pathToFollow.CurrentBread;
                Vector3 currentDiff = currentBreadPosition - _animal.Transform.position;
                float currentMagnitude = currentDiff.FlatMagnitude();

                var nextBreadPosition = pathToFollow.NextBread;
                Vector3 nextDiff = nextBreadPosition - _animal.Transform.position;
                float nextMagnitude = nextDiff.FlatMagnitude();

                // Skips passed waypoints while the next one is closer than the current one. At the
                // last waypoint NextBread returns the same point, the distances are equal and the
                // loop stops.
                while (nextMagnitude < currentMagnitude)
                {
                    currentBreadPosition = nextBreadPosition;
                    currentDiff = nextDiff;
                    currentMagnitude = nextMagnitude;

                    pathToFollow.ToNextBread();
                    nextBreadPosition = pathToFollow.NextBread;
                    nextDiff = nextBreadPosition - _animal.Transform.position;
                    nextMagnitude = nextDiff.FlatMagnitude();
                }

                // Steps past waypoints within 0.5 units. Example: at the final waypoint 0.3 away,
                // the index moves past the end, the distance stays 0.3 and the method returns
                // false.
                while(currentMagnitude < 0.5f && !pathToFollow.IsInTheEnd())
                {
                    pathToFollow.ToNextBread();
                    if(!pathToFollow.IsInTheEnd())
                    {
                        currentBreadPosition = pathToFollow.CurrentBread;
                        currentDiff = currentBreadPosition - _animal.Transform.position;
                        currentMagnitude = currentDiff.FlatMagnitude();
                    }
                }

                if (currentMagnitude > 0.5)
                {
                    moveDirection = currentDiff;
                    return true;
                }
            }
            return false;
        }

        public override Behaviour.BehaviourState Update()
        {
            // A squared distance below 2 means closer than about 1.41 units.
            if ((_animal.Target - _animal.Transform.position).sqrMagnitude < 2f)
            {
                return Behaviour.BehaviourState.SUCCESS;
            }
            Vector3 direction = default(Vector3);

            // A path with nothing left to follow also counts as arrival.
            if(!FollowPath(_animal.Path, ref direction))
            {
                return Behaviour.BehaviourState.SUCCESS;
            }

            // When stuck, the path is replaced by an empty one, which IsInTheEnd reports as
            // finished, so FindPathAction searches again instead of skipping.
            if(_currentTick > 5 && !_animal.IsMoving())
            {
                _animal.Path = new PathToFollow();
                return Behaviour.BehaviourState.FAILURE;
            }
            
            _animal.MoveDirection = direction;
            _animal.DesiredSpeed = Mathf.Min(_speed, _animal.MaxMoveSpeed);

            return Behaviour.BehaviourState.RUNNING;
        }
    }

    public class MoveToTargetAction: Leaf
    {
        private float _speed;

        public MoveToTargetAction(Animal animal, float speed) : base(animal)
        {
            _speed = speed;
        }

        public override Behaviour.BehaviourState Update()
        {
            // The arrival radius here is 2 units (squared 4). Clearing the target lets
            // FindRandomMoveTargetAction pick a new one.
            if ((_animal.Target - _animal.Transform.position).sqrMagnitude < 4f)
            {
                _animal.Target = Vector3.zero;
                return Behaviour.BehaviourState.SUCCESS;
            }

            Debug.DrawLine(_animal.Target, _animal.Target + Vector3.up, Color.cyan);
            
            _animal.MoveDirection = (_animal.Target - _animal.Transform.position).normalized;
            _animal.DesiredSpeed = Mathf.Min(_speed, _animal.MaxMoveSpeed);

            // Same stuck check as FollowPathAction; clearing the target makes the next
            // random-target pick start over.
            if(_currentTick > 5 && !_animal.IsMoving())
            {
                _animal.Target = Vector3.zero;
                return Behaviour.BehaviourState.FAILURE;
            }

            return Behaviour.BehaviourState.RUNNING;
        }
    }

    public class PlayIdleAnimationAction : Leaf
    {
        /// <summary>
        /// Set on initialization and cleared only in OnTerminate, which runs only after Update
        /// returns something other than RUNNING; Update returns RUNNING while the flag is set.
        /// </summary>
        private bool _isAnimationPlaying;

        public PlayIdleAnimationAction(Animal animal) : base(animal)
        {
        }

        public override void OnInitialize()
        {
            _isAnimationPlaying = true;
            _animal.Script.Animation.PlayRandomIdleAnim(Random.Range(0f, 4f));
        }

        public override void OnTerminate(Behaviour.BehaviourState state)
        {
            // Switches back to the plain idle animation whenever the node terminates.
            _animal.Script.Animation.PlayIdleAnim(0f);
            _isAnimationPlaying = false;
        }

        public override Behaviour.BehaviourState Update()
        {
            if (_isAnimationPlaying)
            {
                return Behaviour.BehaviourState.RUNNING;
            }
            
            return Behaviour.BehaviourState.SUCCESS;
        }
    }
}
