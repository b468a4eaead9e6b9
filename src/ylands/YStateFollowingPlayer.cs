/*
 * Moves an animal after Animal.PlayerToFollow. Closer than about 3.9 units (15 squared), it only
 * turns toward the player. Otherwise it requests a path at most every 0.5, after a first wait of
 * 0.25. It waits for the call reaction to end, then walks the path or heads straight at the
 * player.
 */
using UnityEngine;


namespace ylands
{
    class YStateFollowingPlayer : YFSMState
    {
        private PassiveTimer m_lookForNewPathWatch;
        private const float MinTimeToChangeDirection = 1.0f;

        public YStateFollowingPlayer(YFSM.States name, Animal animal)
            : base(name, animal)
        {
            m_lookForNewPathWatch = new PassiveTimer();
        }

        public override void OnEnterState(TransitionPayload payload)
        {
            m_findingPathToPlayer = false;
            m_lastPath = null;

            m_lookForNewPathWatch.Start(0.25f); 
        }

        public override void Update(float deltaTime, ref Vector3 moveDirection, ref float moveSpeed)
        {
            if (Animal.PlayerToFollow == null)
            {
                Debug.LogError("PlayerToFollow is null. Did you forget to set the player?");
                return;
            }

            // If user is close, don't follow him, just turn to him
            if ((Animal.PlayerToFollow.Position - Animal.Position).sqrMagnitude < 15.0f)
            {
                moveDirection = Animal.PlayerToFollow.Position - Animal.Position;
                moveSpeed = 0.0f;
                return;
            }

            // A new request is made only when no search is running and the timer has expired,
            // which limits path requests.
            if (!Animal.IsSearchingPath && m_lookForNewPathWatch.HasExpired())
            {
                m_lookForNewPathWatch.Start(0.5f);
                FindPath(Animal.PlayerToFollow.Position, 2000);
            }

            // Wait until call reaction animation ends, then follow player normally.
            if (!Animal.HasCallReactionEnded)
            {
                return;
            }


            moveSpeed = 1.0f;

            if (m_lastPath == null)
            {
                moveDirection = Animal.PlayerToFollow.Position - Animal.Position;
            }
            else
            {
                if (!FollowPath(m_lastPath, ref moveDirection))
                {
                    // A failed path falls back to the direct heading while the next request is
                    // pending.
                    moveDirection = Animal.PlayerToFollow.Position - Animal.Position;
                }
            }
        }

        public override void OnLeaveState()
        {
            // Leaving clears the follow settings, so re-entering needs PlayerToFollow set again.
            Animal.ShouldFollowPlayer = false;
            Animal.PlayerToFollow = null;
            m_lookForNewPathWatch.Stop();
        }
    }
}
