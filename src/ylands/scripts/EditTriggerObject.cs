/*
 * Abstract base for trigger filters: subclasses decide which entities match, and by default no
 * plain GameObject matches and no errors are reported. Its serialization hooks write nothing and
 * always succeed, so only the type name is stored unless a subclass overrides them.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;
using ylands.scripts;

namespace ylands.scripts {
    public abstract class EditTriggerObject : NotSealedClassSeriazable<EditTriggerObject> {
        internal abstract bool TestEntity(Entity entity);

        protected EditTriggerObject() : base() {
        }

        protected override void DoSerialize(BinarySerializer bs) {
        }

        protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css) {
            return true;
        }
        public virtual void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess) {
        }

        internal virtual bool TestNoEntityGameObject(GameObject gameObject) {
            return false;
        }
    }
}
