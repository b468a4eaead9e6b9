/*
 * An action that gets the target entities from the activating entity and calls HandleEvent on each
 * of them with the event's internal name and the payload's real-entity form. It is saved as
 * target, event id and payload, and read back in that order.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts
{
    /// <summary>
    /// Raises an entity event (open, switch on, damage...) with its payload on the target entities.
    /// </summary>
    [Script(Name = "Send event to entity", Description = "")]
    public sealed class EditSendEntityEventAction : EditScriptAction
    {
        [Script(Name = "Entity", Description = "")]
        public ScriptEntity Target;
        [Script(Name = "Event", Description = "")]
        public EntityEvent Event;
        [Script(Name = "Parameters", Description = "")]
        public EntityEventScriptPayload Payload;

        /// <summary>
        /// These defaults let Execute and GetErrorsAndWarnings use Target and Payload without null
        /// checks on a newly made action.
        /// </summary>
        public EditSendEntityEventAction()
        {
            Target = new ScriptRealEntity();
            Payload = new EntityEventScriptPayload();
        }

        public override void Execute(Entity yObject)
        {
            if (Event == null)
            {
                return;
            }
            foreach (Entity entity in Target.GetEntities(yObject))
            {
                // Null entries among the targets are skipped.
                if (entity != null)
                {
                    entity.HandleEvent(Event.InternalName, Payload.GetRealEntityPayload());
                }
            }
        }

        /// <summary>
        /// The event is stored by its id; no event is stored as the null id.
        /// </summary>
        protected override void DoSerialize(BinarySerializer bs)
        {
            Target.Serialize(bs);
            bs.Write((int)(Event == null ? AssetID.INVALID : Event.ID));
            Payload.Serialize(bs);
        }

        protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            Target = NotSealedClassSeriazable<ScriptEntity>.Deserialize(bd, version, css);
            // Whatever GetEntityEvent returns is kept; if it is null, Execute does nothing.
            Event = g.DB.GetEntityEvent(new AssetID(bd.ReadInt()));
            Payload = NotSealedClassSeriazable<EntityEventScriptPayload>.Deserialize(bd, version, css);
            // Only a null target or payload fails the read; a missing event still counts as a
            // successful read.
            return Target != null && Payload != null;
        }

        /// <summary>
        /// Only the target adds errors; the event, the payload and availableActivator are not
        /// checked.
        /// </summary>
        public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess, bool availableActivator)
        {
            Target.GetErrorsAndWarnings(errors, ess);
        }

        /// <summary>
        /// The action holds no world positions, so there is nothing to move.
        /// </summary>
        internal override void DeepMove(Vector3 offset)
        {
        }
    }
}
