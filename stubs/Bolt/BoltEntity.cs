// Stand-in for the middleware's BoltEntity: the component that makes a game object a networked
// entity; owned here when instantiated here, controlled by this peer or by a connection.
using Bolt;
using UnityEngine;

public class BoltEntity : MonoBehaviour
{
    internal Entity m_Entity;

    public Entity Entity { get { return m_Entity; } }
    public bool isAttached { get { return m_Entity != null; } }
    public bool isOwner { get { return m_Entity != null && m_Entity.IsOwner; } }
    public bool hasControl { get { return m_Entity != null && m_Entity.HasControl; } }
    public bool isControlled { get { return m_Entity != null && (m_Entity.HasControl || m_Entity.Controller != null); } }
    public bool isControllerOrOwner { get { return hasControl || isOwner; } }
    public bool isFrozen { get { return m_Entity != null && m_Entity.IsFrozen; } }
    public bool isSceneObject { get { return false; } }
    public BoltConnection controller { get { return m_Entity != null ? m_Entity.Controller : null; } }
    public BoltConnection source { get { return m_Entity != null ? m_Entity.Source : null; } }
    public IProtocolToken attachToken { get { return m_Entity != null ? m_Entity.AttachToken : null; } }
    public IProtocolToken controlGainedToken { get { return m_Entity != null ? m_Entity.ControlToken : null; } }
    public NetworkId networkId { get { return m_Entity != null ? m_Entity.NetworkId : default(NetworkId); } }
    public PrefabId prefabId { get { return m_Entity != null ? m_Entity.PrefabId : default(PrefabId); } }

    public TState GetState<TState>() { return (TState)(object)m_Entity.State; }

    public bool TryFindState<TState>(out TState state)
    {
        if (m_Entity != null && m_Entity.State is TState)
        {
            state = (TState)(object)m_Entity.State;
            return true;
        }
        state = default(TState);
        return false;
    }

    public bool StateIs<TState>() { return m_Entity != null && m_Entity.State is TState; }

    public void TakeControl() { TakeControl(null); }
    public void TakeControl(IProtocolToken token) { BoltCore.TakeControl(this, token); }
    public void ReleaseControl() { ReleaseControl(null); }
    public void ReleaseControl(IProtocolToken token) { BoltCore.ReleaseControl(this, token); }
    public void AssignControl(BoltConnection connection) { AssignControl(connection, null); }
    public void AssignControl(BoltConnection connection, IProtocolToken token) { BoltCore.AssignControl(this, connection, token); }
    public void RevokeControl() { RevokeControl(null); }
    public void RevokeControl(IProtocolToken token) { BoltCore.RevokeControl(this, token); }

    public void Freeze(bool freeze)
    {
        if (m_Entity == null || m_Entity.IsFrozen == freeze)
            return;
        m_Entity.IsFrozen = freeze;
        BoltCore.ForEachGlobalListener(l => { if (freeze) l.EntityFrozen(this); else l.EntityThawed(this); });
    }

    /// <summary>Queues a command made from one of its inputs; the owner executes it this frame.</summary>
    public bool QueueInput(INetworkCommandData data)
    {
        if (m_Entity == null || !(m_Entity.HasControl || m_Entity.IsOwner))
            return false;
        Command command = ((NetworkCommand_Data)data).RootCommand;
        command.ServerFrame = BoltNetwork.serverFrame;
        m_Entity.CommandQueue.Add(command);
        return true;
    }

    public override string ToString() { return m_Entity != null ? m_Entity.ToString() : "[BoltEntity detached]"; }
}
