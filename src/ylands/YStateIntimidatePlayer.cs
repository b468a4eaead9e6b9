/*
 * Charges at the nearest player and then waits for the player to retreat, recording success or
 * failure for the caller to read through IntimidationFailed and IntimidationSuccess. The player's
 * squared distance from where the animal started must keep growing at every timed check, or the
 * attempt fails. Once the player is more than 50 units from that start, the animal waits, and
 * success comes when PlayerDistance exceeds 15. Paths toward the player are re-requested at most
 * every 250 ms. After either result is set, Update only keeps replanning.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace ylands
{
	[Obsolete("This class is obsolete. Use YStateIntimidate instead.")]
	internal class YStateIntimidatePlayer : YFSMState
	{
		enum State
		{
			RunTowardsPlayer,
			WaitUntilPlayerLeaveAnimalZone
		}
		/// <summary>
		/// Stored squared (2500) because it is compared with squared distances, so the player must
		/// be more than 50 units from the start point.
		/// </summary>
		const float INTIMIDATION_SUCCESS_DISTANCE = 50f * 50.0f;
		private Stopwatch m_LookForNewPathWatch = new Stopwatch();
		bool m_IntimidationSuccess, m_IntimidationFailed;
		private Vector3 m_IntimidateStartPosition;

		/// <summary>
		/// Largest squared player-to-start distance seen so far; it starts at the value measured on
		/// entry.
		/// </summary>
		float m_DistanceToIntimidateStartPosition;
		/// <summary>
		/// Counts down to the next progress check: the first comes after 2 s, later ones every 1 s.
		/// </summary>
		float m_CheckDistanceTimer;
		const float CheckDistanceTimerInit = 2.0f;
		const float CheckDistanceTimerInterval = 1.0f;

		State state;

		[Obsolete("This class is obsolete. Use YStateIntimidate instead.")]
		public YStateIntimidatePlayer(YFSM.States name, Animal animal)
			: base(name, animal)
		{
		}

		public override void OnEnterState(TransitionPayload payload)
        {
			m_IntimidationSuccess = false;
			m_IntimidationFailed = false;
			m_IntimidateStartPosition = Animal.Transform.position;

			state = State.RunTowardsPlayer;
			m_CheckDistanceTimer = CheckDistanceTimerInit;
			m_DistanceToIntimidateStartPosition = Vector3.SqrMagnitude(m_IntimidateStartPosition - Animal.NearestPlayerPosition);

			m_LookForNewPathWatch.Start();
		}

		public override void Update(float deltaTime,
									ref Vector3 moveDirection,
									ref float moveSpeed)
		{

			if (!Animal.IsAnyPlayerActive)
			{
				return;
			}

			// The stopwatch is restarted before each search, so a new path toward the player is
			// requested only when none is pending and more than 250 ms have passed.
			if (!Animal.IsSearchingPath && m_LookForNewPathWatch.ElapsedMilliseconds > 250)
	        {
			    m_LookForNewPathWatch.Stop();
			    m_LookForNewPathWatch.Reset();
			    m_LookForNewPathWatch.Start();
			    FindPath(Animal.NearestPlayerPosition, 5000);
	        }

			if (!m_IntimidationFailed && !m_IntimidationSuccess)
			{
				m_CheckDistanceTimer -= deltaTime;
				float NEW_DISTANCE = Vector3.SqrMagnitude(m_IntimidateStartPosition - Animal.NearestPlayerPosition);
	
				if (state == State.RunTowardsPlayer)
				{
					if (NEW_DISTANCE > INTIMIDATION_SUCCESS_DISTANCE)
					{
						state = State.WaitUntilPlayerLeaveAnimalZone;
					}
					else
					{
						if (m_lastPath == null)
						{
							moveDirection = Animal.NearestPlayerPosition - Animal.Transform.position;
						}
						else
						{
							FollowPath(m_lastPath, ref moveDirection);
						}
	
						moveSpeed = 0.85f;
	
						// Each check either raises the recorded best distance or fails; for
						// example, 900 then 1600 passes, but 1600 again fails.
						if (m_CheckDistanceTimer < 0.0f)
						{
							m_CheckDistanceTimer = CheckDistanceTimerInterval;
							if (NEW_DISTANCE > m_DistanceToIntimidateStartPosition)
							{
								m_DistanceToIntimidateStartPosition = NEW_DISTANCE;
							}
							else if (NEW_DISTANCE <= m_DistanceToIntimidateStartPosition)
							{
								m_IntimidationFailed = true;
							}
						}
					}
				}
				else if (state == State.WaitUntilPlayerLeaveAnimalZone)
				{
					// While waiting, each check turns the animal slowly toward the player and
					// fails if the player has not moved further from the start than the best
					// recorded.
					if (m_CheckDistanceTimer < 0.0f)
					{
						moveDirection = Animal.NearestPlayerPosition - Animal.Position;
						moveSpeed = 0.05f;
	
						m_CheckDistanceTimer = CheckDistanceTimerInterval;
	
						if (NEW_DISTANCE <= m_DistanceToIntimidateStartPosition)
						{
							m_IntimidationFailed = true;
						}
					}
	
					if (Animal.PlayerDistance > 15.0f)
					{
						m_IntimidationSuccess = true;
					}
				}
			}
		}

		public bool IntimidationFailed()
		{
			return m_IntimidationFailed;
		}

		public bool IntimidationSuccess()
		{
			return m_IntimidationSuccess;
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
