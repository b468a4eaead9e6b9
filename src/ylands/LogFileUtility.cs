/*
 * Formats the opening lines of the log from values the caller passes in; each method works alone,
 * keeps no state and returns one labelled line.
 */
using System;
using System.Globalization;

namespace ylands
{
    /// <summary>
    /// The lines that open the log: date, version, machine and the session started.
    /// </summary>
    public static class LogFileUtility
    {
        public static string GetDateString(DateTime time)
        {
            // The invariant culture and fixed pattern give the same zero-padded, 24-hour text on
            // any machine locale.
            return "Date: " + time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string GetVersionString(int major, int minor, int revision, string branch)
        {
            // Unlike GameVersion.ToString, the branch goes in parentheses: 0, 15, 21275,
            // "Production" gives "Version: 0.15.21275 (Production)".
            return string.Format("Version: {0}.{1}.{2} ({3})", major, minor, revision, branch);
        }

        public static string GetSystemInfoString(string operatingSystem, string processor, int memoryMb,
            string graphicsDevice, string graphicsVendor, int graphicsMemoryMb)
        {
            return string.Format("System: {0}; CPU: {1}; RAM: {2} MB; GPU: {3} ({4}), {5} MB",
                operatingSystem, processor, memoryMb, graphicsDevice, graphicsVendor, graphicsMemoryMb);
        }

        public static string GetSessionInfoString(string worldName, string seed, bool isMaster, bool isScenarioEditor)
        {
            // Outside the editor the suffix is empty, so a client line ends at its role: "Session:
            // world 'A', seed 's', client".
            return string.Format("Session: world '{0}', seed '{1}', {2}{3}", worldName, seed,
                isMaster ? "master" : "client", isScenarioEditor ? ", scenario editor" : string.Empty);
        }
    }
}
