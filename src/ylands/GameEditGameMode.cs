/*
 * Builds the game state for a game edit session from one save. It loads the world, and backs up
 * the save's settings if the world load reported errors. It then loads the scenario's settings and
 * scripts and initializes the state with all three.
 */
using UnityEngine;
using ylands.scripts;
using ylands.persistence;

namespace ylands
{
    public class GameEditGameMode : GameEditMode
    {
        private YlandSaveData _gameData;

        public GameEditGameMode(YlandSaveData save) : base(new GenesysEditor())
        {
            _gameData = save;
        }

        protected override GameState Starter_GetGameState()
        {
            QaUtility.GameStart(_gameData);
            GameState gameState = new GameState();

            WorldData.DeserializationInfo info = new WorldData.DeserializationInfo();
            WorldData worldData = _gameData.LoadWorld(ObjectSerializationFlags.SaveLoad, true, info);
            // A nonzero error count does not stop loading: the world is still used, and the only
            // extra step is a backup of the save's settings.
            if(info.nErrors > 0)
            {
                YSaveManager.Instance.BackupGameSave(_gameData.LoadSettings());
            }

            ScenarioSaveData scenarioSave = _gameData.LoadScenario();
            ScenarioSettings settings = scenarioSave.LoadScenarioSettings();
            EditScenarioScripts scripts = scenarioSave.LoadScenarioScripts();

            gameState.Initialize(settings, scripts, worldData);

            return gameState;
        }
    }

}
