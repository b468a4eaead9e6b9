/*
 * Polled timer like PassiveTimer but on YTime.UnpausedReal, with 0 meaning stopped.
 */
namespace ylands
{
	public class UnstoppablePassiveTimer
	{
		private float m_EndTime;

		public UnstoppablePassiveTimer()
		{ }

		public void Start(float timeToExpire)
		{
			m_EndTime = YTime.UnpausedReal + timeToExpire;
		}

		public bool HasExpired()
		{
			return IsRunning() && YTime.UnpausedReal > m_EndTime;
		}

		public bool IsRunning()
		{
			return m_EndTime > 0;
		}

		/// <summary>
		/// Running and not yet past the end; while running, exactly one of this and HasExpired
		/// holds.
		/// </summary>
		public bool IsPending()
		{
			return IsRunning() && YTime.UnpausedReal <= m_EndTime;
		}

		public void Stop()
		{
			m_EndTime = 0;
		}
	}
}
