/*
 * Runs on the Bolt client only and finds game sessions through LAN broadcast and the Zeus master
 * server, passing filtered session lists and state-flag changes to static callbacks. StartBrowsing
 * stores the callbacks and scope, and it starts the Bolt client if no instance exists yet.
 * BoltStartDone then registers the instance in the "Starter" scene. It also starts a coroutine
 * that re-applies the scope every 3 seconds and turns on a 10-second auto refresh. Session lists
 * from Zeus are held until one second after the latest update, then kept only if their branch and
 * minor version match this build, and handed to the list consumer.
 */
using System;
using Bolt;
using UdpKit;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Text;

namespace ylands.mp
{
    [BoltGlobalBehaviour(BoltNetworkModes.Client)]
    class SessionBrowser : GlobalEventListener
    {
        public SessionBrowser()
        {

        }

        /// <summary>
        /// Unscaled time at which Update sends the next automatic refresh request; -1, or any value
        /// not above zero, means none is scheduled.
        /// </summary>
        private float _tNextAutoSessionRequest = -1;
        private const float ZEUS_CONNECTION_RETRY_PERIOD = 3;

        /// <summary>
        /// Static, so a scope set through StartBrowsing before any instance exists is still used
        /// when UpdateScope runs later.
        /// </summary>
        private static NetworkGameVisibility _searchScope;

        /// <summary>
        /// Once set, UpdateLanBroadcastState returns at once from then on, so a failing LAN setup
        /// is not retried on every 3-second tick.
        /// </summary>
        private static bool _encounteredExceptionOnLanBroadcast;

        private static System.Action<List<SessionInfo>> _sessionListConsumer;
        private static System.Action<SessionBrowserStates> _stateConsumer;
        /// <summary>
        /// Null means no auto refresh; otherwise the period in seconds, counted from when a pending
        /// list is processed.
        /// </summary>
        private float? _autoSessionRequestPeriod;
        private bool _prohibitBrowsing;

        public static SessionBrowser Instance
        {
            get;
            private set;
        }


        public static void StartBrowsing(
            System.Action<List<SessionInfo>> sessionListConsumer,
            System.Action<SessionBrowserStates> onBrowserStatesChanged,
            NetworkGameVisibility searchScope = NetworkGameVisibility.LAN_AND_INTERNET)
        {
            _searchScope = searchScope;
            _sessionListConsumer = sessionListConsumer;
            // A null state callback becomes a no-op delegate, because SetStatesWithCallback
            // invokes it without a null check.
            _stateConsumer = onBrowserStatesChanged ?? delegate { };

            // With no instance, the flags are reset and the client is started, and BoltStartDone
            // finishes the setup later; with an instance, the scope is applied and a refresh is
            // requested right away.
            if (Instance == null)
            {
                _states = SessionBrowserStates.None;
                CommonLogic.StartClient(null);
            }
            else
            {
                Instance.UpdateScope();
                Instance.RefreshSessionList();
            }
        }

        public static void StopBrowsing()
        {
            // The callbacks become no-ops rather than null because they are invoked directly;
            // connections, the coroutine and the refresh timers keep running.
            _sessionListConsumer = delegate { };
            _stateConsumer = delegate { };
        }

        public NetworkGameVisibility SearchScope
        {
            get
            {
                return _searchScope;
            }

            set
            {
                _searchScope = value;
                this.UpdateScope();
            }
        }

        public SessionBrowserStates States
        {
            get
            {
                return _states;
            }
        }


        public bool bSearchingLan { get { return (_states & SessionBrowserStates.SearchingLan) != 0; } }
        /// <summary>
        /// True only after ZeusConnected, not while the flags show ConnectingToMaster.
        /// </summary>
        public bool bSearchingInternet { get { return (_states & SessionBrowserStates.ConnectedToMaster) != 0; } }
        public void RefreshSessionList()
        {
            // Does nothing when Zeus is not connected; RefreshingSessionList is set only when a
            // request is really sent, and ProcessPendingSessionList clears it.
            if (Zeus.IsConnected)
            {
                Zeus.RequestSessionList();
                SetStatesWithCallback(_states | SessionBrowserStates.RefreshingSessionList);
            }
        }

        public void EnableAutoSessionListRefresh(float refreshPeriodS)
        {
            _autoSessionRequestPeriod = refreshPeriodS;
            // The first refresh is due at once: Update sends it on the first frame whose time has
            // passed this value while Zeus is connected.
            _tNextAutoSessionRequest = Time.unscaledTime;
        }

        public void DisableAutoSessionListRefresh()
        {
            _tNextAutoSessionRequest = -1;
            _autoSessionRequestPeriod = null;
        }

        public List<SessionInfo> Sessions
        {
            get
            {
                // A zero scope has neither LAN nor internet, so the list is emptied on read and
                // consumers receive an empty list.
                if (SearchScope == 0)
                {
                    _sessions.Clear();
                }
                return _sessions;
            }
        }


        /// <summary>
        /// The consumer hears only about real changes; for example, setting SearchingLan when it is
        /// already set raises no callback.
        /// </summary>
        void SetStatesWithCallback(SessionBrowserStates states)
        {
            var changed = states != _states;
            _states = states;
            if (changed)
            {
                _stateConsumer(_states);
            }
        }

        private const float kSessionListRefreshTimeWindow = 1f; // 1s
        private Map<Guid, UdpSession> _pendingSessionList;
        private float _tProcessPendingSessionList = 0f;

        void ProcessPendingSessionList()
        {
            _sessions.Clear();

            var log = new StringBuilder();
            GameVersion version = GameVersion.Current;
            foreach (var pair in _pendingSessionList)
            {
                var session = pair.Value;
                // Session metadata is read from the host name; a null descriptor is rejected, and
                // so is any descriptor whose branch or minor version differs from
                // GameVersion.Current.
                SessionDescriptorToken descriptor = SessionDescriptorToken.TryUnpackFromString(session.HostName);
                if (descriptor != null && descriptor.Version.Branch == version.Branch && descriptor.Version.Minor == version.Minor)
                {
                    _sessions.Add(new SessionInfo(pair.Value, descriptor));
                    log.AppendFormat("accepted session: {0}", session.HostName).AppendLine();
                }
                else
                {
                    log.AppendFormat("rejected session: {0}", session.HostName).AppendLine();
                }
            }

            NetLog.Log(NetLogFlags.Net, "[net] accepted {0}/{1} sessions\n{2}", _sessions.Count, _pendingSessionList.Count, log);
            FireSessionListUpdated();

            // Clearing the pending list stops Update from processing it again until
            // SessionListUpdated supplies a new one.
            _pendingSessionList = null;
            _tProcessPendingSessionList = -1;

            // The next auto refresh is timed from processing: with a 10 s period, a list processed
            // at t=25 schedules the next request for t=35.
            if (_autoSessionRequestPeriod.HasValue)
            {
                _tNextAutoSessionRequest = Time.unscaledTime + _autoSessionRequestPeriod.Value;
            }

            SetStatesWithCallback(_states & ~SessionBrowserStates.RefreshingSessionList);
        }

        void Update()
        {
            // The timer is reset to -1 before the request, so one request goes out per period. If
            // not yet connected, a due timer waits until bSearchingInternet becomes true.
            if (bSearchingInternet && _tNextAutoSessionRequest > 0 && _tNextAutoSessionRequest < Time.unscaledTime)
            {
                _tNextAutoSessionRequest = -1;
                RefreshSessionList();
            }

            if (_pendingSessionList != null && _tProcessPendingSessionList < Time.unscaledTime)
            {
                ProcessPendingSessionList();
            }
        }

        private IEnumerator PeriodicalSearchModeUpdate()
        {
            // The loop ends when Bolt stops, when browsing is prohibited or when the active scene
            // is no longer "Starter". In the last two cases Zeus is disconnected and LAN broadcast
            // is disabled first.
            while (BoltNetwork.isRunning)
            {
                if (_prohibitBrowsing || (!SceneManager.GetActiveScene().name.Equals("Starter")))
                {
                    Zeus.Disconnect();
                    BoltNetwork.DisableLanBroadcast();
                    break;
                }

                this.UpdateScope();
                // Every 3 seconds the scope is applied again, which retries the Zeus connection
                // whenever it is not connected.
                yield return YieldersUtil.WaitForSeconds(ZEUS_CONNECTION_RETRY_PERIOD);
            }
        }

        private void UpdateScope()
        {
            this.UpdateZeusState();
            this.UpdateLanBroadcastState();
        }

        private void UpdateLanBroadcastState()
        {
            if (_encounteredExceptionOnLanBroadcast)
            {
                return;
            }
            try
            {
                // SearchingLan is set whenever the scope includes LAN, whether or not
                // CommonLogic.LanUseAllowed lets the broadcast be enabled.
                if ((SearchScope & NetworkGameVisibility.LAN) != 0)
                {
                    if (CommonLogic.LanUseAllowed)
                    {
                        CommonLogic.EnableLanBroadcastSafe();
                    }
                    SetStatesWithCallback(_states | SessionBrowserStates.SearchingLan);
                }
                else
                {
                    BoltNetwork.DisableLanBroadcast();
                    SetStatesWithCallback(_states & ~SessionBrowserStates.SearchingLan);
                }
            }
            catch (Exception e)
            {
                // On failure the flag is cleared and _encounteredExceptionOnLanBroadcast blocks
                // all later LAN setup attempts.
                Debug.LogError("exception while setting up lan broadcast");
                Debug.LogException(e);
                SetStatesWithCallback(_states & ~SessionBrowserStates.SearchingLan);
                _encounteredExceptionOnLanBroadcast = true;
            }
        }

        private void UpdateZeusState()
        {
            if ((SearchScope & NetworkGameVisibility.INTERNET) != 0)
            {
                if (CommonLogic.ZeusUseAllowed)
                {
                    if (!Zeus.IsConnected) // connection attempts take about one second, and we can't really queue connect and disconnect while we're still connecting.
                    {
                        // ConnectingToMaster stays set until ZeusConnected, ZeusDisconnected or
                        // ZeusConnectFailed clears it.
                        CommonLogic.ConnectToZeus();
                        SetStatesWithCallback(_states | SessionBrowserStates.ConnectingToMaster);
                    }
                }
            }
            else
            {
                if (Zeus.IsConnected)
                {
                    Zeus.Disconnect();
                }
            }
        }

        void OnDestroy()
        {
            // The singleton is cleared only if it is this object, so destroying a duplicate
            // created in another scene keeps the registered instance.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Static, so it is shared across instances; StartBrowsing and BoltStartDone reset it to
        /// None.
        /// </summary>
        private static SessionBrowserStates _states = 0;

        private List<SessionInfo> _sessions = new List<SessionInfo>();

        private void FireSessionListUpdated()
        {
            _sessionListConsumer(Sessions);
        }

        public override void BoltStartDone()
        {
            // the browser instance will persist across loads, so filter out attempted creation from a different scene (the browser will get deleted then)
            if (SceneManager.GetActiveScene().name.Equals("Starter"))
            {
                // Instance is set only here, so it stays null until the Bolt client has started
                // while the "Starter" scene is active.
                Instance = this;

                _states = SessionBrowserStates.None;

                this.StartCoroutine(this.PeriodicalSearchModeUpdate());
                this.EnableAutoSessionListRefresh(10);
            }
            else
            {
                // Removes only this component; the registered instance, if any, is untouched.
                Destroy(this);
            }
        }

        public override void ZeusConnected(UdpEndPoint endpoint)
        {
            // These flags change without a callback. If Zeus reports connected, the
            // RefreshingSessionList change in RefreshSessionList then reports the combined flags.
            _states |= SessionBrowserStates.ConnectedToMaster;
            _states &= ~SessionBrowserStates.ConnectingToMaster;
            RefreshSessionList();
        }

        public override void ZeusDisconnected(UdpEndPoint endpoint)
        {
            SetStatesWithCallback(_states & ~(SessionBrowserStates.ConnectedToMaster | SessionBrowserStates.ConnectingToMaster));
        }

        public override void ZeusConnectFailed(UdpEndPoint endpoint)
        {
            SetStatesWithCallback(_states & ~(SessionBrowserStates.ConnectedToMaster | SessionBrowserStates.ConnectingToMaster));
        }

        public override void SessionListUpdated(Map<Guid, UdpSession> sessionList)
        {
            // Each update replaces the pending list and moves the deadline 1 s ahead, so a burst
            // is processed once; for example, updates at t=5.0 and t=5.6 are processed after
            // t=6.6.
            _pendingSessionList = sessionList;
            _tProcessPendingSessionList = Time.unscaledTime + kSessionListRefreshTimeWindow;
        }
    }
}
