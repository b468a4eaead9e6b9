/*
 * Runs the client side of joining a multiplayer session. A join first connects straight to the
 * session through Bolt. If that attempt fails, or Bolt raises no connect attempt within one second
 * of unscaled time, it falls back to a Photon room in the session's region and connects to the
 * Photon host. Only one join may be pending, and the Bolt event handlers share its state in
 * _pendingJoin. Results go to its OnDone callback, after which the field is cleared. A config flag
 * can skip the direct attempt.
 */
using System;
using Bolt;
using UdpKit;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ylands.mp
{
	[BoltGlobalBehaviour(BoltNetworkModes.Client)]
	public class SessionJoiner : GlobalEventListener
	{
		/// <summary>
		/// If Bolt raises no ConnectAttempt or result within this window after Connect, Update
		/// treats the direct (Zeus) attempt as failed.
		/// </summary>
		private const float SessionZeusConnectTimeoutSec = 1.0f;

		public static SessionJoiner Instance { get; private set; }

		public void JoinSessionAsync(SessionInfo session, IProtocolToken token, Action<ConnectionError> onDone)
		{
			if (_pendingJoin != null)
			{
				Debug.LogError("Joining while another join is in progress");
				return;
			}

			// A null callback becomes an empty delegate, so later OnDone calls need no null check.
			_pendingJoin = new PendingJoinOp { Session = session, Token = token, OnDone = onDone ?? delegate { } };

			if (GameConfig.GetBool("NetForcePhotonJoin", false))
			{
				JoinUsingPhoton();
				return;
			}

			// Unscaled time keeps timeScale from stretching the deadline; for example, a start at
			// 10.0 s means Update fails over after 11.0 s.
			_sessionZeusConnectTimeout = Time.unscaledTime + SessionZeusConnectTimeoutSec;
			BoltNetwork.Connect(session.Session, token);
		}

		private void FirePendingJoinFailed(ConnectionError error)
		{
			_pendingJoin.OnDone(error);
			_pendingJoin = null;
		}

		private void OnSessionConnectFailed(UdpSession session)
		{
			CancelZeusConnectTimeout();

			if (_pendingJoin == null)
			{
				Debug.LogError("Expected pending join");
				return;
			}

			// A failure for a session other than the one being joined ends the join with
			// UnknownError.
			if (_pendingJoin.Session.Session != session)
			{
				Debug.LogError("Session does not match");
				FirePendingJoinFailed(ConnectionError.UnknownError);
				return;
			}
				
			// A Photon failure, or any failure after the Photon fallback, is final; a Zeus failure
			// gets one Photon retry.
			if (session.Source == UdpKit.UdpSessionSource.Photon || _pendingJoin.UsingPhoton)
			{
				FirePendingJoinFailed(ConnectionError.HostUnreachable);
			}
			else if (session.Source == UdpKit.UdpSessionSource.Zeus)
			{
				JoinUsingPhoton();
			}
			else
			{
				Debug.LogError("Unexpected session source " + session.Source);
				FirePendingJoinFailed(ConnectionError.UnknownError);
			}
		}

		private void JoinUsingPhoton()
		{
			// Set before the region check, so a later failure of the Photon-routed connect ends
			// the join instead of retrying.
			_pendingJoin.UsingPhoton = true;
			string region = _pendingJoin.Session.Descriptor.Region;
			if (string.IsNullOrEmpty(region))
			{
				FirePendingJoinFailed(ConnectionError.HostUnreachable);
				return;
			}

			Action onSuccess = () =>
			{
				// The host's Photon player id is cast into an IPv4 address with port 0 to form the
				// endpoint passed to Bolt.
				UdpEndPoint hostEndpoint = new UdpEndPoint(new UdpIPv4Address((uint) Photon.HostPlayerId), 0);
				BoltNetwork.Connect(hostEndpoint, _pendingJoin.Token);
			};

			Action onError = () =>
			{
				FirePendingJoinFailed(ConnectionError.HostUnreachable);
			};
			string roomId = _pendingJoin.Session.Descriptor.SessionId;
			Photon.ClientJoinRoomAsync(region, roomId, onSuccess, onError);
		}

		PhotonPoller Photon { get { return CommonLogic.Platform.PhotonInterface; } }

		private void Awake()
		{
			// Only one instance is kept, and only in the scene named "Starter"; extra copies
			// destroy just this component.
			if (Instance ||
				SceneManager.GetActiveScene().name != "Starter")
			{
				Destroy(this);
				return;
			}

			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		#region Events

		public override void Connected(BoltConnection connection)
		{
			CancelZeusConnectTimeout();

			if (_pendingJoin == null)
			{
				Debug.LogError("Expected pending join");
				return;
			}

			_pendingJoin.OnDone(ConnectionError.Ok);
			_pendingJoin = null;
		}

		public override void ConnectAttempt(UdpEndPoint endpoint, IProtocolToken token)
		{
			// Bolt has begun connecting, so the one-second failover no longer applies.
			CancelZeusConnectTimeout();
		}

		public override void ConnectFailed(UdpEndPoint endpoint, IProtocolToken token)
		{
			OnSessionConnectFailed(_pendingJoin.Session.Session);
		}

		public override void ConnectRefused(UdpEndPoint endpoint, IProtocolToken token)
		{
			if (_pendingJoin == null)
			{
				Debug.LogError("Expected pending join");
				return;
			}

			ConnectionError error = ConnectionError.UnknownError;
			// A refusal that carries a ConnectionResponseToken reports the host's return code; any
			// other refusal reports UnknownError.
			var errorToken = token as ConnectionResponseToken;
			if (errorToken != null)
			{
				error = errorToken.ReturnCode;
			}
			FirePendingJoinFailed(error);
		}
		
		public override void SessionConnectFailed(UdpSession session, IProtocolToken token)
		{
			OnSessionConnectFailed(session);
		}
		#endregion
		#region zeus/photon failover
		void CancelZeusConnectTimeout()
		{
			// A negative value means no timer is running; Update only checks positive deadlines.
			_sessionZeusConnectTimeout = -1.0f;
		}
		void Update()
		{
			if (_sessionZeusConnectTimeout > 0 &&
				Time.unscaledTime > _sessionZeusConnectTimeout)
			{
				OnSessionConnectFailed(_pendingJoin.Session.Session);
			}
		}
		#endregion
		private float _sessionZeusConnectTimeout = -1.0f;
		private PendingJoinOp _pendingJoin;
		private class PendingJoinOp
		{
			public Bolt.IProtocolToken Token;
			public Action<ConnectionError> OnDone;
			public SessionInfo Session;
			public bool UsingPhoton;
		}
	}
}
