// Stand-in for the middleware's enums and delegates as its callers name them.
namespace Bolt
{
    public enum ReliabilityModes { Unreliable = 0, ReliableOrdered = 1 }

    public enum GlobalTargets : byte
    {
        // 2 is what an event created with no target gets; 10 (no name) is one given connection.
        Everyone = 2, Others = 3, OnlyServer = 4, AllClients = 5, OnlyClients = 6,
        OnlySelf = 7, OnlyReplicas = 8, OnlySimulation = 9,
    }

    public enum EntityTargets : byte
    {
        Everyone = 0, EveryoneExceptOwner = 1, EveryoneExceptController = 2, OnlyController = 3,
        OnlyOwner = 4, OnlySelf = 5, EveryoneExceptOwnerAndController = 6, OnlyControllerAndOwner = 7,
        EveryoneElse = 8,
    }

    public enum MecanimMode { Disabled = 0, Parameter = 1, LayerWeight = 2 }
    public enum MecanimDirection { UsingAnimatorMethods = 0, UsingBoltProperties = 1 }
    public enum TransformSpaces { Local = 0, World = 1 }
    public enum ScopeMode { Automatic = 0, Manual = 1 }

    public delegate void PropertyCallbackSimple();
    public delegate void AddCallback(System.Action callback);
}

[System.Flags]
public enum BoltNetworkModes { None = 0, Server = 1, Client = 2 }
public enum BoltConnectionAcceptMode { Auto = 0, Manual = 1 }
public enum BoltRandomFunction { PerlinNoise = 0, SystemRandom = 1 }
