/*
 * Empty serializable base for the events an event listener can wait for.
 */
namespace ylands.scripts
{
    public abstract class EditEventListenerEvent : NotSealedClassSeriazable<EditEventListenerEvent>
    {
    }
}
