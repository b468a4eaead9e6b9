/*
 * Runs only on the server and controls where the hosted game is advertised: on the internet
 * through a Zeus connection and a Photon cloud room, and on the LAN through Bolt broadcast. The
 * visibility flags are combined with a hide flag, which is set once connections reach the player
 * limit. After Bolt finishes starting, a coroutine re-syncs the Zeus and LAN state every three
 * seconds. LateUpdate pushes a packed session descriptor as host info whenever that info is
 * flagged dirty and at least one channel is active.
 */
using UnityEngine;
using System;
using System.Collections;
using Bolt;
using UdpKit;

namespace ylands.mp
{
    [BoltGlobalBehaviour(BoltNetworkModes.Server)]
    internal class GameVisibility : GlobalEventListener
    {
        /// <summary>
        /// This is static, so after one LAN broadcast error it stays false for every instance for
        /// the rest of the process.
        /// </summary>
        private static bool _canTryEnableBroadcast = true;

        private bool _hide;
        private NetworkGameVisibility _visibility;

        private PendingPhotonPublish _pendingPublish;
        private bool _lanBroadcastEnabled;

        /// <summary>
        /// Starts true so that the first frame with an open channel publishes host info.
        /// </summary>
        private bool _bHostInfoDirty = true;

        internal static GameVisibility Instance { get; private set; }
        public NetworkGameVisibility CurrentVisibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                // Recomputes the hide flag and may publish new host info right away.
                FlagHostInfoDirty();
                // Drop all connections when the lobby is hidden.
                if (_visibility == NetworkGameVisibility.NONE)
                {
                    Server.Instance.DropAllConnections();
                }
            }
        }
        /// <summary>
        /// Hide overrides both flags, so a full server advertises on neither channel.
        /// </summary>
        private bool VisibleOnInternet { get { return (CurrentVisibility & NetworkGameVisibility.INTERNET) != 0 && !_hide; } }
        private bool VisibleOnLan { get { return (CurrentVisibility & NetworkGameVisibility.LAN) != 0 && !_hide; } }
        private void UpdateZeusConnectionState()
        {
            if (VisibleOnInternet)
            {
                if (CommonLogic.ZeusUseAllowed && !Zeus.IsConnected)
                    CommonLogic.ConnectToZeus();
            }
            else
            {
                if (Zeus.IsConnected)
                    Zeus.Disconnect();
            }
        }

        private void UpdateLanBroadcastState()
        {
            // After the first exception, broadcast is never toggled again, not even to disable it.
            if (!_canTryEnableBroadcast) return;

            try
            {
                if (VisibleOnLan)
                {
                    if (CommonLogic.LanUseAllowed && !_lanBroadcastEnabled)
                    {
                        CommonLogic.EnableLanBroadcastSafe();
                        // The flag is set only after the enable call returns, so if that call
                        // throws, the flag stays false.
                        _lanBroadcastEnabled = true;
                    }
                }
                else
                {
                    if (_lanBroadcastEnabled)
                    {
                        BoltNetwork.DisableLanBroadcast();
                        _lanBroadcastEnabled = false;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("lan broadcast error");
                Debug.LogException(e);
                _canTryEnableBroadcast = false;
            }
        }

        internal void FlagHostInfoDirty()
        {
            _bHostInfoDirty = true;

            var numConnections = Server.Instance.Connections.Count;
            // With a limit of 8, eight connections hide the game; dropping to seven unhides it the
            // next time this runs.
            _hide = numConnections >= g.GameState.Settings.mMaxConcurrentPlayers;

            // This may return early and leave the dirty flag set, so LateUpdate retries every
            // frame.
            UpdateHostInfo();
        }
        private void UpdateHostInfo()
        {
            if (!_bHostInfoDirty)
                return;
            if (!VisibleOnLan && !VisibleOnInternet)
                return;
            // The dirty flag survives this check, so host info is published once Zeus connects or
            // broadcast turns on.
            if (!Zeus.IsConnected && !_lanBroadcastEnabled)
                return;

            // Cleared before publishing, so a failed Photon publish is not retried until something
            // flags the info dirty again.
            _bHostInfoDirty = false;

            Action setHostInfoCb = () =>
            {
                // The region stays empty when the server is not in this session's room, for
                // example after a failed publish.
                var region = Photon.IsInGameRoom(YlandSession.SessionGuidString) ? Photon.CurrentRegion : string.Empty;
                var descriptor = new SessionDescriptorToken(g.GameState, region, YlandSession.SessionGuidString);
                var c = descriptor.PackToString();
                BoltNetwork.SetHostInfo(c, null);
            };

            // Success and failure both set host info, so the Zeus and LAN listing goes ahead
            // either way.
            if (VisibleOnInternet)
                PublishGameToPhotonCloud(YlandSession.SessionGuidString, setHostInfoCb, setHostInfoCb);
            else
                setHostInfoCb();
        }

        private PhotonPoller Photon { get { return CommonLogic.Platform.PhotonInterface; } }

        private void PublishGameToPhotonCloud(string gameName, Action onDone, Action onFailure)
        {
            // A call made while a publish is pending replaces its callbacks, so only the latest
            // pair runs.
            if (_pendingPublish != null)
            {
                _pendingPublish.OnDone = onDone;
                _pendingPublish.OnFailed = onFailure;
            }
            else
            {
                var photon = Photon;
                // If the server is already in the room, completion is reported synchronously and
                // no pending object is made.
                if (photon.IsInGameRoom(gameName))
                {
                    onDone();
                    return;
                }

                _pendingPublish = new PendingPhotonPublish { _parent = this, OnDone = onDone, OnFailed = onFailure };
                // Room creation starts only after joining the master succeeds, and a failure at
                // either step goes to InvokeFailed.
                Action serverCreateMatch = () => photon.ServerCreateGameAsync(gameName, 16, _pendingPublish.InvokeDone, _pendingPublish.InvokeFailed);
                photon.ServerJoinLocalMasterAsync(serverCreateMatch, _pendingPublish.InvokeFailed);
            }
        }

        private class PendingPhotonPublish
        {
            public GameVisibility _parent;
            public Action OnDone;
            public Action OnFailed;

            public void InvokeDone()
            {
                // Cleared before the callback runs, so the callback can start a new publish.
                _parent._pendingPublish = null;
                OnDone();
                Debug.LogFormat("photon publish successful");
            }
            public void InvokeFailed()
            {
                _parent._pendingPublish = null;
                OnFailed();
                Debug.LogError("photon publish failed");
            }
        }

        private void UpdateSessionVisibility()
        {
            UpdateZeusConnectionState();
            UpdateLanBroadcastState();
        }

        private IEnumerator SessionVisibilityUpdateCoro()
        {
            // The first update comes three seconds after start, and the loop ends once Bolt stops
            // running.
            while (BoltNetwork.isRunning)
            {
                yield return YieldersUtil.WaitForSeconds(3);
                UpdateSessionVisibility();
            }
        }

        private void LateUpdate()
        {
            UpdateHostInfo();
        }

        // Bolt listeners
        public override void ZeusConnected(UdpEndPoint endpoint) 
        {
            // With Zeus now connected, UpdateHostInfo can pass its channel check.
            FlagHostInfoDirty();
        }
        public override void ZeusConnectFailed(UdpEndPoint endpoint) { }
        public override void ZeusDisconnected(UdpEndPoint endpoint) { }
        public override void BoltStartDone()
        {
            StartCoroutine(SessionVisibilityUpdateCoro());
        }

        // Housekeeping
        private void Awake()
        {
            Instance = this;
        }
        private void OnDestroy()
        {
            // The guard stops a second, destroyed instance from clearing the active one.
            if (Instance == this)
                Instance = null;
        }
    }
}
