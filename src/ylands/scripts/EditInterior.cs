/*
 * Trigger zone type with fixed settings: it fires per object on entry and exit, accepts any
 * player, and runs no actions on either event. It adds two floats to the base zone data: an
 * editable LightIntensity and a non-editable InteriorIntensity that starts at 1. Both are written
 * after the base fields. Its play-time counterpart is a PlayInterior, and its prefab path is the
 * string Interier.
 */
using System.Collections.Generic;

using ylands.persistence;
using ylands.scripts;

namespace ylands.scripts {
    public sealed class EditInterior : EditTriggerZoneBase {
        [Script(Name = "Light Intensity", Description = "")]
        public float LightIntensity = 0.1f;
        private float InteriorIntensity = 1.0f;
        public EditInterior() {
        }

        public float GetInteriorIntensity()
        {
            return this.InteriorIntensity;
        }

        protected override PlayGameLogicObject NewPlayObject()
        {
            return new PlayInterior();
        }
        public override string GetPrefabRelativePath()
        {
            return "Interier";
        }

        protected override void DoSerializeImpl(BinarySerializer bs)
        {
            base.DoSerializeImpl(bs);
            bs.Write(this.LightIntensity);
            bs.Write(this.InteriorIntensity);
        }

        protected override bool DoDeserializeImpl(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            // The two floats are read only when base deserialization succeeds.
            if (!base.DoDeserializeImpl(bd, version, css))
                return false;
            // The read order must mirror DoSerializeImpl: LightIntensity first, then
            // InteriorIntensity.
            this.LightIntensity = bd.ReadFloat();
            this.InteriorIntensity = bd.ReadFloat();
            return true;
        }

        override public void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess) {           
        }

        /// <summary>
        /// One static filter instance is shared by all interior zones, and that filter class has no
        /// fields.
        /// </summary>
        private static EditTriggerObject triggerObject = new EditAnyPlayerTriggerObject();
        private EditScriptAction[] emptyActions = new EditScriptAction[0];
        public override TriggerZoneBehaviour Behaviour { get { return TriggerZoneBehaviour.FireEachTimeTriggerObjectEnter; } }
        public override EditTriggerObject TriggerObject { get { return triggerObject; } }
        public override EditScriptAction[] OnEnter { get { return this.emptyActions; } }
        public override EditScriptAction[] OnExit { get { return this.emptyActions; } }
    }
}
