/*
 * Trigger zone object that reacts to chosen objects entering, staying in or leaving it. Its
 * settings say what triggers it, how overlapping objects affect firing, and how many times it
 * fires. Three action lists are saved after the base data, the trigger object, a behaviour byte
 * and the repeat count, and older saves are read with a layout that depends on version. The base
 * class reads the settings and the enter and exit lists through overridden properties; at play
 * time the zone becomes a PlayTriggerZone.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ylands.scripts {
    public sealed class EditTriggerZone : EditTriggerZoneBase {
        [Script( Name = "Is triggered by", Description = "What type of object should this trigger zone react to - others will be ignored" )]
        public EditTriggerObject triggerObject;

        [Script( Name = "Perform", Description = "Additional settings affecting when should object entry/exit should be registered/ignored" )]
        public TriggerZoneBehaviour behaviourKind;

        [Script( Name = "Times triggered", Description = "How many times will this trigger react to objects entering it. Value -1 means there is not limit and trigger will react always" )]
        public int repeatCount;

        [Script( Name = "Actions to run upon entering", Description = "Here you can add one or more events to be executed whever valid object enters the trigger zone" )]
        public EditScriptAction[] onEnter;

        /// <summary>
        /// onStay is private and has no property override, unlike onEnter and onExit, yet it is
        /// still saved, loaded, validated and moved like them.
        /// </summary>
        [Script( Name = "Actions to run while inside", Description = "Here you can add one or more events to be executed while a valid object stays within the trigger zone" )]
        EditScriptAction[] onStay;

        [Script( Name = "Actions to run upon leaving", Description = "Here you can add one or more events to be executed whever valid object leaves the trigger zone" )]
        public EditScriptAction[] onExit;

        /// <summary>
        /// Defaults: any player triggers the zone, no actions, unlimited repeats (-1), and the
        /// DoNotFireIfAnotherObjectIsInTriggerZone behaviour.
        /// </summary>
        public EditTriggerZone() {
            triggerObject = new EditAnyPlayerTriggerObject();
            onEnter = new EditScriptAction[0];
            onStay = new EditScriptAction[0];
            onExit = new EditScriptAction[0];
            behaviourKind = TriggerZoneBehaviour.DoNotFireIfAnotherObjectIsInTriggerZone;
            repeatCount = -1;
        }

        protected override void DoSerializeImpl( global::ylands.persistence.BinarySerializer bs ) {
            base.DoSerializeImpl( bs );

            triggerObject.Serialize( bs );
            // Behaviour is written as one byte and repeat count as an int. The reader only reads
            // them back for version 3 or later.
            bs.Write( (byte) behaviourKind );
            bs.Write( repeatCount );

            // Each list is a count followed by its actions, in the fixed order enter, stay, exit;
            // the reader depends on that order.
            bs.Write( onEnter.Length );
            for( int i = 0; i < onEnter.Length; i++ )
                onEnter[i].Serialize( bs );

            bs.Write( onStay.Length );
            for( int i = 0; i < onStay.Length; i++ )
                onStay[i].Serialize( bs );

            bs.Write( onExit.Length );
            for( int i = 0; i < onExit.Length; i++ )
                onExit[i].Serialize( bs );
        }

        protected override bool DoDeserializeImpl( global::ylands.persistence.BinaryDeserializer bd, int version, IAssignMeLaterScripts css ) {
            if( !base.DoDeserializeImpl( bd, version, css ) )
                return false;

            // Layout differs by version: up to 2 a single byte sits here, from 3 on a full
            // polymorphic trigger object.
            if( version <= 2 ) 
            {
                bd.ReadByte();  //Old EditTriggerObjectKind field. Just read and discard.
                triggerObject = new EditAnyPlayerTriggerObject();   //Of course, all the old blueprints need to change from nothing to "any player".
            }
            else 
            {
                triggerObject = NotSealedClassSeriazable<EditTriggerObject>.Deserialize(bd, version, css);
            }

            // Data older than version 3 has no behaviour or repeat count, so both fields keep the
            // values they already had.
            if( version >= 3 ) 
            {
                behaviourKind = (TriggerZoneBehaviour) bd.ReadByte();
                repeatCount = bd.ReadInt();
            }

            // A zero count gives an empty array, which keeps the later loops free of null checks.
            int cnt = bd.ReadInt();
            onEnter = new EditScriptAction[cnt];
            for( int i = 0; i < cnt; i++ )
                onEnter[i] = NotSealedClassSeriazable<EditScriptAction>.Deserialize( bd, version, css );

            cnt = bd.ReadInt();
            onStay = new EditScriptAction[cnt];
            for( int i = 0; i < cnt; i++ )
                onStay[i] = NotSealedClassSeriazable<EditScriptAction>.Deserialize( bd, version, css );

            cnt = bd.ReadInt();
            onExit = new EditScriptAction[cnt];
            for( int i = 0; i < cnt; i++ )
                onExit[i] = NotSealedClassSeriazable<EditScriptAction>.Deserialize( bd, version, css );

            return true;
        }

        protected override PlayGameLogicObject NewPlayObject() {
            return new PlayTriggerZone();
        }

        internal override EditGameLogicObject.GameLogicType EgloType() {
            return EditGameLogicObject.GameLogicType.TriggerZone;
        }

        public override void GetErrorsAndWarnings( List<ScriptDefinitionError> errors, EditScenarioScripts ess ) {
            // All three lists are validated, each action receiving true as the third argument,
            // where the time trigger passes false.
            for( int i = 0; i < onEnter.Length; i++ )
                onEnter[i].GetErrorsAndWarnings( errors, ess, true );

            for( int i = 0; i < onStay.Length; i++ )
                onStay[i].GetErrorsAndWarnings( errors, ess, true );

            for( int i = 0; i < onExit.Length; i++ )
                onExit[i].GetErrorsAndWarnings( errors, ess, true );
        }

        public override string GetPrefabRelativePath() {
            return "TriggerZone";
        }

        /// <summary>
        /// Read-only views through which the base class gets the stored settings and the enter and
        /// exit lists.
        /// </summary>
        public override TriggerZoneBehaviour Behaviour {
            get { return behaviourKind; }
        }

        public override EditTriggerObject TriggerObject {
            get { return triggerObject; }
        }

        public override EditScriptAction[] OnEnter {
            get { return onEnter; }
        }

        public override EditScriptAction[] OnExit {
            get { return onExit; }
        }


        internal override void DeepMove( Vector3 offset ) {
            base.DeepMove( offset );

            // Every nested action is shifted by the same offset as the zone.
            for( int i = 0; i < onEnter.Length; i++ )
                onEnter[i].DeepMove( offset );

            for( int i = 0; i < onStay.Length; i++ )
                onStay[i].DeepMove( offset );

            for( int i = 0; i < onExit.Length; i++ )
                onExit[i].DeepMove( offset );
        }

        /// <summary>
        /// Nested holder for one script action. It defaults to an entity-event action and has its
        /// own serialize and deserialize pair, reading the action through the base-type helper.
        /// </summary>
        public sealed class TriggerEvent {
            public EditScriptAction scriptAction;

            public TriggerEvent() {
                scriptAction = new EditSendEntityEventAction();
            }

            public void DoSerialize( global::ylands.persistence.BinarySerializer bs ) {
                scriptAction.Serialize( bs );
            }

            public void DoDeserialize( global::ylands.persistence.BinaryDeserializer bd, int version, CommonScenarioScripts css ) {
                scriptAction = NotSealedClassSeriazable<EditScriptAction>.Deserialize( bd, version, css );
            }
        }
    }
}
