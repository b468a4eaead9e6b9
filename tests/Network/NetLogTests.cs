using System;
using System.IO;
using System.Reflection;
using UdpKit;
using UnityEngine;
using Xunit;
using ylands;
using ylands.mp;

[Collection("Engine")]
public class NetLogTests
{
    // The network's log lines print when the "netloglevel" setting reaches their level: the NAT probe's result (level
    // 1) is written at the default level and not at 0.
    [Fact]
    public void NetworkLinesPrintOnlyUpToTheSetLevel()
    {
        var level = typeof(NetLog).GetNestedType("CvarLogFilter", BindingFlags.NonPublic)
            .GetProperty("Value", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
        object before = level.GetValue(null);
        var network = new GameObject("CommonLogic").AddComponent<CommonLogic>();
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            level.SetValue(null, 0);
            network.ZeusNatProbeResult(new NatFeatures());
            Assert.DoesNotContain("[net] nat probe result", output.ToString());

            level.SetValue(null, 1);
            network.ZeusNatProbeResult(new NatFeatures());
            Assert.Contains("[net] nat probe result", output.ToString());
        }
        finally
        {
            Console.SetOut(console);
            level.SetValue(null, before);
            UnityEngine.Object.DestroyImmediate(network.gameObject);
        }
    }
}
