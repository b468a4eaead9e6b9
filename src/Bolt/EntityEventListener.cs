using UnityEngine;

namespace Bolt
{
    /// <summary>
    /// The generated entity listener: the middleware's entity callbacks with the typed state, plus
    /// one OnEvent per entity event of this project.
    /// </summary>
    public abstract class EntityEventListener<TState> : BoltInternal.EntityEventListenerBase<TState>
    {
        public virtual void OnEvent(BoltGenericUnitScopedEvent evnt)
        {
        }
    }
}
