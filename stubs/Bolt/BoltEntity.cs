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
    public IProtocolToken attachToken { get { return m_Entity != null ? m_Entity.AttachToken : null; } }

    public TState GetState<TState>() { return (TState)(object)m_Entity.State; }

    public void TakeControl() { BoltCore.TakeControl(this); }
    public void ReleaseControl() { BoltCore.ReleaseControl(this); }
    public void AssignControl(BoltConnection connection) { BoltCore.AssignControl(this, connection); }
    public void RevokeControl() { BoltCore.RevokeControl(this); }

    /// <summary>With manual scoping, an entity reaches only the connections it is in scope for.</summary>
    public void SetScope(BoltConnection connection, bool inScope)
    {
        if (inScope)
            m_Entity.InScope.Add(connection);
        else
            m_Entity.InScope.Remove(connection);
    }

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
        command.ServerFrame = BoltCore.Frame;
        m_Entity.CommandQueue.Add(command);
        return true;
    }

    public override string ToString() { return m_Entity != null ? m_Entity.ToString() : "[BoltEntity detached]"; }
}
