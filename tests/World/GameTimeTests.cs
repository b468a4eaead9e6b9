using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ylands;
using ylands.scripts;

[Collection("Engine")]
public class GameTimeTests
{
    [Fact]
    public void FramesOfTheSimulatedWorldMoveTheClockIntoTheNextDayPeriodAndFireTheHoursCallback()
    {
        var world = new WorldData(new YlandSettings { mGlobalAIDefinitionID = new AssetID(1), mYlandCenters = new YlandCenter[0] });
        g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
        CGameModeManager.SetMode(new HostGamePlayMode(null, null));
        var root = new GameObject("StartUp");
        GameObject clockObject = null;
        Resources.Folders.Add(DefinitionsTests.ShippedResources());
        DataSource.Reload();
        try
        {
            // One real second is one game hour; the clock starts at half past ten at night.
            world.GameTimeScale = 3600f;
            world.GameTimeSeconds = 22.5f * 3600f;
            // As StartUp adds them: the update loop, then the game time manager's prefab among the game systems.
            root.AddComponent<UpdateLoop>();
            clockObject = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Essentials/GameTimeManager"));
            var clock = CSingleton<CGameTimeManager>.Instance;
            world.StartSimulation();
            EngineLoop.Step(0f);
            var passed = new List<float>();
            clock.RegisterGameDayTimePassedCallback(23f, passed.Add);
            Assert.Equal("Night", clock.currentDayPeriod.m_IntName);

            EngineLoop.Step(0.5f);
            EngineLoop.Step(0.5f);

            Assert.Equal(23.5f * 3600f, clock.GameDayTimeSeconds, 1);
            Assert.Equal(23f, Assert.Single(passed), 3);
            Assert.Equal("Morning", clock.currentDayPeriod.m_IntName);
        }
        finally
        {
            Object.DestroyImmediate(root);
            if (clockObject != null)
                Object.DestroyImmediate(clockObject);
            Resources.Folders.Remove(DefinitionsTests.ShippedResources());
            CGameModeManager.SetMode(null);
            g.GameState = null;
        }
    }

    [Fact]
    public void TheSkyGivesTheClockTheSunriseAndSunsetOfTheYlandsDayAndPlaceAndTheClockMovesTheSun()
    {
        var world = new WorldData(new YlandSettings { mGlobalAIDefinitionID = new AssetID(1), mYlandCenters = new YlandCenter[0], mLatitude = 50, mYlandDateTime = new System.DateTime(2015, 6, 28, 8, 0, 0) });
        g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
        CGameModeManager.SetMode(new HostGamePlayMode(null, null));
        var root = new GameObject("StartUp");
        GameObject clockObject = null, sky = null;
        Resources.Folders.Add(DefinitionsTests.ShippedResources());
        DataSource.Reload();
        try
        {
            world.GameTimeSeconds = 12f * 3600f;
            // As the play scene holds the sky and StartUp adds the update loop and the game time manager's prefab.
            root.AddComponent<UpdateLoop>();
            clockObject = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Essentials/GameTimeManager"));
            sky = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Sky/SilverLiningPrefab"));
            EngineLoop.Step(0f);

            var clock = CSingleton<CGameTimeManager>.Instance;
            // A midsummer day at 50 degrees north on the zero meridian: the sun rises near 4 and sets near 20.
            Assert.InRange(clock.SunriseHour, 3.5f, 4.5f);
            Assert.InRange(clock.SunsetHour, 19.5f, 20.5f);
            Assert.Equal("Day", clock.currentDayPeriod.m_IntName);

            // Through the day the sun light shines from where the sun stands at the game's time (one real second is one
            // game hour): high at noon, from the west at six in the evening, from below the horizon at midnight, from the east at six.
            Transform sun = sky.transform.Find("SilverLiningSunLight");
            world.GameTimeScale = 3600f;
            world.StartSimulation();
            Assert.True(sun.forward.y < -0.8f, "noon: " + sun.forward);
            EngineLoop.Step(6f);
            Assert.True(sun.forward.x > 0.5f, "18:00: " + sun.forward);
            EngineLoop.Step(6f);
            Assert.True(sun.forward.y > 0.1f, "midnight: " + sun.forward);
            EngineLoop.Step(6f);
            Assert.True(sun.forward.x < -0.5f, "6:00: " + sun.forward);
        }
        finally
        {
            Object.DestroyImmediate(root);
            if (clockObject != null)
                Object.DestroyImmediate(clockObject);
            if (sky != null)
                Object.DestroyImmediate(sky);
            Resources.Folders.Remove(DefinitionsTests.ShippedResources());
            CGameModeManager.SetMode(null);
            g.GameState = null;
        }
    }
}
