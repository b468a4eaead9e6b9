/*
 * Adds parameterless Fire helpers. One queues a new command with no payload locally, and the other
 * dispatches a bare response carrying only the command id.
 */
namespace ylands
{
    public abstract class EmptyControlCommandBase<T> : ControlCommandBase<T>
        where T : EmptyControlCommandBase<T>, new()
    {
        public static void Fire()
        {
            EnqueueLocal(new T());
        }
    }

    public abstract class EmptyResponseBase<T, C> : CommandResponseBase<T, C>
        where T : EmptyResponseBase<T, C>, new()
        where C : IControlCommand
    {
        public static void Fire(C command)
        {
            Dispatch(Create(command));
        }
    }
}
