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
        var world = new WorldData(new YlandSettings { mYlandCenters = new YlandCenter[0] });
        g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
        CGameModeManager.SetMode(new HostGamePlayMode(null, null));
        var root = new GameObject("StartUp");
        try
        {
            // One real second is one game hour; the clock starts at half past ten at night.
            world.GameTimeScale = 3600f;
            world.GameTimeSeconds = 22.5f * 3600f;
            var clock = root.AddComponent<CGameTimeManager>();
            clock.m_DayPeriods = new[]
            {
                new CGameTimeManager.CDayPeriod { m_IntName = "Morning" }, new CGameTimeManager.CDayPeriod { m_IntName = "Day" },
                new CGameTimeManager.CDayPeriod { m_IntName = "Evening" }, new CGameTimeManager.CDayPeriod { m_IntName = "Night" },
            };
            root.AddComponent<UpdateLoop>();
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
            CGameModeManager.SetMode(null);
            g.GameState = null;
        }
    }
}
