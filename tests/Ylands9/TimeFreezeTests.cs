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
        DefinitionsTests.AddEntity(definitions, 220, "PENDULUM");
        Resources.RegisterPrefab("Ylands9/PENDULUM", () =>
        {
            var go = new GameObject("PENDULUM");
            // Swinging on its own (no gravity), so the velocity it is thawed with stays as it was.
            var rb = go.AddComponent<Rigidbody>();
            rb.useGravity = false;
            rb.velocity = new Vector3(0, 0, 3);
            go.AddComponent<Animator>();
            return go;
        });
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
            EngineLoop.Step(0.1f);
            panel.OnFreezeButtonPressed();
            float frozenAt = g.World.RealTimeSeconds;
            var prototype = g.DB.GetEntity(new AssetID(220));
            var pendulum = Entity.Create(prototype, Vector3.one, Quaternion.identity, prototype.WorldPrefabs[0]);
            g.SpawnStaticEntity(new SpawnJob(pendulum), true);
            pendulum.UAssignGO();
            var body = pendulum.GO.GetComponent<Rigidbody>();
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
