// Stand-in for Bolt.Event: a global or entity event, sent to the targets it names.
namespace Bolt
{
    public abstract class Event : NetworkObj
    {
        internal const byte TargetConnection_ = 10;

        protected Event(Event_Meta meta) : base(meta)
        {
            InitRoot();
        }

        public byte Targets;
        public BoltConnection TargetConnection;
        public Entity TargetEntity;
        public ReliabilityModes Reliability;

        public BoltConnection RaisedBy { get; internal set; }
        public bool FromSelf { get { return RaisedBy == null; } }
        public bool IsGlobalEvent { get { return TargetEntity == null; } }

        public void Send() { BoltCore.Send(this); }
    }
}
