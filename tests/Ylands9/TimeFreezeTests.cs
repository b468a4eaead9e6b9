using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ylands;
using YGUIPanelEditModeControls = ylands.gui.YGUIPanelEditModeControls;

[Collection("Engine")]
public class TimeFreezeTests
{
    [Fact]
    public void TheEditorsFreezeButtonStopsTheWorldsClockAndWhatMovesAndThawsThemAsTheyWere()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        if (VegetationAnimationController.Instance == null)
            typeof(VegetationAnimationController).GetMethod("RuntimeInitialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var loop = HeatTests.StartWorld(definitions);
        var panel = new GameObject("EditModeControls").AddComponent<YGUIPanelEditModeControls>();
        panel.m_SpriteTimeFreeze = panel.gameObject.AddComponent<Image>();
        panel.m_TimeFreezeButtonText = panel.gameObject.AddComponent<Text>();
        panel.m_ChangeModeButtonText = panel.gameObject.AddComponent<Text>();
        panel.m_PlayButtonText = panel.gameObject.AddComponent<Text>();
        try
        {
            var prototype = g.DB.GetEntity(new AssetID(2818));
            var pendulum = Entity.Create(prototype, Vector3.one, Quaternion.identity, prototype.WorldPrefabs[0]);
            g.SpawnStaticEntity(new SpawnJob(pendulum), true);
            pendulum.UAssignGO();
            // Under the world engine, as a world block holds what stands on it (this world builds no blocks).
            pendulum.GO.transform.SetParent(g.World.Engine.RootGameObject.transform, true);
            // The shipped pendulum swings on its own (no gravity), so the velocity it is thawed with stays as it was.
            var body = pendulum.GO.GetComponent<Rigidbody>();
            body.velocity = new Vector3(0, 0, 3);
            EngineLoop.Step(0.1f);
            panel.OnFreezeButtonPressed();
            float frozenAt = g.World.RealTimeSeconds;
            for (int i = 0; i < 5; i++)
                EngineLoop.Step(0.1f);

            Assert.Equal(frozenAt, g.World.RealTimeSeconds);
            Assert.True(body.isKinematic);
            Assert.False(pendulum.GO.GetComponent<Animator>().enabled);

            panel.OnFreezeButtonPressed();
            EngineLoop.Step(0.1f);
            Assert.True(g.World.RealTimeSeconds > frozenAt);
            Assert.False(body.isKinematic);
            Assert.Equal(new Vector3(0, 0, 3), body.velocity);
            Assert.True(pendulum.GO.GetComponent<Animator>().enabled);
        }
        finally
        {
            Object.DestroyImmediate(panel.gameObject);
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
