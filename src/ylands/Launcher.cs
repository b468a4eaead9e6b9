using System.Diagnostics;
using System.IO;

namespace ylands
{
	/// <summary>
	/// The launcher that installs the game and hands it its sign-in. Its program is the setting "launcher.path".
	/// </summary>
	public static class Launcher
	{
		public const string kPathVariable = "launcher.path";

		static string LauncherPath
		{
			get { return GameConfig.GetString(kPathVariable, string.Empty); }
		}

		/// <summary>
		/// True when the launcher is running.
		/// </summary>
		public static bool FocusLauncher()
		{
			string path = LauncherPath;
			return path.Length != 0 && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)).Length > 0;
		}

		public static void StartLauncher()
		{
			string path = LauncherPath;
			if (path.Length == 0 || !File.Exists(path))
			{
				UnityEngine.Debug.LogWarningFormat("No launcher to start ({0})", kPathVariable);
				return;
			}
			Process.Start(path);
		}
	}
}
