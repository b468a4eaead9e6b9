using Game.Tests.Starts;
using UnityEngine;
using Xunit;
using ylands;

// The light modifier as the play scene runs it: the player's glow light (the actor's "Cube light") fades in on the engine
// stand-in's light each frame once it is made active, to the strength the game's sun light gives it, and goes off again.
[Collection("Engine")]
public class ActionsRenderingSystemsTests
{
    [Fact]
    public void PlayersGlowLightFadesInAndOutWithTheLightModifier()
    {
        PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
        {
            Transform cube = g.Player.Transform.FindChild("Cube light");
            var light = cube.GetComponent<Light>();
            var modifier = cube.GetComponent<CLightIntensityModifier>();
            Assert.False(light.enabled);

            modifier.Active = true;
            for (int i = 0; i < 20 && !(light.enabled && light.intensity > 0f); i++)
                EngineLoop.Step(0.05f);
            Assert.True(light.enabled);
            Assert.True(light.intensity > 0f);
            Assert.True(light.range >= modifier.m_MinRange);

            modifier.Active = false;
            for (int i = 0; i < 20 && light.enabled; i++)
                EngineLoop.Step(0.05f);
            Assert.False(light.enabled);
        });
    }
}
