using System.Linq;
using ylands.persistence;
using Xunit;

// A stream channel's packets (the world updates and messages between host and client) may come in
// out of order: each carries its sequence number in front, and the stream hands them on in order.
public class NetworkDataStreamTests
{
    static byte[] Packet(uint sequence, byte payload)
    {
        var bs = new BinarySerializer();
        NetworkDataStream.ReservePacketHeader(bs);
        bs.Write(payload);
        byte[] bytes = bs.Bytes;
        BinarySerializer.Write32(new Blob32 { u32 = sequence }, bytes, 0);
        return bytes;
    }

    [Fact]
    public void PacketsAreHandedOnInSequenceOrder()
    {
        var stream = new NetworkDataStream(null, default(UdpKit.UdpChannelName));

        Assert.False(stream.ReceivePacket(Packet(2, 30)));
        Assert.False(stream.ReceivePacket(Packet(1, 20)));
        Assert.Empty(stream.IncomingPackets);
        Assert.True(stream.ReceivePacket(Packet(0, 10)));

        Assert.Equal(new byte[] { 10, 20, 30 }, stream.IncomingPackets.Select(p => p.Array[p.Offset]).ToArray());
    }
}
