using TerrainEngine;
using ylands.persistence;
using Xunit;

public class ChunkCompressorTests
{
    [Theory]
    [InlineData(ChunkCompressionAlgorithm.DefaultRle)]
    [InlineData(ChunkCompressionAlgorithm.TypeIn7BitsRle)]
    public void ChunkComesBackAsWritten(ChunkCompressionAlgorithm algorithm)
    {
        const int size = 16;
        var chunk = new ByteData[size * size * size];
        for (int i = 0; i < chunk.Length; i++)
        {
            // Runs of ground and air, with a few volumes that vary voxel by voxel.
            int y = i / size % size;
            chunk[i] = y < 6 ? new ByteData((byte)(1 + i / 1000), 255) : y == 6 ? new ByteData(2, (byte)(i * 7)) : new ByteData(0, 0);
        }

        var writer = new BinarySerializer();
        ChunkCompressor.Compress(algorithm, writer, chunk, size, size, size);
        var read = new ByteData[chunk.Length];
        ChunkCompressor.Decompress(algorithm, new BinaryDeserializer(writer.Bytes), read, size, size, size);

        Assert.True(writer.Bytes.Length < chunk.Length);
        for (int i = 0; i < chunk.Length; i++)
        {
            Assert.Equal(chunk[i].Type, read[i].Type);
            Assert.Equal(chunk[i].Volume, read[i].Volume);
        }
    }
}
