/*
 * Points the game's workshop URL at a local server on a free loopback port, asks the account API
 * to redeem a code and steps the engine until the callback answers. It then expects an
 * invalid-code error carried by HTTP 400. Game config is started by reflection first when its
 * variable table is still empty.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using GameServices;
using UnityEngine;
using Xunit;
using ylands;

public class AccountTests
{
    [Fact]
    public void RedeemingACodeAtTheServiceIsAnsweredNotValid()
    {
        // Port 0 lets the OS pick a free port, and the listener is stopped at once so the server
        // can bind that number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        if (typeof(GameConfig).GetField("_variables", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null);

        var host = new GameObject("ApplicationQuit").AddComponent<ApplicationQuit>();
        using (var server = new RefusingServer(port))
        {
            GameConfig.FindOrCreateVariable("workshop.url", string.Empty, ConfigVariableFlags.ConsoleEditable).Value = server.Url;
            AccountPropertyApi.ApiCallResult? result = null;
            AccountPropertyApi.RedeemCode("ABCD-1234", r => result = r);

            var clock = Stopwatch.StartNew();
            // The callback arrives through engine frames, so 0.02 s frames run until it fires or 5
            // s of real time pass; if it never fires, result.Value throws.
            while (result == null && clock.ElapsedMilliseconds < 5000)
                EngineLoop.Step(0.02f);

            Assert.Equal(AccountPropertyApi.ErrorCode.InvalidCode, result.Value.Error);
            Assert.Equal(HttpStatusCode.BadRequest, result.Value.HttpStatus);
        }
        Object.DestroyImmediate(host.gameObject);
    }
}
