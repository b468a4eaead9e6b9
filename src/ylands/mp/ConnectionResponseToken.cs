/*
 * Sends the server's connection result code as a single int. The parameterless constructor gives
 * Read an empty token to fill.
 */
using Bolt;
using UdpKit;

namespace ylands.mp
{
    public class ConnectionResponseToken : IProtocolToken
    {
        public ConnectionError ReturnCode;


        public ConnectionResponseToken()
        {

        }

        public ConnectionResponseToken(ConnectionError cause)
        {
            ReturnCode = cause;
        }

        void IProtocolToken.Read(UdpPacket p)
        {
            ReturnCode = (ConnectionError)p.ReadInt();
        }

        void IProtocolToken.Write(UdpPacket p)
        {
            p.WriteInt((int)ReturnCode);
        }
    }
}
