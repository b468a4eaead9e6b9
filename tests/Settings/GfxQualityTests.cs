using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class GfxQualityTests
{
    // A custom quality chosen in the graphics panel reaches the engine's quality settings and the stored config; the
    // next start (the config's start-up hooks, reading the saved user config over what this run held) reads the same
    // settings back.
    [Fact]
    public void CustomQualityReachesTheEngineAndIsReadBackAtTheNextStart()
    {
        MethodInfo start = typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic);
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            start.Invoke(null, null);
        var current = typeof(GfxQualityConfig).GetProperty("Current");
        var before = GfxQualityConfig.Current;
        try
        {
            var custom = GfxQualityConfig.GetPreset(GfxQualityPresetLevel.Medium).GetCopyAndClearPreset();
            custom.ShadowQualityLevel = GfxQualityConfig.ShadowQuality.Ultra;
            custom.FarPlaneDistance = 250f;
            GfxQualityConfig.SetCurrent(custom);

            Assert.Equal(150f, QualitySettings.shadowDistance);
            Assert.Equal(4, QualitySettings.shadowCascades);

            GameConfig.Save(); // as the settings' Done saves them
            GfxQualityConfig.SetCurrent(GfxQualityConfig.GetPreset(GfxQualityPresetLevel.Low)); // held by this run only
            start.Invoke(null, null);
            current.SetValue(null, null);
            typeof(GfxQualityConfig).GetMethod("RuntimeInitialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

            Assert.NotSame(custom, GfxQualityConfig.Current);
            Assert.True(custom.EqualsIgnorePresetLevel(GfxQualityConfig.Current));
            Assert.Null(GfxQualityConfig.Current.PresetLevel);
        }
        finally
        {
            GfxQualityConfig.SetCurrent(before ?? GfxQualityConfig.GetPreset(GfxQualityPresetLevel.High));
            current.SetValue(null, before);
            GameConfig.Save(); // later tests' starts read the user config of this process
        }
    }
}
