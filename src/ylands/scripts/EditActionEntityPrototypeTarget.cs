/*
 * Action target that matches entities by prototype. It keeps the picked entity's Yuid, used for
 * editor filtering, and that entity's prototype AssetID, and it saves both.
 */
using System.Collections.Generic;

namespace ylands.scripts
{
    [Script(Name = "Entity type")]
    public sealed class EditActionEntityPrototypeTarget : EditActionEntityTarget
    {
        /// <summary>
        /// EntityID is used to filter actions in the editor. TestEntityTarget compares against
        /// AssetID, the prototype of that entity, kept for when the entity is gone.
        /// </summary>
        [Script( Name = "Entity type")]
        public Yuid EntityID;
        private AssetID AssetID;

        public EditActionEntityPrototypeTarget()
        {
        }

        protected override void DoSerialize(global::ylands.persistence.BinarySerializer bs)
        {
            bs.Write(EntityID);
            bs.Write((int)AssetID);
        }

        protected override bool DoDeserialize(global::ylands.persistence.BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            EntityID = new Yuid(bd.ReadUInt());
            // The uid is read directly here, not through deferred assignment as in the
            // specific-entity target.
            AssetID = new AssetID(bd.ReadInt());
            return true;
        }

        public override List<IDataDefinition> FilterActions(List<IDataDefinition> allActions)
        {
            List<Entity> entities = new List<Entity>();
            entities.Add( g.World.GetEntity(EntityID) );
            return FilterActionsEntityBase(entities, allActions);
        }

        public override bool TestEntityTarget(Entity sender)
        {
            // On every test the cached AssetID is refreshed from the picked entity when GetEntity
            // finds it. Otherwise the last known AssetID decides, so any entity of that prototype
            // still matches.
            Entity target = g.World.GetEntity(EntityID);
            if (target != null)
                AssetID = target.Prototype.ID;
            return sender.Prototype.ID == AssetID;
        }
    }
}
