// Stand-in for the middleware's BoltInternal.EntityEventListenerBase<TState>: a component of an
// entity, called when it is attached and detached, each frame it is simulated, and for each
// command it executes; its state is the entity's state.
using Bolt;
using UnityEngine;

namespace BoltInternal
{
    public abstract class EntityEventListenerBase : MonoBehaviour
    {
        BoltEntity m_Entity;

        public BoltEntity entity
        {
            get
            {
                if (m_Entity == null)
                    m_Entity = GetComponent<BoltEntity>();
                return m_Entity;
            }
        }

        internal abstract System.Type StateType { get; }

        public virtual void Initialized() { }
        public virtual void Attached() { }
        public virtual void Detached() { }
        public virtual void SimulateOwner() { }
        public virtual void SimulateController() { }
        public virtual void ControlGained() { }
        public virtual void ControlLost() { }
        public virtual void ExecuteCommand(Command command, bool resetState) { }
        public virtual void MissingCommand(Command previous) { }
    }

    public abstract class EntityEventListenerBase<TState> : EntityEventListenerBase
    {
        public TState state { get { return entity.GetState<TState>(); } }

        internal override System.Type StateType { get { return typeof(TState); } }
    }
}
