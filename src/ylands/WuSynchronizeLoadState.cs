/*
 * Keeps one client's world load in step with the server: completion is reported only when both
 * sides have loaded around the player. Fire registers a PendingSync under a new sequence number,
 * starts the server load coroutine and dispatches this update to that connection alone. On the
 * client, NotifyLocalListeners points the area of interest at the player, waits for the local load
 * and sends ClientLoadDoneAck with the same sequence. The server matches the ack to the pending
 * entry. Whichever of ack and server load finishes second triggers Finish, while a disconnect
 * stops the load and reports an interruption.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ylands.gui;
using UnityEngine;
using ylands.mp;
using ylands.persistence;

namespace ylands
{
	public sealed class WuSynchronizeLoadState : WorldUpdate
	{
		/// <summary>
		/// Only the sequence and the player id travel over the network; _target is used on the
		/// server, by Filter.
		/// </summary>
		private int _sequence;
		private ServerToClientConnection _target;
		private Yuid _playerId;

		/// <summary>
		/// Per-server state stored as server user data; NextSequence starts at 0 and counts up.
		/// </summary>
		class SynchronizeData
		{
			public int NextSequence;
			public IntMap<PendingSync> SequenceToPendingSync = new IntMap<PendingSync>();
		}

		class PendingSync
		{
			public ServerToClientConnection Connection;
			public Action UserOnDone;
			public Action UserOnInterrupted;
			public Coroutine ServerLoadCoro;
			public MonoBehaviour CoroHost;
			public int Sequence;
			/// <summary>
			/// Records that the client ack has arrived; together with a null ServerLoadCoro it
			/// decides completion, whichever order the two events come in.
			/// </summary>
			bool _clientLoadDone;

			/// <summary>
			/// Subscribed to every disconnect on the server, so it ignores connections other than
			/// its own.
			/// </summary>
			public void OnDisconnected(ServerToClientConnection droppedConnection)
			{
				if (droppedConnection != this.Connection)
				{
					return;
				}

				if (this.ServerLoadCoro != null)
				{
					this.CoroHost.StopCoroutine(this.ServerLoadCoro);
				}

				this.Finish(false);
			}

			public void OnClientDone()
			{
				this._clientLoadDone = true;

				if (this.ServerLoadCoro == null)
				{
					this.Finish(true);
				}
			}

			public void OnServerDone()
			{
				// Null here marks the server side as done, which OnClientDone checks.
				this.ServerLoadCoro = null;

				if (this._clientLoadDone)
				{
					this.Finish(true);
				}
			}

			/// <summary>
			/// The entry and the disconnect handler are removed before the callbacks run, so a
			/// later ack for this sequence is logged as invalid.
			/// </summary>
			public void Finish(bool success)
			{
				var synData = Connection.Server.GetUserData<SynchronizeData>(typeof(SynchronizeData));
				synData.SequenceToPendingSync.Remove(Sequence);
				Connection.Server.OnDisconnected -= OnDisconnected;

				if (success && this.UserOnDone != null)
				{
					this.UserOnDone();
				}
				else if (!success && this.UserOnInterrupted != null)
				{
					this.UserOnInterrupted();
				}
			}
		}

		class ClientLoadDoneAck : ClientToServerMessage
		{
			public int Sequence;

			public override void ProcessOnServer(ServerToClientConnection sender)
			{
				ConfirmClientLoad(sender, this.Sequence);
			}

			protected override void DoDeserialize(BinaryDeserializer d)
			{
				this.Sequence = d.ReadInt();
			}

			protected override void DoSerialize(BinarySerializer s)
			{
				s.Write(this.Sequence);
			}
		}

		public WuSynchronizeLoadState()
		{
		}
		
		public static void Fire(ServerToClientConnection connection, Action onDone, Action onInterrupted)
		{
			// The pending entry is registered before the update is dispatched, so the client's ack
			// always has an entry to match.
			var pending = SynchronizeServerAsync(YlandSceneCoroutineHost.Instance, connection, onDone, onInterrupted);

			Dispatch(new WuSynchronizeLoadState
			{
				_sequence = pending.Sequence,
				_target = connection,
				_playerId = connection.Player.Uid
			});
		}

		public override void NotifyLocalListeners(ClientGameState state)
		{
			// When the entity is missing, no ack is sent, and the server entry stays until the
			// connection drops.
			var player = g.World.GetEntity(this._playerId) as Player;

			if (player != null)
			{
				SynchronizeClientAsync(this._sequence, player);
			}
			else
			{
				Debug.LogErrorFormat("Missing player entity to sync on {0}", this._playerId);
			}
		}

		protected override void DoDeserialize(BinaryDeserializer d)
		{
			_sequence = d.ReadInt();
			_playerId = new Yuid(d.ReadUInt());
		}

		/// <summary>
		/// The field order must match DoDeserialize: sequence first, then the player id.
		/// </summary>
		protected override void DoSerialize(BinarySerializer s)
		{
			s.Write(_sequence);
			s.Write(_playerId.Value);
		}

		/// <summary>
		/// Sends this update only to the connection being synchronized.
		/// </summary>
		public override bool Filter(ServerToClientConnection connection)
		{
			return connection == this._target;
		}

		/// <summary>
		/// Returns the per-server data, storing a new instance when none exists.
		/// </summary>
		static SynchronizeData GetData(Server server)
		{
			return
				server.GetUserData<SynchronizeData>(typeof(SynchronizeData)) ??
					(SynchronizeData) server.SetUserData(typeof(SynchronizeData), new SynchronizeData());
		}

		static PendingSync SynchronizeServerAsync(MonoBehaviour coroHost, ServerToClientConnection connection, Action onDone, Action onInterrupted)
		{
			var synData = GetData(connection.Server);

			// The sequence uses a post-increment, so the first sync on a server gets sequence 0.
			var pending = new PendingSync
			{
				Connection = connection,
				Sequence = synData.NextSequence++,
				UserOnDone = onDone,
				UserOnInterrupted = onInterrupted,
				CoroHost = coroHost
			};

			synData.SequenceToPendingSync[pending.Sequence] = pending;

			var senderAoi = (PlayerAreaOfInterest) connection.AreaOfInterest;
			var predLoadBlocks = WorldLoadUtility.GetInitialBlockLoadSet(senderAoi.Position);

			// Handed to AwaitWorldLoad_Server with the block set; it clears the override set
			// below.
			Action cleanUpPred = () =>
			{
				// restore the default pred
				senderAoi.OverrideBlocks = null;
			};

			// Subscribed before the load starts; Finish removes the handler.
			connection.Server.OnDisconnected += pending.OnDisconnected;

			if (!connection.IsLocal)
			{
				// Do not override blocks for local machine play, as the AOI is already shared
				// with the client's local state.
				senderAoi.OverrideBlocks = predLoadBlocks;
			}

			// Keeping the coroutine lets OnDisconnected stop it; OnServerDone clears the field
			// when the load completes.
			pending.ServerLoadCoro = coroHost.StartCoroutine(WorldLoadUtility.AwaitWorldLoad_Server(
				coroHost, connection.Server.State, predLoadBlocks, cleanUpPred, pending.OnServerDone));

			return pending;
		}

		static void ConfirmClientLoad(ServerToClientConnection connection, int sequence)
		{
			var synData = GetData(connection.Server);
			PendingSync pendingSync;

			// Rejects unknown sequences, including ones already finished, and acks from a
			// connection other than the one the sequence was issued to.
			if (!synData.SequenceToPendingSync.TryGetValue(sequence, out pendingSync))
			{
				Debug.LogErrorFormat("ClientLoadConfirm invalid seqeunce {0} from connection {1}", sequence, connection);
				return;
			}

			if (pendingSync.Connection != connection)
			{
				Debug.LogErrorFormat(
					"ClientLoadConfirm invalid seqeunce {0} from connection {1} (belongs to connection {2}",
					sequence, connection, pendingSync.Connection);
				return;
			}

			pendingSync.OnClientDone();
		}

		static void SynchronizeClientAsync(int sequence, Player player)
		{
			var coroHost = YlandSceneCoroutineHost.Instance;
			Action onClientLoadDone = () =>
				ClientToServerMessage.Send(new ClientLoadDoneAck {Sequence = sequence});
			var localState = g.LocalState;

			// Creates the client's area of interest for this player, or retargets an existing one.
			if (localState.Locus == null)
			{
				localState.Locus = new PlayerAreaOfInterest(player, localState.State.World.TerrainInfo, localState.State.World.Settings);
			}
			else
			{
				localState.Locus.Target = player;
			}

			coroHost.StartCoroutine(WaitForClientLoadCoro(coroHost, localState, onClientLoadDone));
		}

		static IEnumerator WaitForClientLoadCoro(MonoBehaviour coroHost, ClientGameState localState, Action onDone)
		{
			// Waits one frame before showing the loading screen and starting the load.
			yield return null;

			YGUILoadingScreen.Instance.OnLoadingStateChange.Invoke(true);
			yield return coroHost.StartCoroutine(WorldLoadUtility.AwaitWorldLoad_Client(coroHost, localState.State, localState.Locus));

			// The ack is sent before the loading screen is hidden.
			if (onDone != null)
				onDone();

			YGUILoadingScreen.Instance.OnLoadingStateChange.Invoke(false);
		}
	}
}
