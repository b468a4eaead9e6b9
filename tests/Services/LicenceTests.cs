/*
 * Starts a DrmWatcher on a new game object, after initialising game config by reflection if
 * needed. It expects the first login to report a missing launcher access token, then destroys the
 * object.
 */
using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class LicenceTests
{
    [Fact]
    public void LoginIsRefusedWithoutTheLaunchersToken()
    {
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var host = new GameObject("DrmWatcher");
        try
        {
            DrmWatcher.InitialLoginResult? result = null;
            host.AddComponent<DrmWatcher>().InitialLoginAndLoadAccountInfo((answer, code, message) => result = answer);

            // No frames are stepped, so result is set only if the callback runs during the call
            // itself.
            Assert.Equal(DrmWatcher.InitialLoginResult.Error_MissingLauncherAccessToken, result);
        }
        finally
        {
            Object.DestroyImmediate(host);
        }
    }
}
