using UnityEngine;

namespace Bolt
{
    /// <summary>
    /// The generated global listener: the middleware's callbacks plus one OnEvent per global event
    /// of this project.
    /// </summary>
    public abstract class GlobalEventListener : BoltInternal.GlobalEventListenerBase
    {
        public virtual void OnEvent(BoltGenericGlobalEvent evnt)
        {
        }
    }
}
