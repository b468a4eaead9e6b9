/*
 * Client-side Bolt networking hub that opens two ordered data streams to the server when joining a
 * session. It routes incoming stream data by channel into world-update batches, decoded server
 * messages or initial game-state chunks, and runs global unreliable events against the current
 * world. ConnectToSession must run before stream data arrives or Connected fires, because both use
 * the streams it creates. BoltStartDone sets the singleton that ConnectToSession uses to start its
 * coroutine, and a disconnect inside the game scene returns to the main menu.
 */
using System;
using System.Collections.Generic;
using Bolt;
using UdpKit;
using UnityEngine;
using ylands.gui;
using ylands.persistence;

namespace ylands.mp
{
	[BoltGlobalBehaviour(BoltNetworkModes.Client)]
	internal class Client : GlobalEventListener
	{
		/// <summary>
		/// Until a state is set, OnEvent ignores every global event.
		/// </summary>
		public void SetGameState(GameState state)
		{
			this._state = state;
		}

		public static Client Instance { get; private set; }

		/// <summary>
		/// This exposes the world-update stream's own queue, and nothing in this class dequeues
		/// from it.
		/// </summary>
		public Queue<ArraySegment<byte>> WorldUpdateBatches
		{
			get
			{
				return this._wuOrdering.IncomingPackets;
			}
		}

		public List<GameStateChunk> InitialGameStateBits
		{
			get
			{
				return this._intitialGameStateBits;
			}
		}

		public void SendMessage(ClientToServerMessage message)
		{
			BinarySerializer binarySerializer = Utility.BeginWriteMessage();
			message.Write(binarySerializer);
			this._messageOrdering.SendPacket(Utility.EndWriteMessage(binarySerializer));
		}

		/// <summary>
		/// Both streams are created here with BoltNetwork.server and only get their peer once
		/// Connected fires; entity reception is switched off before the join starts.
		/// </summary>
		public void ConnectToSession(SessionInfo session, string password, string selrovelId, Action<ConnectionError> onDone)
		{
			CommonLogic instance = CommonLogic.Instance;
			this._wuOrdering = new NetworkDataStream(BoltNetwork.server, instance.WuChannelName);
			this._messageOrdering = new NetworkDataStream(BoltNetwork.server, instance.AuxMessageChannelName);
			ConnectionRequestToken token = new ConnectionRequestToken(password, selrovelId);
			BoltNetwork.SetCanReceiveEntities(false);
			Client.Instance.StartCoroutine(Client.ClientConnectCoro(session, token, onDone));
		}

		private static System.Collections.IEnumerator ClientConnectCoro(SessionInfo session, ConnectionRequestToken token, Action<ConnectionError> onDone)
		{
			// For a Unity-sourced session while Zeus is connected, the browser scope drops to LAN
			// and the join waits, one frame per loop, until Zeus disconnects.
			if (session.Session.Source == UdpSessionSource.Unity && Zeus.IsConnected)
			{
				SessionBrowser.Instance.SearchScope = NetworkGameVisibility.LAN;
				while (Zeus.IsConnected)
				{
					yield return null;
				}
			}
			SessionJoiner.Instance.JoinSessionAsync(session, token, onDone);
			yield break;
		}

		/// <summary>
		/// Channels are checked in order: world updates, then messages, and any other channel is
		/// treated as a single GameStateChunk.
		/// </summary>
		public override void StreamDataReceived(BoltConnection connection, UdpStreamData data)
		{
			if (data.Channel.Equals(this._wuOrdering.Name))
			{
				this._wuOrdering.ReceivePacket(data.Data);
				return;
			}
			if (this._messageOrdering.Name.Equals(data.Channel))
			{
				this._messageOrdering.ReceivePacket(data.Data);
				Queue<ArraySegment<byte>> incomingPackets = this._messageOrdering.IncomingPackets;
				while (incomingPackets.Count > 0)
				{
					ArraySegment<byte> arraySegment = incomingPackets.Dequeue();
					// The end is absolute because the deserializer is reset onto the segment, so
					// an offset of 10 and a count of 20 stop reading at position 30.
					int segmentEnd = arraySegment.Offset + arraySegment.Count;
					BinaryDeserializer deserializer = Utility.Deserializer;
					deserializer.Reset(arraySegment);
					while (deserializer.Position != segmentEnd)
					{
						try
						{
							// A message that fails to read or cast is logged and the rest of its
							// segment is dropped rather than stopping the receive handler.
							ServerToClientMessage serverToClientMessage = (ServerToClientMessage)Message.Read(deserializer);
							this.Messages.Enqueue(serverToClientMessage);
						}
						catch (Exception exception)
						{
							Debug.LogException(exception);
							break;
						}
					}
				}
				return;
			}
			// Other data is read from offset 0 as one message, and a failed cast here throws
			// instead of being logged as in the message loop.
			BinaryDeserializer chunkDeserializer = Utility.Deserializer;
			chunkDeserializer.Reset(data.Data, 0);
			Message message = Message.Read(chunkDeserializer);
			this._intitialGameStateBits.Add((GameStateChunk)message);
		}

		public override void BoltStartDone()
		{
			// Only the first instance becomes the singleton, and OnDestroy clears it only for that
			// same instance.
			if (!Client.Instance)
			{
				Client.Instance = this;
			}
		}

		private void OnDestroy()
		{
			if (Client.Instance == this)
			{
				Client.Instance = null;
			}
		}

		public override void Connected(BoltConnection connection)
		{
			// Zeus and LAN broadcast are shut off and both streams are bound to the live
			// connection.
			Zeus.Disconnect();
			BoltNetwork.DisableLanBroadcast();
			this._wuOrdering.Peer = connection;
			this._messageOrdering.Peer = connection;
		}

		public override void Disconnected(BoltConnection connection)
		{
			// Outside the scene named "Ylands", a disconnect does nothing here.
			if (global::UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Ylands")
			{
				Client.ExitToMainMenuAfterDisconnect(connection.DisconnectToken as ConnectionTerminatedToken);
			}
		}

		public static void ExitToMainMenuAfterDisconnect(ConnectionTerminatedToken disconnectToken)
		{
			// A requested termination skips the log and the starter coroutine, but every path
			// still exits to the main menu.
			if (disconnectToken == null || disconnectToken.Cause != ConnectionTerminationCause.Requested)
			{
				Debug.LogFormat("connection lost due to {0}", new object[]
				{
					(disconnectToken == null) ? "<unknown>" : disconnectToken.Cause.ToString()
				});
				CStarterScene.GetStarterCoro = delegate(CStarterScene starter)
				{
					ConnectionTerminationCause cause;
					// A null token maps to Unknown so the starter always gets a cause.
					if (disconnectToken == null)
					{
						cause = ConnectionTerminationCause.Unknown;
					}
					else
					{
						cause = disconnectToken.Cause;
					}
					return starter.StartAfterUnexpectedDisconnectCoro(cause);
				};
			}
			CScene.Instance.ExitToMainMenu();
		}

		public override void OnEvent(BoltGenericGlobalEvent evt)
		{
			if (this._state != null)
			{
				GlobalUnreliableEvent globalUnreliableEvent = (GlobalUnreliableEvent)evt.Payload;
				globalUnreliableEvent.Execute(this._state.World);
			}
		}

		private NetworkDataStream _wuOrdering;

		private NetworkDataStream _messageOrdering;

		private GameState _state;

		/// <summary>
		/// StreamDataReceived fills this queue with one entry per decoded message, and nothing in
		/// this class dequeues from it.
		/// </summary>
		public Queue<ServerToClientMessage> Messages = new Queue<ServerToClientMessage>();

		private List<GameStateChunk> _intitialGameStateBits = new List<GameStateChunk>();
	}
}
