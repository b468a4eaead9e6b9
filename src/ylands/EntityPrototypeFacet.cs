using System;
using System.Collections.Generic;

namespace ylands
{
    /// <summary>
    /// A part of an entity prototype's definition: it gives each new instance its modules and
    /// reserves their property slots, and tells the editor which events and actions it listens to.
    /// </summary>
    public abstract class EntityPrototypeFacet
    {
        [NonSerialized]
        public EntityPrototype EntityPrototype;

        public virtual int ReservedPropertyCount
        {
            get { return 0; }
        }

        public virtual void SetupInstance(Entity newObject)
        {
        }

        public virtual void OnAfterRegister()
        {
        }

        public virtual void OnBeginPlay()
        {
        }

        public virtual IEnumerable<EntityEvent> EventsListenedInEditor()
        {
            yield break;
        }

        public virtual IEnumerable<YAction> ActionsListenedInEditor()
        {
            yield break;
        }
    }
}
