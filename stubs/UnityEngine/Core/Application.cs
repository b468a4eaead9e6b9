// Stand-in for the engine (UnityEngine.Application): paths from settings, platform, quit and screenshots (blank).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        internal static bool s_QuitCancelled;
        static string s_DataPath;
        static string s_PersistentDataPath;

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isWebPlayer { get { return false; } }
        public static RuntimePlatform platform { get { return Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate { get; set; } = -1;

        // The game's data folder; the start sets it (default: Data beside the program).
        public static string dataPath
        {
            get { return s_DataPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data").Replace('\\', '/'); }
            set { s_DataPath = value; }
        }

        // Where the game keeps its saves and settings; the start sets it (default: the user's data folder).
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                    s_PersistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game").Replace('\\', '/');
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }

        public static void Quit() { EngineLoop.QuitRequested = true; }
        public static void CancelQuit() { s_QuitCancelled = true; }

        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        // Nothing is drawn: the file is a blank picture of the screen's size.
        public static void CaptureScreenshot(string filename) { File.WriteAllBytes(filename, new Texture2D(Screen.width, Screen.height).EncodeToPNG()); }
        public static void CaptureScreenshot(string filename, int superSize) { CaptureScreenshot(filename); }
    }

    enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }
}
