using System.Collections.Generic;
using UnityEngine;

namespace ylands.scripts
{
    /// <summary>
    /// One action of a scenario script: run by triggers, time triggers, event listeners and
    /// answers to questions, saved with its type name, and moved with the objects it belongs to.
    /// </summary>
    public abstract class EditScriptAction : NotSealedClassSeriazable<EditScriptAction>
    {
        protected EditScriptAction() : base()
        {
        }

        /// <summary>
        /// Runs the action; yObject is the entity that set it off, or null.
        /// </summary>
        public abstract void Execute(Entity yObject);

        /// <summary>
        /// availableActivator tells whether the caller has an activating entity to hand on.
        /// </summary>
        public virtual void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess, bool availableActivator)
        {
        }

        /// <summary>
        /// Moves the world positions the action holds by the offset.
        /// </summary>
        internal abstract void DeepMove(Vector3 offset);
    }
}
