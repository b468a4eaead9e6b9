// Stand-in for the middleware's BoltGlobalBehaviourAttribute: marks a GlobalEventListener that is
// added to the middleware's own object when it starts in the given mode (any mode when none).
using System;

[AttributeUsage(AttributeTargets.Class)]
public sealed class BoltGlobalBehaviourAttribute : Attribute
{
    public BoltNetworkModes Mode { get; private set; }
    public string[] Scenes { get; private set; }

    public BoltGlobalBehaviourAttribute() : this(BoltNetworkModes.Server | BoltNetworkModes.Client) { }
    public BoltGlobalBehaviourAttribute(BoltNetworkModes mode) : this(mode, new string[0]) { }
    public BoltGlobalBehaviourAttribute(params string[] scenes) : this(BoltNetworkModes.Server | BoltNetworkModes.Client, scenes) { }

    public BoltGlobalBehaviourAttribute(BoltNetworkModes mode, params string[] scenes)
    {
        Mode = mode;
        Scenes = scenes;
    }
}
