using System.Collections.Generic;

using ylands.persistence;
using ylands.scripts;

namespace ylands.scripts {
    [Script(Name = "Entity type")]
    public sealed class EditEntityPrototypeTriggerObject : EditTriggerObject {
        [Script(Name = "Entity type",
            Description = "")]
        public Yuid EntityID;
        AssetID AssetID;

        internal override bool TestEntity(Entity entity) {
            // Compares against the AssetID field, taken from the prototype of the EntityID entity.
            // Validation below only checks EntityID.
            var source = g.World.GetEntity(this.EntityID);
            if (source != null) {
                this.AssetID = source.Prototype.ID;
            }
            return entity.Prototype.ID == this.AssetID;
        }

        public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess) {
            // check if we have entity selected
            if (this.EntityID.IsEmpty ||
                g.World.GetEntity(this.EntityID) == null) {
                errors.Add(new BadEntityReferenceError(this.GetType().GetField("EntityID"),
                    ScriptDefinitionError.SeverinityType.Error));
            }
        }
    }
}
