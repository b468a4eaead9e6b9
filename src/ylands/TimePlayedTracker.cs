using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Counts the real seconds played while not paused. With a preference key the count is kept in the player
	/// preferences (every ten seconds of play and on each pause), so it goes on across runs.
	/// </summary>
	public class TimePlayedTracker : MonoBehaviour
	{
		const double kStorePeriodSeconds = 10.0;

		private bool _paused;
		private string _preferenceKey;
		private double _storedSeconds;

		public bool Paused
		{
			get { return _paused; }
			set
			{
				_paused = value;
				if (value)
					Store();
			}
		}

		public double SecondsPlayed { get; private set; }

		/// <summary>
		/// Continues the count stored under key and stores the count there from now on.
		/// </summary>
		public void SetTimingPreferenceKey(string key)
		{
			_preferenceKey = key;
			SecondsPlayed = _storedSeconds = PlayerPrefs.GetFloat(key, 0f);
		}

		void Update()
		{
			if (_paused)
				return;
			SecondsPlayed += Time.unscaledDeltaTime;
			if (SecondsPlayed - _storedSeconds >= kStorePeriodSeconds)
				Store();
		}

		void Store()
		{
			if (_preferenceKey == null)
				return;
			PlayerPrefs.SetFloat(_preferenceKey, (float)SecondsPlayed);
			_storedSeconds = SecondsPlayed;
		}
	}
}
