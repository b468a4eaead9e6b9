using System.Collections.Generic;
using ylands.scripts;

namespace ylands
{
    public class GameState
    {
        /// <summary>
        /// Settings always come from worldData, so this YlandSettings becomes Settings.
        /// </summary>
        public GameState() : this(new ScenarioSettings(), new EditScenarioScripts(), new WorldData(new YlandSettings())) { }
        public GameState(ScenarioSettings scenarioSettings, EditScenarioScripts scenarioScripts, WorldData worldData)
        {
            Initialize(scenarioSettings, scenarioScripts, worldData);
        }

        public YlandSettings Settings { get; private set; }

        public ScenarioSettings Scenario { get; private set; }

        /// <summary>
        /// Scenario scripts in the editing level, they are not in use if scenario is being played
        /// </summary>
        public EditScenarioScripts EditScenarioScripts { get; private set; }

        /// <summary>
        /// The current Players in the game mapped by their unique Id.
        /// </summary>
        public Dictionary<Yuid, Player> Players
        {
            get
            {
                return World._players;
            }
        }

        public WorldData World { get; private set; }

        public void Initialize(ScenarioSettings scenarioSettings, EditScenarioScripts scenarioScripts, WorldData world)
        {
            // Settings is taken from the world data, not passed separately, so the two always
            // match.
            Settings = world.Settings;
            Scenario = scenarioSettings;
            EditScenarioScripts = scenarioScripts;
            World = world;

            // Game time goes from seconds to hours. For example, 7200 s gives 2.0.
            YTime.Update(UnityEngine.Time.time, UnityEngine.Time.deltaTime, World.RealTimeSeconds, 0, World.GameTimeSeconds / 3600.0f, 0.0f);
        }
    }
}
