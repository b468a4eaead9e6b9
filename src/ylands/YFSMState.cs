/*
 * Base class for the states of an animal's state machine. Each state owns its outgoing
 * transitions, its animal and an extra leaving delay, and subclasses implement entering, updating
 * and leaving. It also offers asynchronous ground path finding: FindPath raises
 * m_findingPathToPlayer and asks the animal for a path with a callback. OnPathFound stores the
 * result in m_lastPath and lowers the flag only when no path came back. FollowPath then steers
 * along the stored breadcrumbs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Base type for data handed to OnEnterState through a transition's Payload.
    /// </summary>
    public abstract class TransitionPayload
    {
        protected TransitionPayload() { }
    }

    public abstract class YFSMState
    {
        public YFSMState(YFSM.States name, Animal animal)
        {
            Name = name;
            m_Animal = animal;
            m_LeavingTime = 0.0f;
            m_Transitions = new List<YFSMTransition>();
        }

        public YFSM.States Name { get; private set; }

        public List<YFSMTransition> Transitions
        {
            get { return m_Transitions; }
        }

        protected Animal Animal
        {
            get { return m_Animal; }
        }

        /// <summary>
        /// YFSMTransition adds this value to its own leaving time when it fires. A value of 1.0
        /// here plus 0.5 on the transition delays the switch by 1.5 seconds.
        /// </summary>
        public float LeavingTime
        {
            get { return m_LeavingTime; }
            set { m_LeavingTime = value; } 
        }

        public abstract void OnEnterState(TransitionPayload payload);
        public abstract void Update(float deltaTime, ref Vector3 moveDirection,  ref float moveSpeed);

        public abstract void OnLeaveState();

        public virtual void OnSoonLeaveState(float timeToLeaveCurrentState) { }

        public virtual void OnGameObjectEnableChanged(bool enable) { }

        /// <summary>
        /// A single static delegate serves every call. The state instance travels as the object
        /// argument of the callback.
        /// </summary>
        private static readonly Action<YPathToFollow, object> OnPathFoundDelegate = OnPathFound;

        private static void OnPathFound(YPathToFollow path, object _self)
        {
            YFSMState self = (YFSMState)_self;

            if (path == null)
            {
                self.m_findingPathToPlayer = false;
            }
            else
            {
                // Moves the path's cursor to just past the breadcrumb nearest the animal's
                // position at the moment the result arrives.
                path.UpdateToPosition(self.Animal.Position);
            }

            self.m_lastPath = path;
        }

        protected void FindPath(Vector3 targetDestination, int pathVoxelLimit = 5000)
        {
            // The flag is set before the request, so it is already true if the callback runs
            // during the FindPath call.
            m_findingPathToPlayer = true;
            Callback<YPathToFollow> cb = new Callback<YPathToFollow>(OnPathFoundDelegate, this);
            Animal.FindPath(targetDestination, cb, TerrainEngine.PathTypes.GROUND_PATH, pathVoxelLimit);
        }

        protected bool FollowPath(YPathToFollow pathToFollow, ref Vector3 moveDirection)
        {
            if (pathToFollow != null)
            {
                if (!pathToFollow.IsInTheEnd())
                {
                    /// follow path
                    Vector3 currentPathPoint = pathToFollow.CurrentBread;

                    Vector3 currentVector = currentPathPoint - Animal.Transform.position;
                    float currentDistance = currentVector.magnitude;

                    Vector3 nextPathPoint = pathToFollow.NextBread;
                    Vector3 nextVector = nextPathPoint - Animal.Transform.position;
                    float nextDistance = nextVector.magnitude;

                    // Skips ahead while the following point is closer than the current one. With
                    // the animal at 0, the current point at 3 and the next at 1, the cursor
                    // advances. NextBread clamps to the last point, so the loop stops there at
                    // equal distances.
                    while (nextDistance < currentDistance)
                    {
                        currentPathPoint = nextPathPoint;
                        currentVector = nextVector;
                        currentDistance = nextDistance;

                        pathToFollow.ToNextBread();

                        nextPathPoint = pathToFollow.NextBread;
                        nextVector = nextPathPoint - Animal.Transform.position;
                        nextDistance = nextVector.magnitude;
                    }

                    // Drops points within 0.5 units. If this runs past the end, currentDistance
                    // keeps its last small value and the method returns false.
                    while (currentDistance < 0.5f && !pathToFollow.IsInTheEnd())
                    {
                        pathToFollow.ToNextBread();
                        if (!pathToFollow.IsInTheEnd())
                        {
                            currentPathPoint = pathToFollow.CurrentBread;
                            currentVector = currentPathPoint - Animal.Transform.position;
                            currentDistance = currentVector.magnitude;
                        }
                    }
                    Animal.DebugCurrentBreadID = pathToFollow._currentBreadId;
                    // On true, moveDirection is the unnormalized vector to the current point. On
                    // false, moveDirection is left untouched.
                    if (currentDistance > 0.5)
                    {
                        moveDirection = currentVector;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false by default. Subclasses override it to allow the animal to jump.
        /// </summary>
        public virtual bool CanJumpForUnstucking()
        {
            return false;
        }
        #region private members

        private List<YFSMTransition> m_Transitions;
        private Animal m_Animal;
        private float m_LeavingTime;

        /// <summary>
        /// FindPath sets this to true, and OnPathFound sets it back to false only when the search
        /// returned no path.
        /// </summary>
        protected bool m_findingPathToPlayer = false;
        protected YPathToFollow m_lastPath = null;

        bool m_tryingToUnstuck= false;
        float m_timeTryingToUnstuck = 0.0f;

        Vector3 m_directionWhileTryingToUnstuck;
        Vector3 m_startPositionOfUnstuckingTry;

        private const float TimeLimitToTryToUnstuck = 3.0f;
        #endregion
    }
}
