/*
 * On Awake, initialises data, audio, plugins and saves, then reopens the most recently played game
 * and starts the server. An invalid record ends the method before any mode is set or the server is
 * started.
 */
using UnityEngine;
using ylands.mp;
using ylands.persistence;

namespace ylands
{
    class DevLoadLastSave : MonoBehaviour
    {
        void Awake()
        {
            new GameObject("ApplicationQuit").AddComponent<ApplicationQuit>();

            ylands.DataSource.InitSingleton();
            ylands.gui.CStarterScene.InitAudioStatic();
            ylands.gui.CStarterScene.InitPluginsStatic();
            YSaveManager.Instance.InitSaves(true);

            var lastPlayed = RecentPlayData.GetLastPlayedGameData();
            if (!lastPlayed.IsValid)
                return; // no game to play

            // Play hosts the save as a game with a new avatar descriptor, EditScenario opens the
            // scenario editor, and any other type opens the save in the game editor. Each as cast
            // yields null if the data is of another type.
            if (lastPlayed.Type == RecentPlayType.Play)
            {
                StartUp.Starter = new HostGamePlayMode(lastPlayed.Data as YlandSaveData, 
                                                        new ScenarioAvatarDescriptor());
            }
            else if (lastPlayed.Type == RecentPlayType.EditScenario)
            {
                StartUp.Starter = new GameScenarioEditMode(lastPlayed.Data as ScenarioSaveData);
            }
            else
            {
                StartUp.Starter = new GameEditGameMode(lastPlayed.Data as YlandSaveData);
            }

            CommonLogic.StartServer();
        }
    }
}
