/*
 * Editable game-logic object that waits for an event and then runs a list of script actions; at
 * play time it is replaced by a PlayEventListener. Its stored form is the base data, the execution
 * limit, the event, an action count and each action in turn. Deserialization reads them back in
 * exactly that order. DeepMove shifts the base object and every action by the same offset.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ylands.scripts
{
    public class EditEventListener : EditGameLogicObject
    {
        [Script(Name = "Execution limit", Description = "If what this listener listens for happens more that the given count, no action will be taken. -1 means there is no limit.")]
        public int EventCount;
        [Script(Name = "Listen for", Description = "This is an interaction for which this the listener will wait to happen and then execute the specified actions")]
        public EditEventListenerEvent Event;
        [Script(Name = "Actions to run", Description = "Events that will be executed if the specified interaction is detected by the listener")] 
        public EditScriptAction[] Actions;

        public EditEventListener() 
        {
            // Defaults: no execution limit, a player-interaction event and no actions. This way
            // serialization never meets a null event or a null array.
            EventCount = -1;
            Event = new EditOnPlayerInteractionWithEntityEvent();
            Actions = new EditScriptAction[0];
        }

        protected override PlayGameLogicObject NewPlayObject()
        {
            return new PlayEventListener();
        }

        internal override EditGameLogicObject.GameLogicType EgloType()
        {
            return EditGameLogicObject.GameLogicType.EventListener;
        }

        public override string GetPrefabRelativePath()
        {
            return "EventListener";
        }

        public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
        {
        }

        protected override void DoSerializeImpl(global::ylands.persistence.BinarySerializer bs)
        {
            base.DoSerializeImpl(bs);
            bs.Write(EventCount);
            Event.Serialize(bs);
            bs.Write(Actions.Length);
            for (int i = 0; i < Actions.Length; i++)
                Actions[i].Serialize(bs);
        }
        protected override bool DoDeserializeImpl(global::ylands.persistence.BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            base.DoDeserializeImpl(bd, version, css);
            EventCount = bd.ReadInt();
            // Read through the base-type helper because the stored event may be any subclass of
            // EditEventListenerEvent.
            Event = NotSealedClassSeriazable<EditEventListenerEvent>.Deserialize(bd, version, css );
            var count = bd.ReadInt();
            // A count of zero yields an empty array, the same as the constructor default.
            Actions = new EditScriptAction[count];
            for (int i = 0; i < count; i++)
                Actions[i] = NotSealedClassSeriazable<EditScriptAction>.Deserialize(bd, version, css);
            return true;
        }

        internal override void DeepMove(Vector3 offset)
        {
            base.DeepMove(offset);

            // Nested actions are moved along with the listener so their positions stay relative to
            // it.
            for (int i = 0; i < Actions.Length; i++)
                Actions[i].DeepMove(offset);
        }
    }
}
