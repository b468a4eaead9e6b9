using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Counts the real seconds played while not paused. With a preference key the count is kept in the player
	/// preferences, so it goes on across runs.
	/// </summary>
	public class TimePlayedTracker : MonoBehaviour
	{
		public bool Paused { get; set; }

		public double SecondsPlayed { get; private set; }

		private string _preferenceKey;

		/// <summary>
		/// Continues the count stored under key and stores the count there from now on.
		/// </summary>
		public void SetTimingPreferenceKey(string key)
		{
			_preferenceKey = key;
			SecondsPlayed = PlayerPrefs.GetFloat(key, 0f);
		}

		void Update()
		{
			if (Paused)
				return;
			SecondsPlayed += Time.unscaledDeltaTime;
			if (_preferenceKey != null)
				PlayerPrefs.SetFloat(_preferenceKey, (float)SecondsPlayed);
		}
	}
}
