/*
 * Places copied editor objects into a world and supplies terrain-alignment settings for each
 * prototype. A singleton is created on first access, and at creation it indexes the database's
 * spawn definitions by item ID and by spawn-chain ID. Place walks the copied objects in order and
 * can reposition each one around a central point with terrain snapping and alignment. It adds
 * entities and game-logic objects, including group members, to the world under new Uids and
 * records each old-to-new Uid in the clone scripts. Only after every object is added does it
 * reconnect energy ports through those translations.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;

namespace ylands.scripts
{
    public class EditorObjectPlacerUtil
    {
        private static EditorObjectPlacerUtil _instance;

        /// <summary>
        /// Keyed by item asset ID; a definition that has both an item and a spawn chain is filed
        /// only under its item.
        /// </summary>
        private Dictionary<AssetID, SpawnDefinition> m_ItemsSpawnDefinitions;
        private Dictionary<AssetID, SpawnDefinition> m_SpawnChainSpawnDefinitions;

        private EditorObjectPlacerUtil()
        {
            m_ItemsSpawnDefinitions = new Dictionary<AssetID, SpawnDefinition>();
            m_SpawnChainSpawnDefinitions = new Dictionary<AssetID, SpawnDefinition>();
        }

        private void Init()
        {
            foreach (SpawnDefinition spawnDefinition in g.DB.SpawnDefinitions)
            {
                if (spawnDefinition.Item != null)
                {
                    // Indexer assignment means a later definition with the same ID replaces an
                    // earlier one.
                    m_ItemsSpawnDefinitions[spawnDefinition.Item.ID] = spawnDefinition;
                }
                else if (spawnDefinition.SpawnChain != null)
                {
                    m_SpawnChainSpawnDefinitions[spawnDefinition.SpawnChain.ID] = spawnDefinition;
                }
            }
        }

        /// <summary>
        /// Picks the source in priority order: item facet, animal, spawn-chain parent link, and
        /// otherwise defaults of true and 0.1.
        /// </summary>
        public void GetAlignementParameters(EntityPrototype prototype, out bool alignToTerrain, out float alignmentClamp)
        {
            ItemPrototype itemPrototype = prototype.GetFacet<ItemPrototype>();
            if (itemPrototype != null)
            {
                GetItemAlignmentParameters(itemPrototype.ID, out alignToTerrain, out alignmentClamp);
            }
            else if (prototype is AnimalPrototype)
            {
                GetAnimalAlignmentParameters(prototype.ID, out alignToTerrain, out alignmentClamp);
            }
            else if (prototype.ParentLink != null)
            {
                GetSpawnChainAlignmentParameters(prototype.ParentLink.Chain.ID, out alignToTerrain, out alignmentClamp);
            }
            else
            {
                // Get some default values.
                alignToTerrain = true;
                alignmentClamp = 0.1f;
            }
        }

        /// <summary>
        /// The default clamp when no definition matches differs by kind: 1.0 here, 0.2 for spawn
        /// chains, 0.3 for animals and 0.1 for other prototypes.
        /// </summary>
        public void GetItemAlignmentParameters(AssetID itemID, out bool alignToTerrain, out float alignmentClamp)
        {
            SpawnDefinition spawnDefinition;
            if (m_ItemsSpawnDefinitions.TryGetValue(itemID, out spawnDefinition))
            {
                alignToTerrain = spawnDefinition.AlignToTerrain;
                alignmentClamp = spawnDefinition.AlignmentClamp;
            }
            else // Use default values.
            {
                alignToTerrain = true;
                alignmentClamp = 1.0f;
            }
        }
        
        public void GetSpawnChainAlignmentParameters(AssetID itemID, out bool alignToTerrain, out float alignmentClamp)
        {
            SpawnDefinition spawnDefinition;
            if (m_SpawnChainSpawnDefinitions.TryGetValue(itemID, out spawnDefinition))
            {
                alignToTerrain = spawnDefinition.AlignToTerrain;
                alignmentClamp = spawnDefinition.AlignmentClamp;
            }
            else // Use default values.
            {
                alignToTerrain = true;
                alignmentClamp = 0.2f;
            }
        }

        /// <summary>
        /// Fixed values; the ID is not looked up.
        /// </summary>
        public void GetAnimalAlignmentParameters(AssetID itemID, out bool alignToTerrain, out float alignmentClamp)
        {
            alignToTerrain = true;
            alignmentClamp = 0.3f;
        }
       
        /// <summary>
        /// Returns the top-level copied objects in input order; group members are added to the
        /// world but are not listed separately. An object type other than entity, game logic or
        /// group throws NotSupportedException, and any objects placed before it stay in the world.
        /// </summary>
        public List<IEditorObject> Place(Vector3 position, 
            EditorObjectPlacingParameters placingParameters,
            List<CopyPasteObject> copiedObjects,
            List<EnergyConnection> energyConnections,
            CloneScenarioScripts cloneScripts,
            CommonScenarioScripts scripts,
            WorldData world,
            List<Animal> animalsFromBlueprint)
        {
            List<IEditorObject> addedObjects = new List<IEditorObject>();

            for (int i = 0; i < copiedObjects.Count; i++)
            {
                CopyPasteObject copiedObject = copiedObjects[i];

                // With duplicateAtSpot the stored positions and orientations are kept unchanged.
                if (!placingParameters.duplicateAtSpot)
                    SetPositionAndOrientation(copiedObject, position, placingParameters);

                switch (copiedObject._editorObject.Type)
                {
                    case EditorObjectType.Entity:
                    case EditorObjectType.GameLogic:
                        {
                            AddSimpleObjectIntoWorld(copiedObject._editorObject, cloneScripts, scripts, world, placingParameters, animalsFromBlueprint);
                        }
                        break;
                    case EditorObjectType.Group:
                        {
                            EditorGroupObject group = copiedObject._editorObject as EditorGroupObject;
                            foreach (IEditorObject simpleObject in group.EditorObjects)
                            {
                                AddSimpleObjectIntoWorld(simpleObject, cloneScripts, scripts, world, placingParameters, animalsFromBlueprint);
                            }

                            // The old Uid is captured before ClearUid. The mapping is recorded
                            // only in Genesys mode, using the Uid read after AddEditorGroupObject
                            // as the new one.
                            uint groupUidBeforeChange = group.Uid;

                            group.ClearUid();

                            if (placingParameters.inGenesys)
                            {
                                g.Editor.AddEditorGroupObject(group);
                                cloneScripts.AddGroupUidChange(groupUidBeforeChange, group.Uid);
                            }
                        }
                        break;
                    default:
                        {
                            throw new System.NotSupportedException();
                        }
                }

                addedObjects.Add(copiedObject._editorObject);
            }

            // Runs after every object is in the world, because the connections refer to old entity
            // Uids that are only translatable once all entities have been re-added.
            ConnectEnergyPorts(energyConnections, cloneScripts);

            return addedObjects;
        }

        private void SetPositionAndOrientation(
            CopyPasteObject copiedObject, 
            Vector3 centralPosition,
            EditorObjectPlacingParameters placingParameters)
        {
            Vector3 worldHitPoint, worldHitNormal;
            Quaternion newOrientation;
            bool alignToTerrain = false;
            float alignmentClamp = 0.0f;
            Tuple<bool, float> alignementParams = new Tuple<bool, float>();

            // Target is the drop point plus the object's offset from the copied center. Example:
            // center (10,0,10) and offset (1,2,-1) give (11,2,9) before any height change.
            Vector3 desiredPosition = centralPosition + copiedObject._centerOffset;
            if (placingParameters.verticalMode == VerticalMode.SurfaceLevel)
            {
                float collisionHeight;
                if (placingParameters.UsePhysicsRaycast)
                {
                    collisionHeight = (TerrainUtil.GetNearestOffsetFromTerrainOrBuildings(desiredPosition, out worldHitPoint, out worldHitNormal));
                    desiredPosition.y += copiedObject._heightAboveTerrain - collisionHeight;
                }
                else
                {
                    // Non-physics path sets y outright: the hit point's height plus the stored
                    // height above terrain.
                    collisionHeight = (TerrainUtil.GetNearestOffsetFromTerrainNP(ylands.g.World.Engine, desiredPosition, out worldHitPoint, out worldHitNormal));
                    desiredPosition.y = worldHitPoint.y + copiedObject._heightAboveTerrain;
                }

                // The object is handed this placer so it can read the alignment tables for its own
                // kind.
                copiedObject._editorObject.GetAlignementParameters(this, out alignToTerrain, out alignmentClamp);

                alignementParams.first = alignToTerrain;
                alignementParams.second = alignmentClamp;

                // Orientation is replaced only when AdjustAlignement returns true, while the
                // position below is set in every case.
                if (GenesysEditor.AdjustAlignement(
                    copiedObject._editorObject.EOrientation,
                    collisionHeight,
                    alignementParams,
                    worldHitNormal,
                    out newOrientation,
                    placingParameters.verticalMode))
                {
                    copiedObject._editorObject.SetInitOrientation(newOrientation.eulerAngles);
                }
            }

            copiedObject._editorObject.SetInitPosition(desiredPosition);
        }

        private void AddSimpleObjectIntoWorld(IEditorObject simpleObject, CloneScenarioScripts cloneScripts,
            CommonScenarioScripts scripts, WorldData world, EditorObjectPlacingParameters placingParameters, List<Animal> animalsFromBlueprint)
        {
            switch (simpleObject.Type)
            {
                case EditorObjectType.Entity:
                    {
                        Entity entity = simpleObject as Entity;
                        Yuid uidBeforeChange = entity.Uid;

                        // The Uid read after AddToWorld is recorded against the old one, which is
                        // what Translate later resolves for energy connections.
                        entity.ClearUid();
                        entity.AddToWorld(world, null);
                        
                        cloneScripts.AddEntityUidChange(uidBeforeChange, entity.Uid);
                        
                        if (placingParameters.CreateEntityGOsImmidiately)
                        {
                            entity.UAssignGO();
                        }

                        // Animals are reported only when the caller supplies a list.
                        if (animalsFromBlueprint != null && entity is Animal)
                        {
                            animalsFromBlueprint.Add(entity as Animal);
                        }
                    }
                    break;
                case EditorObjectType.GameLogic:
                    {
                        EditGameLogicObject eglo = simpleObject as EditGameLogicObject;
                        // A game-logic object that is not an EditGameLogicObject is skipped
                        // without error.
                        if (eglo != null)
                        {
                            Suid uidBeforeChange = eglo.Uid;

                            eglo.ClearUid();

                            // Renamed before it is added, so the copy gets a numbered name.
                            eglo.name = GetNewEgloName(eglo.name);

                            scripts.AddEditGameLogicObject(eglo, scripts, world);

                            cloneScripts.AddEgloUidChange(uidBeforeChange, eglo.Uid);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Bumps the first parenthesized number, or appends " (2)" if there is none. Example: "Lamp
        /// (3)" becomes "Lamp (4)" and "Lamp" becomes "Lamp (2)". Replace changes every "(3)" in
        /// the name, and a number past int range makes int.Parse throw.
        /// </summary>
        private string GetNewEgloName(string originalName)
        {
            Match match = Regex.Match(originalName, @"\((\d+)\)");
            if (match.Success)
            {
                int value = int.Parse(match.Groups[1].Value);
                return originalName.Replace("(" + value + ")", "(" + (value + 1) + ")");
            }
            else
            {
                // +1 for original object and +1 for new object in total +2 
                int value = 2;
                return string.Format("{0} ({1})", originalName, value);
            }
        }
        
        private void ConnectEnergyPorts(List<EnergyConnection> energyConnections, CloneScenarioScripts cloneScripts)
        {
            // Both entity IDs go through Translate before lookup so they resolve to the newly
            // placed copies; the port indices are the byte indices recorded when the blueprint was
            // made.
            foreach (EnergyConnection connection in energyConnections)
            {
                Entity entity1 = g.World.GetEntity(cloneScripts.Translate(connection.entityId1));
                EnergyNetworkPort port1 = entity1.GetModule<EnergyNetworkNode>().Ports[connection.portId1];
                
                Entity entity2 = g.World.GetEntity(cloneScripts.Translate(connection.entityId2));
                EnergyNetworkPort port2 = entity2.GetModule<EnergyNetworkNode>().Ports[connection.portId2];
                
                WuEnergyConnectPorts.Fire(port1, port2);
            }
        }

        /// <summary>
        /// Created and indexed on first access, so the tables hold the spawn definitions present in
        /// the database at that moment.
        /// </summary>
        public static EditorObjectPlacerUtil Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EditorObjectPlacerUtil();
                    _instance.Init();
                }

                return _instance;
            }
        }
    }
}
