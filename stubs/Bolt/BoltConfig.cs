// Stand-in for the middleware's BoltConfig and BoltRuntimeSettings: the start settings; the LAN
// session port and address are where hosts on this machine answer session queries.
using System;

public class BoltConfig
{
    public BoltConnectionAcceptMode serverConnectionAcceptMode = BoltConnectionAcceptMode.Auto;
    public int serverConnectionLimit = 64;
    public int packetSize = 1200;
    public Bolt.ScopeMode scopeMode = Bolt.ScopeMode.Automatic;
    public int framesPerSecond = 60;
    public BoltRandomFunction simulatedRandomFunction = BoltRandomFunction.PerlinNoise;
    public int simulatedPingMean;
    public int simulatedPingJitter;
    public float simulatedLoss;
    public bool useNetworkSimulation;
    public int connectionTimeout = 10000;
    public ushort lanBroadcastPort = 60000;
    public string lanBroadcastAddress = "127.0.0.1";

    public BoltConfig Clone() { return (BoltConfig)MemberwiseClone(); }
}

public class BoltRuntimeSettings
{
    static BoltRuntimeSettings s_Instance;

    public static BoltRuntimeSettings instance
    {
        // This stub builds a plain object with the default BoltConfig on first use, whereas the
        // library loads its BoltRuntimeSettings asset from the project's Resources, so settings
        // saved in the editor are not read here.
        get { return s_Instance ?? (s_Instance = new BoltRuntimeSettings()); }
    }

    public BoltConfig config = new BoltConfig();
    public bool masterServerAutoConnect;
    public bool masterServerAutoDisconnect;
    public string masterServerGameId;
    public string masterServerEndPoint;

    public BoltConfig GetConfigCopy() { return config.Clone(); }
}
