/*
 * Holds the server-side state for one client: its identity, Bolt connection, queued world updates,
 * data streams and the blocks it already has. A null connection marks the local player, and
 * control of entities is taken or assigned according to that.
 */
using System;
using System.Collections.Generic;

namespace ylands.mp
{
    public class ServerToClientConnection
    {
        public ServerToClientConnectionId Id { get; private set; }
        public readonly Server Server;

        public DateTime UtcJoin { get; private set; }
        public readonly BoltConnection Connection;

        public readonly Queue<WorldUpdate> WorldUpdates;
        public Player Player;
        public readonly string SelrovelId;

        /// <summary>
        /// The local player has no Bolt connection, so a null Connection is what marks it.
        /// </summary>
        public bool IsLocal { get { return Connection == null; } }
        public bool ReceiveWorldUpdates;

        public readonly LongSet PresentBlocks = new LongSet(100);
        public IAreaOfInterest AreaOfInterest;
        public Action Update;

        public readonly NetworkDataStream AuxMessageStream;
        public readonly NetworkDataStream WuStream;

        public ServerToClientConnection(Server server, ServerToClientConnectionId connectionId, string selrovelId, BoltConnection connection, Queue<WorldUpdate> wuQueue, DateTime joinUtc, 
            NetworkDataStream msgStream, NetworkDataStream wuStream)
        {
            Id = connectionId;
            SelrovelId = selrovelId;
            Server = server;
            Connection = connection;
            WorldUpdates = wuQueue;
            UtcJoin = joinUtc;
            AuxMessageStream = msgStream;
            WuStream = wuStream;
            // Storing this object on the Bolt connection is what lets GetFrom map a connection
            // back to its state.
            if (connection != null)
                connection.UserData = this;
        }

        public static ServerToClientConnection GetFrom(BoltConnection bc)
        {
            // Returns null when the connection carries no user data or data of another type.
            return bc.UserData as ServerToClientConnection;
        }

        public void AssumeControl(BoltEntity entity)
        {
            // Local control is taken by the server itself; a remote client is granted control
            // through its connection.
            if (IsLocal)
                entity.TakeControl();
            else
                entity.AssignControl(Connection);
        }

        public void RelinquishControl(BoltEntity entity)
        {
            if (IsLocal)
                entity.ReleaseControl();
            else
                entity.RevokeControl();
        }
    }
}
