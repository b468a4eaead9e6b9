// Stand-in for the engine (UnityEngine.Debug): writes the game's log lines to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogFormat(string format, params object[] args) { Console.WriteLine(format, args); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogWarningFormat(string format, params object[] args) { Console.WriteLine("Warning: " + format, args); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogErrorFormat(string format, params object[] args) { Console.Error.WriteLine("Error: " + format, args); }
        public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
    }
}
