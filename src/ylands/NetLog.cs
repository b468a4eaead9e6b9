/*
 * Filters debug logging by a console variable and also appends timestamped lines to a file in
 * builds that define NETLOG. NetLog's static constructor registers a listener that copies the
 * variable into _logLevel. Each Log overload prints only when that level is at least the given
 * threshold.
 */
using System;
using ylands.Network.Utils;
using UnityEngine;

namespace ylands
{
  public static class NetLog
	{
		class CvarLogFilter : CvarBase<int, CvarLogFilter>
		{
			static CvarLogFilter()
			{
				// Registers the variable under the name netloglevel with default value 1.
				Setup("netloglevel", 1, false);
			}
		}

		static int _logLevel;

		static NetLog()
		{
			// _logLevel follows changes of the variable through this listener.
			CvarLogFilter.AddAndExecuteChangeListener(SyncNetLogLevel);
		}

		static void SyncNetLogLevel()
		{
			_logLevel = CvarLogFilter.Value;
		}

		public static void Log(int levelThreshold, string text)
		{
			// Example: at level 1, a call with threshold 2 prints nothing and a call with
			// threshold 1 prints.
			if (_logLevel >= levelThreshold)
			{
				Debug.Log(text);
			}
		}

		/// <summary>
		/// The generic parameters leave arguments unboxed and unformatted until the threshold check
		/// passes.
		/// </summary>
		public static void Log<T> (int levelThreshold, string format, T arg1)
		{
			if (_logLevel >= levelThreshold)
			{
				// The argument is passed to string.Format as is, which accepts null.
				Debug.Log(string.Format(format, arg1));
			}
		}

		public static void Log<T, U>(int levelThreshold, string format, T arg1, U arg2)
		{
			if (_logLevel >= levelThreshold)
			{
				Debug.Log(string.Format(format, arg1, arg2));
			}
		}

		public static void Log<T, U, V>(int levelThreshold, string format, T arg1, U arg2, V arg3)
		{
			if (_logLevel >= levelThreshold)
			{
				Debug.Log(string.Format(format, arg1, arg2, arg3));
			}
		}
	}
}

namespace ylands.Network.Utils
{
    class FileLogger
    {
		public static string LogFilePath
		{
			get
			{
				return UnityEngine.Application.persistentDataPath + "/NetLog.txt";
			}
		}

		/// <summary>
		/// Calls to this method and the other NETLOG methods are left out unless NETLOG is defined
		/// where they are called. Each write opens the file, appends to it and closes it.
		/// </summary>
		[System.Diagnostics.Conditional("NETLOG")]
        public static void Write(string msg)
        {
            using (System.IO.TextWriter tw = System.IO.File.AppendText(LogFilePath))
            {
                tw.WriteLine(msg);
            }
        }

		[System.Diagnostics.Conditional("NETLOG")]
        public static void Log(string fmt, params object[] args)
        {
            Write(Now() + string.Format(fmt, args));
        }

		[System.Diagnostics.Conditional("NETLOG")]
        public static void Trace(string fmt, params object[] args)
        {
            string[] stackLines = Environment.StackTrace.Split('\n');
            string msg = Now() + string.Format(fmt, args) + "\n";

            // console output starts with user code call, skip the first lines that is from logging system
            for (int i = 2; i < stackLines.Length; ++i)
            {
                msg += stackLines[i] + "\n";
            }

            msg += "\n";
            Write(msg);
        }
        static string Now()
        {
            // Prefixes each entry with UTC ticks, in 100-nanosecond units, so entries can be
            // ordered and compared.
            return "[ " + System.DateTime.UtcNow.Ticks + " ] ";
        }
    }
}
