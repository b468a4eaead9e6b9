/*
 * Abstract editor trigger zone that owns a shape and lets subclasses supply the behaviour, the
 * filter object and the enter and exit actions. The shape is written after the base object data.
 * From format 2 it is read back as a typed object; format 1 stored only a sphere radius. Scaling
 * and dimension calls all go to the shape, and EgloType reports every zone as TriggerZone.
 */
using UnityEngine;

using ylands.persistence;
using ylands.scripts;

namespace ylands.scripts {
    public abstract class EditTriggerZoneBase : EditWorldGameLogicObject {

        [Script(Name = "Zone Shape",
            Description = "How the trigger zone is shaped")]
        public EditTriggerZoneShape shape;

        public EditTriggerZoneBase() : base() {
            // Every new zone starts as a sphere, and deserialization replaces it.
            this.shape = new EditTriggerZoneSphere();
        }

        protected override void DoSerializeImpl(BinarySerializer bs) {
            base.DoSerializeImpl(bs);
            this.shape.Serialize(bs);
        }

        protected override bool DoDeserializeImpl(BinaryDeserializer bd, int version, IAssignMeLaterScripts css) {
            // Base fields come first in the stream, so a failed base read stops here before any
            // shape data is read.
            if (!base.DoDeserializeImpl(bd, version, css))
                return false;

            if (version >= 2) {
                // Deserialize can return null for an unknown type, in which case loading fails.
                shape = NotSealedClassSeriazable<EditTriggerZoneShape>.Deserialize(bd, version, css);
                if (shape == null)
                    return false;
            } else {
                // version 1 = default deserialization with radius first
                float radius = bd.ReadFloat();
                shape = new EditTriggerZoneSphere();
                (this.shape as EditTriggerZoneSphere).radius = radius;
            }
            return true;
        }
        internal override GameLogicType EgloType() {
            return GameLogicType.TriggerZone;
        }

        //abstract methods
        public abstract TriggerZoneBehaviour Behaviour { get; }
        public abstract EditTriggerObject TriggerObject { get; }
        public abstract EditScriptAction[] OnEnter { get; }
        public abstract EditScriptAction[] OnExit { get; }

        protected override bool IsScalableImpl(Axis axis) {
            return this.shape.IsScalable(axis);
        }
        protected override float GetDimensionImpl(Axis axis) {
            return this.shape.GetDimension(axis);
        }
        protected override void SetDimensionImpl(Axis axis, float value) {
            this.shape.SetDimension(axis, value);
        }
    }
}
