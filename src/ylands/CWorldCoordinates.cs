/*
 * Turns signed latitude and longitude angles in degrees into degree, minute and second text with
 * compass letters, and maps a longitude angle to a whole-hour time-zone offset.
 * GetPositionFormatedText calls GetLatitude and GetLongitude, which pick S/N or W/E by sign and
 * split the angle through ConvertDegrees. An angle of exactly zero gets None, which prints as an
 * empty string. The short format leaves out seconds.
 */
using UnityEngine.UI;
using UnityEngine;

namespace ylands
{
	public class CWorldCoordinates : MonoBehaviour
	{
		public enum EWorldDir
		{
			S,
			W,
			N,
			E,
			None,
		}

		public static string GetPositionFormatedText(float latAngle, float longAngle, bool shortFormat = true)
		{
			int latDeg;
			int latMin;
			int latSec;
			EWorldDir latDir = GetLatitude(latAngle, out latDeg, out latMin, out latSec);

			int longDeg;
			int longMin;
			int longSec;
			EWorldDir longDir = GetLongitude(longAngle, out longDeg, out longMin, out longSec);

			if (shortFormat)
			{
				// The sign is carried by the direction letter, so the degrees are printed as
				// absolute values.
				return Mathf.Abs(latDeg) + "° " + latMin + "' " + DirToString(latDir) + "  " + Mathf.Abs(longDeg) + "° " + longMin + "' " + DirToString(longDir);
			}

			return Mathf.Abs(latDeg) + "° " + latMin + "' " + latSec + "'' " + DirToString(latDir) + "  " + Mathf.Abs(longDeg) + "° " + longMin + "' " + longSec + "'' " + DirToString(longDir);
		}

		private static string DirToString(EWorldDir dir)
		{
			if (dir == EWorldDir.None)
			{
				return string.Empty;
			}

			return dir.ToString();
		}

		public static EWorldDir GetLatitude(float latAngle, out int deg, out int min, out int sec)
		{
			EWorldDir dir = EWorldDir.None;

			if (latAngle == 0f)
			{
				dir = EWorldDir.None;
			}
			else if (latAngle < 0f)
			{
				dir = EWorldDir.S;
			}
			else
			{
				dir = EWorldDir.N;
			}

			ConvertDegrees(latAngle, out deg, out min, out sec);

			return dir;
		}

		public static EWorldDir GetLongitude(float longAngle, out int deg, out int min, out int sec)
		{
			EWorldDir dir = EWorldDir.None;

			if (longAngle == 0f)
			{
				dir = EWorldDir.None;
			}
			else if (longAngle < 0f)
			{
				dir = EWorldDir.W;
			}
			else
			{
				dir = EWorldDir.E;
			}

			ConvertDegrees(longAngle, out deg, out min, out sec);

			return dir;
		}

		private static void ConvertDegrees(float degrees, out int degreesInt, out int minutes, out int seconds)
		{
			degreesInt = ExtractDegrees(degrees);
			minutes = ExtractMinutes(degrees);
			seconds = ExtractSeconds(degrees);
		}

		private static int ExtractDegrees(float value)
		{
			// The cast truncates toward zero, so -12.7 gives -12.
			return (int)value;
		}

		private static int ExtractMinutes(float value)
		{
			value = Mathf.Abs(value);
			// For example, 12.5 gives 0.5 * 60 = 30 minutes, truncated rather than rounded.
			return (int)((value - ExtractDegrees(value)) * 60);
		}

		private static int ExtractSeconds(float value)
		{
			value = Mathf.Abs(value);
			float allMinutes = ((value - ExtractDegrees(value)) * 60);

			// For example, 10.2575 gives 15.45 minutes, so (15.45 - 15) * 60 = 27 seconds. A
			// remainder that rounds to 60 is capped at 59.
			return Mathf.Min(59, (int)Mathf.Round(((allMinutes - ExtractMinutes(value)) * 60)));
		}

		// degrees gets representation of '-12 .. 12'
		public static int GetTimeZoneAdjustment(float angle)
		{
			int adj = 0;

			// Each zone spans 15 degrees, so zone 0 covers -7.5 to 7.5 exclusive. For example, 40
			// gives (40 - 7.5) / 15 = 2.17, truncated to 2, plus 1 = 3.
			const float size = 15;

			const float halfSize = size / 2;

			if (angle > -halfSize && angle < halfSize)
			{
				// stay at GMT +0
			}
			else if (angle >= size / 2)
			{
				adj = (int)((angle - halfSize) / size) + 1;

				if (adj == -12)
				{
					adj = -11;
				}
			}
			else
			{
				// Truncation goes toward zero, so -40 gives (-40 + 7.5) / 15 = -2.17, then -2 - 1
				// = -3.
				adj = (int)((angle + halfSize) / size) - 1;
			}

			return adj;
		}
	}
}
