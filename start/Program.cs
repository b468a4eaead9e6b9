// The game's start: the engine player's part. Hands the command line to the game, points the engine's folders
// at the settings, runs the game's RuntimeInitializeOnLoadMethod hooks, builds scene 0 and each scene that the
// game loads by name (Scenes.cs), then runs frames until the game calls Application.Quit.
using System;
using System.IO;
using UnityEngine;

namespace Start
{
    public static partial class Program
    {
        // Settings: "-datapath:DIR" on the command line or GAME_DATA_PATH in the environment, and so on.
        // The user's Documents folder is $HOME under Mono: set HOME to give a run a Documents folder of its own.
        public static int Main(string[] args)
        {
            Setup(args);
            EngineLoop.Start(FirstScene, typeof(Commandline).Assembly);
            EngineLoop.Run();
            return 0;
        }

        // Hands the arguments to the game, points the data, persistent-data and Resources folders at the settings and
        // names the project's layers (the engine reads them from its project settings; user layers begin at 8).
        public static void Setup(string[] args)
        {
            Commandline.Set(args);
            Application.dataPath = Setting("datapath", "GAME_DATA_PATH", Application.dataPath);
            Application.persistentDataPath = Setting("persistentdatapath", "GAME_PERSISTENT_DATA_PATH", Application.persistentDataPath);
            Resources.Folders.Clear();
            foreach (string folder in Setting("resources", "GAME_RESOURCES", Path.Combine(Application.dataPath, "Resources")).Split(Path.PathSeparator))
                Resources.Folders.Add(folder);
            string[] layers = { "Interactable", "pending_destruction", "Actor", "Chunk", "Buildings", "ObjectHelper", "EnergyPort",
                "EnergyStream", "EditorCamera", "GameLogic", "Projectile", "FallingTree", "PlacingPreview" };
            for (int i = 0; i < layers.Length; i++)
                LayerMask.SetLayerName(8 + i, layers[i]);
            RegisterScenes();
        }

        static string Setting(string key, string variable, string fallback)
        {
            string value;
            if (Commandline.Values.TryGetValue(key, out value) && value != string.Empty) return value;
            value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        // Scenes.cs registers the scene builders (scene 0 first) and names FirstScene.
        static partial void RegisterScenes();

        public const string FirstScene = "Preloader";
    }
}
