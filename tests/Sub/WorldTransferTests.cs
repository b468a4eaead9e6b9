using System;
using System.Collections.Generic;
using System.Linq;
using ylands;
using ylands.mp;
using ylands.persistence;
using Xunit;

public class WorldTransferTests
{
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
