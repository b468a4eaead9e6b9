/*
 * Runs an animal's idle behaviour, switching between standing still and short random walks. Update
 * counts down m_actionTime. When it runs out, or a walking animal gets close to its target, a
 * staying animal picks a random nearby point and starts walking, and a walking animal goes back to
 * staying. Being stuck for too long, or an unsafe next step, forces the staying state.
 * OnEnterState registers an Idle animation-end listener and OnLeaveState removes it.
 */
using System;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
	internal class YStateIdle : YFSMState
	{
		private enum State
		{
			Staying,
			Walking
		}
		/// <summary>
		/// Chooses which branch of Update's movement switch and timer switch runs.
		/// </summary>
		private State m_state;
		private Vector3 m_targetPoint;
		private Vector3 m_walkDirection;
		/// <summary>
		/// Seconds left in the current action: a random stay length while staying, or an estimated
		/// travel time while walking.
		/// </summary>
		private float m_actionTime;
		/// <summary>
		/// Grows only across consecutive stuck updates and drops to zero on any update where the
		/// animal is not stuck.
		/// </summary>
		private float m_stuckTime;
		private const float stuckTimeLimit = 0.3f;

		/// <summary>
		/// These defaults are replaced by the constructor arguments.
		/// </summary>
		private float ACTION_RADIUS = 20f;
		private float STAYING_TIME_MIN = 2.0f;
		private float STAYING_TIME_MAX = 5.0f;

		public YStateIdle(
			YFSM.States name, Animal animal,
			float stayingTimeMin, float stayingTimeMax,
			float walkingRadius)
            : base(name, animal)
		{
			ACTION_RADIUS = walkingRadius;
			STAYING_TIME_MAX = stayingTimeMax;
			STAYING_TIME_MIN = stayingTimeMin;
		}

		/// <summary>
		/// While staying, each finished Idle animation is followed by another random idle
		/// animation, so the standing animal keeps animating.
		/// </summary>
		private void OnIdleAnimEnd(string animName)
		{
			if (m_state == State.Staying)
			{
				Animal.Script.Animation.PlayRandomIdleAnim(UnityEngine.Random.Range(0.0f, 4.0f));
			}
		}

		public override void OnEnterState(TransitionPayload payload)
		{
			m_stuckTime = 0.0f;
			Animal.Script.Animation.AttachAnimationEndListener(
				"Idle", OnIdleAnimEnd);
			ActivateStayingState();
		}

		public override void Update(float deltaTime,
									ref Vector3 moveDirection,
									ref float moveSpeed)
		{
			m_actionTime -= deltaTime;

			if (Animal.Stuck)
			{
				m_stuckTime += deltaTime;
			}
			else
			{
				m_stuckTime = 0.0f;
			}

			// The animal has been stuck for more than 0.3 s, so it stays and the timer is zeroed.
			// The timer check further down then tries a new target in this same update.
			if (m_stuckTime > stuckTimeLimit)
			{
				m_state = State.Staying;
				m_actionTime = 0;
				m_stuckTime = 0.0f;
			}

			switch (m_state)
			{
				case State.Staying:
					moveSpeed = 0;
					break;
				case State.Walking:
					moveSpeed = Animal.IdleSpeedRatio;

					// With no path the animal steers straight at the target and stops within 0.5
					// units (squared 0.25).
					if (m_lastPath == null)
					{
						moveDirection = m_targetPoint - Animal.Transform.position;
						if (moveDirection.sqrMagnitude < 0.25f)
						{
							moveSpeed = 0;
							ActivateStayingState();
						}
					}

					// A false result ends the walk only when a path exists; with no path the
					// result is ignored.
					if (!FollowPath(m_lastPath, ref moveDirection))
					{
						if (m_lastPath != null)
						{
							ActivateStayingState();
						}
					}
					break;
			}

			// A walking animal within about 1.41 units of its target (squared distance 2) ends its
			// action early.
			if (m_actionTime <= 0 ||
                (m_state == State.Walking && (m_targetPoint - Animal.Transform.position).sqrMagnitude < 2.0f))
			{
				// Animals with a default domestication level of 75 or more never pick a walk
				// target and only restart staying.
				if (Animal.DefaultDomesticationLevel < 75)
				{
					switch (m_state)
					{
						case State.Staying:
							// Random offset on the XZ plane within ACTION_RADIUS; for example,
							// (0.5, -0.3) with radius 20 moves the target +10 in x and -6 in z.
							Vector2 offset = UnityEngine.Random.insideUnitCircle;
							offset = offset * ACTION_RADIUS;

							m_targetPoint = Animal.Position;

							m_targetPoint.x += offset.x;
							m_targetPoint.z += offset.y;

							TerrainBlock block =
								Animal.World.Engine.GetBlockFromWorldPosition(m_targetPoint);
							// With no terrain block, or an unsafe first step below, the animal
							// keeps staying with its timer at or below zero, so the next update
							// tries another point.
							if (block != null)
							{
								VectorI3 voxel = block.GetVoxelFromWorldPosition(m_targetPoint);

								switch (Animal.CurrentMotionType)
								{
									case Animal.MotionType.Walking:
									case Animal.MotionType.Swimming:
										m_targetPoint =
											TerrainSurfaceUtility.GetWorldPosition(
												block, voxel.x, voxel.y, voxel.z, true);
										break;
									case Animal.MotionType.Flying:
									case Animal.MotionType.Diving:
                                        // For birds and fish, we just adjust their y position a little bit.
										m_targetPoint.y += UnityEngine.Random.Range(-1.0f, 1.0f);
										break;
								}

								if (Animal.IsSafeToStep(
										Animal.Transform.position,
										(m_targetPoint - Animal.Transform.position).normalized,
										false))
								{
									m_state = State.Walking;
									Animal.Script.Animation.PlayIdleAnim(0.0f);
									// Walk timeout is distance divided by idle speed; for example,
									// 10 units at a ratio of 2 gives 5.
									m_actionTime = (Animal.Transform.position - m_targetPoint).magnitude / Animal.IdleSpeedRatio;
									moveDirection = m_targetPoint - Animal.Transform.position;
									moveSpeed = Animal.IdleSpeedRatio;
								}
							}
							break;
						case State.Walking:
							ActivateStayingState();
							break;
					}
				}
				else
				{
					ActivateStayingState();
				}
			}

			// Checked from the front transform after all other logic, so an unsafe step cancels
			// movement in either state and forces a new decision next update.
			if (!Animal.IsSafeToStep(
					Animal.Script.FrontTransform.position,
					moveDirection.normalized,
					false))
			{
				moveSpeed = 0.0f;
				moveDirection = Vector3.zero;
				m_actionTime = 0;
				m_state = State.Staying;
			}
		}

		/// <summary>
		/// Picks a random stay length and clears the path, so the next walk steers directly at its
		/// target.
		/// </summary>
		private void ActivateStayingState()
		{
			m_state = State.Staying;

			m_actionTime = UnityEngine.Random.Range(STAYING_TIME_MIN, STAYING_TIME_MAX);
			Animal.Script.Animation.PlayRandomIdleAnim(UnityEngine.Random.Range(0.0f, 4.0f));
			m_lastPath = null;
		}

		public override void OnLeaveState()
		{
			Animal.Script.Animation.PlayIdleAnim(0.0f);
			Animal.Script.Animation.DetachAnimationEndListener(
				"Idle", OnIdleAnimEnd);
		}
	}
}
