/*
 * Trigger filter that matches exactly one entity, the one whose Uid equals EntityID. It reports an
 * error when that id is empty or names no entity in the world.
 */
using System.Collections.Generic;

using ylands.persistence;
using ylands.scripts;

namespace ylands.scripts {
    [Script(Name = "Specific entity",
        Description = "You will be able to chose specific entity that will be affected")]
    public sealed class EditConcreteEntityTriggerObject : EditTriggerObject {
        [Script(Name = "Entity",
            Description = "The entity that will be affected by this action")]
        public Yuid EntityID;

        internal override bool TestEntity(Entity entity) {
            return entity.Uid == EntityID;
        }

        public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess) {
            // check if we have entity selected
            if (this.EntityID.IsEmpty ||
                g.World.GetEntity(this.EntityID) == null) {
                // The error finds the field through reflection by the string "EntityID", so
                // renaming the field requires changing this string too.
                errors.Add(new BadEntityReferenceError(this.GetType().GetField("EntityID"),
                    ScriptDefinitionError.SeverinityType.Error));
            }
        }
    }
}
