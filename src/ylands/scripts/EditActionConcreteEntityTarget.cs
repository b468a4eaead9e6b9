/*
 * Action target bound to one entity by its Yuid. On save the Yuid is written directly. On load it
 * is handed to the deferred-assignment service, which later calls AssignEntities; only the first
 * uid of that list is kept.
 */
using System.Collections.Generic;

namespace ylands.scripts
{
    [Script(Name = "Specific entity", Description = "You will be able to chose specific entity that will be affected")]
    public sealed class EditActionConcreteEntityTarget : EditActionEntityTarget, IReferencingEntity
    {
        [Script(Name = "Entity", Description = "The entity that will be affected by this action")]
        public Yuid Target ;

        public EditActionConcreteEntityTarget()
        {
        }

        protected override void DoSerialize(global::ylands.persistence.BinarySerializer bs)
        {
            bs.Write(Target);
        }

        protected override bool DoDeserialize(global::ylands.persistence.BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            css.AssignMeLater(this, new Yuid(bd.ReadUInt()));
            return true;
        }

        public override List<IDataDefinition> FilterActions(List<IDataDefinition> allActions)
        {
            List<Entity> entities = new List<Entity>();
            // If GetEntity returns null, the list holds one null and FilterActionsEntityBase then
            // returns every action.
            entities.Add( g.World.GetEntity( Target ) );
            return FilterActionsEntityBase(entities, allActions);
        }
        public override bool TestEntityTarget(Entity sender)
        {
            // Matches by exact uid only, so another entity of the same type does not match.
            return sender.Uid == Target;
        }

        public void AssignEntities(List<Yuid> uids)
        {
            Target = uids[0];
        }
    }
}
