/*
 * Base for action targets, which decide at run time which entities an action applies to and which
 * actions the editor offers for them. Subclasses implement FilterActions, usually by collecting
 * entities and passing them to FilterActionsEntityBase, and TestEntityTarget for matching a
 * sender. FilterActionsEntityBase builds a list with no repeats: damage and destroy come first.
 * Then, for each non-null entity, it adds the entity's interactions, the interactions of its
 * spawn-chain link prototype, the actions its prototype facets listen for in the editor, the loot
 * action if the entity is lootable, and the interactions of every link in its spawn chain.
 */
using System.Linq;
using System.Collections.Generic;

namespace ylands.scripts
{
    /// <summary>
    /// Definition of action target
    /// </summary>
    public abstract class EditActionEntityTarget : NotSealedClassSeriazable<EditActionEntityTarget>
    {
        /// <summary>
        /// Fixed database action ids. Damage and destroy are always offered once any entity is
        /// resolved; 56 is also the id requested for lootable entities below.
        /// </summary>
        public static AssetID ActionPickID      = new AssetID(56);
        public static AssetID ActionDamageID    = new AssetID(66);
        public static AssetID ActionDestroyID   = new AssetID(67);
        public abstract List<IDataDefinition> FilterActions(List<IDataDefinition> allActions);
        public abstract bool TestEntityTarget(Entity sender);

        protected EditActionEntityTarget()
        {
        }

        public List<IDataDefinition> FilterActionsEntityBase(List<Entity> entities, List<IDataDefinition> allActions)
        {
            List<IDataDefinition> allFilteredActions = new List<IDataDefinition>();

            // If the list is empty or holds only nulls, no entity is known and the caller's full
            // list is copied unfiltered. For example, [null] yields every action.
            bool entitiesIsNull = true;
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i] != null)
                {
                    entitiesIsNull = false;
                    break;
                }
            }

            if (entities.Count == 0 || entitiesIsNull)
            {
                allFilteredActions.AddRange(allActions);

                return allFilteredActions;
            }

            //Save speed common actions into speed hash table for faster accesing
            HashSet<IDataDefinition> speedActions = new HashSet<IDataDefinition>();
            // The set mirrors the result list, so each action is added at most once and keeps its
            // first-seen position.
            speedActions.Add(g.DB.GetAction(ActionDamageID));
            speedActions.Add(g.DB.GetAction(ActionDestroyID));

            //Add speed actions - they are allways included
            allFilteredActions.Add(g.DB.GetAction(ActionDamageID));
            allFilteredActions.Add(g.DB.GetAction(ActionDestroyID));

            // OR logic - to be true item just need to have one of required actions (some entities will allow PICK up others DAMAGE)
            foreach (var entity in entities )
            {
                if (entity == null)
                    continue;

                //Entity
                foreach (var interaction in entity.Interactions)
                {
                    if (speedActions.Contains(interaction.Action) == false)       //Do not add repeating actions
                    {
                        allFilteredActions.Add(interaction.Action);
                        speedActions.Add(interaction.Action);
                    }
                }
                // The spawn-chain module is looked up once per entity. When it is present, both
                // its own link's prototype and all links of its chain contribute interactions.
                var spawnChain = entity.GetModule<SpawnChainBehaviorModule>();
                if (spawnChain != null)
                { 
                    //Module
                    foreach (var interaction in spawnChain.Link.Prototype.Interactions)
                    {
                        if (speedActions.Contains(interaction.Action) == false)
                        {
                            allFilteredActions.Add(interaction.Action);
                            speedActions.Add(interaction.Action);
                        }
                    }
                }
                //Facets
                foreach (var f in entity.Prototype.Facets)
                {
                    foreach (var action in f.ActionsListenedInEditor())
                    {
                        if (speedActions.Contains(action) == false)
                        {
                            allFilteredActions.Add(action);
                            speedActions.Add(action);
                        }
                    }
                }

                // A lootable entity adds the action with id 56, but only if it is not already
                // listed.
                if (CmdLootEntity.IsLootable(entity))
                {
                    YAction lootAction = g.DB.GetAction(new AssetID(56));
                    if (speedActions.Contains(lootAction) == false)
                    {
                        allFilteredActions.Add(lootAction);
                        speedActions.Add(lootAction);
                    }
                }

                // The module is fetched again here; every link of the chain adds its prototype's
                // interactions, skipping any already listed.
                if (spawnChain != null)
                {
                    //Spawn Chain
                    var spawnChainBehaviorModule = entity.GetModule<SpawnChainBehaviorModule>();
                    foreach (var l in spawnChainBehaviorModule.Link.Chain.Links)
                    {
                        foreach (var interaction in l.Prototype.Interactions)
                        {
                            if (speedActions.Contains(interaction.Action) == false)       //Do not add repeating actions
                            {
                                allFilteredActions.Add(interaction.Action);
                                speedActions.Add(interaction.Action);
                            }
                        }
                    }
                }
            }

            // Resulting order: damage, destroy, then new actions in the order the entities and
            // their sources were visited.
            return allFilteredActions;
        }
    }
}
