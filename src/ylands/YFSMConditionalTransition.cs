/*
 * Transition fired by a parameterless condition delegate, with optional rate limiting. Triggers
 * runs the condition only once real time since startup has passed the next scheduled check, and
 * otherwise reports false.
 */
using ylands;
using UnityEngine;

namespace ylands
{
	internal class YFSMConditionalTransition : YFSMTransition
	{
		public delegate bool TriggerCondition();

		TriggerCondition m_Condition;
		float m_IntervalCheckInSeconds;
		float m_NextTimeCheck;

		/// <summary>
		/// An interval of 0 tests the condition on every call made later than the previous one.
		/// </summary>
		public YFSMConditionalTransition(string name, TriggerCondition condition, YFSM.States toState, YFSM fsm) : this(name, condition, toState, 0, fsm){} 

		public YFSMConditionalTransition(string name, TriggerCondition condition, YFSM.States toState, float intervalCheckInSeconds, YFSM fsm) : base(name, toState, fsm)
		{
			m_Condition = condition;
			m_IntervalCheckInSeconds = intervalCheckInSeconds;
			// Starting at 0 makes the first call test the condition right away.
			m_NextTimeCheck = 0;
		}

		public YFSMConditionalTransition(string name, TriggerCondition condition, YFSM fsm) : this(name, condition, 0f, fsm) { }

		/// <summary>
		/// Without a target state, destinations are added later through AddToState.
		/// </summary>
		public YFSMConditionalTransition(string name, TriggerCondition condition, float intervalCheckInSeconds, YFSM fsm) : base(name, fsm)
		{
			m_Condition = condition;
			m_IntervalCheckInSeconds = intervalCheckInSeconds;
			m_NextTimeCheck = 0;
		}

		protected TriggerCondition Condition { get { return m_Condition; } }

		protected override bool Triggers(float deltaTime)
		{
			if (Time.realtimeSinceStartup > m_NextTimeCheck)
			{
				// Schedules the next check one interval after now, so after a long pause only one
				// call tests the condition.
				m_NextTimeCheck = Time.realtimeSinceStartup + m_IntervalCheckInSeconds;
				return m_Condition();
			}
			return false;
		}
	}
}
