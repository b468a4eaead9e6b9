/*
 * Polled timer on YTime.Real; an end time of 0 means stopped.
 */
namespace ylands
{
	public class PassiveTimer
	{
		private float m_EndTime;

		public PassiveTimer()
		{ }

		public void Expire()
		{
			m_EndTime = YTime.Real;
		}

		public void Start(float timeToExpire)
		{
			m_EndTime = YTime.Real + timeToExpire;
		}

		public bool HasExpired()
		{
			return IsRunning() && YTime.Real > m_EndTime;
		}

		public bool IsRunning()
		{
			return m_EndTime > 0;
		}

		public void Stop()
		{
			m_EndTime = 0;
		}

		/// <summary>
		/// Returns end minus now: positive time left while running, negative once expired.
		/// </summary>
		public float ElapsedTime()
		{
			return m_EndTime - YTime.Real;
		}
	}
}
