/*
 * Holds a fixed pose until a delay runs out. Each Update subtracts deltaTime, outputs the stored
 * position and rotation, and returns 0 while time remains and 1 after that. A 0.5 delay stepped by
 * 0.2 returns 0, 0, then 1.
 */
using UnityEngine;

namespace ylands
{
	public class DelayMoveInstruction : MovementInstruction
	{
		public DelayMoveInstruction(float delayTime, Vector3 position, Quaternion rotation)
		{
			m_delayTime = delayTime;
			m_position = position;
			m_rotation = rotation;
		}

		public override void Start()
		{
			// Do nothing
		}

		public override float Update(float deltaTime, out Vector3 position, out Quaternion rotation)
		{
			m_delayTime -= deltaTime;
			position = m_position;
			rotation = m_rotation;

			if (m_delayTime > 0f)
			{
				return 0f;
			}

			return 1f;
		}

		private float m_delayTime;
		private Vector3 m_position;
		private Quaternion m_rotation;
	}
}
