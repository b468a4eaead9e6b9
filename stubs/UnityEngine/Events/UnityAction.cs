// Stand-in for the engine (UnityEngine.Events.UnityAction): the callback delegates of UnityEvent.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
}
