// Stand-in for the middleware's BoltInternal.GlobalEventListenerBase: a component called back on
// the middleware's start, stop, connections, entities and stream data. It is listed while enabled.
using System;
using Bolt;
using UdpKit;
using UnityEngine;

namespace BoltInternal
{
    public abstract class GlobalEventListenerBase : MonoBehaviour
    {
        protected void OnEnable() { BoltCore.AddGlobalListener(this); }
        protected void OnDisable() { BoltCore.RemoveGlobalListener(this); }

        public virtual bool PersistBetweenStartupAndShutdown() { return false; }

        public virtual void BoltStartBegin() { }
        public virtual void BoltStartDone() { }
        public virtual void BoltStartFailed() { }
        public virtual void BoltShutdownBegin(AddCallback registerDoneCallback) { }
        public virtual void SceneLoadLocalBegin(string scene) { }
        public virtual void SceneLoadLocalDone(string scene) { }
        public virtual void ConnectRequest(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void ConnectAttempt(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void ConnectFailed(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void ConnectRefused(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void Connected(BoltConnection connection) { }
        public virtual void Disconnected(BoltConnection connection) { }
        public virtual void SessionConnectFailed(UdpSession session, IProtocolToken token) { }
        public virtual void SessionListUpdated(Map<Guid, UdpSession> sessionList) { }
        public virtual void StreamDataReceived(BoltConnection connection, UdpStreamData data) { }
        public virtual void EntityAttached(BoltEntity entity) { }
        public virtual void EntityDetached(BoltEntity entity) { }
        public virtual void EntityReceived(BoltEntity entity) { }
        public virtual void EntityFrozen(BoltEntity entity) { }
        public virtual void EntityThawed(BoltEntity entity) { }
        public virtual void ControlOfEntityGained(BoltEntity entity) { }
        public virtual void ControlOfEntityLost(BoltEntity entity) { }
        public virtual void ZeusConnected(UdpEndPoint endpoint) { }
        public virtual void ZeusConnectFailed(UdpEndPoint endpoint) { }
        public virtual void ZeusDisconnected(UdpEndPoint endpoint) { }
        public virtual void ZeusNatProbeResult(NatFeatures features) { }
    }
}
