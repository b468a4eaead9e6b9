/*
 * Defines script actions that the scenario editor configures and runs: asking players a question
 * with answer-dependent actions, cloning entities, a delay step and switching game logic on or
 * off. Each action writes its fields in DoSerialize and reads them back in DoDeserialize in
 * exactly the same order, with version checks that read older layouts, so a new field must be
 * appended on both sides behind a new version check. References to game logic objects are not read
 * directly but requested from the IAssignMeLaterScripts passed in, which may fill them at once or
 * only when deserialization finishes. DeepMove shifts stored positions by an offset and recurses
 * into nested actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts
{
	public sealed class EditAskPlayerOption
	{
		[Script(Name = "Answer", Description = "")]
		public string Option;
		[Script(Name = "Actions if this matches", Description = "")]
		public EditScriptAction [] Action;

		public EditAskPlayerOption()
		{
			Option = string.Empty;
			Action = new EditScriptAction[0];
		}
		
		/// <summary>
		/// Only the nested actions carry positions, so the offset is passed on to each of them.
		/// </summary>
		internal void DeepMove(Vector3 offset)
		{
			for(int i=0;i<Action.Length;++i)
			{
				Action[i].DeepMove(offset);
			}
		}
	}
	
	[Script(Name = "Ask player", Description = "")]
    public sealed class EditQuestionPlayerAction:EditScriptAction
    {
        [Script(Name = "Questioner", Description = "")]
        public ScriptEntity Questioner;
		[Script(Name = "Hide Questioner", Description = "")]
		public bool HideQuestioner;
        [Script(Name = "Responder", Description = "")]
    	public ScriptEntity Responder;
        [Script(Name = "Question", Description = "")]
        public string Question;
        [Script(Name = "Possible answers", Description = "")]
        public EditAskPlayerOption[] Options;
        [Script(Name = "Undefined answer actions", Description = "")]
        public EditScriptAction[] DefaultAction;

        public EditQuestionPlayerAction()
        {
            Questioner = new ScriptRealEntity();
            Responder = new ScriptPlayerRoleEntity();
            Options = new EditAskPlayerOption[0];
            DefaultAction = new EditScriptAction[0];
            Question = string.Empty;
            HideQuestioner = false;
        }

        /// <summary>
        /// Resolves both selectors against the object running the script; responders that aren't
        /// players are dropped, so an empty player list is possible and is passed on as is.
        /// </summary>
        public override void Execute(Entity yObject)
        {

            List<Entity> questioner = Questioner.GetEntities(yObject).ToList();
            List<Player> responders = new List<Player>();

            foreach(Entity entity in Responder.GetEntities(yObject))
            {
                if(entity is Player)
                {
                    responders.Add(entity as Player);
                }
            }
            g.PlayScripts.QuestionPlayer(questioner, HideQuestioner, responders, Question, Options, DefaultAction, yObject);
        }

        /// <summary>
        /// Layout: questioner, hide flag, responder, question text, option count, then for each
        /// option its text, action count and actions, and finally the default action count and
        /// actions.
        /// </summary>
        protected override void DoSerialize(BinarySerializer bs)
        {
            Questioner.Serialize(bs);
			bs.Write(HideQuestioner);
            Responder.Serialize(bs);
            
            bs.Write(Question);
            
            bs.Write(Options.Length);
            for (int i = 0; i < Options.Length; i++)
            {
                bs.Write(Options[i].Option);
                bs.Write(Options[i].Action.Length);
                for (int j = 0; j < Options[i].Action.Length; j++)
                {
                    Options[i].Action[j].Serialize(bs);
                }
            }

            bs.Write(DefaultAction.Length);
            for (int i = 0; i < DefaultAction.Length; i++)
            {
                DefaultAction[i].Serialize(bs);
            }
        }

        protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            Questioner = NotSealedClassSeriazable<ScriptEntity>.Deserialize(bd, version, css);
			// Streams older than version 8 have no hide flag, so nothing is read and the field
			// keeps the value it already had.
			if(version >= 8)
			{
				HideQuestioner = bd.ReadBool();
			}
            Responder = NotSealedClassSeriazable<ScriptEntity>.Deserialize(bd, version, css);
            Question = bd.ReadString();

            // Counts are used as read; a count of 0 yields an empty array and the loop is skipped.
            int optionsSize = bd.ReadInt();
            Options = new EditAskPlayerOption[optionsSize];

            for (int j = 0; j < optionsSize; j++)
            {
                Options[j] = new EditAskPlayerOption();
                Options[j].Option = bd.ReadString();
                int actionSize = bd.ReadInt();
                Options[j].Action = new EditScriptAction[actionSize];
                for (int k = 0; k < Options[j].Action.Length; k++)
                {
                    Options[j].Action[k] = NotSealedClassSeriazable<EditScriptAction>.Deserialize(bd, version, css);
                }
            }

            int defaultActionSize = bd.ReadInt();
            DefaultAction = new EditScriptAction[defaultActionSize];
            for (int i = 0; i < DefaultAction.Length; i++)
            {
                DefaultAction[i] = NotSealedClassSeriazable<EditScriptAction>.Deserialize(bd, version, css);
            }

            return true;
        }

        public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess, bool availableActivator)
        {
            // kontrola vsech akci
            Questioner.GetErrorsAndWarnings(errors, ess);
            Responder.GetErrorsAndWarnings(errors, ess);

            // Default and per-answer actions are checked with the same activator flag this action
            // received.
            foreach (EditScriptAction action in DefaultAction)
            {
                action.GetErrorsAndWarnings(errors, ess, availableActivator);
            }

            foreach (EditAskPlayerOption option in Options)
            {
                foreach (EditScriptAction action in option.Action)
                {
                    action.GetErrorsAndWarnings(errors, ess, availableActivator);
                }
            }
        }

		/// <summary>
		/// The questioner and responder selectors aren't shifted; only nested actions receive the
		/// offset.
		/// </summary>
		internal override void DeepMove(Vector3 offset)
		{
			for(int i=0;i<Options.Length;++i)
			{
				Options[i].DeepMove(offset);
			}
			for(int i=0;i<DefaultAction.Length;++i)
			{
				DefaultAction[i].DeepMove(offset);
			}
		}
    }

    [Script(Name = "Clone entity", Description = "")]
    public sealed class EditCloneEntityAction : EditScriptAction
    {
        [Script(Name = "Entity", Description = "")]
        public ScriptEntity target;
		[HaveTarget]
		[Vector3Type(Type = Vector3Type.Position)]
        [Script(Name = "Position", Description = "")]
        public EffectTarget position;

        public EditCloneEntityAction()
        {
            target = new ScriptRealEntity();
            position = new AbsolutePositionEffectTarget();
        }

        protected override void DoSerialize(BinarySerializer bs)
        {
            target.Serialize(bs);
            position.Serialize(bs);
        }

        protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            target = NotSealedClassSeriazable<ScriptEntity>.Deserialize(bd, version, css);
            // Versions up to 4 stored a kind byte and a vector instead of an EffectTarget;
            // Absolute becomes an absolute target at that point, Delta a relative target in local
            // coordinates with the vector as its offset. Any other kind leaves position as it was.
            if(version <= 4)
            {
	            ChangeVariableKind otget = (ChangeVariableKind)bd.ReadByte();
	            Vector3 position = bd.ReadVector3();
	            switch(otget)
	            {
	                case ChangeVariableKind.Absolute:
	                    this.position = new AbsolutePositionEffectTarget(position);
	                    break;
	                case ChangeVariableKind.Delta:
	                    RelativePositionEffectTarget relativePosition = new RelativePositionEffectTarget();
	                    relativePosition.LocalCoordinateSystem = true;
	                    relativePosition.Offset = position;
	                    this.position = relativePosition;
	                    break;
	            }
            }
            else
            {
                this.position = NotSealedClassSeriazable<EffectTarget>.Deserialize(bd, version, css);
            }
            return true;
        }

        public override void Execute(Entity yObject)
        {
            TerrainEngine.WorldEngine worldEngine = ylands.g.World.Engine;

            // Each selected entity is cloned on its own; nulls, players and entities with no spawn
            // point found are skipped without stopping the loop.
            foreach(Entity originalEntity in target.GetEntities(yObject))
            {
                if(originalEntity == null)
                {
                    continue;
                }
                if(originalEntity is Player)
                {
                    //can't clone players
                    ylands.gui.g.ShowWarning(ylands.g.LangManager.GetTextValue("genesys.message.players_cannot_be_cloned"));
                    continue;
                }
                bool success;
                // success reports whether the target yielded a point; the returned vector is not
                // used when it is false.
                Vector3 cloneSpawnPosition = position.GetRandomPoint(yObject, originalEntity, out success);
                if(!success)
                {
                    continue;
                }
                // The clone is made by writing the original to bytes with the world's clone write
                // context and reading them back with the matching read context, so the copy holds
                // exactly what the entity serializes under those contexts.
                BinarySerializer bs = new BinarySerializer();
                originalEntity.SerializeToBinary(bs, ylands.g.World.CloneSubobjectsWriteContext);

                BinaryDeserializer bd = new BinaryDeserializer(bs.Bytes, 0);
                Entity entityClone = Entity.Deserialize(bd, ylands.g.World.CloneSubobjectsReadContext);
                // The uid read back is the original's, so it is cleared before the clone joins the
                // world.
                entityClone.ClearUid();
                entityClone.AddToWorld(ylands.g.GameState.World, null);
                entityClone._SetGlobalPosition(cloneSpawnPosition);
                // The game object is assigned only when the engine returns a block for the clone's
                // resident block index; otherwise this step is skipped.
                if(worldEngine.GetBlockFromCoordinates(entityClone.ResidentBlockIndex) != null)
                {
                    entityClone.UAssignGO();
                }
            }
        }

		internal override void DeepMove(Vector3 offset)
		{
			position.DeepMove(offset);
		}
    }

    [DefaultClass]
    [Script(Name = "Delay following action", Description = "This event acts as a simple delay before the following action is executed")]
    public sealed class EditEmptyAction : EditScriptAction
    {
        [Script(Name = "Delay time",Description = "How many seconds to wait before the following action is executed")]
        public EditTime Time;

        public EditEmptyAction() : base()
        {
            Time = new EditTime();
        }

        protected override void DoSerialize(BinarySerializer bs)
        {
            Time.Serialize(bs);
        }

        protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            // Version 0 data holds no delay time, so Time keeps the value it already had.
            if (version >= 1)
            {
                Time = EditTime.Deserialize(bd, version, css);
            }
            return true;
        }

        /// <summary>
        /// Execute does no work; this action carries only its Time value.
        /// </summary>
        public override void Execute(Entity yObject)
        {
        }

		internal override void DeepMove(Vector3 offset)
		{
		}
    }
    
    [Script(Name = "Enable Game Logic", Description = "")]
    public sealed class EditEnableGameLogicAction : EditScriptAction, IReferencingEglo
    {
        [Script(Name = "Game Logic", Description = "")]
        public EditGameLogicObject GameLogic;
        [Script(Name = "Enable", Description = "")]
        public bool Enable;
        [Script(Name = "Reset to default", Description = "Reset to default state.")]
        public bool ResetToDefault;

        /// <summary>
        /// New actions reset by default; only data older than version 6 gets false, set in
        /// DoDeserialize.
        /// </summary>
        public EditEnableGameLogicAction()
        {
            ResetToDefault = true;
        }

        public override void Execute(Entity yObject)
        {
            g.PlayScripts.SetEnableGameLogic(GameLogic.Uid, Enable, ResetToDefault);
        }

        protected override void DoSerialize(BinarySerializer bs)
        {
            // A missing game logic is written as Suid.Empty so the layout stays fixed.
            bs.Write(GameLogic == null ? Suid.Empty : GameLogic.Uid);
            bs.Write(Enable);
            bs.Write(ResetToDefault);
        }

        protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            // GameLogic isn't set here: the uid is queued on css, which calls
            // AssignEditGameLogicObjects either at once or when its deserialization is finalized,
            // so the field may still be unset while the rest of this method runs.
            css.AssignMeLater(this, bd.ReadSuid());

            Enable = bd.ReadBool();

            if(version <= 5)
            {
                ResetToDefault = false;//we never had this option before
            }
            else
            {
                ResetToDefault = bd.ReadBool();
            }
            return true;
        }

		public void AssignEditGameLogicObjects(List<EditGameLogicObject> eglos)
		{
			// The single-uid AssignMeLater overload delivers a one-element list, so index 0 holds
			// the object for the uid read in DoDeserialize; it is null when the deferred resolvers
			// met an invalid uid.
			GameLogic = eglos[0];
		}

        public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess, bool availableActivator)
        {
            if (!ess.IsEgloInWorld(GameLogic))
            {
                // The field is found by its name string, so renaming GameLogic means updating this
                // literal too.
                errors.Add(new BadEgloReferenceError(this.GetType().GetField("GameLogic"), ScriptDefinitionError.SeverinityType.Error));
            }
        }

		internal override void DeepMove(Vector3 offset)
		{
		}
    }
}
