/*
 * Base for world-wide events sent unreliably over Bolt. Send wraps the instance as the payload of
 * a generic global event, and subclasses supply Write, Read and Execute.
 */
using Bolt;
using UdpKit;

namespace ylands
{

    public abstract class GlobalUnreliableEvent : IProtocolToken
    {

        public abstract void Execute(WorldData world);
        
        public abstract void Write(UdpPacket writer);
        
        public abstract void Read(UdpPacket reader);

        public void Send(GlobalTargets targets)
        {
            BoltGenericGlobalEvent ev = BoltGenericGlobalEvent.Create(targets, ReliabilityModes.Unreliable);
            ev.Payload = this;
            ev.Send();
        }
    }

}
