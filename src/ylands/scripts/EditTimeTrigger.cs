/*
 * Game-logic object that runs its actions after an initial delay and may repeat them; at play time
 * it is replaced by a PlayTimeTrigger. The stored order is base data, delay, action count and
 * actions, then repeat count and repeat interval. Deserialization must follow that order exactly
 * and stops early if the base fails. Validation forwards to each action and flags a negative
 * initial delay.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ylands.scripts
{
    public sealed class EditTimeTrigger : EditGameLogicObject
    {
        [Script(Name = "Initial delay")]
        public EditTime Time;

        [Script(Name = "Repeat count", Description = "Value -1 resuls in the actions being repeated endlessly")]
        public int RepeatCount;
        
        [Script(Name = "Time between repeats")]
        public EditTime RepeatTime;

        [Script(Name = "Action")] 
        public EditScriptAction[] Actions;

        public EditTimeTrigger()
        {
            // Defaults: a delay of 5 with kind 0 (real-time seconds), no actions, a repeat count
            // of 0, and a repeat interval of 5.
            Time       = new EditTime { duration = 5 };
            Actions    = new EditScriptAction[0];
            RepeatCount = 0;
            RepeatTime  = new EditTime { duration = 5 };
        }

        protected override void DoSerializeImpl(global::ylands.persistence.BinarySerializer bs)
        {
            base.DoSerializeImpl(bs);

            Time.Serialize( bs );

            bs.Write( Actions.Length );
            for( int i = 0; i < Actions.Length; i++ )
                Actions[i].Serialize( bs );
            
            // The repeat fields come after the actions, so the reader must consume every action
            // first.
            bs.Write( RepeatCount );
            RepeatTime.Serialize( bs );
        }

        protected override bool DoDeserializeImpl(global::ylands.persistence.BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            if( !base.DoDeserializeImpl( bd, version, css ) )
                return false;

            Time = EditTime.Deserialize( bd, version, css );
            var actionCount = bd.ReadInt();
            Actions = new EditScriptAction[actionCount];
            for( int i = 0; i < actionCount; i++ )
                Actions[i] = NotSealedClassSeriazable<EditScriptAction>.Deserialize( bd, version, css );
            
            RepeatCount = bd.ReadInt();
            RepeatTime  = EditTime.Deserialize( bd, version, css );

            return true;
        }

        protected override PlayGameLogicObject NewPlayObject()
        {
            return new PlayTimeTrigger();
        }

        internal override EditGameLogicObject.GameLogicType EgloType()
        {
            return EditGameLogicObject.GameLogicType.TimeTrigger;
        }

        public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
        {
            for( int i = 0; i < Actions.Length; i++ )
                Actions[i].GetErrorsAndWarnings( errors, ess, false );
            
            // A negative initial delay is reported against EditTime's duration field.
            if( Time.duration < 0 )
                errors.Add( new NegativeNumberError( Time.GetType().GetField("duration"), ScriptDefinitionError.SeverinityType.Error ) );
        }

        public override string GetPrefabRelativePath()
        {
            return "TimeTrigger";
        }

        internal override void DeepMove(Vector3 offset)
        {
            base.DeepMove(offset);

            // Nested actions are moved with the trigger so their positions stay relative to it.
            for( int i = 0; i < Actions.Length; i++ )
                Actions[i].DeepMove(offset);
        }
    }
}
