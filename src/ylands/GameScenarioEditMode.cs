/*
 * Edit mode for a scenario. The base editor is loaded from the scenario save data, and at start
 * the scenario world is deserialized into a new GameState together with the scenario's settings
 * and scripts.
 */
using ylands;
using ylands.persistence;
using ylands.scripts;
using UnityEngine;
using ylands.mp;

namespace ylands
{
    public class GameScenarioEditMode : GameEditMode
    {
        private ScenarioSaveData _scenarioData;

        public GameScenarioEditMode(ScenarioSaveData scenario) : base(scenario.LoadGenesysEditor())
        {
            _scenarioData = scenario;
        }

        protected override GameState Starter_GetGameState()
        {
            var scenario  = _scenarioData.LoadScenarioWorld();

            var serializedWorld = scenario.ExactYland;
            var worldDeserializationInfo = new WorldData.DeserializationInfo();
            var worldData = serializedWorld.LoadWorld(ObjectSerializationFlags.SaveLoad, true, worldDeserializationInfo);

            // Any deserialization error backs up the scenario save, then loading goes on with the
            // world data that was read.
            if (worldDeserializationInfo.nErrors > 0)
            {
                YSaveManager.Instance.BackupScenarioSave(_scenarioData.LoadScenarioSettings());
            }

            var gameState = new GameState();
            gameState.Initialize(_scenarioData.LoadScenarioSettings(), _scenarioData.LoadScenarioScripts(), worldData);

            return gameState;
        }
    }
}
