/*
 * Carries the reason a connection ended as one int holding the ConnectionTerminationCause value.
 * Write converts the enum to that int and Read converts it back.
 */
using Bolt;
using UdpKit;

namespace ylands.mp
{
    public class ConnectionTerminatedToken : IProtocolToken
    {
        public ConnectionTerminationCause Cause;

        public ConnectionTerminatedToken()
        {

        }

        public ConnectionTerminatedToken(ConnectionTerminationCause cause)
        {
            Cause = cause;
        }

        void IProtocolToken.Read(UdpPacket p)
        {
            Cause = (ConnectionTerminationCause)p.ReadInt();
        }

        void IProtocolToken.Write(UdpPacket p)
        {
            p.WriteInt((int)Cause);
        }
    }
}
