/*
 * Holds the client's view of a game: the shared GameState and its world, the local player, and
 * three queues that other code fills with server messages, local WorldUpdate objects and raw bytes
 * of remote updates. ProcessPendingMessages drains server messages first, then the remote batches
 * when g.IsClient is true and the local updates otherwise. A remote batch can stop partway, so its
 * read position is kept between calls. The class also hands out numbered command streams whose
 * flags let a closed stream drain before its slot is reused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using ylands.mp;
using ylands.persistence;

namespace ylands
{
    public sealed class ClientGameState
    {
        public static int DebugLogWus = 0;

        private GameState _state;
        private WorldData _world;
        private Player _player;
        private Yuid _playerGuid;

        private Queue<ServerToClientMessage> _incomingMessages;
        public Queue<WorldUpdate> _localWorldUpdates;

        private Queue<ArraySegment<byte>> _remoteWorldUpdateBatches;
        /// <summary>
        /// Absolute index into the array under the front batch, or -1 when that batch has not been
        /// started.
        /// </summary>
        private int _currentRemoteBatchPosition;

        public PlayerAreaOfInterest Locus;

        private readonly LocalCommandStream[] _commandStreams
            = new LocalCommandStream[ControlCommandId.kMaxStreamIndex + 1];

        public ClientGameState(GameState state, Queue<WorldUpdate> localUpdates, Queue<ArraySegment<byte>> worldUpdateBatches, Queue<ServerToClientMessage> messages)
        {
            _state = state;
            _world = state.World;
            _localWorldUpdates = localUpdates;
            _remoteWorldUpdateBatches = worldUpdateBatches;
            _incomingMessages = messages;
            _currentRemoteBatchPosition = -1;
        }

        public GameState State { get { return _state; } }
        public WorldData World { get { return _world; } }
        public YlandSettings Settings { get { return _state.Settings; } }
        public ScenarioSettings Scenario { get { return _state.Scenario; } }
        public Player Player
        {
            get { return _player; }
            private set
            {
                // Assigning the same player again does nothing, so flags and callback run only on
                // a real change.
                if( this.Player != value )
                {
                    var lastPlayer = this.Player;
                    if( lastPlayer != null )
                        lastPlayer._zentaVioLocal = false;

                    // The old player loses the local flag before the new one gets it, and the id
                    // is set before the callback, so listeners see the finished switch.
                    _player = value;
                    _playerGuid = (this.Player != null ? this.Player.Uid : Yuid.Empty);

                    if( _player != null )
                        _player._zentaVioLocal = true;

                    try
                    {
                        // A failing listener is logged and swallowed; the switch is already done
                        // and is not rolled back.
                        LocalCallbacks.OnPlayerChange(lastPlayer, this.Player);
                    }
                    catch( Exception exc )
                    {
                        UnityEngine.Debug.LogException(exc);
                    }
                }
            }
        }
        public Yuid PlayerId { get { return _playerGuid; } }

        public void ChangeLocalPlayer(Player player)
        {
            this.Player = player;
        }

        public void AddServerMessage(ServerToClientMessage message)
        {
            _incomingMessages.Enqueue(message);
        }

        public void AddWorldUpdate(WorldUpdate wu)
        {
            _localWorldUpdates.Enqueue(wu);
        }

        public void AddWorldUpdateBatch(ArraySegment<byte> wuBatch)
        {
            _remoteWorldUpdateBatches.Enqueue(wuBatch);
        }

        public void ProcessPendingMessages()
        {
            ProcessServerMessages();

            if (g.IsClient)
                ProcessRemoteWorldUpdates();
            else
                ProcessLocalWorldUpdates();
        }

        private void ProcessServerMessages()
        {
            while (_incomingMessages.Count > 0)
            {
                var m = _incomingMessages.Dequeue();

                try
                {
                    m.ProcessOnClient(this);
                }
                catch( Exception exc )
                {
                    // Each message is handled on its own, so one that throws is logged and the
                    // rest of the queue still runs.
                    UnityEngine.Debug.LogException(exc);
                }
            }
        }

        private void ProcessLocalWorldUpdates()
        {
            while( _localWorldUpdates.Count > 0 )
            {
                var wu = _localWorldUpdates.Dequeue();
                try
                {
                    wu.NotifyLocalListeners(this);
                }
                catch( Exception exc )
                {
                    UnityEngine.Debug.LogException(exc);
                }
                // Release runs even when notifying threw, because the exception was caught above.
                wu.Release();
            }
        }

        private void ProcessRemoteWorldUpdates()
        {
            bool keepProcessing = true;
            while( keepProcessing && _remoteWorldUpdateBatches.Count > 0 )
            {
                // Peek, not Dequeue: a batch stopped partway must stay at the front so the next
                // call resumes it.
                var wuBatch = _remoteWorldUpdateBatches.Peek();
                if( _currentRemoteBatchPosition < 0 )
                    _currentRemoteBatchPosition = wuBatch.Offset;

                keepProcessing = ProcessRemoteWorldUpdateBatch(this, wuBatch, ref _currentRemoteBatchPosition);

                if(_currentRemoteBatchPosition == wuBatch.Offset + wuBatch.Count)
                {
                    _remoteWorldUpdateBatches.Dequeue();
                    _currentRemoteBatchPosition = -1;
                }
            }
        }

        public static bool ProcessRemoteWorldUpdateBatch(ClientGameState optState, ArraySegment<byte> wuBytes, ref int position)
        {
            int endPosition = wuBytes.Offset + wuBytes.Count;

            // One shared deserializer is reset onto this segment and moved to the saved position,
            // so a resumed batch skips updates already applied.
            BinaryDeserializer deserializer = Utility.Deserializer;
            deserializer.Reset(wuBytes);
            deserializer.Position = position;
            bool keepProcessing = true;
            while (deserializer.Position != endPosition && keepProcessing)
            {
                WorldUpdate wu = null;
                try
                {
                    wu = (WorldUpdate) Message.Read(deserializer);
                }
                catch(Exception exc)
                {
                    Debug.LogException(exc);
                    // After a read failure the next message boundary is unknown, so the rest of
                    // the batch is dropped; returning true lets the caller move on to the next
                    // batch.
                    position = endPosition;
                    return true;
                }

                wu.Retain();
                
                try
                {
                    // A true result stops the loop after this update. If it throws, keepProcessing
                    // stays true and reading goes on.
                    keepProcessing = ! wu.UpdateClientState(optState);
                }
                catch(Exception exc)
                {
                    Debug.LogException(exc);
                }

                wu.Release();
            }

            // The caller compares this position with Offset + Count to tell whether the batch is
            // finished.
            position = deserializer.Position;
            return keepProcessing;
        }

        public int OpenCommandStream()
        {
            // Id 0 is never handed out. The ids range from 1 to ControlCommandId.kMaxStreamIndex (15), the
            // most that a packed command id holds, and the exception is thrown when all of them are busy.
            for(int i = 1; i < _commandStreams.Length; ++i)
            {
                if( ! _commandStreams[i].IsAllocated )
                {
                    var pendingCommands = _commandStreams[i].PendingCommands;
                    if( pendingCommands == null || pendingCommands.Count == 0 ) // last user had queued commands to be sent but had since closed the stream
                    {
                        if( pendingCommands == null )
                            _commandStreams[i].PendingCommands = new Queue<IControlCommand>();
                        _commandStreams[i].CanEnqueue = true;
                        _commandStreams[i].CanDequeue = true;
                        return i;
                    }
                }
            }
            throw new System.Exception("out of command stream ids");
        }


        public void CloseCommandStream(int id)
        {
            if( ! _commandStreams[id].CanEnqueue )
            {
                // A double close is only logged; the flags are still set below.
                Debug.LogErrorFormat("closing closed command stream {0}", id);
            }
            // After closing, commands can still be dequeued until the queue drains. An empty queue
            // frees the slot at once, otherwise that drain frees it.
            _commandStreams[id].CanEnqueue = false;
            if( _commandStreams[id].PendingCommands == null || _commandStreams[id].PendingCommands.Count == 0 )
                _commandStreams[id].CanDequeue = false;
        }

        public void EnqueueSequencedCommand(IControlCommand command)
        {
            // The stream index comes from the command's own packed id, so that id must belong to
            // an open stream.
            var stream = command.Id.Stream;
            if( ! _commandStreams[stream].CanEnqueue )
                throw new System.Exception(string.Format("inserting into closed command stream {0}", stream));

            _commandStreams[stream].PendingCommands.Enqueue(command);
        }

        public IControlCommand DequeueSequencedCommand(int stream)
        {
            if( ! _commandStreams[stream].CanDequeue )
                throw new System.Exception(string.Format("taking from invalid closed stream {0}", stream));

            var pendingCommands = _commandStreams[stream].PendingCommands;
            // Throws InvalidOperationException when the stream is open but its queue is empty.
            var command = pendingCommands.Dequeue();
            // Taking the last command of a closed stream clears CanDequeue, which frees the slot
            // for OpenCommandStream.
            if( ! _commandStreams[stream].CanEnqueue && pendingCommands.Count == 0 )
            {
                _commandStreams[stream].CanDequeue = false;
            }
            return command;
        }

        /// <summary>
        /// A mutable struct held in an array: every change goes through _commandStreams[i] so it
        /// writes the element itself, while a copy in a local would change nothing stored.
        /// </summary>
        private struct LocalCommandStream
        {
            public Queue<IControlCommand> PendingCommands;
            public bool CanEnqueue;
            public bool CanDequeue;

            public bool IsAllocated
            {
                // An open stream has both flags set, a closed one still draining has only
                // CanDequeue, and a free slot has neither.
                get { return CanDequeue | CanEnqueue; }
            }
        }
    }
}
