/*
 * Base for unit events carried as a Bolt protocol token. Subclasses implement Read, Write and
 * Execute, and Send wraps the instance in a generic unit-scoped Bolt event for the given targets.
 */
namespace ylands
{
    public abstract class UnitScopedUnreliableEvent : Bolt.IProtocolToken
    {
        public abstract void Execute(Unit target);

        public abstract void Write(UdpKit.UdpPacket writer);

        public abstract void Read(UdpKit.UdpPacket reader);

        protected UnitScopedUnreliableEvent()
        {

        }

        public void Send(BoltEntity entity, Bolt.EntityTargets targets)
        {
            var evt = BoltGenericUnitScopedEvent.Create(entity, targets);
            evt.Payload = this;
            evt.Send();
        }
    }
}
