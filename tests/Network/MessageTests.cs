/*
 * Slices one chunk plus 100 bytes of state into chunks, writes them back to back into one buffer,
 * then reads messages until it is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ylands;
using ylands.mp;
using ylands.persistence;

public class MessageTests
{
    [Fact]
    public void GameStateGoesOverTheWireAsFramedChunks()
    {
        // The wrapping i * 7 pattern makes any byte that lands out of place show.
        byte[] state = Enumerable.Range(0, GameStateChunk.ChunkSize + 100).Select(i => (byte)(i * 7)).ToArray();
        var chunks = new List<GameStateChunk>();
        GameStateChunk.SliceGameStateToChunks(state, chunks);

        var wire = new BinarySerializer();
        foreach (var chunk in chunks)
            chunk.Write(wire);

        var reader = new BinaryDeserializer(wire.Bytes);
        var received = new List<GameStateChunk>();
        while (reader.RemainingBytes > 0)
            received.Add(Assert.IsType<GameStateChunk>(Message.Read(reader)));

        Assert.Equal(new[] { 0, 1 }, received.Select(c => c.Sequence));
        Assert.Equal(state, received.SelectMany(c => c.Data.Array));
    }
}
