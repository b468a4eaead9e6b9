// Stand-in for Bolt.Command: one frame of a controller's input and the owner's result.
namespace Bolt
{
    public abstract class Command : NetworkObj
    {
        // Read by name through reflection by the game's Utility.GetCommandFlagsString.
        CommandFlags Flags;

        protected Command(Command_Meta meta) : base(meta)
        {
            InitRoot();
        }

        public int ServerFrame { get; internal set; }
        public bool IsFirstExecution { get { return (Flags & CommandFlags.HasExecuted) == 0; } }
        public object UserToken { get; set; }

        internal void MarkExecuted() { Flags |= CommandFlags.HasExecuted; }
        internal void Reset()
        {
            Flags = CommandFlags.None;
            foreach (NetworkObj part in Objects)
            {
                NetworkCommand_Data data = part as NetworkCommand_Data;
                if (data != null)
                    data.Token = null;
            }
        }

        [System.Flags]
        enum CommandFlags
        {
            None = 0,
            HasExecuted = 1,
        }
    }
}
