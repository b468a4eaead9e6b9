/*
 * Listener event that fires when a player interacts with an entity. It combines who may instigate
 * the interaction, which entity is the target, which phase triggers it, and which action counts.
 * The sender and the target are written as nested polymorphic objects, followed by the phase as
 * one byte and the action as its int asset id. On load that id is looked up again in the action
 * database. FilterActions supplies the editor's list of choices for Action.
 */
using System.Collections.Generic;
using System.Linq;

namespace ylands.scripts
{
    [Script(Name = "Player interaction with entity")]
    public sealed class EditOnPlayerInteractionWithEntityEvent : EditEventListenerEvent
    {
        /// <summary>
        /// Values are stored as one byte, so they must stay within 0-255 and keep their numbers for
        /// existing saves to load correctly.
        /// </summary>
        public enum EventType
        {
            [Script(Name = "Start", Description = "Perform when specified interaction has started")]
            ActionStart = 0,
            [Script(Name = "End", Description = "Perform when specified interaction has finished")]
            ActionEnd = 1,
            [Script(Name = "Interrupted", Description = "Perform when specified interaction has been interrupted")]
            ActionInterrupted = 2,
            [Script(Name = "Blocked", Description = "")]
            ActionBlocked = 3,
        }

        [Script(Name = "Instigated by", Description = "Who should be the one to perform/cause the specified interaction")]
        public EditEventPlayerSender Sender ;
        [Script(Name = "Target", Description = "What entity is the interaction performed on/with")]
        public EditActionEntityTarget EntityTarget ;
        [Script(Name = "Activate on", Description = "What object the specified interaction should be perform upon so that this listener reacts to it")] 
        public EventType Type;

        [ Script( Name = "Interaction" ) ]
        [ DataDefinitionFilter( FilterName = "FilterActions" ) ]
        public YAction Action;
        
        public EditOnPlayerInteractionWithEntityEvent() 
        {
            // The default action is the database's first action. The sender defaults to any
            // player, and the target to a specific entity whose uid is not yet set.
            Action = g.DB.Actions.First();
            Sender = new EditEventAnyPlayerSender();
            EntityTarget = new EditActionConcreteEntityTarget();
        }
        protected override void DoSerialize(global::ylands.persistence.BinarySerializer bs)
        {
            Sender.Serialize( bs );
            EntityTarget.Serialize( bs );
            bs.Write( (byte) Type );
            bs.Write( (int) Action.ID );
        }

        protected override bool DoDeserialize(global::ylands.persistence.BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            Sender = NotSealedClassSeriazable<EditEventPlayerSender>.Deserialize( bd, version, css );
            EntityTarget = NotSealedClassSeriazable<EditActionEntityTarget>.Deserialize( bd, version, css );
            Type = (EventType) bd.ReadByte();
            Action = g.DB.GetAction( new AssetID( bd.ReadInt() ) );
            return true;
        }

        public List<IDataDefinition> FilterActions(List<IDataDefinition> allActions)
        {
            var filteredActions = new List<IDataDefinition>();
            foreach (var action in allActions)
            {
                var yAction = action as YAction;
                // Keeps only actions that can be listened for in the editor, drops id 55, and then
                // lets the target narrow the list further.
                if (yAction.CanBeListenedInEditor && (int) action.GetID() != 55)
                    filteredActions.Add(yAction);
            }
            var result = EntityTarget.FilterActions( filteredActions );
            // If nothing survives, the action with id 55 becomes the only choice, so the list is
            // never empty.
            if (result.Count == 0)
                result.Add( g.DB.GetAction( new AssetID(55) ) );
            return result;
        }
    }
}
