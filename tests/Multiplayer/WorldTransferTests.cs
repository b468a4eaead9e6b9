using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UdpKit;
using ylands;
using ylands.mp;
using ylands.persistence;
using Xunit;

[Collection("Engine")]
public class WorldTransferTests
{
    // A hosted game takes a join request only when it is visible, the player is not on the ban list, the password
    // matches, a place is free and the account is not in the game or joining already.
    [Fact]
    public void HostAcceptsJoinRequestsByItsRules()
    {
        using (var session = new ConsoleCommandTests.Session())
        {
            var settings = g.GameState.Settings;
            Server.Instance.SetGameState(g.GameState);
            settings.mMaxConcurrentPlayers = 3;
            settings.mMpPassword = "pw";
            File.WriteAllText(YSaveManager.RootSaveFolder + "/banlist.txt", "Eve (id-Eve)" + Environment.NewLine);
            int port = 30000;
            Func<string, string, int> join = (password, selrovelId) =>
            {
                Server.Instance.ConnectRequest(new UdpEndPoint(UdpIPv4Address.Localhost, port++), new ConnectionRequestToken(password, selrovelId));
                return Server.Instance.nPendingConnections;
            };

            settings.mNetworkVisibility = NetworkGameVisibility.NONE;
            Assert.Equal(0, join("pw", "id-Cid"));
            settings.mNetworkVisibility = NetworkGameVisibility.LAN;
            Assert.Equal(0, join("pw", "id-Eve"));
            Assert.Equal(0, join("nope", "id-Cid"));
            Assert.Equal(1, join("pw", "id-Cid"));
            Assert.Equal(1, join("pw", "id-Cid"));
            Assert.Equal(1, join("pw", "id-Ann"));
            Assert.Equal(2, join("pw", "id-Dan"));
            Assert.Equal(2, join("pw", "id-Fay"));
        }
    }

    [Fact]
    public void SavedWorldArrivesWholeInChunks()
    {
        var world = new byte[2 * GameStateChunk.ChunkSize + 1234];
        new Random(7).NextBytes(world);

        // Host side: slice and stream each chunk as a message of its own.
        var chunks = new List<GameStateChunk>();
        GameStateChunk.SliceGameStateToChunks(world, chunks);
        var streamed = new List<byte[]>();
        foreach (var chunk in chunks)
        {
            var s = new BinarySerializer();
            chunk.Write(s);
            streamed.Add(s.Bytes);
        }

        // Client side: the chunks come in any order, are read back and joined by sequence.
        streamed.Reverse();
        var received = streamed.Select(b => (GameStateChunk)Message.Read(new BinaryDeserializer(b, 0))).ToList();
        var joined = ArrayUtility.JoinArray(received.OrderBy(x => x.Sequence).Select(x => x.Data.Array));

        Assert.Equal(3, chunks.Count);
        Assert.Equal(world, joined);
    }
}
