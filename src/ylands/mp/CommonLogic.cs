/*
 * Configures and starts the Bolt networking stack as server, client or single player, resolves the
 * Zeus master-server endpoint once, and logs Bolt's network callbacks. StartServer and StartClient
 * pass a start continuation to Shutdown. If Bolt is running, that continuation waits in
 * _onBoltShutdown until the shutdown-done callback registered in BoltShutdownBegin fires;
 * otherwise it runs at once. Each continuation installs a fresh PhotonFallbackPlatform and
 * launches Bolt. BoltStartBegin publishes the instance and creates three stream channels, and
 * BoltStartDone registers token types once per run and fires the client's callback. Shutdown-done
 * clears Platform, Instance and the pending and registered flags, so the next start begins from a
 * clean state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Bolt;
using UdpKit;
using UnityEngine;

namespace ylands.mp
{
	/// <summary>
	/// Update reads Platform every frame; it is null until a start method runs SetUdpPlatform, and
	/// null again after shutdown completes.
	/// </summary>
	[BoltGlobalBehaviour]
	public class CommonLogic : GlobalEventListener
	{
		/// <summary>
		/// A multicast continuation invoked once when a Bolt shutdown finishes; Shutdown appends to
		/// it, so every caller queued during one shutdown runs in call order.
		/// </summary>
		private static Action _onBoltShutdown;
		/// <summary>
		/// True from the BoltLauncher.Shutdown call until shutdown is done, so repeated Shutdown
		/// calls in that window only queue callbacks instead of shutting down again.
		/// </summary>
		private static bool _shutdownPending;
		/// <summary>
		/// Set after the first attempt whether it succeeded or not, so a failed lookup is never
		/// retried and GetZeusAddress keeps returning null.
		/// </summary>
		private static bool _triedHostResolve;
		private static UdpEndPoint? _zeusAddress;
		private static Action OnNetworkStartDone = null;

		internal static PhotonFallbackPlatform Platform { get; private set; }
		public static CommonLogic Instance { get; private set; }
		public UdpChannelName WuChannelName { get; private set; }
		public UdpChannelName AuxMessageChannelName { get; private set; }
		public UdpChannelName GameReplicationChannelName { get; private set; }

		/// <summary>
		/// A config value of 0 counts as unset: NetClientPort, then NetCommonPort, then 26701.
		/// Example: NetClientPort 0 and NetCommonPort 27000 give 27000. The ushort cast wraps
		/// values above 65535, so 65536 becomes 0.
		/// </summary>
		public static ushort GetClientPort()
		{
			int port = GameConfig.GetInt("NetClientPort", 0);

			if (port == 0)
			{
				port = GameConfig.GetInt("NetCommonPort", 0);
			}

			return (ushort)((port == 0) ? 26701 : port);
		}

		/// <summary>
		/// Same fallback chain as the client port, using NetHostPort first and 26700 last.
		/// </summary>
		public static ushort GetServerPort()
		{
			int port = GameConfig.GetInt("NetHostPort", 0);

			if (port == 0)
			{
				port = GameConfig.GetInt("NetCommonPort", 0);
			}

			return (ushort)((port == 0) ? 26700 : port);
		}

		public static UdpEndPoint? GetZeusAddress()
		{
			if (!_triedHostResolve)
			{
				ushort port = (ushort)GameConfig.GetInt("NetZeusPort", 24000);
				string zeusHost = "master-server.example";
				zeusHost = GameConfig.GetString("NetZeusAddress", zeusHost);
				IPAddress zeusIp;
				// A literal IP address skips DNS. Otherwise the first IPv4 entry is taken, and any
				// lookup exception leaves zeusIp null, which leads to the error log below.
				if (!IPAddress.TryParse(zeusHost, out zeusIp))
				{
					try
					{
						zeusIp = Dns.GetHostEntry(zeusHost).AddressList.FirstOrDefault((IPAddress x) => x.AddressFamily == AddressFamily.InterNetwork);
					}
					catch (Exception)
					{
					}
				}
				if (zeusIp != null)
				{
					byte[] addressBytes = zeusIp.GetAddressBytes();
					// Builds Bolt's IPv4 endpoint from the four address bytes in network order.
					_zeusAddress = new UdpEndPoint(new UdpIPv4Address(addressBytes[0], addressBytes[1], addressBytes[2], addressBytes[3]), port);
				}
				else
				{
					Debug.LogErrorFormat("failed to resolve zeus host '{0}'", new object[]
					{
						zeusHost
					});
				}
				_triedHostResolve = true;
			}
			return _zeusAddress;
		}

		private void Update()
		{
			Platform.GameThreadUpdate();
		}

		public static void EnableLanBroadcastSafe()
		{
			if (!LanUseAllowed)
			{
				return;
			}
			BoltNetwork.EnableLanBroadcast();
		}

		/// <summary>
		/// Does nothing when the Zeus address could not be resolved.
		/// </summary>
		public static void ConnectToZeus()
		{
			UdpEndPoint? zeusAddress = CommonLogic.GetZeusAddress();
			if (zeusAddress != null)
			{
				Zeus.Connect(zeusAddress.Value);
			}
		}

		private static void SetBoltRuntimeSettingsFields()
		{
			// Zeus is never joined automatically, so ConnectToZeus must be called explicitly;
			// auto-disconnect is kept on.
			BoltRuntimeSettings.instance.masterServerAutoConnect = false;
			BoltRuntimeSettings.instance.masterServerAutoDisconnect = true;
			BoltRuntimeSettings.instance.masterServerGameId = GameConfig.GetString("NetZeusAppId", "YOUR_ZEUS_GAME_ID");
		}

		private static void SetUdpPlatform()
		{
			PhotonPlatformConfig settings = new PhotonPlatformConfig
			{
				AppId = GameConfig.GetString("NetPhotonAppId", "YOUR_PHOTON_APP_ID")
			};
			// A new platform is created on every start and kept in Platform for Update and for the
			// start and shutdown callbacks.
			BoltLauncher.SetUdpPlatform(CommonLogic.Platform = new PhotonFallbackPlatform(settings));
		}

		public static void StartSinglePlayer()
		{
			// Its start, frames and shutdown use the platform as the other starts do.
			SetUdpPlatform();
			BoltLauncher.StartSinglePlayer();
		}

		public static void StartServer()
		{
			CommonLogic.SetBoltRuntimeSettingsFields();
			Action onShutdown = delegate()
			{
				// Works on a copy, so these settings apply only to this start and leave the shared
				// runtime settings unchanged.
				BoltConfig configCopy = BoltRuntimeSettings.instance.GetConfigCopy();
				// With manual accept and scope modes, Bolt neither accepts incoming connections
				// nor scopes entities on its own; other code must do both.
				configCopy.serverConnectionAcceptMode = BoltConnectionAcceptMode.Manual;
				configCopy.packetSize = 1100;
				configCopy.scopeMode = ScopeMode.Manual;
				configCopy.simulatedRandomFunction = BoltRandomFunction.PerlinNoise;
				// These only matter when NetSimulate is true. The defaults give a 90 ms mean ping,
				// 30 ms jitter and 5% packet loss.
				configCopy.simulatedPingMean = GameConfig.GetInt("NetSimulatedPingMeanMs", 90);
				configCopy.simulatedPingJitter = GameConfig.GetInt("NetSimulatedPingStddevMs", 30);
				configCopy.simulatedLoss = GameConfig.GetFloat("NetSimulatedPacketLoss01", 0.05f);
				configCopy.useNetworkSimulation = GameConfig.GetBool("NetSimulate", false);
				SetUdpPlatform();
				// Binds on all local interfaces at the configured server port.
				BoltLauncher.StartServer(new UdpEndPoint(UdpIPv4Address.Any, CommonLogic.GetServerPort()), configCopy, "Ylands");
			};
			CommonLogic.Shutdown(onShutdown);
		}

		/// <summary>
		/// onDone fires only if the start succeeds; see BoltStartDone and BoltStartFailed.
		/// </summary>
		public static void StartClient(Action onDone)
		{
			CommonLogic.SetBoltRuntimeSettingsFields();
			Action onShutdown = delegate()
			{
				CommonLogic.SetUdpPlatform();
				// Stored for BoltStartDone, which invokes it once and clears it; BoltStartFailed
				// clears it without invoking it.
				CommonLogic.OnNetworkStartDone = onDone;
				BoltConfig configCopy = BoltRuntimeSettings.instance.GetConfigCopy();
				configCopy.packetSize = 1100;
				BoltLauncher.StartClient(new UdpEndPoint(UdpIPv4Address.Any, CommonLogic.GetClientPort()), configCopy);
			};
			CommonLogic.Shutdown(onShutdown);
		}

		private static void DoConnectClient(SessionInfo session, ConnectionRequestToken token, Action<ConnectionError> onDone)
		{
		}

		/// <summary>
		/// If Bolt is running, the first call starts the shutdown and every call queues its
		/// callback. If Bolt is not running, the callback runs synchronously before Shutdown
		/// returns. A null callback while Bolt is running only triggers the shutdown.
		/// </summary>
		public static void Shutdown(Action onShutdown = null)
		{
			if (BoltNetwork.isRunning)
			{
				if (!_shutdownPending)
				{
					BoltLauncher.Shutdown();
					_shutdownPending = true;
				}
				if (onShutdown != null)
				{
					if (_onBoltShutdown != null)
					{
						_onBoltShutdown = (Action)Delegate.Combine(_onBoltShutdown, onShutdown);
					}
					else
					{
						_onBoltShutdown = onShutdown;
					}
				}
			}
			else if (onShutdown != null)
			{
				onShutdown();
			}
		}

		/// <summary>
		/// Channels are recreated on every start and stored on this instance, which other code
		/// reaches through Instance.
		/// </summary>
		public override void BoltStartBegin()
		{
			CommonLogic.Instance = this;
			// The third argument is the channel priority: _msg gets 2 and the other two channels
			// get 1.
			this.WuChannelName = BoltNetwork.CreateStreamChannel("_wu", UdpChannelMode.Reliable, 1);
			this.AuxMessageChannelName = BoltNetwork.CreateStreamChannel("_msg", UdpChannelMode.Reliable, 2);
			this.GameReplicationChannelName = BoltNetwork.CreateStreamChannel("_rep", UdpChannelMode.Reliable, 1);
			NetLog.Log(NetLogFlags.Generic, "[net] start begin");
		}

		public override void BoltStartDone()
		{
			// Tokens are registered before onDone runs, so the callback can already use token
			// types. Clearing the callback afterwards stops a later start from running it again.
			RegisterTokens();
			NetLog.Log(NetLogFlags.Net, "[net] started as {0}", BoltNetwork.isServer ? "server" : "client");
			if (OnNetworkStartDone != null)
			{
				OnNetworkStartDone();
				OnNetworkStartDone = null;
			}
			Platform.BoltStartDone();
			if (BoltNetwork.isServer && GameConfig.GetBool("DebugMpWorldLoad", false))
			{
				MultiplayerWorldLoadDebug.Create();
			}
		}

		public override void ZeusNatProbeResult(NatFeatures features)
		{
			NetLog.Log(NetLogFlags.Generic, "[net] nat probe result: {0}", features);
		}

		/// <summary>
		/// Cleanup runs only when Bolt signals shutdown is done. Platform and Instance are nulled
		/// before the queued continuations run, so a restarting continuation installs its own
		/// Platform.
		/// </summary>
		public override void BoltShutdownBegin(AddCallback registerDoneCallback)
		{
			NetLog.Log(NetLogFlags.Net, "[net] shutdown begin");
			registerDoneCallback.Invoke(delegate
			{
				Platform.BoltShutdownDone();
				Platform = null;
				Instance = null;
				if (_onBoltShutdown != null)
				{
					_onBoltShutdown();
					_onBoltShutdown = null;
				}
				_shutdownPending = false;
				_tokensRegistered = false;
				NetLog.Log(NetLogFlags.Net, "[net] shutdown done");
			});
		}

		/// <summary>
		/// Registers SessionDescriptorToken first, then every concrete IProtocolToken type whose
		/// namespace contains "ylands", such as ylands.mp types. The hash set keeps
		/// SessionDescriptorToken from being registered twice. Sorting by full name fixes the order
		/// regardless of type enumeration order.
		/// </summary>
		private static void RegisterTokens()
		{
			if (_tokensRegistered)
			{
				return;
			}
			if (_boltFactoryRegisterTokenClass == null)
			{
				// The delegate is created once and reused across runs.
				_boltFactoryRegisterTokenClass = new Action<Type>(Factory.RegisterTokenClass);
			}
			HashSet<Type> hashSet = new HashSet<Type>();
			_boltFactoryRegisterTokenClass(typeof(SessionDescriptorToken));
			hashSet.Add(typeof(SessionDescriptorToken));
			List<Type> toRegister = new List<Type>();
			Type iProtoTokenType = typeof(IProtocolToken);
			ReflectionUtil.ForEachLoadedType(delegate(Type type)
			{
				bool inYlandsNamespace = type.Namespace != null && type.Namespace.Contains("ylands");
				bool isToken = iProtoTokenType.IsAssignableFrom(type);
				if (!type.IsAbstract && inYlandsNamespace && isToken)
				{
					if (hashSet.Add(type))
					{
						toRegister.Add(type);
					}
				}
			});
			toRegister.SortBy((Type x) => x.FullName);
			foreach (Type tokenType in toRegister)
			{
				_boltFactoryRegisterTokenClass(tokenType);
			}
			_tokensRegistered = true;
			NetLog.Log(NetLogFlags.Generic, "[net] registered callbacks");
		}

		public override void BoltStartFailed()
		{
			NetLog.Log(NetLogFlags.Net, "[net] start failed");
			// Dropping the callback keeps a failed start from firing onDone on some later
			// successful start.
			OnNetworkStartDone = null;
		}

		public override void Connected(BoltConnection connection)
		{
			// Clients create the world-load debug tool on connection; servers create it in
			// BoltStartDone.
			if (BoltNetwork.isClient && GameConfig.GetBool("DebugMpWorldLoad", false))
			{
				MultiplayerWorldLoadDebug.Create();
			}
			NetLog.Log(NetLogFlags.Net, "[net] connection established {0}", connection);
		}

		public override void ConnectRefused(UdpEndPoint endpoint, IProtocolToken token)
		{
			NetLog.Log(NetLogFlags.Net, "[net] refused connection endpoint={0} token={1}", endpoint, token);
		}

		public override void ConnectRequest(UdpEndPoint endpoint, IProtocolToken token)
		{
			NetLog.Log(NetLogFlags.Net, "[net] requested connection endpoint={0} token={1}", endpoint, token);
		}

		public override void Disconnected(BoltConnection connection)
		{
			NetLog.Log(NetLogFlags.Net, "[net] disconnected {0}", connection);
		}

		public override void ZeusConnected(UdpEndPoint endpoint)
		{
			NetLog.Log(NetLogFlags.Net, "[net] connected to zeus endpoint={0}", endpoint);
		}

		public override void ZeusDisconnected(UdpEndPoint endpoint)
		{
			NetLog.Log(NetLogFlags.Net, "[net] disconnected from zeus endpoint={0}", endpoint);
		}

		public override void ZeusConnectFailed(UdpEndPoint endpoint)
		{
			NetLog.Log(NetLogFlags.Net, "[net] failed to connect to zeus endpoint={0}", endpoint);
		}

		public override void ControlOfEntityGained(BoltEntity entity)
		{
			NetLog.Log(NetLogFlags.Replication, "[net] gained entity control '{0}'", entity);
		}

		public override void ControlOfEntityLost(BoltEntity entity)
		{
			NetLog.Log(NetLogFlags.Replication, "[net] lost entity control '{0}'", entity);
		}

		public override void EntityAttached(BoltEntity entity)
		{
			NetLog.Log(NetLogFlags.Replication, "[net] attached entity '{0}'", entity);
		}

		public override void EntityDetached(BoltEntity entity)
		{
			NetLog.Log(NetLogFlags.Replication, "[net] detached entity '{0}'", entity);
		}

		public override void ConnectFailed(UdpEndPoint endpoint, IProtocolToken token)
		{
			NetLog.Log(NetLogFlags.Net, "[net] failed to connect endpoint={0} token={1}", endpoint, token);
		}

		public override void ConnectAttempt(UdpEndPoint endpoint, IProtocolToken token)
		{
			NetLog.Log(NetLogFlags.Net, "[net] connect attempt: endpoint={0} token={1}", endpoint.ToString(), ((object)token).ToString());
		}

		public override void EntityFrozen(BoltEntity entity)
		{
			NetLog.Log(NetLogFlags.Replication, "[net] frozen entity '{0}'", entity);
		}

		public override void EntityThawed(BoltEntity entity)
		{
			NetLog.Log(NetLogFlags.Replication, "[net] thawed entity '{0}'", entity);
		}

		public override void SessionConnectFailed(UdpSession session, IProtocolToken token)
		{
			NetLog.Log(NetLogFlags.Net, "[net] session connect failed session={0} token={1}", session, token);
		}

		public override void EntityReceived(BoltEntity entity)
		{
			NetLog.Log(NetLogFlags.Replication, "[net] received entity '{0}'", entity);
		}

		public override void StreamDataReceived(BoltConnection connection, UdpStreamData data)
		{
			// Logs only the payload length, not its contents.
			NetLog.Log(NetLogFlags.Streams, "[net] received {0}bytes from {1}", data.Data.Length, connection);
		}

		public override void SessionListUpdated(Map<Guid, UdpSession> sessionList)
		{
		}

		/// <summary>
		/// Read from GameConfig on every access, so config changes take effect immediately.
		/// </summary>
		public static bool ZeusUseAllowed
		{
			get
			{
				return GameConfig.GetBool("NetAllowZeusRegistration", true);
			}
		}

		public static bool LanUseAllowed
		{
			get
			{
				return GameConfig.GetBool("NetAllowLanBroadcast", true);
			}
		}

		/// <summary>
		/// Has the same value as the packetSize literal set in StartServer and StartClient.
		/// </summary>
		private const int kBoltMtu = 1100;

		/// <summary>
		/// Reset when shutdown completes, so each Bolt run registers its tokens again.
		/// </summary>
		private static bool _tokensRegistered;
		private static Action<Type> _boltFactoryRegisterTokenClass;
	}
}
