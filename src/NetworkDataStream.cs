/*
 * Puts the packets of one named channel on a peer connection back into send order. SendPacket
 * writes an increasing 32-bit sequence number into the first four bytes of each buffer, and the
 * caller keeps those bytes free by calling ReservePacketHeader when building the message. On
 * receipt, the byte-array overload strips that header and passes the number on. A packet that
 * arrives ahead of the expected number is held aside until the gap is filled, so IncomingPackets
 * receives messages only in send order.
 */
using System;
using System.Collections.Generic;
using UdpKit;
using ylands.persistence;

public class NetworkDataStream
{
    public readonly UdpChannelName Name;
    public BoltConnection Peer;

    /// <summary>
    /// Sequence number the next in-order packet must carry. It starts at zero, like _nextSend on
    /// the sending side.
    /// </summary>
    private uint _nextReceive;
    private readonly Queue<ArraySegment<byte>> _orderedMessages = new Queue<ArraySegment<byte>>();
    private uint _nextSend;
    /// <summary>
    /// Packets that arrived out of order, each kept with its sequence number, waiting for their
    /// turn.
    /// </summary>
    private readonly List<Tuple<uint, ArraySegment<byte>>> _spooledData = new List<Tuple<uint, ArraySegment<byte>>>();

    public NetworkDataStream(BoltConnection peer, UdpChannelName name)
    {
        Peer = peer;
        Name = name;
    }

    public Queue<ArraySegment<byte>> IncomingPackets
    {
        get { return _orderedMessages; }
    }

    public bool ReceivePacket(uint sequence, ArraySegment<byte> message)
    {
        if (_nextReceive != sequence)
        {
            _spooledData.Add(Tuple.Create(sequence, message));
            return false;
        }

        _orderedMessages.Enqueue(message);
        _nextReceive++;

        // A single scan can miss an entry that became due after the scan passed it, so scans
        // repeat until one moves nothing. For example, expecting 4 with [5, 4] spooled: the first
        // pass takes 4, and the second pass takes 5.
        while (true)
        {
            bool didTransfer = false;

            for (var i = 0; i < _spooledData.Count; )
            { 
                if (_spooledData[i]._1 == _nextReceive)
                {
                    _orderedMessages.Enqueue(_spooledData[i]._2);
                    // The last entry is swapped into slot i, so i is not advanced and the moved
                    // entry is checked next.
                    _spooledData.RemoveAtViaEndSwap(i);
                    didTransfer = true;
                    _nextReceive++;
                }
                else
                {
                    ++i;
                }
            }

            if (!didTransfer)
            {
                break;
            }
        }

        return true;
    }

    public bool ReceivePacket(byte[] message)
    {
        uint sequence = BinaryDeserializer.Read32(message, 0).u32;

        return ReceivePacket(sequence, new ArraySegment<byte>(message, 4, message.Length - 4));
    }

    public static void ReservePacketHeader(BinarySerializer bs)
    {
        bs.Reserve(4);
    }

    public void SendPacket(byte[] message)
    {
        Blob32 sequence = default(Blob32);
        sequence.u32 = _nextSend++;
        BinarySerializer.Write32(sequence, message, 0);

        Peer.StreamBytes(Name, message);
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR_")]
    private static void LogFormat(string format, params object[] args)
    {
        UnityEngine.Debug.LogFormat(format, args);
    }
}
