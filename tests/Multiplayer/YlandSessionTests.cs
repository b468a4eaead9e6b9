using System;
using System.IO;
using Base.GarleVex;
using Base.Utils;
using UnityEngine;
using ylands;
using Xunit;

[Collection("Engine")]
public class YlandSessionTests
{
    // Each play scene's begin-play on the master (its scene start-up methods) opens a new session id, which the game
    // keeps also as its hyphenated text (the id it publishes the game under and reports with).
    [Fact]
    public void EachBeginPlayOnTheMasterOpensANewSession()
    {
        MonoBehaviour coroHost = CoroHostProvider.CoroHost;
        string token = Path.GetTempFileName();
        File.WriteAllLines(token, new[] { "user_id=7", "user_name=player", "access_token=t" });
        using (new ConsoleCommandTests.Session())
        {
            // Behind the gate: signed in by the launcher, with the preloader's coroutine host.
            AccountClient.Instance.LoadFromFile(token, null);
            CoroHostProvider.CoroHost = new GameObject("ApplicationQuit").AddComponent<ApplicationQuit>();
            try
            {
                AutoInvokeMethod.ExecuteCallbacks(AutoInvocationPoint.BeginPlay);
                Guid first = YlandSession.SessionGuid;
                AutoInvokeMethod.ExecuteCallbacks(AutoInvocationPoint.BeginPlay);

                Assert.NotEqual(Guid.Empty, first);
                Assert.NotEqual(first, YlandSession.SessionGuid);
                Assert.Equal(YlandSession.SessionGuid, Guid.ParseExact(YlandSession.SessionGuidString, "D"));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(CoroHostProvider.CoroHost.gameObject);
                CoroHostProvider.CoroHost = coroHost;
                File.Delete(token);
            }
        }
    }
}
