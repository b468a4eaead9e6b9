using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Manages game time, e.g. relation between real time and in-game time,
	/// splits the day into periods, etc.
	/// </summary>
	public class CGameTimeManager : CSingleton<CGameTimeManager>
	{
		public const float HOURS_IN_DAY = 24f;
		public const float SECONDS_IN_HOUR = 3600f;
		public const float SECONDS_IN_DAY = 24 * SECONDS_IN_HOUR;

		public float m_MinPeriodTimeHours = 0.5f;
		public float m_MorningNightPartRatio = 0.1f;
		public float m_MorningNightPartMax = 1f;
		public float m_MorningDayPartRatio = 0.1f;
		public float m_MorningDayPartMax = 2f;
		public float m_EveningNightPartRatio = 0.1f;
		public float m_EveningNightPartMax = 2f;
		public float m_EveningDayPartRatio = 0.1f;
		public float m_EveningDayPartMax = 1f;

		[Serializable]
		public class CDayPeriod
		{
			// @note: HideFlags.HideInInspector can't be used as it makes AnimationCurve uneditable
			[HideInInspector] public float m_StartTime; // when does this period start? exact starting moments... [seconds]
			[HideInInspector] public float m_EndTime; // when does this period end? [seconds]
			[HideInInspector] public float m_Duration; // calculated from start and end time
			[HideInInspector] public float m_TransitionTime; // how long until the state transitions to the next
			
			public Color m_FogColor;
			public string m_IntName;
			[HideInInspector] public int m_IntNameHashed; // calculated to int for a faster comparison




			public Vector3 m_LightRotation;

			public float m_ShadowStrength;
			public float m_SkyboxBlend;
			public Color m_WaterColorBase;
			public Color m_WaterColorSpecular;
			public Color m_WaterColorReflection;

			/// <summary>
			/// Light intensity from 0.0 to 1.0; it's recalculated into Unity range
			/// </summary>
			public float m_LightIntensity = 0.6f;

			[HideInInspector] public bool m_UnfoldedInInspector;

			public AnimationCurve m_SkyboxBlendCurve;
			public AnimationCurve m_ShadowStrengthCurve; 
			public AnimationCurve m_LightIntensityCurve;
			public AnimationCurve m_LightRotationCurve;

			public bool SpansMidnight
			{
				get { return m_StartTime > m_EndTime; }
			}

			public void HashIntName()
			{
				if( m_IntNameHashed == 0)
				{
					m_IntNameHashed = m_IntName.GetHashCode();	
				}
			}
		}

		public delegate void OnGameDayTimePassed(float gameDayTime);

		public enum EDaySegment
		{
			Morning,
			Day,
			Evening,
			Night,
			NotDef
		}

		/// <summary>
		/// Duration of a day in seconds
		/// </summary>
		public float GameDayDurationRealSeconds
		{
			get { return SECONDS_IN_DAY / GameTimeScale; }
			set { GameTimeScale = SECONDS_IN_DAY / value; }
		}

		public float GameTimeScale
		{
			get { return g.GameState.World.GameTimeScale; }
			set { g.GameState.World.GameTimeScale = value; }
		}

		public float SunLightIntensity { get; set; }

		void Awake()
		{
			if( !SingletonInit( this, true ) )
				return;

			m_GameDayTimePassedCallbacks = new SortedList<float, OnGameDayTimePassed>();
			m_CurrentGameDayTimeCallbackID = -1;

		    LocalCallbacks.OnSaveStart += HandleSaveStart;

			// Time of day is derived from total elapsed game seconds, e.g. 90000 elapsed gives
			// 3600, which is 01:00.
			m_GameDayTimeSeconds = GameTimeElapsedSeconds % SECONDS_IN_DAY;
		}

		void OnDestroy()
		{
			SingletonDestroy();
		    LocalCallbacks.OnSaveStart -= HandleSaveStart;
		}

	    void Start()
		{
			// UpdateGamePeriodsTimes indexes periods 0 to 3 directly, so fewer than four entries
			// fails there.
			if( m_DayPeriods == null )
				m_DayPeriods = new CDayPeriod[] {};

			UpdateGamePeriodsTimes();

			StartCoroutine( CheckForPeriodChange() );
		}

	    void HandleSaveStart(SaveGameCause cause)
	    {
	        StoreLastSavedDaySegment();
	    }

	    void StoreLastSavedDaySegment()
	    {
            PlayerPrefs.SetString("lastGameSaved.dayTime", currentDaySegment.ToString());
        }

		public void _ClientForceSyncGameTime()
		{
			GameDayTimeSeconds = GameTimeElapsedSeconds % SECONDS_IN_DAY;
			SetDayPeriodForTime( GameDayTimeSeconds, true );
		}

		void UpdateGamePeriodsTimes()
		{
			// Adding 24 before the modulo keeps the length positive when sunset is numerically
			// before sunrise, e.g. rise 6, set 20 gives 14 hours of day.
			float days_part_dur = ( m_SunsetHour - m_SunriseHour + 24 ) % 24;

			float night_part_dur = 24 - days_part_dur;

			// Each blend part is a ratio of its half of the day, capped; e.g. 10 night hours times
			// 0.1 gives 1 hour, held at the 1 hour cap.
			float morning_night_dur = m_MorningNightPartRatio * night_part_dur;
			morning_night_dur = Mathf.Min( morning_night_dur, m_MorningNightPartMax );
			float morning_day_dur = m_MorningDayPartRatio * days_part_dur;
			morning_day_dur = Mathf.Min( morning_day_dur, m_MorningDayPartMax );
			float evening_night_dur = m_EveningNightPartRatio * night_part_dur;
			evening_night_dur = Mathf.Min( evening_night_dur, m_EveningNightPartMax );
			float evening_day_dur = m_EveningDayPartRatio * days_part_dur;
			evening_day_dur = Mathf.Min( evening_day_dur, m_EveningDayPartMax );

			// Fixed order: 0 starts before sunrise, 1 after it, 2 before sunset, 3 after it; e.g.
			// rise 6, 10 h night, 14 h day gives starts 5, 7.4, 18.6 and 21 hours.
			m_DayPeriods[0].m_StartTime = ( ( m_SunriseHour - morning_night_dur ) + 24 ) % 24 * SECONDS_IN_HOUR;
			m_DayPeriods[1].m_StartTime = ( ( m_SunriseHour + morning_day_dur ) + 24 ) % 24 * SECONDS_IN_HOUR;
			m_DayPeriods[2].m_StartTime = ( ( m_SunsetHour - evening_day_dur ) + 24 ) % 24 * SECONDS_IN_HOUR;
			m_DayPeriods[3].m_StartTime = ( ( m_SunsetHour + evening_night_dur ) + 24 ) % 24 * SECONDS_IN_HOUR;

			for( int i_period = 0; i_period < m_DayPeriods.Length; ++i_period )
			{
				CDayPeriod day_period = m_DayPeriods[i_period];
				// Each period ends where the next array entry starts, the last wrapping to the
				// first, so the array order must follow the clock.
				CDayPeriod next_day_period = m_DayPeriods[( i_period + 1 ) % m_DayPeriods.Length];

				day_period.m_EndTime = next_day_period.m_StartTime;

				// calculate the lenght of this period...
				if( day_period.m_StartTime < day_period.m_EndTime )
				{
					// simple subtraction
					day_period.m_Duration = day_period.m_EndTime - day_period.m_StartTime;
				}
				else
				{
					// midnight-spanning 
					day_period.m_Duration = ( SECONDS_IN_DAY - day_period.m_StartTime ) + day_period.m_EndTime;
				}
			}

			// Forced so the current and next period are reassigned against the new start times.
			SetDayPeriodForTime( GameDayTimeSeconds, true );
		}


		/// <summary>
		/// Returns a 0.0 - 1.0 normalized progress of a day-night cycle 
		/// </summary>
		public float dayCycleProgress
		{
			get { return m_GameDayTimeSeconds / SECONDS_IN_DAY; }
		}

	    void Update()
		{
		}

		IEnumerator CheckForPeriodChange()
		{
			// Runs every frame; the period is only reassigned when the time falls into a different
			// one.
			while( 
                true
                )
			{
				SetDayPeriodForTime( GameDayTimeSeconds );
				StoreTimeTillNextPeriod();
				yield return null;
			}
		}

		/// <summary>
		/// from <-12AM; 12PM>
		/// </summary>
		/// <param name="time"></param>
		/// <param name="startInterval"></param>
		/// <param name="endInterval"></param>
		/// <returns></returns>
		public bool IsTimeInRange( float time, float startInterval, float endInterval )
		{
			// Intervals that cross midnight are unrolled by adding 24, so a time after midnight on
			// the far side is not shifted and does not match.
			if( endInterval < startInterval )
			{
				endInterval += 24f;
			}

			return time >= startInterval && time <= endInterval;
		}

		public float GetHour( YSunRelativeTime sunRelativeTime )
		{
			return sunRelativeTime.GetHour( SunriseHour, SunsetHour );
		}

		public bool IsTimeInRange( float time, YSunRelativeTime startInterval, YSunRelativeTime endInterval )
		{
			float start = startInterval.GetHour( SunriseHour, SunsetHour );
			float end = endInterval.GetHour( SunriseHour, SunsetHour );

			if( start < end )
			{
				return time >= start && time <= end;
			}
			else
			{
				// Here a wrapping interval matches either side of midnight, unlike the float
				// overload.
				return time >= start || time <= end;
				
			}
		}

		public bool IsCurrentTimeInRange( YSunRelativeTime startInterval, YSunRelativeTime endInterval )
		{
			return IsTimeInRange( GameDayTimeHours, startInterval, endInterval );
		}

		void SetDayPeriodForTime( float time_of_day, bool instant = false)
		{
			InitDayPeriod( GetDayPeriodForTime( time_of_day ), instant );
		}

		void InitDayPeriod( CDayPeriod day_period, bool instant = false )
		{
			// An unchanged period or a time matching no period keeps the current state.
			if( m_CurrDayPeriod == day_period || day_period == null )
				return;

			m_CurrDayPeriod = day_period;
			m_NextDayPeriod = GetFollowingDayPeriod( day_period );

			m_CurrDayPeriod.HashIntName();
			m_NextDayPeriod.HashIntName();
		}

		/// <summary>
		/// Start is inclusive and end exclusive, so a time on a boundary belongs to the later
		/// period; returns null when nothing matches.
		/// </summary>
		CDayPeriod GetDayPeriodForTime( float time )
		{
			for( int i = 0; i < m_DayPeriods.Length; ++i )
			{
				CDayPeriod period = m_DayPeriods[i];

				// handle simple case - times are on the same side of midnight
				if( time < period.m_EndTime && time >= period.m_StartTime )
				{
					return period;
				}

				// handle the second case - %time_of_day% spans midnight
				if( period.SpansMidnight == true )
				{
					// ok, this period spans midnight
					if( time >= period.m_StartTime && time > period.m_EndTime)
					{
						// this is a day period - e.g. 10 => 01
						// so if time_of_day is between 10 => 12, this is the right segment!
						return period;
					}
					if( time < period.m_EndTime && time < period.m_StartTime )
					{
						// otherwise it's a night period - e.g. 01 => 10...
						// so segments end at 1am and we match so far, but then the start of the period is at 10am! so we need another check := time_of_day < period.m_StartTime
						return period;
					}
				}
			}

			// check failed? this shouldn't happen if the segments are setup properly...
			return null;
		}

		/// <summary>
		/// Picks the nearest later start; if none is later, the earliest start overall, wrapping
		/// past midnight. Periods with equal starts are never chosen.
		/// </summary>
		public CDayPeriod GetFollowingDayPeriod( CDayPeriod givenDayPeriod )
		{
			CDayPeriod result = null;

			// select first period that is ahead of this time...
			foreach( CDayPeriod d in m_DayPeriods )
			{
				if( d != givenDayPeriod )
				{
					if( d.m_StartTime > givenDayPeriod.m_StartTime )
					{
						if( result == null || result.m_StartTime > d.m_StartTime )
							result = d;
					}
				}
			}

			// if we don't have a result, find a period...
			if( result == null )
			{
				foreach( CDayPeriod d in m_DayPeriods )
				{
					if( d != givenDayPeriod )
					{
						if( d.m_StartTime < givenDayPeriod.m_StartTime )
						{
							if( result == null || result.m_StartTime > d.m_StartTime )
								result = d;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Linear scan calling GetFollowingDayPeriod for each period, so cost grows with the square
		/// of the count.
		/// </summary>
		public CDayPeriod GetPreviousDayPeriod( CDayPeriod givenDayPeriod )
		{
			foreach( CDayPeriod d in m_DayPeriods )
			{
				if( d != givenDayPeriod )
				{
					if( GetFollowingDayPeriod( d ) == givenDayPeriod )
						return d;
				}
			}

			return null;
		}

		/// <summary>
		/// True moves the first key to time 0, false the last key to time 1; a single-key curve is
		/// left alone by the false case.
		/// </summary>
		public void SetCurveValue( bool adjustInValue, AnimationCurve curve, float value )
		{
			if( adjustInValue )
			{
				if( curve.length > 0 )
					curve.MoveKey( 0, new Keyframe( 0, value ) );
			}
			else
			{
				if( curve.length > 1 )
					curve.MoveKey( curve.length - 1, new Keyframe( 1, value ) );
			}
		}

		/**
* DayTimePassed stuff - no need to constantly check in Update() - just ask for
* a callback
*/
		SortedList<float, OnGameDayTimePassed> m_GameDayTimePassedCallbacks;
		int m_CurrentGameDayTimeCallbackID;

		/// <summary>
		/// SortedList.Add throws on a second callback for the same hour.
		/// </summary>
		public void RegisterGameDayTimePassedCallback( float timeH, OnGameDayTimePassed callback )
		{
			// add new time event callback
			m_GameDayTimePassedCallbacks.Add( timeH, callback );

			// order is OK, but we need to find which callback is the first one behind us, which is not 100% cool, but...
			float gdt_h = GameDayTimeHours;
			int idx = 0;
			// Finds the first callback at or after the current hour; if all are earlier, wraps to
			// index 0 for tomorrow.
			while( m_GameDayTimePassedCallbacks.Keys[idx] < gdt_h )
			{
				++idx;

				if( idx >= m_GameDayTimePassedCallbacks.Keys.Count )
				{
					idx = 0;
					break;
				}
			}

			m_CurrentGameDayTimeCallbackID = idx;
		}

		public string GetGameTimeFormated()
		{
			if( m_CurrDayPeriod == null )
				return string.Empty;

			// Minutes are truncated from the hour fraction, e.g. 13.75 hours gives 45.
			int fd = (int)( ( GameDayTimeHours - ((int)GameDayTimeHours) ) * 60 );
			string s = "<color=olive>" + m_CurrDayPeriod.m_IntName.ToUpper() + "</color> " + ( (int)GameDayTimeHours ).ToString().PadLeft( 2, '0' ) + ":" + fd.ToString().PadLeft( 2, '0' ) + " ( DAY DUR: " + GameDayDurationRealSeconds/60+ "min )"; 
			return s;
		}

		public void GetGameTimeFormated( StringBuilder sb )
		{
			if( m_CurrDayPeriod == null )
				return;

			int fd = (int)( ( GameDayTimeHours - ((int)GameDayTimeHours) ) * 60 );

			sb.Append( "<color=olive>" );
			sb.Append( m_CurrDayPeriod.m_IntName.ToUpper() );
			sb.Append( "</color> " );

			// Padding assumes hours below 10 are one digit, matching PadLeft in the string
			// overload.
			if( GameDayTimeHours < 10 )
				sb.Append( '0' );

			sb.Append( (int)GameDayTimeHours );
			sb.Append( ':' );

			if( fd < 10 )
				sb.Append( '0' );

			sb.Append( fd );
			sb.Append( " ( DAY DUR: ").Append( GameDayDurationRealSeconds / 60.0f ).Append( "min )" ); 
		}

		public string GetGameTimeString()
		{
			int fd = ( int ) ( ( GameDayTimeHours - ( int ) GameDayTimeHours ) * 60 );
			string s = ( ( int ) GameDayTimeHours ).ToString().PadLeft( 2, '0' ) + ":" + fd.ToString().PadLeft( 2, '0' ) + " (" + GameTimeScale.ToString( "0.0" ) + "x)";
			return s;
		}

		public string GetDayTimeString()
		{
			var hours = (int)GameDayTimeHours;
			var minutes = (int)( ( GameDayTimeHours - hours ) * 60 );
			return string.Format( "{0:00}:{1:00}", hours, minutes );
		}

		public CDayPeriod currentDayPeriod
		{
			get { return m_CurrDayPeriod; }
		}

		public int currentDayPeriodNameHashed
		{
			get { return m_CurrDayPeriod.m_IntNameHashed; }
		}

		public CDayPeriod nextDayPeriod
		{
			get { return m_NextDayPeriod; }
		}

		public int nextDayPeriodNameHashed
		{
			get { return m_NextDayPeriod.m_IntNameHashed; }
		}

		void StoreTimeTillNextPeriod()
		{
			// When the next period starts later than the current one, no midnight lies between
			// them.
			if( m_NextDayPeriod.m_StartTime > m_CurrDayPeriod.m_StartTime )
			{
				m_GameSecsTillNextPeriod = m_NextDayPeriod.m_StartTime - m_GameDayTimeSeconds;
			}
			else if( m_GameDayTimeSeconds >= m_CurrDayPeriod.m_StartTime )
			{
				// Current period wraps midnight and we are still before midnight, so the rest of
				// today is added.
				m_GameSecsTillNextPeriod = SECONDS_IN_DAY - m_GameDayTimeSeconds + m_NextDayPeriod.m_StartTime;
			}
			else
			{
				m_GameSecsTillNextPeriod = m_NextDayPeriod.m_StartTime - m_GameDayTimeSeconds;
			}
		}

		/// <summary>
		/// Returns seconds left till next day period at current GameTimeScale
		/// Divide by GameTimeScale to get value in real time (e.g. 9=>40s 3x GameTimeScale => 13=>20s) 
		/// </summary>
		public float timeTillNextPeriod
		{
			get { return m_GameSecsTillNextPeriod; }
		}

		public float timeTillNextPeriodReal
		{
			get { return m_GameSecsTillNextPeriod / GameTimeScale; }
		}

		public float progressTowardsNextPeriod
		{
			// Assumes the current period is set and has a nonzero duration.
			get { return 1f - m_GameSecsTillNextPeriod / currentDayPeriod.m_Duration; }
		}

		public EDaySegment currentDaySegment
		{
			get
			{
				// Maps by array position, so periods must stay in morning, day, evening, night
				// order; anything unmatched counts as night.
				if( currentDayPeriod == m_DayPeriods[0] )
					return EDaySegment.Morning;

				if( currentDayPeriod == m_DayPeriods[1] )
					return EDaySegment.Day;

				if( currentDayPeriod == m_DayPeriods[2] )
					return EDaySegment.Evening;

				return EDaySegment.Night;
			}
		}

		public EDaySegment nextDaySegment
		{
			get
			{
				if( currentDaySegment == EDaySegment.Day )
					return EDaySegment.Evening;

				if( currentDaySegment == EDaySegment.Evening )
					return EDaySegment.Night;

				if( currentDaySegment == EDaySegment.Night )
					return EDaySegment.Morning;

				return EDaySegment.Day;
			}
		}

		/// <summary>
		/// Parses time given as "hh:mm" or "hhmm" into hours and minutes
		/// </summary>
		public static bool ParseTime( string time, out int hours, out int minutes )
		{
			// "hhmm" form takes the last two digits as minutes, e.g. "930" gives 9:30; fewer than
			// three characters fails.
			string[] parts = time.Split( ':' );
			string minutes_str = string.Empty;
			string hours_str = string.Empty;

			hours = 0;
			minutes = 0;

			if( parts.Length == 1 )
			{
				if( parts[0].Length < 3 )
					return false;

				hours_str = parts[0].Substring( 0, parts[0].Length - 2 );
				minutes_str = parts[0].Substring( parts[0].Length - 2, 2 );
			}
			else if( parts.Length == 2 )
			{
				hours_str = parts[0];
				minutes_str = parts[1];
			}
			else
			{
				return false;
			}

			if( !int.TryParse( hours_str, out hours ) )
				return false;

			// Out-of-range values wrap instead of failing, e.g. 25 hours becomes 1; negative
			// values stay negative.
			hours = hours % 24;

			if( !int.TryParse( minutes_str, out minutes ) )
				return false;

			minutes = minutes % 60;

			return true;
		}

		/// <summary>
		/// Changes length of the whole day cycle (night + day segments)
		/// in seconds at current GameTimeScale
		/// Due to SunriseHours/SunsetHours durations of day and night segments may vary 
		/// </summary>
		/// <param name="seconds"></param>
		public void SetGameDayDur( float seconds )
		{
			// Setting day length changes GameTimeScale; e.g. 1440 real seconds gives a scale of
			// 60.
			GameDayDurationRealSeconds = seconds;
		}

		/// <summary>
		/// Adds given amount of seconds to game time taking into account GameTimeScale
		/// I.E. if you want to add five minutes out of game call the function with (5 * 60) meaning 300 seconds
		/// To jump 4 hours use '4 * 3600' (hours in day * seconds in hour) 
		/// </summary>
		public void AdvanceGameTimeBySeconds( float seconds )
		{
			GameTimeElapsedSeconds += seconds;
			// Day time is re-derived from the total so crossing midnight wraps, and the setter
			// fires passed-time callbacks.
			GameDayTimeSeconds = GameTimeElapsedSeconds % SECONDS_IN_DAY;
		}

		public float GameTimeDeltaSeconds
		{
			get { return YTime.GameDt; }
		}

		float m_SunriseHour;
		float m_SunsetHour;

		/// <summary>
		/// Sets sunrise and sunset times which are used 
		/// to compute length of day and night segments
		/// NOTE: day and night time couts into CGameState.GameDayTime and CGameState.GameDayNightTimer 
		/// respectively in secons and multiplied by CGameState.GameTimeScale speed-up multiplier.
		/// Real-world seconds are = timer.Val / GameTimeScale.
		/// Morning and evening are made of day and night parts configured respectively
		/// CGameTimeManager.m_MorningDayPartRatio and morning|evening.night|day configurable fraction of morning/evening 
		/// appended to the night/day segments.
		/// So basically morning is night_seg-morning_night_dur + morning_day_dur 
		/// and evening is day_seg-evening_day_dur + even_night_dur   
		/// </summary>
		public void SetSunriseAndSunset( float sunriseHour, float sunsetHour )
		{
			m_SunsetHour = sunsetHour;
			m_SunriseHour = sunriseHour;

			UpdateGamePeriodsTimes();
		}

		/// <summary>
		/// @see SetSunriseAndSunset
		/// </summary>
		public float SunriseHour
		{
			get { return m_SunriseHour; }
		}

		/// <summary>
		/// @see SetSunriseAndSunset
		/// </summary>
		public float SunsetHour
		{
			get { return m_SunsetHour; }
		}

		public float GameDayTimeHours
		{
			get { return m_GameDayTimeSeconds / SECONDS_IN_HOUR; }
		}

		public float GameTimeMinutesFraction
		{
			get { return ( m_GameDayTimeSeconds % SECONDS_IN_HOUR ) / 60f; }
		}

		public float GameTimeSecondsFraction
		{
			get { return m_GameDayTimeSeconds % 60f; }
		}

		public float GameTimeElapsedHours
		{
			get { return GameTimeElapsedSeconds / SECONDS_IN_HOUR; }
		}

		public void _ForceDayTimeSeconds( float seconds )
		{
			GameDayTimeSeconds = seconds;
		}

		public float GameDayTimeSeconds
		{
			get { return m_GameDayTimeSeconds; }
			private set
			{
				// store old time, so we're able to check...
				float old_time = GameDayTimeHours;

				// store new time...
				m_GameDayTimeSeconds = value;

				// what's my current gameDayTimesPassed index?
				if( m_GameDayTimePassedCallbacks.Count > 0 )
				{
					// the idea is, that the array is sorted and we are positioned in time in such
					// spot, that there is a bunch of timeCallbacks to check - we should inform them all...
					float now = GameDayTimeHours;
					int start_idx = m_CurrentGameDayTimeCallbackID;

					do
					{
						float gdt = m_GameDayTimePassedCallbacks.Keys[m_CurrentGameDayTimeCallbackID];
						
						// Fires only when a callback hour lies in (old, now]; a jump across
						// midnight makes now below old, so no callback fires.
						if( gdt > old_time && gdt <= now )
						{
							m_GameDayTimePassedCallbacks.Values[m_CurrentGameDayTimeCallbackID]( now );
							// Index wraps around the list; the loop stops after a full circle so
							// each callback fires at most once per change.
							m_CurrentGameDayTimeCallbackID = ( m_CurrentGameDayTimeCallbackID + 1 ) % m_GameDayTimePassedCallbacks.Count;
						}
						else
						{
							break;
						}
					} while( start_idx != m_CurrentGameDayTimeCallbackID );
				}
			}
		}

		/// <summary>
		/// How many seconds has elapsed since 2nd day midnight?
		/// </summary>
		public float GameTimeElapsedSeconds
		{
			get { return g.GameState.World.GameTimeSeconds; }
			set { g.GameState.World.GameTimeSeconds = value; }
		}

		// 
		// variables to control all this stuff...
		// 
		public CDayPeriod[] m_DayPeriods;

		[NonSerialized]
		CDayPeriod m_CurrDayPeriod;
		[NonSerialized]
		CDayPeriod m_NextDayPeriod;

		float m_GameDayTimeSeconds;

		// actual time till the next period in seconds at current GameTimeScale
		float m_GameSecsTillNextPeriod;

	}
}
