/*
 * Takes the animal back to its spawn position. For the first 2 s after entry it stands still while
 * facing the spawn, then it moves at idle speed. It steers horizontally straight at the spawn
 * unless a path exists. After more than 2 s stuck it requests one path. If it stays stuck that
 * long again, the spawn position is moved to where the animal stands.
 */
using UnityEngine;

namespace ylands
{
	internal class YStateReturnToSpawnPoint : YFSMState
	{
		private float m_stuckTime = 0.0f;
		private float m_watchingTime = 0.0f;
		private const float WatchingTimeLimit = 2.0f;

		public YStateReturnToSpawnPoint(YFSM.States name, Animal animal)
			: base(name, animal)
		{
		}

		public override void OnGameObjectEnableChanged(bool enable)
		{
			if (!enable)
			{
				// The animals must be returned to their spawn location when they are deactivated.
				Animal._SetGlobalPosition(Animal.SpawnPosition, true);
			}
		}

		public override void OnEnterState(TransitionPayload payload)
		{
			m_watchingTime = 0;
			m_stuckTime = 0;
			// Marks that the one path request for this visit has already been made.
			m_findingPathToPlayer = false;
		}

		public override void Update(float deltaTime,
									ref Vector3 moveDirection,
									ref float moveSpeed)
		{
			if (Animal.Stuck)
			{
				m_stuckTime += deltaTime;
			}

			if (m_stuckTime > WatchingTimeLimit)
			{
				if (!m_findingPathToPlayer)
				{
					m_findingPathToPlayer = true;
					m_stuckTime = 0;
                    FindPath(Animal.SpawnPosition, 5000);
				}
				else
				{
					Animal.SpawnPosition = Animal.Position;
				}
			}

			if (m_lastPath != null)
			{
				FollowPath(m_lastPath, ref moveDirection);
			}
			else
			{
				moveDirection = Animal.SpawnPosition - Animal.Transform.position;
				// Vertical difference is dropped so the animal steers only on the horizontal
				// plane.
				moveDirection.y = 0.0f;
			}

			m_watchingTime += deltaTime;
			if (m_watchingTime < WatchingTimeLimit)
			{
				moveSpeed = 0.0f;
			}
			else
			{
				moveSpeed = Animal.IdleSpeedRatio;
			}
		}

		public override void OnLeaveState()
		{
		}
	}
}
